/*
 * Shows NG entries (site, author name, keyword, tag) in a grid and keeps a parallel
 * List<NgWordNode> in step with it through row and cell events. The constructor fills the grid
 * from the array passed in. RowsAdded appends a default node, CellValueChanged copies edited cells
 * into the node at the same index, and RowsRemoved drops that node. Saving rebuilds the array from
 * the grid rows, writes it as XML to a temporary file, then moves that file over NgList.xml. A
 * title-bar close only hides the form; other close reasons save first.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;



namespace LivetubeBalloon
{
    /// <summary>
    /// 不要単語リストを管理するフォーム
    /// </summary>
    public class NgWordList : Form
    {
        /// <summary>
        /// Receives the save success and failure messages; it is set only by the constructor that
        /// takes arguments.
        /// </summary>
        private Logger logger;
        //デフォルトの設定を保存する変数
        private ConfigNode ConfigNodeDat;
        //NGリストのファイル名を保存する変数
        private string NgListFileName;
        //XMLシリアライザー
        private XmlSerializer serializer;
        /// <summary>
        /// Opened fresh on each save and closed on both the success path and the caught-failure
        /// path.
        /// </summary>
        private FileStream fs;
        //NGリストの内容を保存する変数(メインから受け取る)
        NgWordNode[] NgWordNodeDat;
        //NGリストの内容を保存する変数(フォーム内で作成)
        List<NgWordNode> NgWordNodeList;

        private DataGridViewComboBoxColumn serverNg;
        private DataGridViewTextBoxColumn ServerID;
        private DataGridViewTextBoxColumn Keyword;
        private DataGridViewTextBoxColumn tag;
        private Button ButtonOK;
        private GroupBox NgWordManage;
        private DataGridView NgWordView;
        private Button ButtonClose;
        private Button ButtonSave;
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// Position and height come from the config, while width keeps the designer value.
        /// </summary>
        public NgWordList(ConfigNode Config, NgWordNode[] NgWordNodedat,Logger log)
        {
            InitializeComponent();
            ConfigNodeDat = Config;
            NgWordNodeDat = NgWordNodedat;
            logger = log;
            //フォームの位置、と大きさを調基
            this.Location = Config.NgListPos;
            this.Height = ConfigNodeDat.NgListHeight;
            //文字列の結合、ファイル名、ファイルパス取得
            NgListFileName = Path.Combine(Application.StartupPath, "config", "NgList.xml");
            //NGリスト構成用List<>の生成
            NgWordNodeList = new List<NgWordNode>();
            
            //フォームにNGリストの内容を反映
            for (int index = 0; index < NgWordNodeDat.Length ; index++)
            {
                // Rows.Add raises RowsAdded, which appends a default node, so the list must exist
                // before this loop.
                NgWordView.Rows.Add();
                // Assigning a cell raises CellValueChanged, which copies the value into the node
                // at the same index.
                NgWordView[0,index].Value = NgWordNodeDat[index].serverNg;
                // Empty author names and keywords are not written, so those cells stay null.
                if (!String.IsNullOrEmpty(NgWordNodeDat[index].NgAuthorName)) NgWordView[1, index].Value = NgWordNodeDat[index].NgAuthorName;
                if (!String.IsNullOrEmpty(NgWordNodeDat[index].NgKeyword)) NgWordView[2, index].Value = NgWordNodeDat[index].NgKeyword;
                NgWordView[3, index].Value = NgWordNodeDat[index].NgTag;
            }
        }

        public NgWordList()
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Column order is site, author, keyword, tag; the handlers and SaveNgData address cells by
        /// indexes 0 to 3 in that order.
        /// </summary>
        private void InitializeComponent()
        {
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(NgWordList));
            this.NgWordManage = new GroupBox();
            this.NgWordView = new DataGridView();
            this.serverNg = new DataGridViewComboBoxColumn();
            this.ServerID = new DataGridViewTextBoxColumn();
            this.Keyword = new DataGridViewTextBoxColumn();
            this.tag = new DataGridViewTextBoxColumn();
            this.ButtonClose = new Button();
            this.ButtonSave = new Button();
            this.ButtonOK = new Button();
            this.NgWordManage.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.NgWordView)).BeginInit();
            this.SuspendLayout();
            // 
            // NgWordManage
            // 
            this.NgWordManage.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
            this.NgWordManage.Controls.Add(this.NgWordView);
            this.NgWordManage.Font = new Font("MS UI Gothic", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(128)));
            this.NgWordManage.Location = new Point(-4, 2);
            this.NgWordManage.Name = "NgWordManage";
            this.NgWordManage.Size = new Size(517, 236);
            this.NgWordManage.TabIndex = 10;
            this.NgWordManage.TabStop = false;
            this.NgWordManage.Text = "NGリストの管理";
            // 
            // NgWordView
            // 
            this.NgWordView.AllowUserToResizeColumns = false;
            this.NgWordView.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = Color.AliceBlue;
            this.NgWordView.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.NgWordView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.NgWordView.BackgroundColor = Color.SeaShell;
            this.NgWordView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.NgWordView.Columns.AddRange(new DataGridViewColumn[] {
                this.serverNg,
                this.ServerID,
                this.Keyword,
                this.tag});
            this.NgWordView.Location = new Point(3, 19);
            this.NgWordView.MultiSelect = false;
            this.NgWordView.Name = "NgWordView";
            this.NgWordView.RowHeadersWidthSizeMode = DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.NgWordView.RowTemplate.Height = 21;
            this.NgWordView.Size = new Size(506, 211);
            this.NgWordView.TabIndex = 3;
            this.NgWordView.CellValueChanged += new DataGridViewCellEventHandler(this.NgWordView_CellValueChanged);
            this.NgWordView.DataError += new DataGridViewDataErrorEventHandler(this.NgWordView_DataError);
            this.NgWordView.RowsAdded += new DataGridViewRowsAddedEventHandler(this.NgWordView_RowsAdded);
            this.NgWordView.RowsRemoved += new DataGridViewRowsRemovedEventHandler(this.NgWordView_RowsRemoved);
            // 
            // serverNg
            // 
            this.serverNg.Frozen = true;
            this.serverNg.HeaderText = "サイト";
            this.serverNg.Items.AddRange(new object[] {
                "Livetube",
                "CaveTube",
                "ひまわりストリーム",
                "全部"});
            this.serverNg.Name = "serverNg";
            this.serverNg.Resizable = DataGridViewTriState.False;
            this.serverNg.ToolTipText = "配信者、キーワードをNGにするサイト";
            this.serverNg.Width = 85;
            // 
            // ServerID
            // 
            this.ServerID.HeaderText = "配信者名";
            this.ServerID.MaxInputLength = 64;
            this.ServerID.Name = "ServerID";
            this.ServerID.Resizable = DataGridViewTriState.False;
            this.ServerID.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.ServerID.ToolTipText = "番組表から除外するLivetubeIDを入力します";
            this.ServerID.Width = 125;
            // 
            // Keyword
            // 
            this.Keyword.HeaderText = "キーワード";
            this.Keyword.MaxInputLength = 64;
            this.Keyword.Name = "Keyword";
            this.Keyword.Resizable = DataGridViewTriState.False;
            this.Keyword.SortMode = DataGridViewColumnSortMode.NotSortable;
            this.Keyword.ToolTipText = "番組表から除外するキーワードを入力します";
            this.Keyword.Width = 120;
            // 
            // tag
            // 
            this.tag.HeaderText = "タグ";
            this.tag.Name = "tag";
            this.tag.Width = 110;
            // 
            // ButtonClose
            // 
            this.ButtonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.ButtonClose.Location = new Point(337, 244);
            this.ButtonClose.MaximumSize = new Size(84, 35);
            this.ButtonClose.MinimumSize = new Size(84, 35);
            this.ButtonClose.Name = "ButtonClose";
            this.ButtonClose.Size = new Size(84, 35);
            this.ButtonClose.TabIndex = 5;
            this.ButtonClose.Text = "キャンセル";
            this.ButtonClose.UseVisualStyleBackColor = true;
            this.ButtonClose.Click += new EventHandler(this.ButtonClose_Click);
            // 
            // ButtonSave
            // 
            this.ButtonSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.ButtonSave.Location = new Point(427, 244);
            this.ButtonSave.MaximumSize = new Size(84, 35);
            this.ButtonSave.MinimumSize = new Size(84, 35);
            this.ButtonSave.Name = "ButtonSave";
            this.ButtonSave.Size = new Size(84, 35);
            this.ButtonSave.TabIndex = 6;
            this.ButtonSave.Text = "適用";
            this.ButtonSave.UseVisualStyleBackColor = true;
            this.ButtonSave.Click += new EventHandler(this.ButtonSave_Click);
            // 
            // ButtonOK
            // 
            this.ButtonOK.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.ButtonOK.Location = new Point(247, 244);
            this.ButtonOK.MaximumSize = new Size(84, 35);
            this.ButtonOK.MinimumSize = new Size(84, 35);
            this.ButtonOK.Name = "ButtonOK";
            this.ButtonOK.Size = new Size(84, 35);
            this.ButtonOK.TabIndex = 4;
            this.ButtonOK.Text = "OK";
            this.ButtonOK.UseVisualStyleBackColor = true;
            this.ButtonOK.Click += new EventHandler(this.ButtonOK_Click);
            // 
            // NgWordList
            // 
            this.AutoScaleDimensions = new SizeF(6F, 12F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(522, 284);
            this.Controls.Add(this.ButtonOK);
            this.Controls.Add(this.ButtonSave);
            this.Controls.Add(this.ButtonClose);
            this.Controls.Add(this.NgWordManage);
            this.Icon = ((Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new Size(538, 1600);
            this.MinimizeBox = false;
            this.MinimumSize = new Size(538, 311);
            this.Name = "NgWordList";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.Manual;
            this.Text = "NGリスト";
            this.FormClosing += new FormClosingEventHandler(this.NgWordList_Closing);
            this.Load += new EventHandler(this.NgWordList_Load);
            this.NgWordManage.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.NgWordView)).EndInit();
            this.ResumeLayout(false);
        }


        private void NgWordList_Load(object sender, System.EventArgs e)
        {
            Debug.WriteLine("NGリストフォームロード");            
        }

        //クローズ時のイベント
        private void NgWordList_Closing(object sender, FormClosingEventArgs e)
        {
            // A title-bar close is cancelled so the same instance can be shown again. Any other
            // reason, such as application shutdown, saves and lets the close go ahead. The form is
            // hidden in both cases.
            Debug.WriteLine("NGリストクローズ");            
            //フォームクローズイベントが"フォームコントロール"からの要求イベントだったら
            if (e.CloseReason == CloseReason.UserClosing)
            {
                //クローズをキャンセル(これにより"Hide"できる)
                e.Cancel = true;
            }
            else
            {
                //ユーザーの設定情報を保存するメソッド
                ButtonSave_Click(sender, e);
                //クローズする
                e.Cancel = false;
            }
            this.Visible = false;
        }

        /// <summary>
        /// Shared by Apply, OK, shutdown close and SaveNgList.
        /// </summary>
        private void ButtonSave_Click(object sender, System.EventArgs e)
        {                                                           
            SaveNgData();                
        }

        private void ButtonClose_Click(object sender, System.EventArgs e)
        {
            Debug.WriteLine("NGリストキャンセルクリック");            
            // Cancel only hides the form; edits already in the grid and list remain and go out
            // with the next save.
            this.Visible = false;
        }

        private void ButtonOK_Click(object sender, System.EventArgs e)
        {
            Debug.WriteLine("NGリストOKクリック");            
            // OK saves before hiding, so closing through OK never loses edits.
            ButtonSave_Click(sender, e);
            this.Visible = false;
        }
        
        
        //NGリストを保存する
        private void SaveNgData()
        {
            //NGデータリストの長さを再設定
            Array.Resize(ref NgWordNodeDat, NgWordView.RowCount-1);
            
            //フォームからデータを取り出す
            for (int index = 0; NgWordView.RowCount - 1 > index; index++)
            {
                // RowCount - 1 leaves out the new-entry row at the bottom. For example, three data
                // rows give RowCount 4 and an array of 3. Each slot gets a fresh node.
                NgWordNodeDat[index] = new NgWordNode();
                NgWordNodeDat[index].serverNg = (string)NgWordView[0, index].Value;
                NgWordNodeDat[index].NgAuthorName = (string)NgWordView[1, index].Value;
                NgWordNodeDat[index].NgKeyword = (string)NgWordView[2, index].Value;
                NgWordNodeDat[index].NgTag = (string)NgWordView[3, index].Value;
            }
            
            //保存先を指定する
            fs = new System.IO.FileStream(NgListFileName + ".tmp", FileMode.Create, FileAccess.Write);
            //XMLファイルにシリアライズして書き込む
            try
            {
                // The serializer is built for the runtime type of the array, which is
                // NgWordNode[].
                serializer = new XmlSerializer(NgWordNodeDat.GetType());
                serializer.Serialize(fs, NgWordNodeDat);
            }
            catch (InvalidOperationException exception)
            {
                // On failure, the outer and inner messages are logged and the temporary file is
                // removed. The method returns with the existing NgList.xml untouched.
                logger.WriteLine("リストXML書き込み失敗");
                logger.WriteLine(exception.Message);
                Exception ie = exception.InnerException;
                logger.WriteLine((ie != null) ? ie.Message : exception.Message);
                fs.Close();
                File.Delete(NgListFileName + ".tmp");
                return;
            }            
            //ファイル書き込みを終了
            fs.Close();

            // The old file is deleted only after the new content is fully written to .tmp.
            // File.Delete does not throw when NgList.xml does not exist yet.
            if (File.Exists(NgListFileName + ".tmp"))
            {
                File.Delete(NgListFileName);
                System.IO.File.Move(NgListFileName + ".tmp", NgListFileName);
            }

            Debug.WriteLine("NGリストXML書き出し完了");
            logger.WriteLine(" [Info]: NGリストXML書き出し完了");
        }
        

        //NG醇、NGキーワードが編集されたら編集後のデータをnew後のリストに保存する
        //リストが追加された時の処置（古いリストは破棄されるので）
        private void NgWordView_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            // Defaults of "全部" and empty strings let later edits change one field at a time.
            NgWordNode tmpdat = new NgWordNode();
            //列の項目が選ばれていなかったとき標準では"全て"が選択される
            tmpdat.serverNg = "全部";
            tmpdat.NgAuthorName = "";
            tmpdat.NgKeyword = "";
            tmpdat.NgTag = "";
            NgWordNodeList.Add(tmpdat);
        }

        //DataGridViewのイベント
        //セルの値を変更したとき
        private void NgWordView_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Edits in the new-entry row are deferred until the message loop runs again. If by
            // then the row has been committed, its index is below NewRowIndex: a node is appended
            // and the same cell is handled again. For example, committing row 2 moves NewRowIndex
            // to 3, and 2 < 3. If the row was not committed, nothing is recorded. A RowIndex of -1
            // is the header.
            if (e.RowIndex == NgWordView.NewRowIndex) BeginInvoke((MethodInvoker)delegate { if (e.RowIndex < NgWordView.NewRowIndex) { NgWordView_RowsAdded(sender, null); NgWordView_CellValueChanged(sender, e); } }); // 新規入力行は行が確定してから反映する
            else if (e.RowIndex != -1)
            {
                // All four cells are read so the emptiness check below can see the whole row.
                string serverNgSTR = (string)NgWordView[0, e.RowIndex].Value;
                string AuthorNameStr = (string)NgWordView[1, e.RowIndex].Value;
                string KeyWordStr = (string)NgWordView[2, e.RowIndex].Value;
                string tag = (string)NgWordView[3, e.RowIndex].Value;

                //サーバの選択が変更された時
                if (e.ColumnIndex == 0)
                {
                    //サーバーの設定をNGリストに反映
                    NgWordNodeList[e.RowIndex].serverNg
                        = (string)NgWordView[e.ColumnIndex, e.RowIndex].Value;
                }
                else if (e.ColumnIndex == 1 ||e.ColumnIndex == 2 ||e.ColumnIndex == 3)
                {
                    //配信者名、キーワード、タグが全て空だったらNGリストから編集行を削除
                    if (String.IsNullOrEmpty(AuthorNameStr) == true && String.IsNullOrEmpty(KeyWordStr) == true
                        && String.IsNullOrEmpty(tag) == true)
                    {
                        // Clearing author, keyword and tag deletes the row, and RowsRemoved then
                        // removes the matching node.
                        NgWordView.Rows.RemoveAt(e.RowIndex);
                    }
                    else
                    {
                        //NGリストの内容が編集されたら編集後の値をNgListに記憶させる
                        switch (e.ColumnIndex)
                        {
                            //配信者名
                            case 1:
                                NgWordNodeList[e.RowIndex].NgAuthorName
                                    = (string)NgWordView[e.ColumnIndex, e.RowIndex].Value;
                                break;
                            //NG単語
                            case 2:
                                NgWordNodeList[e.RowIndex].NgKeyword
                                    = (string)NgWordView[e.ColumnIndex, e.RowIndex].Value;
                                break;
                            //タグ
                            case 3:
                                NgWordNodeList[e.RowIndex].NgTag
                                    = (string)NgWordView[e.ColumnIndex, e.RowIndex].Value;
                                break;
                        }

                        //NG設定のサーバ指定が無かったら全部サーバをNGに自動設定する
                        if (String.IsNullOrEmpty(serverNgSTR) == true)
                        {
                            // Writing this cell raises CellValueChanged again for column 0, which
                            // stores the same "全部" in the node.
                            NgWordView[0, e.RowIndex].Value = "全部";
                            NgWordNodeList[e.RowIndex].serverNg = "全部";
                        }
                    }
                }
            }
        }

        //NGリストの指定された行が削除されたときにnew後のデータから該当行を削除する
        private void NgWordView_RowsRemoved(object sender, DataGridViewRowsRemovedEventArgs e)
        {
            // The bound check skips removals whose index has no matching node.
            if (e.RowIndex < NgWordNodeList.Count) NgWordNodeList.RemoveAt(e.RowIndex);
        }
        //他のフォームにNGリストのDataGridViewの内容を渡す
        public DataGridView GetNgView()
        {
            // Returns the grid object itself, so callers see and affect the live rows.
            return NgWordView;
        }

        //他のフォームにリストの内容を渡す(2012/10/10)
        public List<NgWordNode> GetNgWordNodeList()
        {
            // Returns the live list, which keeps changing with later grid edits.
            return NgWordNodeList;
        }

        public void SaveNgList()
        {            
            // ButtonSave_Click ignores its arguments, so null is passed for both.
            ButtonSave_Click(null,null);
        }
        

        public void NgWordView_DataError(object sender, DataGridViewDataErrorEventArgs e)
        {
            // Handling this event stops the grid from showing its default error dialog; the
            // problem is written only to debug output.
            Debug.WriteLine(e.ToString());
            Debug.WriteLine("データが何かおかしい:" + e.RowIndex);
        }

    }
}
