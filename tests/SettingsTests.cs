/*
 * Drives the settings windows and site menu items of a running App through their own controls,
 * then checks the XML files written under App.ConfigDir and the rows in app.View. Type and Press
 * imitate user input and pump messages with Application.DoEvents, so each change lands before the
 * next assertion. Each test owns its App in a using block.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LivetubeBalloon;
using Xunit;

public class SettingsTests {
	/// <summary>
	/// Flattens each list row to site:author from subitems 4 and 2, so a whole list can be compared
	/// in display order with one array.
	/// </summary>
	static string[] Authors(App app) {
		return app.View.Items.Cast<ListViewItem>().Select(item => item.SubItems[4].Text + ":" + item.SubItems[2].Text).ToArray();
	}

	/// <summary>
	/// Types into a cell of the grid's new row as a user would, and leaves the cell.
	/// </summary>
	static void Type(DataGridView grid, int column, string text) {
		grid.CurrentCell = grid[column, grid.NewRowIndex];
		grid.BeginEdit(true);
		grid.EditingControl.Text = text;
		// Marks the cell dirty so that EndEdit treats the text put into the editing control as an
		// edit to commit.
		grid.NotifyCurrentCellDirty(true);
		grid.EndEdit();
		Application.DoEvents();
	}

	/// <summary>
	/// Searches all child controls for the name and clicks the first match; a missing name throws
	/// at the [0] index.
	/// </summary>
	static void Press(Form form, string button) {
		((Button)form.Controls.Find(button, true)[0]).PerformClick();
		Application.DoEvents();
	}

	[Fact]
	public void TheNotifyWindowWritesItsRowsAndTheListMarksThem() {
		using(App app = new App(config => config.EnableHimawari = false)) {
			app.Call("MenuSetting_Click", null, EventArgs.Empty);
			NotifyList window = app.Get<NotifyList>("Notifylist");
			Assert.True(window.Visible);
			// Column 3 is the keyword; the saved row is expected to carry 全部 as its server without
			// it being typed.
			Type(window.GetNotifyView(), 3, "bgm");
			Press(window, "ButtonOK");
			Assert.False(window.Visible);
			NotifyNode saved = App.Read<NotifyNode[]>(Path.Combine(App.ConfigDir, "NotifyList.xml")).Single();
			Assert.Equal(new[] { "全部", "bgm" }, new[] { saved.server, saved.keyword });
			app.Get<Button>("ButtonUpdate").PerformClick();
			// The lowercase keyword marks the title containing BGM, so the test expects keyword
			// matching to ignore case.
			Assert.Equal(new[] { "作業用BGM" }, app.View.Items.Cast<ListViewItem>().Where(item => item.BackColor != app.View.BackColor).Select(item => item.SubItems[1].Text));
			app.Call("MenuSetting_Click", null, EventArgs.Empty);
			window.GetNotifyView().Rows.Add("CaveTube"); // a row with only its site chosen
			Type(window.GetNotifyView(), 2, "painter");
			Press(window, "ButtonSave");
			// The row with only its site set is still written, with an empty author, ahead of the
			// typed row.
			Assert.Equal(new[] { "", "painter" }, App.Read<NotifyNode[]>(Path.Combine(App.ConfigDir, "NotifyList.xml")).Select(node => node.author));
			// A lone surrogate; after saving, the file must still hold the two earlier rows.
			Type(window.GetNotifyView(), 3, "\ud800");
			Press(window, "ButtonSave");
			Assert.Equal(2, App.Read<NotifyNode[]>(Path.Combine(App.ConfigDir, "NotifyList.xml")).Length);
		}
	}

	[Fact]
	public void TheNgWindowWritesItsRowsAndTheListLeavesThemOut() {
		using(App app = new App(config => config.EnableHimawari = false)) {
			app.Call("MenuNgList_Click", null, EventArgs.Empty);
			NgWordList window = app.Get<NgWordList>("NgWordlist");
			Type(window.GetNgView(), 3, "ピアノ");
			Press(window, "ButtonSave");
			// Unlike ButtonOK, ButtonSave writes without hiding the window.
			Assert.True(window.Visible);
			NgWordNode saved = App.Read<NgWordNode[]>(Path.Combine(App.ConfigDir, "NgList.xml")).Single();
			Assert.Equal(new[] { "全部", "ピアノ" }, new[] { saved.serverNg, saved.NgTag });
			Type(window.GetNgView(), 1, "\ud800");
			Press(window, "ButtonSave");
			Assert.Equal("ピアノ", App.Read<NgWordNode[]>(Path.Combine(App.ConfigDir, "NgList.xml")).Single().NgTag);
			Press(window, "ButtonClose");
			Assert.False(window.Visible);
			app.Get<Button>("ButtonUpdate").PerformClick();
			Assert.Equal(new[] { "Livetube:tanaka", "Livetube:speedrunner", "Livetube:painter", "CaveTube:speedrunner" }, Authors(app));
		}
	}

	[Fact]
	public void TheConfigWindowWritesTheSettingsAndSetsTheTimer() {
		using(App app = new App()) {
			app.Get<ToolStripMenuItem>("MenuConfig").PerformClick();
			ConfigForm window = app.Get<ConfigForm>("Configform");
			// Checking the buttons against the client area at this size catches controls placed
			// outside a window that cannot grow.
			window.Size = window.MaximumSize; // as a window manager holds a fixed-size window
			Assert.All(new[] { "ButtonOK", "ButtonCancel", "ButtonSave" }, button =>
				Assert.True(window.ClientRectangle.Contains(window.Controls.Find(button, true)[0].Bounds), button));
			((NumericUpDown)window.Controls.Find("RssTime", true)[0]).Value = 25;
			((CheckBox)window.Controls.Find("hServerCheck", true)[0]).Checked = true;
			Press(window, "ButtonOK");
			Assert.False(window.Visible);
			// The 25 in RssTime becomes 25 × 60 × 1000 = 1500000 milliseconds, on the timer and as
			// SleepTime.
			Assert.Equal(1500000, app.Get<Timer>("NetworkTimer").Interval);
			ConfigNode saved = App.Read<ConfigNode>(Path.Combine(App.ConfigDir, "Config.xml"));
			Assert.Equal(1500000, saved.SleepTime);
			Assert.True(saved.hServer);
			app.Get<ToolStripMenuItem>("MenuConfig").PerformClick();
			window = app.Get<ConfigForm>("Configform");
			// The lone surrogate must not replace the saved settings, so SleepTime still reads
			// 1500000.
			window.Controls.Find("BrowserString", true)[0].Text = "\ud800";
			Press(window, "ButtonSave");
			Assert.Equal(1500000, App.Read<ConfigNode>(Path.Combine(App.ConfigDir, "Config.xml")).SleepTime);
		}
	}

	[Fact]
	public void TurningASiteOffAndOnTakesItsBroadcastsOutAndBack() {
		using(App app = new App(config => config.EnableHimawari = false)) {
			ToolStripMenuItem caveTube = app.Get<ToolStripMenuItem>("MenuSiteCaveTube");
			caveTube.PerformClick();
			Assert.False(caveTube.Checked);
			Assert.Equal(new[] { "Livetube:tanaka", "Livetube:speedrunner", "Livetube:painter" }, Authors(app));
			app.Get<ToolStripMenuItem>("MenuSiteHimawari").PerformClick();
			Assert.Equal(new[] { "Livetube:tanaka", "Livetube:speedrunner", "Livetube:painter", "ひまわりストリーム:camera", "ひまわりストリーム:cook", "ひまわりストリーム:radio" }, Authors(app));
			caveTube.PerformClick();
			// Eight rows: the six above plus two CaveTube rows.
			Assert.Equal(8, Authors(app).Length);
		}
	}
}
