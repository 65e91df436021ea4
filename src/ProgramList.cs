/*
 * Runs the tray program. InitializeProgramList reads Config.xml, NotifyList.xml and NgList.xml,
 * lays out the list from the settings, starts the timer and runs the first fetch, pumping messages
 * until that fetch has built the list. NetworkThread_DoWork runs on a background worker: it starts
 * the three site downloads, waits for them, rebuilds Program through UpdateProgramList, then
 * checks a copy against each notify entry and raises one balloon per newly live program, blocking
 * until that balloon closes. ProgramList_VisibleChanged copies Program into ViewProgram, marks
 * notified rows, sorts by the configured column and refills the ListView. Program is shared across
 * threads under listmutex, while ViewProgram and the redraw are under viewmutex.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Media;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace LivetubeBalloon {
	/// <summary>
	/// 番組表画面クラス(起動、番組表取得、番組表描画)
	/// </summary>
	public partial class ProgramList {
		// 最後に番組表を取得した日時
		string lastUpdateTime = "";

		/// <summary>
		/// アプリケーションのエントリポイント
		/// </summary>
		[STAThread]
		static void Main() {
			Application.EnableVisualStyles();
			ProgramList programList = new ProgramList();
			programList.InitializeProgramList();
			Application.Run(programList);
		}

		/// <summary>
		/// 設定ファイルを読み込み、番組表を初期設定する
		/// </summary>
		private void InitializeProgramList() {
			logger = new Logger(Path.Combine(Application.StartupPath, "LivetubeBalloon.log"));
			Debug.WriteLine("初期設定開始");
			logger.WriteLine(" [Info]: 初期設定開始");
			// Config.xml must be loaded before the two lists, because both take ConfigNodeDat.
			ConfigNodeDat = ReadConfigXml<ConfigNode>("Config.xml");
			Notifylist = new NotifyList(ConfigNodeDat, ReadConfigXml<NotifyNode[]>("NotifyList.xml"), logger);
			NgWordlist = new NgWordList(ConfigNodeDat, ReadConfigXml<NgWordNode[]>("NgList.xml"), logger);
			NotifyNodeList = Notifylist.GetNotifyNodeList();
			NgWordNodeList = NgWordlist.GetNgWordNodeList();
			AuthorListAdder = new AuthorAdder(Notifylist.GetNotifyView(), NgWordlist.GetNgView());
			livetubeAtomFeed = new LivetubeAtomFeed(logger);
			livetubeJsonFeed = new LivetubeJsonFeed(logger);
			caveTubeAtomFeed = new CaveTubeAtomFeed(logger);
			himawariRssFeed = new HimawariRssFeed(logger);
			tmpProgram = new List<ProgramNode>();
			Program = new List<ProgramNode>();
			ViewProgram = new List<ProgramNode>();
			livetubeProgram = new List<ProgramNode>();
			caveTubeProgram = new List<ProgramNode>();
			himawariProgram = new List<ProgramNode>();
			// Neither mutex is owned at creation. listmutex guards Program between the fetch
			// thread and the UI, and viewmutex guards ViewProgram and the redraw of ProgramView.
			viewmutex = new Mutex(false);
			listmutex = new Mutex(false);

			// 番組表の位置と大きさ、カラム幅、追加カラム
			this.Location = ConfigNodeDat.ProgramPos;
			this.Size = ConfigNodeDat.ProgramListSize;
			for(int index = 0; index < 4; index += 1) {
				ProgramView.Columns[index].Width = ConfigNodeDat.ProgramListWidth[index];
			}
			ColumnHeader[] columns = { ProgramSite, ProgramTotalUserNum, ProgramMaxUserNum, ProgramUserNum, ProgramCommentNum, ProgramTag };
			bool[] viewColumns = { ConfigNodeDat.ViewProgramSite, ConfigNodeDat.ViewTotalUserNum, ConfigNodeDat.ViewMaxUserNum,
			                       ConfigNodeDat.ViewUserNum, ConfigNodeDat.ViewCommentNum, ConfigNodeDat.ViewTag };
			// Optional columns are appended in the fixed order of columns[], and each takes width
			// slot index + 4 whether or not the columns before it are shown. For example, with
			// only ViewMaxUserNum on, ProgramMaxUserNum gets ProgramListWidth[6] and becomes
			// column 4.
			for(int index = 0; index < columns.Length; index += 1) {
				if(viewColumns[index] == true) {
					columns[index].Width = ConfigNodeDat.ProgramListWidth[index + 4];
					ProgramView.Columns.Add(columns[index]);
				}
			}

			// 通知対象サイト
			MenuSiteLivetube.Checked = ConfigNodeDat.EnableLivetube;
			MenuSiteCaveTube.Checked = ConfigNodeDat.EnableCaveTube;
			MenuSiteHimawari.Checked = ConfigNodeDat.EnableHimawari;

			NetworkTimer.Interval = ConfigNodeDat.SleepTime;
			NetworkTimer.Start();
			// 初回の番組表取得(バルーンを出せるように先にウィンドウハンドルを作り、配信リストができるまで待つ)
			CreateHandle();
			NetworkThread.RunWorkerAsync();
			// lastUpdateTime is set right after the list is built and before the notify pass. This
			// loop therefore returns once the list exists, or once the worker stops (as on
			// cancellation), and any balloons are then served by Application.Run's loop.
			while(lastUpdateTime == "" && NetworkThread.IsBusy == true) {
				Application.DoEvents();
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// config フォルダの設定ファイルを読み込む
		/// </summary>
		/// <param name="fileName"></param>
		private static T ReadConfigXml<T>(string fileName) {
			using(FileStream fs = new FileStream(Path.Combine(Application.StartupPath, "config", fileName), FileMode.Open, FileAccess.Read)) {
				return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
			}
		}

		/// <summary>
		/// 番組表の位置、大きさ、カラム幅をコンフィグXMLに書き出す
		/// </summary>
		private void SaveProgramListConfig() {
			string configFileName = Path.Combine(Application.StartupPath, "config", "Config.xml");
			ConfigNodeDat.ProgramPos = this.Location;
			ConfigNodeDat.ProgramListSize = this.Size;
			ConfigNodeDat.ProgramListWidth = GetProgramViewWidth();
			// The settings are serialized to a .tmp file first, so if serialization throws, the
			// existing Config.xml has not yet been deleted.
			using(FileStream fs = new FileStream(configFileName + ".tmp", FileMode.Create, FileAccess.Write)) {
				new XmlSerializer(typeof(ConfigNode)).Serialize(fs, ConfigNodeDat);
			}
			File.Delete(configFileName);
			File.Move(configFileName + ".tmp", configFileName);
			Debug.WriteLine("コンフィグXML書き出し完了");
			logger.WriteLine(" [Info]: コンフィグXML書き出し完了");
		}

		/// <summary>
		/// 番組表取得スレッド
		/// 各サイトのダウンロードを待って配信リストを更新し、通知対象の配信をバルーンで知らせる
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void NetworkThread_DoWork(object sender, DoWorkEventArgs e) {
			Debug.WriteLine("番組表取得スレッド開始: " + DateTime.Now);
			BackgroundWorker[] downThreads = { DownThreadLivetube, DownThreadCaveTube, DownThreadHimawari };
			foreach(BackgroundWorker downThread in downThreads) {
				if(downThread.IsBusy == false) {
					downThread.RunWorkerAsync();
				}
			}
			// Polls every 100 ms. A cancel request returns with e.Cancel set and leaves Program
			// and lastUpdateTime as they were.
			while(Array.Exists(downThreads, downThread => downThread.IsBusy)) {
				if(NetworkThread.CancellationPending == true) {
					e.Cancel = true;
					return;
				}
				Thread.Sleep(100);
			}
			int programCount = UpdateProgramList();
			lastUpdateTime = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss");
			logger.WriteLine(" [Info]: 番組表取得完了 配信数 " + programCount);

			listmutex.WaitOne();
			List<ProgramNode> programs = new List<ProgramNode>(Program);
			listmutex.ReleaseMutex();
			// Balloons are suppressed only on the first completed pass, and only when
			// DisableFirstNotify is set. NowLiveIdList is still filled, so programs already live
			// at start never raise a balloon later unless they go off and come back.
			bool notifyOff = (FirstNotify == false && ConfigNodeDat.DisableFirstNotify == true);
			for(int index = 0; index < NotifyNodeList.Count; index += 1) {
				NotifyNode notifyNode = NotifyNodeList[index];
				List<string> nowLiveIdList = new List<string>();
				foreach(ProgramNode node in programs) {
					if(IsNotifyProgram(notifyNode, node) == false) {
						continue;
					}
					nowLiveIdList.Add(node.NowLiveId);
					// An entry raises balloons only for ids missing from its previous list: if it
					// held {A} and now A and B match, only B gets a balloon. A program that
					// matches two entries gets one balloon per entry.
					if(notifyOff == false && Array.IndexOf(notifyNode.NowLiveIdList, node.NowLiveId) < 0) {
						ShowBalloon(node);
					}
					if(NetworkThread.CancellationPending == true) {
						e.Cancel = true;
						return;
					}
				}
				// The entry's list becomes exactly the ids that match now, so an id that drops out
				// and returns counts as new again. A cancel before this line keeps the old list
				// for the entry being scanned.
				notifyNode.NowLiveIdList = nowLiveIdList.ToArray();
			}
			FirstNotify = true;
			Debug.WriteLine("番組表取得スレッド終了: " + DateTime.Now);
		}

		/// <summary>
		/// 配信が通知設定の1行に当てはまるかを調べる
		/// サイトが一致し、入力された配信者、キーワード、タグが全て当てはまれば通知対象
		/// </summary>
		/// <param name="notifyNode"></param>
		/// <param name="node"></param>
		private bool IsNotifyProgram(NotifyNode notifyNode, ProgramNode node) {
			// The entry's site must equal the program's, except for the value 全部, which matches
			// every site.
			if(notifyNode.server != node.server && notifyNode.server != "全部") {
				return false;
			}
			if(String.IsNullOrEmpty(notifyNode.author) && String.IsNullOrEmpty(notifyNode.keyword) && String.IsNullOrEmpty(notifyNode.tag)) {
				return false;
			}
			// keywordCvt only switches the keyword and tag checks to ignore case; the author check
			// below is always an exact ==.
			StringComparison compare = ConfigNodeDat.keywordCvt ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
			// Each filled field must hold: the author must equal the whole name, the keyword must
			// occur in the title, and the tag text must occur in the program's tag string; a null
			// title or tag counts as empty. Example: tag "RTA" matches "ゲーム RTA", while author
			// "speed" does not match "speedrunner".
			return (String.IsNullOrEmpty(notifyNode.author) || notifyNode.author == node.AuthorName) &&
			       (String.IsNullOrEmpty(notifyNode.keyword) || (node.title ?? "").IndexOf(notifyNode.keyword, compare) >= 0) &&
			       (String.IsNullOrEmpty(notifyNode.tag) || (node.tag ?? "").IndexOf(notifyNode.tag, compare) >= 0);
		}

		/// <summary>
		/// お知らせバルーンを出してお知らせ音を鳴らし、バルーンが閉じられるまで待つ
		/// </summary>
		/// <param name="node"></param>
		private void ShowBalloon(ProgramNode node) {
			Debug.WriteLine("お知らせバルーン表示: " + node.NowLiveId);
			logger.WriteLine(" [Info]: お知らせバルーン表示 " + node.AuthorName + " " + node.NowLiveId);
			liveUrl = node.NowLiveId;
			// The tray icon belongs to the UI thread, so the balloon is set up through Invoke.
			// Invoke returns only after the delegate runs, so WaitFlg is already true when the
			// wait loop starts.
			this.Invoke((MethodInvoker)delegate {
				TaskTrayIcon.BalloonTipTitle = node.AuthorName;
				TaskTrayIcon.BalloonTipText = node.title;
				TaskTrayIcon.ShowBalloonTip(ConfigNodeDat.PopupTime);
				WaitFlg = true;
			});
			PlayAlertSound();
			// Blocks the fetch worker until WaitFlg is cleared elsewhere or the worker is
			// cancelled. As a result, balloons appear one at a time and NetworkThread stays busy
			// meanwhile.
			while(WaitFlg == true && NetworkThread.CancellationPending == false) {
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// お知らせ音(16bit PCMのWAV)をボリューム設定に合わせて鳴らす
		/// </summary>
		private void PlayAlertSound() {
			if(String.IsNullOrEmpty(ConfigNodeDat.AlertFile)) {
				return;
			}
			string alertPath = Path.Combine(Application.StartupPath, ConfigNodeDat.AlertFile);
			if(File.Exists(alertPath) == false) {
				logger.WriteLine(" [Warn]: お知らせ音が見つかりません " + alertPath);
				return;
			}
			byte[] wave = File.ReadAllBytes(alertPath);
			// dataチャンクを探して、サンプルにボリュームを掛ける
			int position = 12;
			while(position + 8 <= wave.Length && Encoding.ASCII.GetString(wave, position, 4) != "data") {
				position += 8 + BitConverter.ToInt32(wave, position + 4);
			}
			// When no data chunk is found, dataEnd is 0, so the scaling loop does not run and the
			// file plays at its own volume.
			int dataEnd = (position + 8 <= wave.Length) ? position + 8 + BitConverter.ToInt32(wave, position + 4) : 0;
			for(int index = position + 8; index + 1 < wave.Length && index + 1 < dataEnd; index += 2) {
				// Multiplying before dividing keeps small samples: 1000 at volume 50 gives 500,
				// and 3 at volume 50 gives 1 instead of 0.
				int sample = BitConverter.ToInt16(wave, index) * ConfigNodeDat.SoundVolume / 100;
				wave[index] = (byte)sample;
				wave[index + 1] = (byte)(sample >> 8);
			}
			try {
				new SoundPlayer(new MemoryStream(wave)).Play();
			} catch(InvalidOperationException except) {
				logger.WriteLine(" [Warn]: お知らせ音を再生できません " + except.Message);
			}
		}

		/// <summary>
		/// 番組表の表示切替時のイベント
		/// 表示中であれば配信リストを並べ替えて番組表に反映する
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void ProgramList_VisibleChanged(object sender, EventArgs e) {
			if(this.Visible == false) {
				return;
			}
			Debug.WriteLine("番組表描画");
			// viewmutex is taken before listmutex, and listmutex is held only for the copy, so the
			// fetch thread waits no longer than that.
			viewmutex.WaitOne();
			listmutex.WaitOne();
			ViewProgram.Clear();
			ViewProgram.AddRange(Program);
			listmutex.ReleaseMutex();
			foreach(ProgramNode node in ViewProgram) {
				node.notifyFlg = NotifyNodeList.Exists(notifyNode => IsNotifyProgram(notifyNode, node));
			}
			IComparer<ProgramNode>[,] comparers = {
				{ new CompareNumberAs(), new CompareNumberDe() }, { new CompareTitleAs(), new CompareTitleDe() },
				{ new CompareAuthorAs(), new CompareAuthorDe() }, { new CompareTimeAs(), new CompareTimeDe() },
				{ new CompareSiteAs(), new CompareSiteDe() }, { new CompareTUserAs(), new CompareTUserDe() },
				{ new CompareMUserAs(), new CompareMUserDe() }, { new CompareUserAs(), new CompareUserDe() },
				{ new CompareComAs(), new CompareComDe() }, { new CompareTagAs(), new CompareTagDe() } };
			int[] sortOrder = { ConfigNodeDat.sortNumber, ConfigNodeDat.sortTitle, ConfigNodeDat.sortAuthor, ConfigNodeDat.sortTime,
			                    ConfigNodeDat.sortSite, ConfigNodeDat.sortTUser, ConfigNodeDat.sortMUser, ConfigNodeDat.sortUser,
			                    ConfigNodeDat.sortCom, ConfigNodeDat.sortTag };
			// sortColumn indexes the table above by logical column (number, title, author, time,
			// site, total, max and current viewers, comments, tag), not by ListView position. The
			// order value then picks As for 0 and De for 1, so sortColumn 5 with sortTUser 1 uses
			// CompareTUserDe.
			ViewProgram.Sort(comparers[ConfigNodeDat.sortColumn, sortOrder[ConfigNodeDat.sortColumn]]);

			ProgramView.BeginUpdate();
			ProgramView.Items.Clear();
			foreach(ProgramNode node in ViewProgram) {
				ListViewItem item = new ListViewItem(new string[] { node.number, node.title, node.AuthorName, node.updateTime });
				// Cells after the fixed four are matched to headers by text, so they follow the
				// order in which the optional columns were added; a header that matches no case
				// gets no cell.
				for(int column = 4; column < ProgramView.Columns.Count; column += 1) {
					switch(ProgramView.Columns[column].Text) {
						case "配信サイト":
							item.SubItems.Add(node.server);
							break;
						case "累計視聴者数":
							item.SubItems.Add(node.TotalUserNum);
							break;
						case "最大視聴者数":
							item.SubItems.Add(node.MaxUserNum);
							break;
						case "視聴者数":
							item.SubItems.Add(node.UserNum);
							break;
						case "コメント数":
							item.SubItems.Add(node.CommentNum);
							break;
						case "タグ情報":
							item.SubItems.Add(node.tag);
							break;
					}
				}
				if(node.notifyFlg == true) {
					item.BackColor = Color.LightPink;
				}
				ProgramView.Items.Add(item);
			}
			ProgramView.EndUpdate();
			viewmutex.ReleaseMutex();
			toolStatusText.Text = "更新日時：" + lastUpdateTime;
		}
	}
}
