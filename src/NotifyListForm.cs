/*
 * Edits the notification list in a grid and saves it to config/NotifyList.xml under the startup
 * folder. The constructor copies a NotifyNode array into grid rows. The grid's row and cell
 * handlers keep NotifyNodeList aligned row for row with the grid, and callers read it through
 * GetNotifyNodeList. Saving normalizes and prunes the rows, rebuilds NotifyNodeDat from them and
 * serializes it through a temporary file. A user close only hides the form.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace LivetubeBalloon{
            public class NotifyList: Form
        	{
        		readonly Logger logger;
        		ConfigNode ConfigNodeDat;
        		/// <summary>
        		/// Path of the saved XML; a save first writes this path plus ".tmp".
        		/// </summary>
        		readonly string NotifyListFileName;
        		readonly XmlSerializer serializer;
        		/// <summary>
        		/// The array that gets serialized; each save resizes it and refills it from the
        		/// grid.
        		/// </summary>
        		NotifyNode [] NotifyNodeDat;
        		/// <summary>
        		/// Entry n mirrors grid row n; the RowsAdded, RowsRemoved and CellValueChanged
        		/// handlers keep it that way.
        		/// </summary>
        		List<NotifyNode> NotifyNodeList;
        		FileStream fs;
        		private DataGridView NotifyListView;
        		private DataGridViewComboBoxColumn site;
        		private DataGridViewTextBoxColumn Author;
        		private DataGridViewTextBoxColumn NickName;
        		private DataGridViewTextBoxColumn keyword;
        		private DataGridViewTextBoxColumn tag;
        		private Button ButtonOK;
        		private Button ButtonCancel;
        		private Button ButtonSave;
        		private GroupBox NotifyManage;
        		private System.ComponentModel.IContainer components;
        		
        		/// <summary>
        		/// Restores position and height from Config and fills one row per array entry; an
        		/// empty author, nickname, keyword or tag leaves its cell null.
        		/// </summary>
        		public NotifyList(ConfigNode Config,NotifyNode[] NotifyNodedat,Logger log)
        		{
        			InitializeComponent();
        			
        			ConfigNodeDat=Config;
        			NotifyNodeDat=NotifyNodedat;
        			logger=log;
        			this.Location=Config.NotifyListPos;
        			this.Height=ConfigNodeDat.NotifyListHeight;
        			
        			NotifyListFileName=Path.Combine(Application.StartupPath,"config","NotifyList.xml");
        			
        			NotifyNodeList=new List<NotifyNode>();
        			
        			// 通知リストウィンドウの初期化
        			for(int i=0;i<NotifyNodedat.Length;i++){
        				// Adding a row raises RowsAdded, which appends a default entry to
        				// NotifyNodeList, so that list has to exist before this loop.
        				NotifyListView.Rows.Add();
        				NotifyListView[0,i].Value=NotifyNodedat[i].server;
        				if(!String.IsNullOrEmpty(NotifyNodedat[i].author))NotifyListView[1,i].Value=NotifyNodedat[i].author;
        				if(!String.IsNullOrEmpty(NotifyNodedat[i].nickName))NotifyListView[2,i].Value=NotifyNodedat[i].nickName;
        				if(!String.IsNullOrEmpty(NotifyNodedat[i].keyword))NotifyListView[3,i].Value=NotifyNodedat[i].keyword;
        				if(!String.IsNullOrEmpty(NotifyNodedat[i].tag))NotifyListView[4,i].Value=NotifyNodedat[i].tag;
        			}
        		}
        		
        		public NotifyList()
        		{
        			InitializeComponent();
        		}
        		void InitializeComponent()
        		{
        			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NotifyList));
        			this.NotifyListView = new System.Windows.Forms.DataGridView();
        			this.site = new System.Windows.Forms.DataGridViewComboBoxColumn();
        			this.Author = new System.Windows.Forms.DataGridViewTextBoxColumn();
        			this.NickName = new System.Windows.Forms.DataGridViewTextBoxColumn();
        			this.keyword = new System.Windows.Forms.DataGridViewTextBoxColumn();
        			this.tag = new System.Windows.Forms.DataGridViewTextBoxColumn();
        			this.ButtonOK = new System.Windows.Forms.Button();
        			this.ButtonCancel = new System.Windows.Forms.Button();
        			this.ButtonSave = new System.Windows.Forms.Button();
        			this.NotifyManage = new System.Windows.Forms.GroupBox();
        			((System.ComponentModel.ISupportInitialize)(this.NotifyListView)).BeginInit();
        			this.SuspendLayout();
        			// 
        			// NotifyListView
        			// 
        			this.NotifyListView.AlternatingRowsDefaultCellStyle.BackColor = System.Drawing.Color.AliceBlue;
        			this.NotifyListView.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
        									| System.Windows.Forms.AnchorStyles.Left)));
        			this.NotifyListView.BackgroundColor = System.Drawing.Color.SeaShell;
        			this.NotifyListView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
        			this.NotifyListView.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
        									this.site,
        									this.Author,
        									this.NickName,
        									this.keyword,
        									this.tag});
        			this.NotifyListView.Location = new System.Drawing.Point(12, 21);
        			this.NotifyListView.Name = "NotifyListView";
        			this.NotifyListView.RowTemplate.Height = 21;
        			this.NotifyListView.Size = new System.Drawing.Size(566, 299);
        			this.NotifyListView.TabIndex = 0;
        			this.NotifyListView.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.NotifyListView_CellValueChanged);
        			this.NotifyListView.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.NotifyListView_RowsAdded);
        			this.NotifyListView.RowsRemoved += new System.Windows.Forms.DataGridViewRowsRemovedEventHandler(this.NotifyListView_RowsRemoved);
        			// 
        			// site
        			// 
        			this.site.HeaderText = "サイト";
        			this.site.Items.AddRange(new object[] {
        									"Livetube",
        									"CaveTube",
        									"ひまわりストリーム",
        									"全部"});
        			this.site.Name = "site";
        			this.site.Resizable = System.Windows.Forms.DataGridViewTriState.True;
        			// 
        			// Author
        			// 
        			this.Author.HeaderText = "配信者";
        			this.Author.Name = "Author";
        			this.Author.Resizable = System.Windows.Forms.DataGridViewTriState.True;
        			this.Author.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
        			// 
        			// NickName
        			// 
        			this.NickName.HeaderText = "ニックネーム";
        			this.NickName.Name = "NickName";
        			// 
        			// keyword
        			// 
        			this.keyword.HeaderText = "キーワード";
        			this.keyword.Name = "keyword";
        			// 
        			// tag
        			// 
        			this.tag.HeaderText = "タグ";
        			this.tag.Name = "tag";
        			// 
        			// ButtonOK
        			// 
        			this.ButtonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        			this.ButtonOK.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
        			this.ButtonOK.Location = new System.Drawing.Point(312, 332);
        			this.ButtonOK.Name = "ButtonOK";
        			this.ButtonOK.Size = new System.Drawing.Size(84, 36);
        			this.ButtonOK.TabIndex = 5;
        			this.ButtonOK.Text = "OK";
        			this.ButtonOK.UseVisualStyleBackColor = true;
        			this.ButtonOK.Click += new System.EventHandler(this.ButtonOK_Click);
        			// 
        			// ButtonCancel
        			// 
        			this.ButtonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        			this.ButtonCancel.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
        			this.ButtonCancel.Location = new System.Drawing.Point(402, 332);
        			this.ButtonCancel.Name = "ButtonCancel";
        			this.ButtonCancel.Size = new System.Drawing.Size(84, 36);
        			this.ButtonCancel.TabIndex = 6;
        			this.ButtonCancel.Text = "キャンセル";
        			this.ButtonCancel.UseVisualStyleBackColor = true;
        			this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
        			// 
        			// ButtonSave
        			// 
        			this.ButtonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
        			this.ButtonSave.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
        			this.ButtonSave.Location = new System.Drawing.Point(492, 332);
        			this.ButtonSave.Name = "ButtonSave";
        			this.ButtonSave.Size = new System.Drawing.Size(84, 36);
        			this.ButtonSave.TabIndex = 7;
        			this.ButtonSave.Text = "適用";
        			this.ButtonSave.UseVisualStyleBackColor = true;
        			this.ButtonSave.Click += new System.EventHandler(this.ButtonSave_Click);
        			// 
        			// NotifyManage
        			// 
        			this.NotifyManage.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)));
        			this.NotifyManage.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
        			this.NotifyManage.Location = new System.Drawing.Point(0, 2);
        			this.NotifyManage.Name = "NotifyManage";
        			this.NotifyManage.Size = new System.Drawing.Size(587, 324);
        			this.NotifyManage.TabIndex = 11;
        			this.NotifyManage.TabStop = false;
        			this.NotifyManage.Text = "通知リストの管理";
        			// 
        			// NotifyList
        			// 
        			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
        			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        			this.ClientSize = new System.Drawing.Size(582, 369);
        			this.Controls.Add(this.ButtonSave);
        			this.Controls.Add(this.ButtonCancel);
        			this.Controls.Add(this.ButtonOK);
        			this.Controls.Add(this.NotifyListView);
        			this.Controls.Add(this.NotifyManage);
        			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
        			this.MaximumSize = new System.Drawing.Size(598, 1200);
        			this.MinimumSize = new System.Drawing.Size(598, 407);
        			this.Name = "NotifyList";
        			this.Text = "通知設定";
        			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.NotifyList_FormClosing);
        			this.Load += new System.EventHandler(this.NotifyList_Load);
        			((System.ComponentModel.ISupportInitialize)(this.NotifyListView)).EndInit();
        			this.ResumeLayout(false);
        		}
        		void NotifyList_Load(object sender, EventArgs e)
        		{
        			this.Location=ConfigNodeDat.NotifyListPos;
        			Debug.WriteLine("通知設定フォームロード");
        		}
        		void NotifyList_FormClosing(object sender, FormClosingEventArgs e)
        		{
        			Debug.WriteLine("閉じるボタンクリック");
        			logger.WriteLine(" [Info]: 閉じるボタン押下");
        			// A user close is cancelled and the form is only hidden, keeping its grid and
        			// list; nothing is saved here.
        			if(e.CloseReason==CloseReason.UserClosing){
        				e.Cancel=true;
        				this.Visible=false;
        			}
        			else{
        				// Any other close reason lets the form close and saves the grid first.
        				e.Cancel=false;
        				this.Visible=false;
        				SaveNotifyData();
        			}
        		}
        		void ButtonSave_Click(object sender, EventArgs e)
        		{
        			Debug.WriteLine("適用 ボタンクリック");
        			SaveNotifyData();
        		}
        		/// <summary>
        		/// Saves, then hides; a failed XML write is only logged, so the form still hides.
        		/// </summary>
        		void ButtonOK_Click(object sender, EventArgs e)
        		{
        			Debug.WriteLine("OK ボタンクリック");
        			ButtonSave_Click(sender,e);
        			this.Visible=false;
        		}
        		/// <summary>
        		/// Hides without reverting, so grid edits and NotifyNodeList changes stay.
        		/// </summary>
        		void ButtonCancel_Click(object sender, EventArgs e)
        		{
        			Debug.WriteLine("キャンセルボタンクリック");
        			this.Visible=false;
        		}
        		
        		/// <summary>
        		/// The grid's last row is the empty new-entry row, so RowCount-1 counts the real
        		/// rows: with three entries, RowCount is 4 and the loops run i = 0..2.
        		/// </summary>
        		void SaveNotifyData(){
        			int i=0;
        			
        			// 入力チェック
        			if(0<this.NotifyListView.RowCount-1){
        				do{
        					// A row with only a nickname uses it as the author too, and keyword
        					// and tag become empty strings.
        					if(this.NotifyListView[1,i].Value==null &&
        					   this.NotifyListView[2,i].Value!=null &&
        					   this.NotifyListView[3,i].Value==null &&
        					   this.NotifyListView[4,i].Value==null
        					  ){
        						Debug.WriteLine("ニックネームのみが入力されている");
        						this.NotifyListView[1,i].Value=this.NotifyListView[2,i].Value;
        						this.NotifyListView[3,i].Value="";
        						this.NotifyListView[4,i].Value="";
        					}
        					// A missing nickname falls back to the author.
        					if(this.NotifyListView[2,i].Value==null &&
        					   this.NotifyListView[1,i].Value!=null
        					  ){
        						Debug.WriteLine("ニックネームが未入力");
        						this.NotifyListView[2,i].Value=this.NotifyListView[1,i].Value;
        					}
        					// Rows with no author, keyword or tag are deleted, even when a site is
        					// chosen.
        					if(this.NotifyListView[1,i].Value==null &&
        					   this.NotifyListView[3,i].Value==null &&
        					   this.NotifyListView[4,i].Value==null)
        					{
        						this.NotifyListView.Rows.RemoveAt(i);
        						// In a do-while, continue jumps to the condition without i++, so
        						// the row that slid into index i is checked next against the
        						// reduced RowCount.
        						continue;
        					}
        					// nullをなくす。
        					if(this.NotifyListView[1,i].Value==null){
        						this.NotifyListView[1,i].Value="";
        					}
        					if(this.NotifyListView[2,i].Value==null){
        						this.NotifyListView[2,i].Value="";
        					}
        					if(this.NotifyListView[3,i].Value==null){
        						this.NotifyListView[3,i].Value="";
        					}
        					if(this.NotifyListView[4,i].Value==null){
        						this.NotifyListView[4,i].Value="";
        					}
        					Debug.WriteLine("Row No: " + Convert.ToString(i+1) + " Servee: " +
        					                this.NotifyListView[0,i].Value + " AuthorID: " +
        					                this.NotifyListView[1,i].Value + " NickName: " +
        					                this.NotifyListView[2,i].Value + " Keyword: " +
        					                this.NotifyListView[3,i].Value + " Tag: " +
        					                this.NotifyListView[4,i].Value
        					               );
        					
        					i++;
        				}while(i<this.NotifyListView.RowCount-1);
        			}
        			
        			
        			// The length follows the grid; every slot is then replaced with a new
        			// NotifyNode.
        			System.Array.Resize<NotifyNode>(ref this.NotifyNodeDat,this.NotifyListView.RowCount-1);
        			i=0;
        			if(0<this.NotifyListView.RowCount-1){
        				do{
        					this.NotifyNodeDat[i]=new NotifyNode();
        					this.NotifyNodeDat[i].server=(string)this.NotifyListView[0,i].Value;
        					this.NotifyNodeDat[i].author=(string)this.NotifyListView[1,i].Value;
        					this.NotifyNodeDat[i].nickName=(string)this.NotifyListView[2,i].Value;
        					this.NotifyNodeDat[i].keyword=(string)this.NotifyListView[3,i].Value;
        					this.NotifyNodeDat[i].tag=(string)this.NotifyListView[4,i].Value;
        					
        					// 待機してる放送のIDリストを初期化。未設定時のみ実行する。
        					if(NotifyNodeDat[i].NowLiveIdList==null){
        						NotifyNodeDat[i].NowLiveIdList=new string[1];
        						NotifyNodeDat[i].NowLiveIdList[0]="http://www.example.com/sample/";
        					}
        					i++;
        				}while(i<this.NotifyListView.RowCount-1);
        			}
        			
        			// Writing goes to a .tmp file first, so a failed serialization leaves the
        			// previous XML in place.
        			fs = new FileStream(this.NotifyListFileName + ".tmp", FileMode.Create, FileAccess.Write);
        			
        			try{
        				new XmlSerializer(typeof(NotifyNode[])).Serialize(fs, this.NotifyNodeDat);
        			}catch(InvalidOperationException e){
        				logger.WriteLine("通知情報XML書き込み失敗");
        				logger.WriteLine(e.Message);
        				logger.WriteLine(e.InnerException!=null?e.InnerException.Message:e.Message);
        				fs.Close();
        				File.Delete(this.NotifyListFileName + ".tmp");
        				return;
        			}
        			fs.Close();
        			
        			if(File.Exists(this.NotifyListFileName + ".tmp")){
        				// The old file is deleted first because File.Move does not overwrite an
        				// existing target.
        				File.Delete(this.NotifyListFileName);
        				File.Move(this.NotifyListFileName + ".tmp", this.NotifyListFileName);
        			}
        			
        			Debug.WriteLine("通知情報XML書き出し完了");
        			logger.WriteLine(" [Info]: 通知情報XML書き出し完了");
        		}
        		/// <summary>
        		/// Appends a default entry: site Livetube, blank text fields and a one-element ID
        		/// list. The deferred path in CellValueChanged also calls it directly with null
        		/// arguments.
        		/// </summary>
        		void NotifyListView_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        		{
        			NotifyNode ns=new NotifyNode();
        			ns.server="Livetube";
        			ns.author="";
        			ns.nickName="";
        			ns.keyword="";
        			ns.tag="";
        			ns.NowLiveIdList=new string[1];
        			ns.NowLiveIdList[0]="http://www.example.com/sample/";
        			NotifyNodeList.Add(ns);
        		}
        		void NotifyListView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        		{
        			// Edits in the new-entry row are deferred with BeginInvoke. Once that row is
        			// committed, NewRowIndex has moved past it, so an entry is appended and the
        			// handler runs again for the cell. Otherwise the deferred call does nothing.
        			if(e.RowIndex==NotifyListView.NewRowIndex)BeginInvoke((MethodInvoker)delegate{if(e.RowIndex<NotifyListView.NewRowIndex){NotifyListView_RowsAdded(sender,null);NotifyListView_CellValueChanged(sender,e);}}); // 新規入力行は行が確定してから反映する
        			else if(e.RowIndex!=-1){
        				string tempword=(string)this.NotifyListView[e.ColumnIndex,e.RowIndex].Value;
        				string site=(string)this.NotifyListView[0,e.RowIndex].Value;
        				string author=(string)this.NotifyListView[1,e.RowIndex].Value;
        				string NickName=(string)this.NotifyListView[2,e.RowIndex].Value;
        				string keyword=(string)this.NotifyListView[3,e.RowIndex].Value;
        				string tag=(string)this.NotifyListView[4,e.RowIndex].Value;
        				
        				switch(e.ColumnIndex){
        					case 0:
        						NotifyNodeList[e.RowIndex].server=(string)this.NotifyListView[e.ColumnIndex,e.RowIndex].Value;
        						break;
        					
        					case 1:
        					case 2:
        					case 3:
        					case 4:
        						// 行が全部空なら消す
        						if(String.IsNullOrEmpty(tempword) &&
        						   String.IsNullOrEmpty(author) &&
        						   String.IsNullOrEmpty(NickName) &&
        						   String.IsNullOrEmpty(keyword) &&
        						   String.IsNullOrEmpty(tag)){
        							this.NotifyListView.Rows.RemoveAt(e.RowIndex);
        						}
        						else{
        							// Columns 1 to 4 map to author, nickName, keyword and tag,
        							// hence the offset by one.
        							switch(e.ColumnIndex-1){
        								case 0:
        									NotifyNodeList[e.RowIndex].author=(string)this.NotifyListView[e.ColumnIndex,e.RowIndex].Value;
        									break;
        								case 1:
        									NotifyNodeList[e.RowIndex].nickName=(string)this.NotifyListView[e.ColumnIndex,e.RowIndex].Value;
        									break;
        								case 2:
        									NotifyNodeList[e.RowIndex].keyword=(string)this.NotifyListView[e.ColumnIndex,e.RowIndex].Value;
        									break;
        								case 3:
        									NotifyNodeList[e.RowIndex].tag=(string)this.NotifyListView[e.ColumnIndex,e.RowIndex].Value;
        									break;
        							}
        							// 配信者のIDなどが入力されてたら局指定は省く
        							if(String.IsNullOrEmpty(site)){
        								// A row with text but no site is set to all sites. Writing
        								// this cell raises this handler again for column 0, which
        								// stores the same value.
        								this.NotifyListView[0,e.RowIndex].Value="全部";
        								NotifyNodeList[e.RowIndex].server="全部";
        							}
        						}
        						break;
        				}
        			}
        		}
        		void NotifyListView_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        		{
        			// Drops the entry at the removed index only when the list reaches that far.
        			if(e.RowIndex<NotifyNodeList.Count)NotifyNodeList.RemoveAt(e.RowIndex);
        		}
        		public DataGridView GetNotifyView(){
        			return this.NotifyListView;
        		}
        		/// <summary>
        		/// Returns the list itself, so callers see later edits.
        		/// </summary>
        		public List<NotifyNode> GetNotifyNodeList(){
        			return this.NotifyNodeList;
        		}
        		/// <summary>
        		/// Same save path as the 適用 button; that handler ignores its arguments.
        		/// </summary>
        		public void SaveNotifyList(){
        			ButtonSave_Click(null,null);
        		}
        		protected override void Dispose(bool disposing)
        		{
        			if(disposing){
        				if(components!=null){
        					components.Dispose();
        				}
        			}
        			base.Dispose(disposing);
        		}
        	}
}
