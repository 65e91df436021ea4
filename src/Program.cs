/*
 * A task-tray window that shows the live streams collected from the Livetube, CaveTube and
 * Himawari feeds, opens the selected stream in a browser, and adds its author to the notify or NG
 * list. Each download worker stores its site's results in its own list field. UpdateProgramList
 * merges the enabled lists under listmutex, drops NG and optionally niconico-related streams, and
 * numbers the rest into Program. ProgramList_VisibleChanged is used throughout as the redraw step
 * after any change to the lists or the sort settings. Closing the window only hides it unless
 * EndFlg has been set by the Exit menu item, in which case the timer stops and settings are saved.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.IO;
using System.Web;
using System.Threading;
using System.ComponentModel;
using System.Runtime.Serialization.Json;
using System.Runtime.ExceptionServices;

#pragma warning disable 108
#pragma warning disable 114

namespace LivetubeBalloon {
	/// <summary>
	/// 番組表画面クラス
	/// </summary>
	public partial class ProgramList : Form {
		// ログオブジェクト
		Logger logger;
		// コンフィグ階層
		ConfigNode ConfigNodeDat;
		// 通知階層
		List<NotifyNode> NotifyNodeList;
		// NG階層
		List<NgWordNode> NgWordNodeList;
		// 配信URL
		string liveUrl = "";
		/// <summary>
		/// Cleared by both balloon handlers and by each pass of the timer's cancel loop.
		/// </summary>
		bool WaitFlg = false;
		// livetubeフィード取得クラス
		LivetubeAtomFeed livetubeAtomFeed;
		/// <summary>
		/// Livetube has two readers: ConfigNodeDat.LivetubeJson selects this JSON one, otherwise
		/// the Atom reader is used.
		/// </summary>
		LivetubeJsonFeed livetubeJsonFeed;
		// CaveTubeフィード取得クラス
		CaveTubeAtomFeed caveTubeAtomFeed;
		// ひまわりフィード取得クラス
		HimawariRssFeed himawariRssFeed;
		//配信リストワーク階層
		List<ProgramNode> tmpProgram;
		// 配信リスト階層
		List<ProgramNode> Program;
		// 配信リスト階層
		List<ProgramNode> ViewProgram;
		// Livetube配信リスト
		List<ProgramNode> livetubeProgram;
		// CaveTube配信リスト
		List<ProgramNode> caveTubeProgram;
		// ひまわりストリーム配信リスト
		List<ProgramNode> himawariProgram;
		// 通知リストの編集
		AuthorAdder AuthorListAdder;
		// 番組表参照排他処理用変数
		Mutex viewmutex;
		// 番組リスト参照排他処理用変数
		Mutex listmutex;
		// 初回通知フラグ
		bool FirstNotify = false;
		// 終了フラグ
		bool EndFlg = false;
		// 通知フォームオブジェクト
		NotifyList Notifylist;
		// NGフォームオブジェクト
		NgWordList NgWordlist;
		// 動作設定フォームオブジェクト
		ConfigForm Configform;
		// Atom.xmlのパス
		string AtomLivetubePath = Path.Combine(Application.StartupPath, "Atom.xml");
		// Json.jsonのパス
		string JsonLivetubePath = Path.Combine(Application.StartupPath, "Json.json");
		// CaveTubeAtom.xmlのパス
		string AtomCaveTubePath = Path.Combine(Application.StartupPath, "CaveTubeAtom.xml");
		// RssHimawari.xmlのパス
		string RssHimawariPath = Path.Combine(Application.StartupPath, "Himawari.xml");
		// ショートカット用配列変数
		int shortCutIndex = 0;

		/// <summary>
		/// Drives periodic refresh through NetworkTimer_Tick; InitializeComponent sets no interval,
		/// and ConfigForm is handed this same timer object.
		/// </summary>
		private System.Windows.Forms.Timer NetworkTimer;
		/// <summary>
		/// Started by the timer tick and by the update button; it supports cancellation so a stuck
		/// run can be asked to stop.
		/// </summary>
		private System.ComponentModel.BackgroundWorker NetworkThread;
		/// <summary>
		/// The three download workers each replace one per-site list field with the result of that
		/// site's feed reader.
		/// </summary>
		private System.ComponentModel.BackgroundWorker DownThreadLivetube;
		private System.ComponentModel.BackgroundWorker DownThreadCaveTube;
		private System.ComponentModel.BackgroundWorker DownThreadHimawari;
		private System.Windows.Forms.ContextMenuStrip RightClickMenu;
		private System.Windows.Forms.ToolStripMenuItem MenuProgram;
		private System.Windows.Forms.ToolStripMenuItem MenuNgList;
		private System.Windows.Forms.ToolStripMenuItem MenuConfig;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem MenuEnd;
		private System.Windows.Forms.NotifyIcon TaskTrayIcon;
		private System.Windows.Forms.StatusStrip statusStrip;
		private System.Windows.Forms.ToolStripStatusLabel toolStatusText;
		private System.Windows.Forms.Button ButtonNgAdd;
		private System.Windows.Forms.ContextMenuStrip ProgramMenu;
		private System.Windows.Forms.ToolStripMenuItem MenuNotifyAdd;
		private System.Windows.Forms.ToolStripMenuItem MenuNgAdd;
		private System.Windows.Forms.ToolStripMenuItem MenuOpen;
		private System.Windows.Forms.ListView ProgramView;
		private System.Windows.Forms.ColumnHeader Number;
		private System.Windows.Forms.ColumnHeader ProgramName;
		private System.Windows.Forms.ColumnHeader Author;
		private System.Windows.Forms.ColumnHeader UpdateTime;
		private System.Windows.Forms.ColumnHeader ProgramSite;
		private System.Windows.Forms.ColumnHeader ProgramTotalUserNum;
		private System.Windows.Forms.ColumnHeader ProgramMaxUserNum;
		private System.Windows.Forms.ColumnHeader ProgramUserNum;
		private System.Windows.Forms.ColumnHeader ProgramCommentNum;
		private System.Windows.Forms.ColumnHeader ProgramTag;
		private System.Windows.Forms.Button ButtonOpen;
		private System.Windows.Forms.Button ButtonAdd;
		private System.Windows.Forms.Button ButtonClose;
		private System.Windows.Forms.Button ButtonUpdate;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolStripMenuItem MenuNoticeSiteList;
		private System.Windows.Forms.ToolStripMenuItem MenuSiteLivetube;
		private System.Windows.Forms.ToolStripMenuItem MenuSiteCaveTube;
		private System.Windows.Forms.ToolStripMenuItem MenuSiteHimawari;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ProgramList() {
			// The constructor only builds the controls; logger, ConfigNodeDat, the lists, feed
			// readers and mutexes are dereferenced by the handlers, so they have to be assigned
			// before those handlers run.
			InitializeComponent();
		}

		/// <summary>
		/// 画面部品の初期化
		/// </summary>
		private void InitializeComponent() {
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgramList));
			this.ProgramView = new System.Windows.Forms.ListView();
			this.Number = new System.Windows.Forms.ColumnHeader();
			this.ProgramName = new System.Windows.Forms.ColumnHeader();
			this.Author = new System.Windows.Forms.ColumnHeader();
			this.UpdateTime = new System.Windows.Forms.ColumnHeader();
			this.ProgramMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.MenuOpen = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuNotifyAdd = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuNgAdd = new System.Windows.Forms.ToolStripMenuItem();
			this.ProgramSite = new System.Windows.Forms.ColumnHeader();
			this.ProgramTotalUserNum = new System.Windows.Forms.ColumnHeader();
			this.ProgramMaxUserNum = new System.Windows.Forms.ColumnHeader();
			this.ProgramUserNum = new System.Windows.Forms.ColumnHeader();
			this.ProgramCommentNum = new System.Windows.Forms.ColumnHeader();
			this.ProgramTag = new System.Windows.Forms.ColumnHeader();
			this.ButtonOpen = new System.Windows.Forms.Button();
			this.ButtonAdd = new System.Windows.Forms.Button();
			this.ButtonClose = new System.Windows.Forms.Button();
			this.ButtonUpdate = new System.Windows.Forms.Button();
			this.ButtonNgAdd = new System.Windows.Forms.Button();
			this.statusStrip = new System.Windows.Forms.StatusStrip();
			this.toolStatusText = new System.Windows.Forms.ToolStripStatusLabel();
			this.NetworkThread = new System.ComponentModel.BackgroundWorker();
			this.TaskTrayIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.RightClickMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.MenuProgram = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuNgList = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuNoticeSiteList = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuSiteLivetube = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuSiteCaveTube = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuSiteHimawari = new System.Windows.Forms.ToolStripMenuItem();
			this.MenuConfig = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.MenuEnd = new System.Windows.Forms.ToolStripMenuItem();
			this.NetworkTimer = new System.Windows.Forms.Timer(this.components);
			this.DownThreadLivetube = new System.ComponentModel.BackgroundWorker();
			this.DownThreadCaveTube = new System.ComponentModel.BackgroundWorker();
			this.DownThreadHimawari = new System.ComponentModel.BackgroundWorker();
			System.Windows.Forms.ToolStripMenuItem MenuSetting = new System.Windows.Forms.ToolStripMenuItem();
			this.ProgramMenu.SuspendLayout();
			this.statusStrip.SuspendLayout();
			this.RightClickMenu.SuspendLayout();
			this.SuspendLayout();
			//
			// MenuSetting
			//
			MenuSetting.Name = "MenuSetting";
			MenuSetting.Size = new System.Drawing.Size(160, 22);
			MenuSetting.Text = "通知設定";
			MenuSetting.Click += new System.EventHandler(this.MenuSetting_Click);
			//
			// ProgramView
			//
			this.ProgramView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
				| System.Windows.Forms.AnchorStyles.Left)
				| System.Windows.Forms.AnchorStyles.Right)));
			this.ProgramView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
				this.Number,
				this.ProgramName,
				this.Author,
				this.UpdateTime});
			this.ProgramView.ContextMenuStrip = this.ProgramMenu;
			this.ProgramView.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.ProgramView.FullRowSelect = true;
			this.ProgramView.GridLines = true;
			this.ProgramView.LabelWrap = false;
			this.ProgramView.Location = new System.Drawing.Point(4, 12);
			this.ProgramView.MultiSelect = false;
			this.ProgramView.Name = "ProgramView";
			this.ProgramView.ShowItemToolTips = true;
			this.ProgramView.Size = new System.Drawing.Size(501, 242);
			this.ProgramView.TabIndex = 0;
			this.ProgramView.UseCompatibleStateImageBehavior = false;
			this.ProgramView.View = System.Windows.Forms.View.Details;
			this.ProgramView.ColumnClick += new System.Windows.Forms.ColumnClickEventHandler(this.ProgramView_ColumnClick);
			this.ProgramView.DoubleClick += new System.EventHandler(this.ProgramView_DoubleClick);
			this.ProgramView.KeyUp += new System.Windows.Forms.KeyEventHandler(this.ProgramView_KeyUp);
			//
			// Number
			//
			this.Number.Text = "No";
			this.Number.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.Number.Width = 30;
			//
			// ProgramName
			//
			this.ProgramName.Text = "配信名";
			this.ProgramName.Width = 240;
			//
			// Author
			//
			this.Author.Text = "配信者名";
			this.Author.Width = 80;
			//
			// UpdateTime
			//
			this.UpdateTime.Text = "開始時刻";
			this.UpdateTime.Width = 120;
			//
			// ProgramMenu
			//
			this.ProgramMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.MenuOpen,
				this.MenuNotifyAdd,
				this.MenuNgAdd});
			this.ProgramMenu.Name = "ProgramMenu";
			this.ProgramMenu.Size = new System.Drawing.Size(137, 70);
			//
			// MenuOpen
			//
			this.MenuOpen.Name = "MenuOpen";
			this.MenuOpen.Size = new System.Drawing.Size(136, 22);
			this.MenuOpen.Text = "配信を開く";
			this.MenuOpen.Click += new System.EventHandler(this.MenuOpen_Click);
			//
			// MenuNotifyAdd
			//
			this.MenuNotifyAdd.Name = "MenuNotifyAdd";
			this.MenuNotifyAdd.Size = new System.Drawing.Size(136, 22);
			this.MenuNotifyAdd.Text = "通知に追加";
			this.MenuNotifyAdd.Click += new System.EventHandler(this.MenuNotifyAdd_Click);
			//
			// MenuNgAdd
			//
			this.MenuNgAdd.Name = "MenuNgAdd";
			this.MenuNgAdd.Size = new System.Drawing.Size(136, 22);
			this.MenuNgAdd.Text = "NGに追加";
			this.MenuNgAdd.Click += new System.EventHandler(this.MenuNgAdd_Click);
			//
			// ProgramSite
			//
			this.ProgramSite.Text = "配信サイト";
			this.ProgramSite.Width = 65;
			//
			// ProgramTotalUserNum
			//
			this.ProgramTotalUserNum.Text = "累計視聴者数";
			this.ProgramTotalUserNum.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.ProgramTotalUserNum.Width = 65;
			//
			// ProgramMaxUserNum
			//
			this.ProgramMaxUserNum.Text = "最大視聴者数";
			this.ProgramMaxUserNum.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.ProgramMaxUserNum.Width = 65;
			//
			// ProgramUserNum
			//
			this.ProgramUserNum.Text = "視聴者数";
			this.ProgramUserNum.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.ProgramUserNum.Width = 65;
			//
			// ProgramCommentNum
			//
			this.ProgramCommentNum.Text = "コメント数";
			this.ProgramCommentNum.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.ProgramCommentNum.Width = 65;
			//
			// ProgramTag
			//
			this.ProgramTag.Text = "タグ情報";
			this.ProgramTag.Width = 65;
			//
			// ButtonOpen
			//
			this.ButtonOpen.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.ButtonOpen.Location = new System.Drawing.Point(511, 12);
			this.ButtonOpen.Name = "ButtonOpen";
			this.ButtonOpen.Size = new System.Drawing.Size(84, 35);
			this.ButtonOpen.TabIndex = 1;
			this.ButtonOpen.Text = "配信を開く";
			this.ButtonOpen.UseVisualStyleBackColor = true;
			this.ButtonOpen.Click += new System.EventHandler(this.ButtonOpen_Click);
			//
			// ButtonAdd
			//
			this.ButtonAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.ButtonAdd.Location = new System.Drawing.Point(511, 53);
			this.ButtonAdd.Name = "ButtonAdd";
			this.ButtonAdd.Size = new System.Drawing.Size(84, 35);
			this.ButtonAdd.TabIndex = 2;
			this.ButtonAdd.Text = "通知に追加";
			this.ButtonAdd.UseVisualStyleBackColor = true;
			this.ButtonAdd.Click += new System.EventHandler(this.ButtonAdd_Click);
			//
			// ButtonClose
			//
			this.ButtonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.ButtonClose.Location = new System.Drawing.Point(511, 176);
			this.ButtonClose.Name = "ButtonClose";
			this.ButtonClose.Size = new System.Drawing.Size(84, 35);
			this.ButtonClose.TabIndex = 5;
			this.ButtonClose.Text = "閉じる";
			this.ButtonClose.UseVisualStyleBackColor = true;
			this.ButtonClose.Click += new System.EventHandler(this.ButtonClose_Click);
			//
			// ButtonUpdate
			//
			this.ButtonUpdate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.ButtonUpdate.Location = new System.Drawing.Point(511, 135);
			this.ButtonUpdate.Name = "ButtonUpdate";
			this.ButtonUpdate.Size = new System.Drawing.Size(84, 35);
			this.ButtonUpdate.TabIndex = 4;
			this.ButtonUpdate.Text = "番組表更新";
			this.ButtonUpdate.UseVisualStyleBackColor = true;
			this.ButtonUpdate.Click += new System.EventHandler(this.ButtonUpdate_Click);
			//
			// ButtonNgAdd
			//
			this.ButtonNgAdd.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.ButtonNgAdd.Location = new System.Drawing.Point(511, 94);
			this.ButtonNgAdd.Name = "ButtonNgAdd";
			this.ButtonNgAdd.Size = new System.Drawing.Size(84, 35);
			this.ButtonNgAdd.TabIndex = 3;
			this.ButtonNgAdd.Text = "NGに追加";
			this.ButtonNgAdd.UseVisualStyleBackColor = true;
			this.ButtonNgAdd.Click += new System.EventHandler(this.ButtonNgAdd_Click);
			//
			// statusStrip
			//
			this.statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.toolStatusText});
			this.statusStrip.Location = new System.Drawing.Point(0, 256);
			this.statusStrip.Name = "statusStrip";
			this.statusStrip.Size = new System.Drawing.Size(598, 23);
			this.statusStrip.TabIndex = 6;
			this.statusStrip.Text = "更新日時";
			this.statusStrip.MouseClick += new System.Windows.Forms.MouseEventHandler(this.statusStrip_Click);
			//
			// toolStatusText
			//
			this.toolStatusText.Name = "toolStatusText";
			this.toolStatusText.Size = new System.Drawing.Size(68, 18);
			this.toolStatusText.Text = "更新日時：";
			//
			// NetworkThread
			//
			this.NetworkThread.WorkerSupportsCancellation = true;
			this.NetworkThread.DoWork += new System.ComponentModel.DoWorkEventHandler(this.NetworkThread_DoWork);
			//
			// TaskTrayIcon
			//
			this.TaskTrayIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
			this.TaskTrayIcon.ContextMenuStrip = this.RightClickMenu;
			this.TaskTrayIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("TaskTrayIcon.Icon")));
			this.TaskTrayIcon.Text = "らいつべバルーン";
			this.TaskTrayIcon.Visible = true;
			this.TaskTrayIcon.BalloonTipClicked += new System.EventHandler(this.BaloonClick);
			this.TaskTrayIcon.BalloonTipClosed += new System.EventHandler(this.BaloonCancel);
			this.TaskTrayIcon.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.TaskTrayIcon_MouseDoubleClick);
			//
			// RightClickMenu
			//
			this.RightClickMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.MenuProgram,
				MenuSetting,
				this.MenuNgList,
				this.MenuNoticeSiteList,
				this.MenuConfig,
				this.toolStripSeparator1,
				this.MenuEnd});
			this.RightClickMenu.Name = "RightClickMenu";
			this.RightClickMenu.Size = new System.Drawing.Size(161, 142);
			//
			// MenuProgram
			//
			this.MenuProgram.Name = "MenuProgram";
			this.MenuProgram.Size = new System.Drawing.Size(160, 22);
			this.MenuProgram.Text = "番組表";
			this.MenuProgram.Click += new System.EventHandler(this.MenuProgram_Click);
			//
			// MenuNgList
			//
			this.MenuNgList.Name = "MenuNgList";
			this.MenuNgList.Size = new System.Drawing.Size(160, 22);
			this.MenuNgList.Text = "NG設定";
			this.MenuNgList.Click += new System.EventHandler(this.MenuNgList_Click);
			//
			// MenuNoticeSiteList
			//
			this.MenuNoticeSiteList.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.MenuSiteLivetube,
				this.MenuSiteCaveTube,
				this.MenuSiteHimawari});
			this.MenuNoticeSiteList.Name = "MenuNoticeSiteList";
			this.MenuNoticeSiteList.Size = new System.Drawing.Size(160, 22);
			this.MenuNoticeSiteList.Text = "通知対象サイト";
			//
			// MenuSiteLivetube
			//
			this.MenuSiteLivetube.CheckOnClick = true;
			this.MenuSiteLivetube.Name = "MenuSiteLivetube";
			this.MenuSiteLivetube.Size = new System.Drawing.Size(184, 22);
			this.MenuSiteLivetube.Text = "Livetube";
			this.MenuSiteLivetube.Click += new System.EventHandler(this.MenuSiteLivetube_Checked);
			//
			// MenuSiteCaveTube
			//
			this.MenuSiteCaveTube.CheckOnClick = true;
			this.MenuSiteCaveTube.Name = "MenuSiteCaveTube";
			this.MenuSiteCaveTube.Size = new System.Drawing.Size(184, 22);
			this.MenuSiteCaveTube.Text = "CaveTube";
			this.MenuSiteCaveTube.Click += new System.EventHandler(this.MenuSiteCaveTube_Checked);
			//
			// MenuSiteHimawari
			//
			this.MenuSiteHimawari.CheckOnClick = true;
			this.MenuSiteHimawari.Name = "MenuSiteHimawari";
			this.MenuSiteHimawari.Size = new System.Drawing.Size(184, 22);
			this.MenuSiteHimawari.Text = "ひまわりストリーム";
			this.MenuSiteHimawari.Click += new System.EventHandler(this.MenuSiteHimawari_Checked);
			//
			// MenuConfig
			//
			this.MenuConfig.Name = "MenuConfig";
			this.MenuConfig.Size = new System.Drawing.Size(160, 22);
			this.MenuConfig.Text = "動作設定";
			this.MenuConfig.Click += new System.EventHandler(this.MenuConfig_Click);
			//
			// toolStripSeparator1
			//
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(157, 6);
			//
			// MenuEnd
			//
			this.MenuEnd.Name = "MenuEnd";
			this.MenuEnd.Size = new System.Drawing.Size(160, 22);
			this.MenuEnd.Text = "終了";
			this.MenuEnd.Click += new System.EventHandler(this.MenuEnd_Click);
			//
			// NetworkTimer
			//
			this.NetworkTimer.Tick += new System.EventHandler(this.NetworkTimer_Tick);
			//
			// DownThreadLivetube
			//
			this.DownThreadLivetube.WorkerSupportsCancellation = true;
			this.DownThreadLivetube.DoWork += new System.ComponentModel.DoWorkEventHandler(this.DownThreadLivetube_DoWork);
			//
			// DownThreadCaveTube
			//
			this.DownThreadCaveTube.WorkerSupportsCancellation = true;
			this.DownThreadCaveTube.DoWork += new System.ComponentModel.DoWorkEventHandler(this.DownThreadCaveTube_DoWork);
			//
			// DownThreadHimawari
			//
			this.DownThreadHimawari.WorkerSupportsCancellation = true;
			this.DownThreadHimawari.DoWork += new System.ComponentModel.DoWorkEventHandler(this.DownThreadHimawari_DoWork);
			//
			// ProgramList
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ClientSize = new System.Drawing.Size(598, 279);
			this.Controls.Add(this.statusStrip);
			this.Controls.Add(this.ButtonNgAdd);
			this.Controls.Add(this.ButtonUpdate);
			this.Controls.Add(this.ButtonAdd);
			this.Controls.Add(this.ButtonClose);
			this.Controls.Add(this.ButtonOpen);
			this.Controls.Add(this.ProgramView);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.Name = "ProgramList";
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.Text = "Livetubeとかの番組表";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ProgramList_Closing);
			this.Load += new System.EventHandler(this.ProgramList_Load);
			this.VisibleChanged += new System.EventHandler(this.ProgramList_VisibleChanged);
			this.ProgramMenu.ResumeLayout(false);
			this.statusStrip.ResumeLayout(false);
			this.statusStrip.PerformLayout();
			this.RightClickMenu.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		/// <summary>
		/// フォームロード時のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ProgramList_Load(object sender, EventArgs e) {
			// Only logs, so logger must already be set when the form loads.
			Debug.WriteLine("番組表フォームロード");
			logger.WriteLine(" [Info]: 初期設定完了");
		}

		/// <summary>
		/// フォームクローズ時のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ProgramList_Closing(object sender, FormClosingEventArgs e) {
			Debug.WriteLine("番組表フォームクローズ");
			// A user close (title-bar X) while EndFlg is false is cancelled, which keeps the app
			// running in the tray; any other close, such as the Exit menu or a Windows shutdown,
			// stops the timer, removes the icon and saves the list settings.
			if(e.CloseReason == CloseReason.UserClosing && EndFlg == false) {
				e.Cancel = true;
				TaskTrayIcon.Visible = true;
			} else {
				e.Cancel = false;
				NetworkTimer.Stop();
				TaskTrayIcon.Visible = false;
				SaveProgramListConfig();
				logger.WriteLine(" [Info]: アプリケーション終了");
			}
			// Runs on both branches, so the window is hidden whether or not the close goes ahead.
			this.Visible = false;
		}

		/// <summary>
		/// 番組表を閉じるボタンで閉じた場合のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ButtonClose_Click(object sender, EventArgs e) {
			// Only hides the window; nothing is saved and the timer keeps running.
			Debug.WriteLine("番組表閉じるクリック");
			this.Visible = false;
			TaskTrayIcon.Visible = true;
		}

		/// <summary>
		/// タスクトレイのダブルクリックイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void TaskTrayIcon_MouseDoubleClick(Object sender, MouseEventArgs e) {
			Debug.WriteLine("タスクトレイアイコンダブルクリック");
			logger.WriteLine(" [Info]: 番組表表示");
			if(this != null) {
				this.Visible = true;
				// Activate and Select give the list keyboard focus, so Enter immediately opens the
				// selected stream through ProgramView_KeyUp.
				this.Activate();
				ProgramView.Select();
			} else {
				logger.WriteLine(" [warn]: 初期化前の番組表ダブルクリックを無視します");
			}
		}

		/// <summary>
		/// 右クリックメニューで番組表を選択した場合のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuProgram_Click(object sender, EventArgs e) {
			Debug.WriteLine("メニュー番組表クリック");
			logger.WriteLine(" [Info]: 番組表表示");
			if(this != null) {
				this.Visible = true;
				this.Activate();
				ProgramView.Select();
			} else {
				logger.WriteLine(" [warn]: 初期化前の番組表表示を無視します");
			}
		}

		/// <summary>
		/// 右クリックメニューで通知設定を呼び出した場合のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuSetting_Click(object sender, EventArgs e) {
			Debug.WriteLine("メニュー設定クリック");
			// Reuses a single notify-list form rather than creating a new one, so earlier edits in
			// it stay visible.
			Notifylist.Visible = true;
			Notifylist.Activate();
		}

		/// <summary>
		/// 右クリックメニューでNGリストを呼び出した場合のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuNgList_Click(object sender, EventArgs e) {
			Debug.WriteLine("メニューNGリストクリック");
			logger.WriteLine(" [Info]: NGリスト表示");
			NgWordlist.Visible = true;
			NgWordlist.Activate();
		}

		/// <summary>
		/// 右クリックメニューで動作設定を呼び出した場合のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuConfig_Click(object sender, EventArgs e) {
			Debug.WriteLine("メニューコンフィグ設定クリック");
			logger.WriteLine(" [Info]: コンフィグ設定表示");
			// A new ConfigForm is built on each click and receives the shared config node and
			// timer, so changes it makes act on this window's settings directly.
			Configform = new ConfigForm(ConfigNodeDat, NetworkTimer, logger);
			Configform.Visible = true;
			Configform.Activate();
		}

		/// <summary>
		/// 右クリックメニューで終了した場合のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuEnd_Click(object sender, EventArgs e) {
			Debug.WriteLine("メニュー終了クリック");
			TaskTrayIcon.Visible = false;
			// With EndFlg true, the Close call below takes the shutdown branch of
			// ProgramList_Closing instead of being cancelled.
			EndFlg = true;
			//フォーム移動を見せないようにする
			this.Opacity = 0;
			//強制終了を防ぐ対策
			this.Visible = true;
			this.Close();
		}

		/// <summary>
		/// 配信を開くボタンが押された場合のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ButtonOpen_Click(Object sender, EventArgs e) {
			Debug.WriteLine("配信を開くクリック");
			int index;
			try {
				// MultiSelect is false, so at most one index exists; the first one from the
				// enumerator is the selected row.
				IEnumerator lst = ProgramView.SelectedIndices.GetEnumerator();
				lst.MoveNext();
				index = (int)lst.Current; // 選択要素が無い場合はInvalidOperationExceptionが発生してしまう
			} catch(InvalidOperationException except) {
				Debug.WriteLine("選択無し\n" + except.Message);
				return;
			}
			Debug.WriteLine("選択位置：" + Convert.ToString(index));
			string url;
			try {
				// The ListView row index is used directly as an index into ViewProgram, so the two
				// must stay in the same order.
				url = ViewProgram[index].NowLiveId;
				if(ConfigNodeDat.hServer == true) {
					url = url.Replace("http://livetube.cc","http://h.livetube.cc");
				}
				// Anything that is not an absolute http or https URL becomes null and is logged
				// instead of being passed to Process.Start.
				url = ToWebUrl(url);
				if(url == null) {
					logger.WriteLine(" [Warn]: 配信URLが不正です");
					return;
				}
				// A configured browser path is launched with the URL as its argument; otherwise
				// the shell opens the URL with the default handler.
				if(ConfigNodeDat.BrowserPath != "" && ConfigNodeDat.BrowserPath != null) {
					Process.Start(ConfigNodeDat.BrowserPath, url);
				} else {
					Process.Start(url);
				}
				if(ConfigNodeDat.DisableProgramListByBrowser == true) {
					this.Visible = false;
					TaskTrayIcon.Visible = true;
				}
			} catch(FileNotFoundException except) {
				logger.WriteLine(" [Warn]: ブラウザパスの指定誤りです");
				logger.WriteLine(" [Warn]: ブラウザパス " + except.FileName);
			} catch(Win32Exception except) {
				// A launch failure still hides the list when DisableProgramListByBrowser is set,
				// matching the success path.
				if(ConfigNodeDat.DisableProgramListByBrowser == true) {
					this.Visible = false;
					TaskTrayIcon.Visible = true;
				}
				Debug.WriteLine(except.Message);
			}
		}

		/// <summary>
		/// 通知に追加ボタンが押された場合のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ButtonAdd_Click(Object sender, EventArgs e) {
			ListViewItem TopItem;
			int index;
			int erasePoint;

			Debug.WriteLine("通知に追加クリック");
			try {
				IEnumerator lst = ProgramView.SelectedIndices.GetEnumerator();
				lst.MoveNext();
				index = (int)(lst.Current); // 選択要素が無い場合はInvalidOperationExceptionが発生してしまう
				// Adds the selected author to the notify list, passing the author name for both
				// name arguments, then saves the list and rebuilds Program.
				AuthorListAdder.AddAuthorList(ViewProgram[index].server, ViewProgram[index].AuthorName, ViewProgram[index].AuthorName);
				Notifylist.SaveNotifyList();
				UpdateProgramList();
				// The top row is read after the rebuild but before the redraw; after the redraw
				// the view scrolls to two rows above it, e.g. top 10 gives erasePoint 8, while a
				// top of 2 or less leaves the scroll untouched.
				TopItem = ProgramView.TopItem;
				index = TopItem.Index;
				ProgramList_VisibleChanged(sender, e);
				erasePoint = index - 2;
				if(erasePoint > 0) {
					TopItem = ProgramView.Items[erasePoint];
					ProgramView.TopItem = TopItem;
				}
			} catch(InvalidOperationException except) {
				Debug.WriteLine("選択無し\n" + except.Message);
				return;
			}
		}

		/// <summary>
		/// NGに追加ボタンが押された場合のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ButtonNgAdd_Click(Object sender, EventArgs e) {
			ListViewItem TopItem;
			int index;
			int erasePoint;

			Debug.WriteLine("NGに追加クリック");
			try {
				IEnumerator lst = ProgramView.SelectedIndices.GetEnumerator();
				lst.MoveNext();
				index = (int)(lst.Current); // 選択要素が無い場合はInvalidOperationExceptionが発生してしまう
				// Adds an NG rule for this site and author; the following UpdateProgramList then
				// removes that author's streams on that site from Program.
				AuthorListAdder.AddNgWordList(ViewProgram[index].server, ViewProgram[index].AuthorName);
				NgWordlist.SaveNgList();
				UpdateProgramList();
				TopItem = ProgramView.TopItem;
				index = TopItem.Index;
				ProgramList_VisibleChanged(sender, e);
				// Same scroll restore as in ButtonAdd_Click: the old top index minus two, applied
				// only when the result is above 0.
				erasePoint = index - 2;
				if(erasePoint > 0) {
					TopItem = ProgramView.Items[erasePoint];
					ProgramView.TopItem = TopItem;
				}
			} catch(InvalidOperationException except) {
				Debug.WriteLine("選択無し\n" + except.Message);
				return;
			}
		}

		/// <summary>
		/// メニュー配信ボタンが押された場合のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuOpen_Click(object sender, EventArgs e) {
			// The context-menu items simply reuse the button handlers, so both paths behave the
			// same.
			ButtonOpen_Click(sender, e);
		}

		/// <summary>
		/// メニュー通知ボタンが押された場合のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuNotifyAdd_Click(object sender, EventArgs e) {
			ButtonAdd_Click(sender, e);
		}

		/// <summary>
		/// メニューNGボタンが押された場合のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuNgAdd_Click(object sender, EventArgs e) {
			ButtonNgAdd_Click(sender, e);
		}

		/// <summary>
		/// 更新ボタンが押された場合のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ButtonUpdate_Click(Object sender, EventArgs e) {
			//ﾋﾞｼﾞｰだったら番組表取得スレッドを起動しない
			Debug.WriteLine("番組表更新クリック");
			logger.WriteLine(" [info]: 番組表更新開始");
			// The button stays disabled until the refresh finishes, so this handler cannot start a
			// second wait loop.
			ButtonUpdate.Enabled = false;
			ProgramView.Items.Clear();
			// A run already in progress, for example one started by the timer, is not restarted;
			// the loop below just waits for it.
			if(NetworkThread.IsBusy == false) {
				Debug.WriteLine("番組表取得スレッド起動");
				NetworkThread.RunWorkerAsync();
			}
			// Polls every 200 ms and calls DoEvents, so the window keeps painting and handling
			// input, and other handlers can run during the wait.
			while(NetworkThread.IsBusy == true) {
				System.Windows.Forms.Application.DoEvents();
				System.Threading.Thread.Sleep(200);
				Debug.WriteLine("番組表取得スレッド終了待ち(更新ボタン)");
			}
			// Redraws the list from the freshly built program data.
			ProgramList_VisibleChanged(sender, e);
			ButtonUpdate.Enabled = true;
			ProgramView.Select();
			logger.WriteLine(" [info]: 番組表更新完了");
		}

		/// <summary>
		/// 配信リストのダブルクリックイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ProgramView_DoubleClick(Object sender, EventArgs e) {
			ButtonOpen_Click(sender, e);
		}

		/// <summary>
		/// 配信リストでエンターキーを押したときのイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ProgramView_KeyUp(Object sender, KeyEventArgs e) {
			if(e.KeyCode == Keys.Enter) {
				ButtonOpen_Click(sender, e);
			}
		}

		/// <summary>
		/// 配信リストのカラムクリックイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ProgramView_ColumnClick(Object sender, ColumnClickEventArgs e) {
			//クリックされた@column目のソートを行う
			Debug.WriteLine(e.Column);
			// Each header click stores which field to sort by and flips that field's direction
			// flag between 0 and 1 with XOR, so a second click on the same header reverses the
			// order. Columns 0 to 3 are fixed, but the optional columns are added only when
			// enabled, so a position does not identify a field; the header text is used instead.
			switch(e.Column) {
				case 0:
					ConfigNodeDat.sortColumn = 0;
					ConfigNodeDat.sortNumber ^= 1;
					break;
				case 1:
					ConfigNodeDat.sortColumn = 1;
					ConfigNodeDat.sortTitle ^= 1;
					break;
				case 2:
					ConfigNodeDat.sortColumn = 2;
					ConfigNodeDat.sortAuthor ^= 1;
					break;
				case 3:
					ConfigNodeDat.sortColumn = 3;
					ConfigNodeDat.sortTime ^= 1;
					break;
				// Position 4 can hold any optional column; e.g. with the site and total columns
				// hidden, Columns[4] is 最大視聴者数 and the sort field becomes 6.
				case 4:
					//配信サイトの場合
					if(ProgramView.Columns[4].Text == "配信サイト") {
						ConfigNodeDat.sortColumn = 4;
						ConfigNodeDat.sortSite ^= 1;
					}
					//累計視聴者数の場合
					if(ProgramView.Columns[4].Text == "累計視聴者数") {
						ConfigNodeDat.sortColumn = 5;
						ConfigNodeDat.sortTUser ^= 1;
					}
					//最大視聴者数の場合
					if(ProgramView.Columns[4].Text == "最大視聴者数") {
						ConfigNodeDat.sortColumn = 6;
						ConfigNodeDat.sortMUser ^= 1;
					}
					//視聴者数の場合
					if(ProgramView.Columns[4].Text == "視聴者数") {
						ConfigNodeDat.sortColumn = 7;
						ConfigNodeDat.sortUser ^= 1;
					}
					//コメント数の場合
					if(ProgramView.Columns[4].Text == "コメント数") {
						ConfigNodeDat.sortColumn = 8;
						ConfigNodeDat.sortCom ^= 1;
					}
					//タグ情報の場合
					if(ProgramView.Columns[4].Text == "タグ情報") {
						ConfigNodeDat.sortColumn = 9;
						ConfigNodeDat.sortTag ^= 1;
					}
					break;
				// The site column can only be the first optional column, so from position 5 onward
				// only the later fields are checked.
				case 5:
					//累計視聴者数の場合
					if(ProgramView.Columns[5].Text == "累計視聴者数") {
						ConfigNodeDat.sortColumn = 5;
						ConfigNodeDat.sortTUser ^= 1;
					}
					//最大視聴者数の場合
					if(ProgramView.Columns[5].Text == "最大視聴者数") {
						ConfigNodeDat.sortColumn = 6;
						ConfigNodeDat.sortMUser ^= 1;
					}
					//視聴者数の場合
					if(ProgramView.Columns[5].Text == "視聴者数") {
						ConfigNodeDat.sortColumn = 7;
						ConfigNodeDat.sortUser ^= 1;
					}
					//コメント数の場合
					if(ProgramView.Columns[5].Text == "コメント数") {
						ConfigNodeDat.sortColumn = 8;
						ConfigNodeDat.sortCom ^= 1;
					}
					//タグ情報の場合
					if(ProgramView.Columns[5].Text == "タグ情報") {
						ConfigNodeDat.sortColumn = 9;
						ConfigNodeDat.sortTag ^= 1;
					}
					break;
				case 6:
					//最大視聴者数の場合
					if(ProgramView.Columns[6].Text == "最大視聴者数") {
						ConfigNodeDat.sortColumn = 6;
						ConfigNodeDat.sortMUser ^= 1;
					}
					//視聴者数の場合
					if(ProgramView.Columns[6].Text == "視聴者数") {
						ConfigNodeDat.sortColumn = 7;
						ConfigNodeDat.sortUser ^= 1;
					}
					//コメント数の場合
					if(ProgramView.Columns[6].Text == "コメント数") {
						ConfigNodeDat.sortColumn = 8;
						ConfigNodeDat.sortCom ^= 1;
					}
					//タグ情報の場合
					if(ProgramView.Columns[6].Text == "タグ情報") {
						ConfigNodeDat.sortColumn = 9;
						ConfigNodeDat.sortTag ^= 1;
					}
					break;
				case 7:
					//視聴者数の場合
					if(ProgramView.Columns[7].Text == "視聴者数") {
						ConfigNodeDat.sortColumn = 7;
						ConfigNodeDat.sortUser ^= 1;
					}
					//コメント数の場合
					if(ProgramView.Columns[7].Text == "コメント数") {
						ConfigNodeDat.sortColumn = 8;
						ConfigNodeDat.sortCom ^= 1;
					}
					//タグ情報の場合
					if(ProgramView.Columns[7].Text == "タグ情報") {
						ConfigNodeDat.sortColumn = 9;
						ConfigNodeDat.sortTag ^= 1;
					}
					break;
				case 8:
					//コメント情報の場合
					if(ProgramView.Columns[8].Text == "コメント数") {
						ConfigNodeDat.sortColumn = 8;
						ConfigNodeDat.sortCom ^= 1;
					}
					//タグの場合
					if(ProgramView.Columns[8].Text == "タグ情報") {
						ConfigNodeDat.sortColumn = 9;
						ConfigNodeDat.sortTag ^= 1;
					}
					break;
				// Position 9 exists only when all six optional columns are shown, and the tag
				// column is always last.
				case 9:
					ConfigNodeDat.sortColumn = 9;
					ConfigNodeDat.sortTag ^= 1;
					break;
			}
			// Redraws with the new sort settings, passing null for the event arguments.
			ProgramList_VisibleChanged(sender, null);
		}

		/// <summary>
		/// お知らせバルーンがクリックされた場合のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BaloonClick(object sender, EventArgs e) {
			Debug.WriteLine("お知らせアイコンをクリック");
			Debug.WriteLine("配信URL: " + liveUrl);
			logger.WriteLine(" [Info]: お知らせアイコンをクリック");
			logger.WriteLine(" [Info]: 配信URL " + liveUrl);
			try {
				// This replaces the host in the stored liveUrl field itself, not only in the copy
				// that is opened.
				if(ConfigNodeDat.hServer == true) {
					liveUrl = liveUrl.Replace("http://livetube.cc", "http://h.livetube.cc");
				}
				string openUrl = ToWebUrl(liveUrl);
				if(openUrl == null) {
					logger.WriteLine(" [Warn]: 配信URLが不正です");
				} else if(ConfigNodeDat.BrowserPath != "" && ConfigNodeDat.BrowserPath != null) {
					Process.Start(ConfigNodeDat.BrowserPath, openUrl);
				} else {
					Process.Start(openUrl);
				}
			} catch(FileNotFoundException except) {
				logger.WriteLine(" [Warn]: ブラウザパスの指定誤りです");
				logger.WriteLine(" [Warn]: ブラウザパス " + except.FileName);
			} catch(Win32Exception except) {
				Debug.WriteLine(except.Message);
			}
			// Cleared whether the open worked or failed, so the next notification can be shown.
			WaitFlg = false;
		}

		/// <summary>
		/// お知らせバルーンが閉じられた場合のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void BaloonCancel(object sender, EventArgs e) {
			Debug.WriteLine("お知らせアイコンをキャンセル");
			Debug.WriteLine("配信URL: " + liveUrl);
			logger.WriteLine(" [Info]: お知らせアイコンをキャンセル");
			logger.WriteLine(" [Info]: 配信URL " + liveUrl);
			// Dismissing the balloon without clicking it also clears the flag.
			WaitFlg = false;
		}

		/// <summary>
		/// 通知対象サイトでLivetubeを切り替えた場合のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuSiteLivetube_Checked(object sender, EventArgs e) {
			Debug.WriteLine("通知サイトLivetubeをクリック");
			// The menu check mark toggles itself through CheckOnClick, while the config flag is
			// flipped from its own value. Turning a site on fetches its feed immediately on the UI
			// thread, and every toggle then runs the full refresh.
			if(ConfigNodeDat.EnableLivetube == true) {
				Debug.WriteLine("Livetube 無効");
				ConfigNodeDat.EnableLivetube = false;
			} else {
				Debug.WriteLine("Livetube 有効");
				ConfigNodeDat.EnableLivetube = true;
				if(ConfigNodeDat.LivetubeJson == true) {
					livetubeJsonFeed.getProgramList(ConfigNodeDat.JsonLivetubeURL, JsonLivetubePath, ConfigNodeDat.TimeoutTime);
				} else {
					livetubeAtomFeed.getProgramList(ConfigNodeDat.AtomLivetubeURL, AtomLivetubePath, ConfigNodeDat.TimeoutTime);
				}
			}
			ButtonUpdate_Click(sender, e);
		}

		/// <summary>
		/// 通知対象サイトでCaveTubeを切り替えた場合のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuSiteCaveTube_Checked(object sender, EventArgs e) {
			Debug.WriteLine("通知サイトCaveTubeをクリック");
			// Same toggle-then-refresh pattern as the Livetube handler, for CaveTube.
			if(ConfigNodeDat.EnableCaveTube == true) {
				Debug.WriteLine("CaveTube 無効");
				ConfigNodeDat.EnableCaveTube = false;
			} else {
				Debug.WriteLine("CaveTube 有効");
				ConfigNodeDat.EnableCaveTube = true;
				caveTubeAtomFeed.getProgramList(ConfigNodeDat.AtomCaveTubeURL, AtomCaveTubePath, ConfigNodeDat.TimeoutTime);
			}
			ButtonUpdate_Click(sender, e);
		}

		/// <summary>
		/// 通知対象サイトでひまわりストリームを切り替えた場合のイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MenuSiteHimawari_Checked(object sender, EventArgs e) {
			Debug.WriteLine("通知サイトひまわりストリームをクリック");
			// Same toggle-then-refresh pattern as the Livetube handler, for Himawari.
			if(ConfigNodeDat.EnableHimawari == true) {
				Debug.WriteLine("ひまわりストリーム 無効");
				ConfigNodeDat.EnableHimawari = false;
			} else {
				Debug.WriteLine("ひまわりストリーム 有効");
				ConfigNodeDat.EnableHimawari = true;
				himawariRssFeed.getProgramList(ConfigNodeDat.RssHimawariURL, RssHimawariPath, ConfigNodeDat.TimeoutTime);
			}
			ButtonUpdate_Click(sender, e);
		}

		/// <summary>
		/// ステータスバーのクリックイベント
		/// 右クリックで配信を開き、それ以外は通知対象の配信へ順に移動する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void statusStrip_Click(object sender, MouseEventArgs e) {
			if(e.Button == MouseButtons.Right) {
				Debug.WriteLine("ステータスバーの右クリック");
				ButtonOpen_Click(sender, new EventArgs());
			} else {
				// Left-click cycles through the rows whose notifyFlg is set. For example, with
				// notify rows at 3, 7 and 12, successive clicks jump to 3, 7, 12 and then back to
				// 3 once shortCutIndex reaches the count.
				int notifyCount = 0;
				for(int index = 0; index < ViewProgram.Count; index += 1) {
					if(ViewProgram[index].notifyFlg == true) {
						notifyCount += 1;
					}
				}
				if(shortCutIndex >= notifyCount) {
					shortCutIndex = 0;
				}
				// With no notify rows, jumpIndex stays 0, so the first row is selected if the list
				// has any rows.
				int jumpIndex = 0;
				int notifyIndex = 0;
				for(int index = 0; index < ViewProgram.Count; index += 1) {
					if(ViewProgram[index].notifyFlg == true) {
						if(shortCutIndex == notifyIndex) {
							jumpIndex = index;
							break;
						}
						notifyIndex += 1;
					}
				}
				// Guards against ViewProgram holding more entries than the ListView currently
				// shows, including an empty view.
				if(jumpIndex >= ProgramView.Items.Count) {
					return;
				}
				ListViewItem jumpItem = ProgramView.Items[jumpIndex];
				ProgramView.TopItem = jumpItem;
				jumpItem.Selected = true;
				shortCutIndex += 1;
			}
		}

		/// <summary>
		/// タイマーメソッド
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void NetworkTimer_Tick(object sender, EventArgs e) {
			// A run that is still busy is asked to stop repeatedly: each pass sleeps 3 s on the UI
			// thread, sends the cancel request and pumps messages, until the worker reports it is
			// no longer busy. Only then is a new run started.
			Debug.WriteLine("タイマー動作中: " + DateTime.Now);
			//通信スレッドの強制終了機構
			if(NetworkThread.IsBusy == true) {
				do {
					WaitFlg = false;
					Thread.Sleep(3000);
					logger.WriteLine(" [Warn]: 動作中スレッドにキャンセル要求を出します");
					// CancelAsync only sets CancellationPending, so the run ends only when the
					// worker's own code checks it.
					NetworkThread.CancelAsync();
					System.Windows.Forms.Application.DoEvents();
				} while(NetworkThread.IsBusy == true);
			}
			NetworkThread.RunWorkerAsync();
			// With UpdateSync on, the tick waits for the run and then redraws; otherwise it
			// returns at once while the worker continues.
			if(ConfigNodeDat.UpdateSync == true) {
				while(NetworkThread.IsBusy == true) {
					System.Windows.Forms.Application.DoEvents();
					System.Threading.Thread.Sleep(200);
					Debug.WriteLine("番組表取得スレッド終了待ち(タイマー)");
				}
				ProgramList_VisibleChanged(sender, e);
			}
		}

		/// <summary>
		/// ネットワークスレッド
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DownThreadLivetube_DoWork(object sender, DoWorkEventArgs e) {
			bool bLivetube;

			Debug.WriteLine("Livetube ダウンロードスレッド開始: " + DateTime.Now);

			// When Livetube is disabled, livetubeProgram is left holding its previous list.
			bLivetube = ConfigNodeDat.EnableLivetube;
			if(bLivetube == true && ConfigNodeDat.LivetubeJson == false) {
				livetubeProgram = livetubeAtomFeed.getProgramList(ConfigNodeDat.AtomLivetubeURL, AtomLivetubePath, ConfigNodeDat.TimeoutTime);
			} else if(bLivetube == true && ConfigNodeDat.LivetubeJson == true) { // .NET 4.0だけど System.Runtime.Serialization.dll を参照設定して解決した
				livetubeProgram = livetubeJsonFeed.getProgramList(ConfigNodeDat.JsonLivetubeURL, JsonLivetubePath, ConfigNodeDat.TimeoutTime);
			}
			Debug.WriteLine("Livetube ダウンロードスレッド停止: " + DateTime.Now);
		}

		/// <summary>
		/// ネットワークスレッド
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DownThreadCaveTube_DoWork(object sender, DoWorkEventArgs e) {
			Debug.WriteLine("CaveTube ダウンロードスレッド開始: " + DateTime.Now);

			// When the site is disabled, the field keeps whatever list it already had.
			if(ConfigNodeDat.EnableCaveTube == true) {
				caveTubeProgram = caveTubeAtomFeed.getProgramList(ConfigNodeDat.AtomCaveTubeURL, AtomCaveTubePath, ConfigNodeDat.TimeoutTime);
			}
			Debug.WriteLine("CaveTube ダウンロードスレッド停止: " + DateTime.Now);
		}

		/// <summary>
		/// ネットワークスレッド
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DownThreadHimawari_DoWork(object sender, DoWorkEventArgs e) {
			Debug.WriteLine("ひまわりストリーム ダウンロードスレッド開始: " + DateTime.Now);

			// When the site is disabled, the field keeps whatever list it already had.
			if(ConfigNodeDat.EnableHimawari == true) {
				himawariProgram = himawariRssFeed.getProgramList(ConfigNodeDat.RssHimawariURL, RssHimawariPath, ConfigNodeDat.TimeoutTime);
			}
			Debug.WriteLine("ひまわりストリーム ダウンロードスレッド停止: " + DateTime.Now);
		}

		/// <summary>
		/// 配信表を更新するメソッド
		/// </summary>
		private int UpdateProgramList() {
			int retIndex = 0;       // 配信数
			int blackIndex;         // ブラックリストのインデックス
			int programCount;
			int caveTubeIndex;
			int index;

			// WaitOne(0) returns at once, so the lock is polled every 500 ms. Because a Mutex is
			// owned by a thread, the ReleaseMutex at the end has to run on this same thread.
			if(listmutex.WaitOne(0, false) == false) { // 番組表処理スレッドにロックを取られていた場合
				while(listmutex.WaitOne(0, false) == false) {
					Thread.Sleep(500);
				}
			}
			// Both lists are emptied, so Program is always rebuilt from scratch rather than
			// updated in place.
			tmpProgram.Clear();
			Program.Clear();

			programCount = 0;
			// Lists are appended in the order Livetube, CaveTube, Himawari, and only for enabled
			// sites; programCount ends up as the merged size, or 0 when no site is enabled.
			if(ConfigNodeDat.EnableLivetube == true) { // 有効な項目のみ保存の方法変更
				int livetubeIndex = 0;
				if(livetubeIndex < livetubeProgram.Count) { /* LivetubeとCaveTubeを統合する */
					do {
						tmpProgram.Add(livetubeProgram[livetubeIndex]);
						livetubeIndex += 1;
					} while(livetubeIndex < livetubeProgram.Count);
				}
				programCount = tmpProgram.Count;
			}
			if(ConfigNodeDat.EnableCaveTube == true) {
				caveTubeIndex = 0;
				if(caveTubeIndex < caveTubeProgram.Count) { /* LivetubeとCaveTubeを統合する */
					do {
						tmpProgram.Add(caveTubeProgram[caveTubeIndex]);
						caveTubeIndex += 1;
					} while(caveTubeIndex < caveTubeProgram.Count);
				}
				programCount = tmpProgram.Count;
			}
			if(ConfigNodeDat.EnableHimawari == true) {
				int himawariIndex = 0;
				if(himawariIndex < himawariProgram.Count) {
					do {
						tmpProgram.Add(himawariProgram[himawariIndex]);
						himawariIndex += 1;
					} while(himawariIndex < himawariProgram.Count);
				}
				programCount = tmpProgram.Count;
			}

			Debug.WriteLine("NG除外前配信数：" + programCount);

			for(index = 0; index < programCount; index += 1) {
				string tag;
				string summary;
				bool NgFlg = false;

				string title;
				string AuthorName;
				title = tmpProgram[index].title;
				AuthorName = tmpProgram[index].AuthorName;
				tag = tmpProgram[index].tag;
				summary = tmpProgram[index].summary;

				try {
					// With keywordCvt on, the title and tag are upper-cased, and so are the NG
					// keyword and tag below, which makes those two matches case-insensitive. If a
					// null field throws, the values assigned before the exception are kept.
					if(ConfigNodeDat.keywordCvt == true) {
						title = tmpProgram[index].title.ToUpper();
						tag = tmpProgram[index].tag.ToUpper();
					}
				} catch(NullReferenceException except) {
					Debug.WriteLine(except.Message);
					Debug.WriteLine("なんか変な例外:" + tmpProgram[index].title);
				}
				string wordStock;
				string tagStock;
				// A rule applies when its server equals the stream's server or is "全部". Its
				// author, keyword and tag conditions must all hold to hide the stream, and an
				// empty condition always holds; e.g. a "全部" rule with only keyword 雑談 hides every
				// title containing 雑談.
				for(blackIndex = 0; blackIndex < NgWordNodeList.Count; blackIndex += 1) {
					if(NgWordNodeList[blackIndex].serverNg == tmpProgram[index].server ||
					   NgWordNodeList[blackIndex].serverNg == "全部") {
						bool NgFlgPasser = false;
						bool NgFlgPasser2 = false;
						bool NgFlgPasser3 = false;
						if(NgWordNodeList[blackIndex].NgAuthorName == "") {
							NgFlgPasser = true;
						}
						if(NgWordNodeList[blackIndex].NgKeyword == "") {
							NgFlgPasser2 = true;
						}
						if(NgWordNodeList[blackIndex].NgTag == "") {
							NgFlgPasser3 = true;
						}
						wordStock = NgWordNodeList[blackIndex].NgKeyword;
						tagStock = NgWordNodeList[blackIndex].NgTag;
						if(ConfigNodeDat.keywordCvt == true) {
							wordStock = wordStock.ToUpper();
							tagStock = tagStock.ToUpper();
						}
						// The author is compared as an exact string, and keywordCvt does not
						// upper-case it.
						if(string.Compare(AuthorName, NgWordNodeList[blackIndex].NgAuthorName) == 0) {
							NgFlgPasser = true;
						}
						if(title.Contains(wordStock) == true) {
							NgFlgPasser2 = true;
						}
						if(tag.Contains(tagStock) == true) {
							NgFlgPasser3 = true;
						}
						if(NgFlgPasser == true && NgFlgPasser2 == true && NgFlgPasser3 == true) {
							NgFlg = true;
							break;
						}
					}
				}
				// With DontShowNiconico on, streams whose summary mentions niconico are dropped
				// whether or not an NG rule matched.
				if(ConfigNodeDat.DontShowNiconico == true) {
					if(summary.Contains("nicovideo.jp") || summary.Contains("ニコニコ") || summary.Contains("ニコ生")) {
						continue;
					}
				}
				if(NgFlg == false) {
					Program.Add(new ProgramNode()); // 先に要素を足しておかないと、Program[index] に代入できない
					Program[retIndex] = tmpProgram[index]; // NG単語に引っかからなかった配信を、表示したい方のリストに登録
					// HtmlDecode の Htmlツールキットでなく、.NET 標準の HtmlDecode に置き換える
					Program[retIndex].title = HttpUtility.HtmlDecode(Program[retIndex].title);
					// Numbers are 1-based positions among the kept streams, so they stay
					// continuous after filtering; e.g. if the 2nd merged stream is NG, the 3rd
					// becomes "2".
					Program[retIndex].number = Convert.ToString(retIndex + 1);
					retIndex += 1;
				}
			}

			// Released only after Program is complete; the return value is the number of streams
			// kept.
			listmutex.ReleaseMutex();
			return retIndex;
		}

		//http/httpsの絶対URLであればエスケープ済みの文字列を返し、それ以外はnullを返す
		private static string ToWebUrl(string url) {
			Uri uri;
			if(url != null && Uri.TryCreate(url, UriKind.Absolute, out uri) &&
			   (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)) {
				// AbsoluteUri returns the escaped form, e.g. a space in the path becomes %20; a
				// file: or relative URL returns null instead.
				return uri.AbsoluteUri;
			}
			return null;
		}

		//配信リストで指定されたカラムがあるかを確認する
		private bool FindProgramColumn(string findStr) {
			int max = ProgramView.Columns.Count;
			// Starts at index 4 because columns 0 to 3 are always present; only the optional
			// columns are searched.
			for(int index = 4; index < max; index += 1) {
				if(ProgramView.Columns[index].Text == findStr) {
					return true;
				} else {
					Debug.WriteLine(ProgramView.Columns[index].Text);
				}
			}
			return false;
		}

		public int[] GetProgramViewWidth() {
			// Returns ten widths in a fixed slot order no matter which columns are shown. Visible
			// optional columns are read left to right by advancing StockNo, and hidden ones keep
			// their saved width from ProgramListWidth. For example, with the site column hidden
			// and the total column shown, slot 4 comes from the config and slot 5 from Columns[4].
			int[] ArrayStock = new int[10];

			ArrayStock[0] = ProgramView.Columns[0].Width;
			ArrayStock[1] = ProgramView.Columns[1].Width;
			ArrayStock[2] = ProgramView.Columns[2].Width;
			ArrayStock[3] = ProgramView.Columns[3].Width;
			int StockNo = 4;

			if(ConfigNodeDat.ViewProgramSite == true && FindProgramColumn("配信サイト") == true) {
				ArrayStock[4] = ProgramView.Columns[4].Width;
				StockNo = 5;
			} else {
				ArrayStock[4] = ConfigNodeDat.ProgramListWidth[4];
			}
			if(ConfigNodeDat.ViewTotalUserNum == true && FindProgramColumn("累計視聴者数") == true) {
				ArrayStock[5] = ProgramView.Columns[StockNo].Width;
				StockNo++;
			} else {
				ArrayStock[5] = ConfigNodeDat.ProgramListWidth[5];
			}
			if(ConfigNodeDat.ViewMaxUserNum == true && FindProgramColumn("最大視聴者数") == true) {
				ArrayStock[6] = ProgramView.Columns[StockNo].Width;
				StockNo++;
			} else {
				ArrayStock[6] = ConfigNodeDat.ProgramListWidth[6];
			}
			if(ConfigNodeDat.ViewUserNum == true && FindProgramColumn("視聴者数") == true) {
				ArrayStock[7] = ProgramView.Columns[StockNo].Width;
				StockNo++;
			} else {
				ArrayStock[7] = ConfigNodeDat.ProgramListWidth[7];
			}
			if(ConfigNodeDat.ViewCommentNum == true && FindProgramColumn("コメント数") == true) {
				ArrayStock[8] = ProgramView.Columns[StockNo].Width;
				StockNo++;
			} else {
				ArrayStock[8] = ConfigNodeDat.ProgramListWidth[8];
			}
			if(ConfigNodeDat.ViewTag == true && FindProgramColumn("タグ情報") == true) {
				ArrayStock[9] = ProgramView.Columns[StockNo].Width;
			} else {
				ArrayStock[9] = ConfigNodeDat.ProgramListWidth[9];
			}
			return ArrayStock;
		}

		/// <summary>
		/// 使用中のリソースを解放する
		/// </summary>
		/// <param name="disposing"></param>
		[HandleProcessCorruptedStateExceptions]
		protected override void Dispose(bool disposing) {
			// components owns the timer, tray icon and context menus created with it, so disposing
			// it releases them; base.Dispose still runs in the finally block if that throws.
			if(disposing) {
				try {
					if(components != null) {
						components.Dispose();
					}
				} finally {
					base.Dispose(disposing);
				}
			} else {
				base.Dispose(disposing);
			}
		}
	}
}
