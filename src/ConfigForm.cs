/*
 * A settings window that copies values from a shared ConfigNode into its controls when it is
 * built, then writes the controls back into that node when the user applies, confirms or closes
 * it. Each save also resets the shared network timer's interval and serializes the node to
 * config/Config.xml under the startup directory, going through a temporary file. Saving uses the
 * node, timer and logger fields, which only the three-argument constructor sets. When the user
 * closes the window it is hidden rather than destroyed, so the same instance can be shown again.
 */
namespace LivetubeBalloon {
    using System;
    using System.Windows.Forms;
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System.IO;
    
    
    public class ConfigForm : Form {
        
        /// <summary>
        /// Receives the failure details and the success notice written by ButtonSave_Click.
        /// </summary>
        private Logger logger;
        
        /// <summary>
        /// Edited in place by ButtonSave_Click and then serialized as a whole with its runtime
        /// type.
        /// </summary>
        private ConfigNode ConfigNodeDat;
        
        /// <summary>
        /// The save writes first to this path plus ".tmp" and then moves that file over this path.
        /// </summary>
        private string ConfigFileName;
        
        /// <summary>
        /// Its Interval is set to SleepTime, in milliseconds, on every save.
        /// </summary>
        private Timer NetworkTimer;
        
        private CheckBox DontShowNiconico;
        
        /// <summary>
        /// Holds the temporary file's stream only while a save is running.
        /// </summary>
        private FileStream fs;
        
        private Label AtomTimeText;
        
        private GroupBox BrowserText;
        
        private TextBox BrowserString;
        
        private Button ButtonBrowser;
        
        private OpenFileDialog OpenFileDialog;
        
        private GroupBox ConfigSetting;
        
        private GroupBox AppendSetting;
        
        private CheckBox ViewCommentNum;
        
        private CheckBox ViewMaxUserNum;
        
        private CheckBox ViewUserNum;
        
        private CheckBox ViewTag;
        
        private Button ButtonSave;
        
        private Button ButtonCancel;
        
        private Button ButtonOK;

        private System.ComponentModel.IContainer components;
        
        private CheckBox hServerCheck;
        
        private CheckBox keywordcheck;
        
        private CheckBox UpdateSync;
        
        private CheckBox LivetubeJson;
        
        private CheckBox DisableFirstNotify;
        
        private CheckBox ViewTotalUserNum;
        
        private CheckBox DisableProgramListByBrowser;
        
        private CheckBox ViewProgramSite;
        
        private ToolTip ToolTip;
        
        private TrackBar VolumeBar;
        
        private NumericUpDown RssTime;
        
        private Label SoundVolumeText;
        
        private XmlSerializer serializer;

        /// <summary>
        /// The flag becomes true only after every step has run. If any step throws, the finally
        /// block disposes the form before the exception continues upward.
        /// </summary>
        public ConfigForm(ConfigNode config, Timer timer, Logger log) {
            bool disposeOnError = false;
            try {
                this.InitializeComponent();
                this.logger = log;
                this.ConfigNodeDat = config;
                this.NetworkTimer = timer;
                this.ConfigFileName = Path.Combine(System.Windows.Forms.Application.StartupPath, "config", "Config.xml");
                // SleepTime is stored in milliseconds and shown in whole minutes, for example
                // 600000 / 60 / 1000 = 10. The control accepts only 10 to 60, so a stored value
                // outside that range makes this setter throw.
                this.RssTime.Value = this.ConfigNodeDat.SleepTime / 60 / 1000;
                this.BrowserString.Text = this.ConfigNodeDat.BrowserPath;
                this.hServerCheck.Checked = this.ConfigNodeDat.hServer;
                this.keywordcheck.Checked = this.ConfigNodeDat.keywordCvt;
                this.UpdateSync.Checked = this.ConfigNodeDat.UpdateSync;
                this.LivetubeJson.Checked = this.ConfigNodeDat.LivetubeJson;
                this.DisableProgramListByBrowser.Checked = this.ConfigNodeDat.DisableProgramListByBrowser;
                this.DisableFirstNotify.Checked = this.ConfigNodeDat.DisableFirstNotify;
                this.DontShowNiconico.Checked = this.ConfigNodeDat.DontShowNiconico;
                // The bar's range is 0 to 100. A stored volume outside that range also throws
                // here.
                this.VolumeBar.Value = this.ConfigNodeDat.SoundVolume;
                this.ViewProgramSite.Checked = this.ConfigNodeDat.ViewProgramSite;
                this.ViewTotalUserNum.Checked = this.ConfigNodeDat.ViewTotalUserNum;
                this.ViewMaxUserNum.Checked = this.ConfigNodeDat.ViewMaxUserNum;
                this.ViewUserNum.Checked = this.ConfigNodeDat.ViewUserNum;
                this.ViewCommentNum.Checked = this.ConfigNodeDat.ViewCommentNum;
                this.ViewTag.Checked = this.ConfigNodeDat.ViewTag;
                this.SoundVolumeText.Text = "お知らせ音のボリューム：" + System.Convert.ToString(this.VolumeBar.Value) + "％";
                // This position takes effect because StartPosition is Manual.
                this.Location = this.ConfigNodeDat.ConfigFormPos;
                disposeOnError = true;
            }
            finally {
                if ((disposeOnError == false)) {
                    base.Dispose(true);
                }
            }
        }

        /// <summary>
        /// Only builds the controls. The config, timer and logger fields stay unset.
        /// </summary>
        public ConfigForm() {
            bool disposeOnError = false;
            try {
                this.InitializeComponent();
                disposeOnError = true;
            }
            finally {
                if ((disposeOnError == false)) {
                    base.Dispose(true);
                }
            }
        }
        
        /// <summary>
        /// The container owns the ToolTip, so disposing it releases the tooltip too.
        /// </summary>
        private void DisposeComponents() {
            System.ComponentModel.IContainer container = this.components;
            if ((container != null)) {
                container.Dispose();
            }
        }
        
        /// <summary>
        /// Builds the layout, tooltips and event wiring. RssTime's 10–60 limits and VolumeBar's
        /// 0–100 range set here are the bounds the constructor's assignments must respect.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ConfigForm));
            this.AtomTimeText = new System.Windows.Forms.Label();
            this.BrowserText = new System.Windows.Forms.GroupBox();
            this.ButtonBrowser = new System.Windows.Forms.Button();
            this.BrowserString = new System.Windows.Forms.TextBox();
            this.OpenFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.ConfigSetting = new System.Windows.Forms.GroupBox();
            this.DisableFirstNotify = new System.Windows.Forms.CheckBox();
            this.DisableProgramListByBrowser = new System.Windows.Forms.CheckBox();
            this.LivetubeJson = new System.Windows.Forms.CheckBox();
            this.SoundVolumeText = new System.Windows.Forms.Label();
            this.VolumeBar = new System.Windows.Forms.TrackBar();
            this.RssTime = new System.Windows.Forms.NumericUpDown();
            this.UpdateSync = new System.Windows.Forms.CheckBox();
            this.keywordcheck = new System.Windows.Forms.CheckBox();
            this.hServerCheck = new System.Windows.Forms.CheckBox();
            this.ViewProgramSite = new System.Windows.Forms.CheckBox();
            this.ButtonSave = new System.Windows.Forms.Button();
            this.ButtonCancel = new System.Windows.Forms.Button();
            this.ButtonOK = new System.Windows.Forms.Button();
            this.ToolTip = new System.Windows.Forms.ToolTip(this.components);
            this.ViewUserNum = new System.Windows.Forms.CheckBox();
            this.ViewMaxUserNum = new System.Windows.Forms.CheckBox();
            this.ViewCommentNum = new System.Windows.Forms.CheckBox();
            this.ViewTag = new System.Windows.Forms.CheckBox();
            this.ViewTotalUserNum = new System.Windows.Forms.CheckBox();
            this.AppendSetting = new System.Windows.Forms.GroupBox();
            this.DontShowNiconico = new System.Windows.Forms.CheckBox();
            this.BrowserText.SuspendLayout();
            this.ConfigSetting.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.VolumeBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.RssTime)).BeginInit();
            this.AppendSetting.SuspendLayout();
            this.SuspendLayout();
            // 
            // AtomTimeText
            // 
            this.AtomTimeText.AutoSize = true;
            this.AtomTimeText.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.AtomTimeText.Location = new System.Drawing.Point(17, 23);
            this.AtomTimeText.Name = "AtomTimeText";
            this.AtomTimeText.Size = new System.Drawing.Size(119, 13);
            this.AtomTimeText.TabIndex = 0;
            this.AtomTimeText.Text = "配信取得間隔（分）：";
            this.ToolTip.SetToolTip(this.AtomTimeText, "配信通知サイトのATOM、RSSをサーバに参照しに行く間隔を設定します。\r\n最小値は１０（分）です。");
            // 
            // BrowserText
            // 
            this.BrowserText.Controls.Add(this.ButtonBrowser);
            this.BrowserText.Controls.Add(this.BrowserString);
            this.BrowserText.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.BrowserText.Location = new System.Drawing.Point(12, 12);
            this.BrowserText.Name = "BrowserText";
            this.BrowserText.Size = new System.Drawing.Size(419, 53);
            this.BrowserText.TabIndex = 9;
            this.BrowserText.TabStop = false;
            this.BrowserText.Text = "ブラウザ設定(暫定)";
            // 
            // ButtonBrowser
            // 
            this.ButtonBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonBrowser.Location = new System.Drawing.Point(329, 12);
            this.ButtonBrowser.Name = "ButtonBrowser";
            this.ButtonBrowser.Size = new System.Drawing.Size(84, 35);
            this.ButtonBrowser.TabIndex = 0;
            this.ButtonBrowser.Text = "ブラウザ指定";
            this.ButtonBrowser.UseVisualStyleBackColor = true;
            this.ButtonBrowser.Click += new System.EventHandler(this.ButtonBrowser_Click);
            // 
            // BrowserString
            // 
            this.BrowserString.Font = new System.Drawing.Font("MS UI Gothic", 12F);
            this.BrowserString.Location = new System.Drawing.Point(9, 19);
            this.BrowserString.MaximumSize = new System.Drawing.Size(309, 23);
            this.BrowserString.MaxLength = 2000;
            this.BrowserString.MinimumSize = new System.Drawing.Size(309, 23);
            this.BrowserString.Name = "BrowserString";
            this.BrowserString.ReadOnly = true;
            this.BrowserString.Size = new System.Drawing.Size(309, 23);
            this.BrowserString.TabIndex = 1;
            // 
            // ConfigSetting
            // 
            this.ConfigSetting.Controls.Add(this.DontShowNiconico);
            this.ConfigSetting.Controls.Add(this.DisableFirstNotify);
            this.ConfigSetting.Controls.Add(this.DisableProgramListByBrowser);
            this.ConfigSetting.Controls.Add(this.LivetubeJson);
            this.ConfigSetting.Controls.Add(this.SoundVolumeText);
            this.ConfigSetting.Controls.Add(this.VolumeBar);
            this.ConfigSetting.Controls.Add(this.RssTime);
            this.ConfigSetting.Controls.Add(this.UpdateSync);
            this.ConfigSetting.Controls.Add(this.keywordcheck);
            this.ConfigSetting.Controls.Add(this.hServerCheck);
            this.ConfigSetting.Controls.Add(this.AtomTimeText);
            this.ConfigSetting.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.ConfigSetting.Location = new System.Drawing.Point(12, 71);
            this.ConfigSetting.Name = "ConfigSetting";
            this.ConfigSetting.Size = new System.Drawing.Size(419, 248);
            this.ConfigSetting.TabIndex = 10;
            this.ConfigSetting.TabStop = false;
            this.ConfigSetting.Text = "動作項目";
            // 
            // DisableFirstNotify
            // 
            this.DisableFirstNotify.AutoSize = true;
            this.DisableFirstNotify.Location = new System.Drawing.Point(20, 160);
            this.DisableFirstNotify.Name = "DisableFirstNotify";
            this.DisableFirstNotify.Size = new System.Drawing.Size(214, 17);
            this.DisableFirstNotify.TabIndex = 6;
            this.DisableFirstNotify.Text = "起動直後のバルーン通知を行わない";
            this.ToolTip.SetToolTip(this.DisableFirstNotify, "チェックを有効にすると、起動直後の配信情報取得時に通知対象の配信があっても、バルーン通知を行わないようになります。");
            this.DisableFirstNotify.UseVisualStyleBackColor = true;
            // 
            // DisableProgramListByBrowser
            // 
            this.DisableProgramListByBrowser.AutoSize = true;
            this.DisableProgramListByBrowser.Location = new System.Drawing.Point(20, 91);
            this.DisableProgramListByBrowser.Name = "DisableProgramListByBrowser";
            this.DisableProgramListByBrowser.Size = new System.Drawing.Size(274, 17);
            this.DisableProgramListByBrowser.TabIndex = 3;
            this.DisableProgramListByBrowser.Text = "番組表からブラウザ起動した時に番組表を閉じる";
            this.ToolTip.SetToolTip(this.DisableProgramListByBrowser, "チェックを有効にすると、番組表からブラウザを起動した時に、番組表を自動で閉じます。");
            this.DisableProgramListByBrowser.UseVisualStyleBackColor = true;
            // 
            // LivetubeJson
            // 
            this.LivetubeJson.AutoSize = true;
            this.LivetubeJson.Location = new System.Drawing.Point(20, 137);
            this.LivetubeJson.Name = "LivetubeJson";
            this.LivetubeJson.Size = new System.Drawing.Size(262, 17);
            this.LivetubeJson.TabIndex = 5;
            this.LivetubeJson.Text = "JSON形式でデータを取得する(Livetubeのみ)";
            this.ToolTip.SetToolTip(this.LivetubeJson, "チェックを有効にすると、Livetubeのフィード情報をJSON形式で取得します。\r\nJSON形式で取得するとタグ等の情報が追加で得られます。");
            this.LivetubeJson.UseVisualStyleBackColor = true;
            // 
            // SoundVolumeText
            // 
            this.SoundVolumeText.AutoSize = true;
            this.SoundVolumeText.Font = new System.Drawing.Font("MS UI Gothic", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.SoundVolumeText.Location = new System.Drawing.Point(17, 203);
            this.SoundVolumeText.Name = "SoundVolumeText";
            this.SoundVolumeText.Size = new System.Drawing.Size(132, 13);
            this.SoundVolumeText.TabIndex = 6;
            this.SoundVolumeText.Text = "お知らせ音のボリューム：";
            this.ToolTip.SetToolTip(this.SoundVolumeText, "お知らせ音のボリュームを調整します。");
            // 
            // VolumeBar
            // 
            this.VolumeBar.LargeChange = 10;
            this.VolumeBar.Location = new System.Drawing.Point(211, 206);
            this.VolumeBar.Maximum = 100;
            this.VolumeBar.Name = "VolumeBar";
            this.VolumeBar.Size = new System.Drawing.Size(200, 45);
            this.VolumeBar.SmallChange = 5;
            this.VolumeBar.TabIndex = 7;
            this.VolumeBar.TickFrequency = 5;
            this.VolumeBar.Scroll += new System.EventHandler(this.VolumeBar_Scroll);
            // 
            // RssTime
            // 
            this.RssTime.Location = new System.Drawing.Point(142, 19);
            this.RssTime.Maximum = new decimal(new int[] {
                        60,
                        0,
                        0,
                        0});
            this.RssTime.Minimum = new decimal(new int[] {
                        10,
                        0,
                        0,
                        0});
            this.RssTime.Name = "RssTime";
            this.RssTime.Size = new System.Drawing.Size(46, 20);
            this.RssTime.TabIndex = 0;
            this.RssTime.Value = new decimal(new int[] {
                        10,
                        0,
                        0,
                        0});
            // 
            // UpdateSync
            // 
            this.UpdateSync.AutoSize = true;
            this.UpdateSync.Location = new System.Drawing.Point(20, 68);
            this.UpdateSync.Name = "UpdateSync";
            this.UpdateSync.Size = new System.Drawing.Size(250, 17);
            this.UpdateSync.TabIndex = 2;
            this.UpdateSync.Text = "番組表を取ってきたらすぐ番組表に反映する";
            this.ToolTip.SetToolTip(this.UpdateSync, "チェックを有効にすると、番組表を開いていた時に配信取得間隔を経過した場合に、\r\n新しい情報で番組表の再描画を行います。\r\nただし、番組表に何か操作をしていた場合も、再描画してしまうので注意し" +
                    "てください。");
            this.UpdateSync.UseVisualStyleBackColor = true;
            // 
            // keywordcheck
            // 
            this.keywordcheck.AutoSize = true;
            this.keywordcheck.Location = new System.Drawing.Point(20, 45);
            this.keywordcheck.Name = "keywordcheck";
            this.keywordcheck.Size = new System.Drawing.Size(260, 17);
            this.keywordcheck.TabIndex = 1;
            this.keywordcheck.Text = "キーワード・タグの大文字小文字を区別しない";
            this.ToolTip.SetToolTip(this.keywordcheck, "チェックを有効にすると、通知キーワード・タグの大文字/小文字の区別を行いません。\r\n例えば、キーワード「RTA」を通知対象にしていると、\r\n完全一致する「RTA」の他に「rta」や「RtA」も通知対象として扱" +
                    "います。");
            this.keywordcheck.UseVisualStyleBackColor = true;
            // 
            // hServerCheck
            // 
            this.hServerCheck.AutoSize = true;
            this.hServerCheck.Location = new System.Drawing.Point(20, 114);
            this.hServerCheck.Name = "hServerCheck";
            this.hServerCheck.Size = new System.Drawing.Size(225, 17);
            this.hServerCheck.TabIndex = 4;
            this.hServerCheck.Text = "h付きサーバに接続する(Livetubeのみ)";
            this.ToolTip.SetToolTip(this.hServerCheck, "チェックを有効にすると、ブラウザでLivetubeの配信ページを開く時に、\r\nhttp://livetube.cc ではなく、 http://h.livetube.cc にアクセスしに行く" +
                    "ようになります。");
            this.hServerCheck.UseVisualStyleBackColor = true;
            // 
            // ViewProgramSite
            // 
            this.ViewProgramSite.AutoSize = true;
            this.ViewProgramSite.Location = new System.Drawing.Point(19, 18);
            this.ViewProgramSite.Name = "ViewProgramSite";
            this.ViewProgramSite.Size = new System.Drawing.Size(139, 16);
            this.ViewProgramSite.TabIndex = 8;
            this.ViewProgramSite.Text = "配信サイト名も表示する";
            this.ToolTip.SetToolTip(this.ViewProgramSite, "チェックを有効にすると、番組表に配信サイト名のカラムが追加されます。");
            this.ViewProgramSite.UseVisualStyleBackColor = true;
            // 
            // ButtonSave
            // 
            this.ButtonSave.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonSave.Location = new System.Drawing.Point(347, 415);
            this.ButtonSave.Name = "ButtonSave";
            this.ButtonSave.Size = new System.Drawing.Size(84, 35);
            this.ButtonSave.TabIndex = 16;
            this.ButtonSave.Text = "適用";
            this.ButtonSave.UseVisualStyleBackColor = true;
            this.ButtonSave.Click += new System.EventHandler(this.ButtonSave_Click);
            // 
            // ButtonCancel
            // 
            this.ButtonCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonCancel.Location = new System.Drawing.Point(256, 415);
            this.ButtonCancel.Name = "ButtonCancel";
            this.ButtonCancel.Size = new System.Drawing.Size(84, 35);
            this.ButtonCancel.TabIndex = 15;
            this.ButtonCancel.Text = "キャンセル";
            this.ButtonCancel.UseVisualStyleBackColor = true;
            this.ButtonCancel.Click += new System.EventHandler(this.ButtonCancel_Click);
            // 
            // ButtonOK
            // 
            this.ButtonOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.ButtonOK.Location = new System.Drawing.Point(166, 415);
            this.ButtonOK.Name = "ButtonOK";
            this.ButtonOK.Size = new System.Drawing.Size(84, 35);
            this.ButtonOK.TabIndex = 14;
            this.ButtonOK.Text = "OK";
            this.ButtonOK.UseVisualStyleBackColor = true;
            this.ButtonOK.Click += new System.EventHandler(this.ButtonOK_Click);
            // 
            // ViewUserNum
            // 
            this.ViewUserNum.AutoSize = true;
            this.ViewUserNum.Location = new System.Drawing.Point(189, 40);
            this.ViewUserNum.Name = "ViewUserNum";
            this.ViewUserNum.Size = new System.Drawing.Size(158, 16);
            this.ViewUserNum.TabIndex = 11;
            this.ViewUserNum.Text = "現在の視聴者数を表示する";
            this.ToolTip.SetToolTip(this.ViewUserNum, "チェックを有効にすると、番組表に現在の視聴者数のカラムが追加されます。");
            this.ViewUserNum.UseVisualStyleBackColor = true;
            // 
            // ViewMaxUserNum
            // 
            this.ViewMaxUserNum.AutoSize = true;
            this.ViewMaxUserNum.Location = new System.Drawing.Point(19, 40);
            this.ViewMaxUserNum.Name = "ViewMaxUserNum";
            this.ViewMaxUserNum.Size = new System.Drawing.Size(158, 16);
            this.ViewMaxUserNum.TabIndex = 10;
            this.ViewMaxUserNum.Text = "最大の視聴者数を表示する";
            this.ToolTip.SetToolTip(this.ViewMaxUserNum, "チェックを有効にすると、番組表に最大の視聴者数のカラムが追加されます。");
            this.ViewMaxUserNum.UseVisualStyleBackColor = true;
            // 
            // ViewCommentNum
            // 
            this.ViewCommentNum.AutoSize = true;
            this.ViewCommentNum.Location = new System.Drawing.Point(19, 62);
            this.ViewCommentNum.Name = "ViewCommentNum";
            this.ViewCommentNum.Size = new System.Drawing.Size(121, 16);
            this.ViewCommentNum.TabIndex = 12;
            this.ViewCommentNum.Text = "コメント数を表示する";
            this.ToolTip.SetToolTip(this.ViewCommentNum, "チェックを有効にすると、番組表にコメント数のカラムが追加されます。");
            this.ViewCommentNum.UseVisualStyleBackColor = true;
            // 
            // ViewTag
            // 
            this.ViewTag.AutoSize = true;
            this.ViewTag.Location = new System.Drawing.Point(189, 62);
            this.ViewTag.Name = "ViewTag";
            this.ViewTag.Size = new System.Drawing.Size(117, 16);
            this.ViewTag.TabIndex = 13;
            this.ViewTag.Text = "タグ情報を表示する";
            this.ToolTip.SetToolTip(this.ViewTag, "チェックを有効にすると、番組表にタグ情報のカラムが追加されます。");
            this.ViewTag.UseVisualStyleBackColor = true;
            // 
            // ViewTotalUserNum
            // 
            this.ViewTotalUserNum.AutoSize = true;
            this.ViewTotalUserNum.Location = new System.Drawing.Point(189, 18);
            this.ViewTotalUserNum.Name = "ViewTotalUserNum";
            this.ViewTotalUserNum.Size = new System.Drawing.Size(158, 16);
            this.ViewTotalUserNum.TabIndex = 9;
            this.ViewTotalUserNum.Text = "視聴者数の累計を表示する";
            this.ToolTip.SetToolTip(this.ViewTotalUserNum, "チェックを有効にすると、番組表に最大の視聴者数のカラムが追加されます。");
            this.ViewTotalUserNum.UseVisualStyleBackColor = true;
            // 
            // AppendSetting
            // 
            this.AppendSetting.Controls.Add(this.ViewTotalUserNum);
            this.AppendSetting.Controls.Add(this.ViewTag);
            this.AppendSetting.Controls.Add(this.ViewCommentNum);
            this.AppendSetting.Controls.Add(this.ViewMaxUserNum);
            this.AppendSetting.Controls.Add(this.ViewUserNum);
            this.AppendSetting.Controls.Add(this.ViewProgramSite);
            this.AppendSetting.Location = new System.Drawing.Point(13, 325);
            this.AppendSetting.Name = "AppendSetting";
            this.AppendSetting.Size = new System.Drawing.Size(418, 84);
            this.AppendSetting.TabIndex = 11;
            this.AppendSetting.TabStop = false;
            this.AppendSetting.Text = "番組表追加項目(再起動で有効)";
            // 
            // DontShowNiconico
            // 
            this.DontShowNiconico.AutoSize = true;
            this.DontShowNiconico.Location = new System.Drawing.Point(20, 183);
            this.DontShowNiconico.Name = "DontShowNiconico";
            this.DontShowNiconico.Size = new System.Drawing.Size(395, 17);
            this.DontShowNiconico.TabIndex = 8;
            this.DontShowNiconico.Text = "配信情報にニコニコ動画を含む場合表示対象外にする(CaveTubeのみ)";
            this.ToolTip.SetToolTip(this.DontShowNiconico, "チェックを有効にすると、配信情報にニコニコ動画のURLを見つけた場合、表示対象外にします。");
            this.DontShowNiconico.UseVisualStyleBackColor = true;
            // 
            // ConfigForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(435, 462);
            this.Controls.Add(this.AppendSetting);
            this.Controls.Add(this.ButtonOK);
            this.Controls.Add(this.ButtonCancel);
            this.Controls.Add(this.ButtonSave);
            this.Controls.Add(this.ConfigSetting);
            this.Controls.Add(this.BrowserText);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(451, 500);
            this.MinimumSize = new System.Drawing.Size(451, 500);
            this.Name = "ConfigForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "設定ウィンドウ";
            this.ToolTip.SetToolTip(this, "チェックを有効にすると、番組表を開いていた時に配信取得間隔を経過した場合に、\r\n新しい情報で番組表の再描画を行います。\r\nただし、番組表に何か操作をしていた場合も、再描画してしまうので注意し" +
                    "てください。");
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ConfigForm_FormClosing);
            this.Load += new System.EventHandler(this.ConfigForm_Load);
            this.BrowserText.ResumeLayout(false);
            this.BrowserText.PerformLayout();
            this.ConfigSetting.ResumeLayout(false);
            this.ConfigSetting.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.VolumeBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.RssTime)).EndInit();
            this.AppendSetting.ResumeLayout(false);
            this.AppendSetting.PerformLayout();
            this.ResumeLayout(false);
        }
        
        /// <summary>
        /// After the form is scaled for font or DPI, pins the minimum and maximum size to the
        /// scaled size. The designer's fixed 451x500 limits would otherwise undo the scaling and
        /// the window would stop being fixed-size at the new scale.
        /// </summary>
        protected override void ScaleControl(System.Drawing.SizeF factor, BoundsSpecified specified) {
            base.ScaleControl(factor, specified);
            this.MinimumSize = this.MaximumSize = this.Size;
        }
        
        private void ConfigForm_Load(object sender, EventArgs e) {
            System.Diagnostics.Debug.WriteLine("コンフィグフォームロード");
        }
        
        /// <summary>
        /// Every close saves the current control values first, even if Apply was never pressed. A
        /// user close is cancelled and only hides the form, so the instance can be reused. Any
        /// other close reason lets the form really close.
        /// </summary>
        private void ConfigForm_FormClosing(object sender, FormClosingEventArgs e) {
            System.Diagnostics.Debug.WriteLine("コンフィグフォームクローズ");
            this.ButtonSave_Click(sender, e);
            if ((e.CloseReason == CloseReason.UserClosing)) {
                e.Cancel = true;
                this.Visible = false;
            }
            else {
                e.Cancel = false;
                this.Visible = false;
            }
        }
        
        /// <summary>
        /// The path text box is read-only, so this dialog is the only way to change it. FilterIndex
        /// is 1-based, so 2 selects the exe filter, and the path changes only when the user
        /// confirms with OK.
        /// </summary>
        private void ButtonBrowser_Click(object sender, EventArgs e) {
            this.OpenFileDialog.InitialDirectory = System.Windows.Forms.Application.StartupPath;
            this.OpenFileDialog.Filter = "All files (*.*)|*.*|exe files (*.exe)|*.exe";
            this.OpenFileDialog.FilterIndex = 2;
            this.OpenFileDialog.RestoreDirectory = true;
            if ((this.OpenFileDialog.ShowDialog() == DialogResult.OK)) {
                this.BrowserString.Text = this.OpenFileDialog.FileName;
            }
        }
        
        private void VolumeBar_Scroll(object sender, EventArgs e) {
            this.SoundVolumeText.Text = "お知らせ音のボリューム：" + System.Convert.ToString(this.VolumeBar.Value) + "％";
        }
        
        /// <summary>
        /// Converts minutes back to milliseconds: 15 * 60 * 1000 = 900000. The largest allowed
        /// value, 60, gives 3600000, which fits in an int.
        /// </summary>
        private void ButtonSave_Click(object sender, EventArgs e) {
            int msec = 1000;
            int min = 60;
            System.Diagnostics.Debug.WriteLine("適用 ボタンクリック");
            this.ConfigNodeDat.SleepTime = System.Convert.ToInt32(this.RssTime.Value * min * msec);
            // The new interval applies to the running timer straight away, without a restart.
            this.NetworkTimer.Interval = this.ConfigNodeDat.SleepTime;
            this.ConfigNodeDat.BrowserPath = this.BrowserString.Text;
            this.ConfigNodeDat.hServer = this.hServerCheck.Checked;
            this.ConfigNodeDat.keywordCvt = this.keywordcheck.Checked;
            this.ConfigNodeDat.UpdateSync = this.UpdateSync.Checked;
            this.ConfigNodeDat.LivetubeJson = this.LivetubeJson.Checked;
            this.ConfigNodeDat.DisableProgramListByBrowser = this.DisableProgramListByBrowser.Checked;
            this.ConfigNodeDat.DisableFirstNotify = this.DisableFirstNotify.Checked;
            this.ConfigNodeDat.DontShowNiconico = this.DontShowNiconico.Checked;
            this.ConfigNodeDat.SoundVolume = this.VolumeBar.Value;
            this.ConfigNodeDat.ViewProgramSite = this.ViewProgramSite.Checked;
            this.ConfigNodeDat.ViewTotalUserNum = this.ViewTotalUserNum.Checked;
            this.ConfigNodeDat.ViewMaxUserNum = this.ViewMaxUserNum.Checked;
            this.ConfigNodeDat.ViewUserNum = this.ViewUserNum.Checked;
            this.ConfigNodeDat.ViewCommentNum = this.ViewCommentNum.Checked;
            this.ConfigNodeDat.ViewTag = this.ViewTag.Checked;
            this.ConfigNodeDat.ConfigFormPos = this.Location;
            System.Diagnostics.Debug.WriteLine("SleepTime: " + System.Convert.ToString(this.ConfigNodeDat.SleepTime));
            // FileMode.Create overwrites a leftover temporary file. The stream is opened before
            // the try, so only errors thrown while serializing reach the logging path below.
            this.fs = new System.IO.FileStream((this.ConfigFileName + ".tmp"), System.IO.FileMode.Create, System.IO.FileAccess.Write);
            try {
                this.serializer = new System.Xml.Serialization.XmlSerializer(this.ConfigNodeDat.GetType());
                this.serializer.Serialize(this.fs, this.ConfigNodeDat);
            }
            catch (System.InvalidOperationException errmsg) {
                this.logger.WriteLine("リストXML書き込み失敗");
                this.logger.WriteLine(errmsg.Message);
                System.Exception inner = errmsg.InnerException;
                this.logger.WriteLine((inner != null) ? inner.Message : errmsg.Message);
                this.fs.Close();
                File.Delete(this.ConfigFileName + ".tmp");
                return;
            }
            this.fs.Close();
            // File.Move cannot overwrite an existing file, so the old file is deleted first.
            // File.Delete does nothing when that file is absent, for example on the first save.
            if (File.Exists(this.ConfigFileName + ".tmp")) {
                File.Delete(this.ConfigFileName);
                File.Move(this.ConfigFileName + ".tmp", this.ConfigFileName);
            }
            System.Diagnostics.Debug.WriteLine("コンフィグXML書き出し完了");
            this.logger.WriteLine(" [Info]: コンフィグXML書き出し完了");
        }
        
        private void ButtonOK_Click(object sender, EventArgs e) {
            System.Diagnostics.Debug.WriteLine("コンフィグフォームOKクリック");
            this.ButtonSave_Click(sender, e);
            this.Visible = false;
        }
        
        /// <summary>
        /// Hides the form without saving. The edited control values stay in the hidden form, and
        /// the next Apply, OK or close writes them.
        /// </summary>
        private void ButtonCancel_Click(object sender, EventArgs e) {
            System.Diagnostics.Debug.WriteLine("コンフィグフォームキャンセルクリック");
            this.Visible = false;
        }
        
        /// <summary>
        /// When disposing, the try/finally makes sure the base form is disposed even if disposing
        /// the component container throws.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                try {
                    this.DisposeComponents();
                }
                finally {
                    base.Dispose(true);
                }
            }
            else {
                base.Dispose(false);
            }
        }
    }
}
