/*
 * Checks how App starts, exits and hides: the window place, size and columns it opens with, the
 * first fetch and fresh log, the settings Config.xml keeps on exit, and how closing differs from
 * ending.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LivetubeBalloon;
using Xunit;

public class StartTests {
	[Fact]
	public void StartReadsTheSettingsOpensTheListAndFetchesAtOnce() {
		// Leaves text from an earlier run in the log file; the later DoesNotContain check expects
		// start to replace it.
		File.WriteAllText(Path.Combine(Application.StartupPath, "LivetubeBalloon.log"), "previous run\n");
		// The third argument gives an NG list with one keyword row, BGM, which the first fetch
		// already applies.
		using(App app = new App(config => config.EnableHimawari = false, null, new[] { new NgWordNode { serverNg = "全部", NgAuthorName = "", NgKeyword = "BGM", NgTag = "" } })) {
			Assert.Equal(new Point(40, 40), app.Form.Location);
			Assert.Equal(new Size(900, 320), app.Form.Size);
			Assert.Equal(new[] { "No", "配信名", "配信者名", "開始時刻", "配信サイト", "累計視聴者数", "視聴者数", "コメント数", "タグ情報" },
			             app.View.Columns.Cast<ColumnHeader>().Select(column => column.Text));
			Assert.Equal(new[] { 30, 240, 80, 120, 70, 50, 50, 50, 90 }, app.View.Columns.Cast<ColumnHeader>().Select(column => column.Width));
			Assert.True(app.Get<ToolStripMenuItem>("MenuSiteCaveTube").Checked);
			Assert.False(app.Get<ToolStripMenuItem>("MenuSiteHimawari").Checked);
			Timer timer = app.Get<Timer>("NetworkTimer");
			Assert.True(timer.Enabled);
			// 600000 milliseconds is ten minutes between fetches.
			Assert.Equal(600000, timer.Interval);
			Assert.Equal(new[] { "tanaka", "speedrunner", "painter", "speedrunner" }, app.View.Items.Cast<ListViewItem>().Select(item => item.SubItems[2].Text));
			Assert.DoesNotContain("previous run", app.Log);
			Assert.Contains("初期設定完了", app.Log);
		}
	}

	[Fact]
	public void ExitKeepsThePlaceTheSizeAndEveryColumnWidth() {
		using(App app = new App(config => {
			config.ViewMaxUserNum = false;
			config.ViewTag = false;
			// Ten widths with two view options off; the saved array must keep all ten, with only
			// the entry at index 1 taking the new width 200.
			config.ProgramListWidth = new[] { 30, 240, 80, 120, 70, 61, 62, 63, 64, 95 };
		})) {
			app.Form.Location = new Point(100, 60);
			app.Form.Size = new Size(700, 300);
			app.View.Columns[1].Width = 200;
			app.Get<ToolStripMenuItem>("MenuEnd").PerformClick();
			ConfigNode saved = App.Read<ConfigNode>(Path.Combine(App.ConfigDir, "Config.xml"));
			Assert.Equal(new Point(100, 60), saved.ProgramPos);
			Assert.Equal(new Size(700, 300), saved.ProgramListSize);
			Assert.Equal(new[] { 30, 200, 80, 120, 70, 61, 62, 63, 64, 95 }, saved.ProgramListWidth);
			Assert.True(app.Form.IsDisposed);
		}
	}

	[Fact]
	public void ClosingHidesTheWindowAndTheTrayBringsItBack() {
		using(App app = new App()) {
			app.Get<Button>("ButtonClose").PerformClick();
			Assert.False(app.Form.Visible);
			app.Call("TaskTrayIcon_MouseDoubleClick", null, new MouseEventArgs(MouseButtons.Left, 2, 0, 0, 0));
			Assert.True(app.Form.Visible);
			// Closing the form hides it without disposing it, unlike MenuEnd in the test above.
			app.Form.Close();
			Assert.False(app.Form.Visible);
			Assert.False(app.Form.IsDisposed);
			app.Get<ToolStripMenuItem>("MenuProgram").PerformClick();
			Assert.True(app.Form.Visible);
		}
	}
}
