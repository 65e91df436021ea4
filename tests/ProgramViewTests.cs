/*
 * Checks the list as users see it. This covers row order and cells, pink-marked notify matches,
 * sorting by column clicks, the notify and NG add buttons and the files they write, opening a row
 * in the browser, and how NG entries filter Program. Each test builds its own App with its own
 * config tweaks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LivetubeBalloon;
using Xunit;

public class ProgramViewTests {
	static string[] Column(App app, int column) {
		return app.View.Items.Cast<ListViewItem>().Select(item => item.SubItems[column].Text).ToArray();
	}

	static bool[] Marked(App app) {
		return app.View.Items.Cast<ListViewItem>().Select(item => item.BackColor != app.View.BackColor).ToArray();
	}

	/// <summary>
	/// Json switches Livetube to the JSON feed, drops Himawari and shows the max-viewer column,
	/// which gives the five rows these tests expect.
	/// </summary>
	static Action<ConfigNode> Json = config => {
		config.LivetubeJson = true;
		config.EnableHimawari = false;
		config.ViewMaxUserNum = true;
	};

	[Fact]
	public void TheListIsSortedFilledAndMarksNotifiedRows() {
		NotifyNode[] notify = { new NotifyNode { server = "CaveTube", keyword = "bgm" } };
		using(App app = new App(config => {
			Json(config);
			// sortColumn 5 is total viewers and sortTUser 1 picks the descending comparer, so 1200
			// comes first.
			config.sortColumn = 5;
			config.sortTUser = 1;
		}, notify)) {
			Assert.Equal(new[] { "speedrunner", "speedrunner", "tanaka", "musician", "painter" }, Column(app, 2));
			Assert.Equal(new[] { "1200", "540", "340", "210", "88" }, Column(app, 5));
			Assert.Equal(new[] { "RTA本番", "CaveTube", "540", "61", "48", "1320", "ゲーム RTA" },
			             new[] { 1, 4, 5, 6, 7, 8, 9 }.Select(index => app.View.Items[1].SubItems[index].Text));
			Assert.Equal(new[] { false, false, false, true, false }, Marked(app));
			Assert.StartsWith("更新日時：" + DateTime.Now.ToString("yyyy/MM/dd "), app.Get<ToolStripStatusLabel>("toolStatusText").Text);
			// With Files empty, every feed request gets 404, so after an update and the
			// status-strip click the view has no rows.
			app.Server.Files.Clear();
			app.Get<Button>("ButtonUpdate").PerformClick();
			app.Call("statusStrip_Click", null, new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
			Assert.Empty(app.View.Items);
		}
	}

	[Fact]
	public void AColumnClickSortsByItAndTheNextTurnsTheOrder() {
		using(App app = new App()) {
			// Three more items (ids 5 to 7) on the Himawari page bring the list to eleven rows,
			// shown by ascending number until the first click on column 0 reverses it.
			app.Server.Files["/himawari0"] = app.Server.Files["/himawari0"].Replace("</channel>", string.Concat(Enumerable.Range(5, 3).Select(id =>
				"<item>\n<title>t</title>\n<link>http://himast.in/watch.php?id=" + id + "</link>\n<description>配信者:&lt;b&gt;user" + id +
				"&lt;/b&gt;</description>\n<pubDate>Thu, 10 Dec 2026 12:00:00 GMT</pubDate>\n</item>\n")) + "</channel>");
			app.Get<Button>("ButtonUpdate").PerformClick();
			string[] numbers = Enumerable.Range(1, 11).Select(number => number.ToString()).ToArray();
			Assert.Equal(numbers, Column(app, 0));
			app.Call("ProgramView_ColumnClick", app.View, new ColumnClickEventArgs(0));
			Assert.Equal(numbers.Reverse(), Column(app, 0));
		}
		using(App app = new App(Json)) {
			// The first click on total viewers sorts largest first, a second click on the same
			// column reverses the order, and a click on column 4 sorts by site.
			app.Call("ProgramView_ColumnClick", app.View, new ColumnClickEventArgs(5));
			Assert.Equal(new[] { "1200", "540", "340", "210", "88" }, Column(app, 5));
			app.Call("ProgramView_ColumnClick", app.View, new ColumnClickEventArgs(5));
			Assert.Equal(new[] { "88", "210", "340", "540", "1200" }, Column(app, 5));
			app.Call("ProgramView_ColumnClick", app.View, new ColumnClickEventArgs(4));
			Assert.Equal(new[] { "Livetube", "Livetube", "Livetube", "CaveTube", "CaveTube" }, Column(app, 4));
		}
		using(App app = new App(config => {
			Json(config);
			config.ViewProgramSite = false;
		})) {
			// With the site column hidden, ListView column 4 is total viewers, so the click sorts
			// by that instead of by site.
			app.Call("ProgramView_ColumnClick", app.View, new ColumnClickEventArgs(4));
			Assert.Equal(new[] { "1200", "540", "340", "210", "88" }, Column(app, 4));
			app.Call("ProgramView_ColumnClick", app.View, new ColumnClickEventArgs(4));
			Assert.Equal(new[] { "88", "210", "340", "540", "1200" }, Column(app, 4));
		}
	}

	[Fact]
	public void NotifyAddWritesTheListAndMarksTheRow() {
		using(App app = new App(config => config.EnableHimawari = false)) {
			app.ClickOn("painter", "ButtonAdd");
			NotifyNode[] saved = App.Read<NotifyNode[]>(Path.Combine(App.ConfigDir, "NotifyList.xml"));
			Assert.Equal(new[] { "Livetube", "painter", "painter" }, new[] { saved[0].server, saved[0].author, saved[0].nickName });
			Assert.Equal(Column(app, 2).Select(author => author == "painter"), Marked(app));
		}
	}

	[Fact]
	public void NgAddWritesTheListAndTakesTheBroadcasterOut() {
		using(App app = new App(config => config.EnableHimawari = false)) {
			// The NG entry names Livetube only, so speedrunner's CaveTube row stays.
			app.ClickOn("speedrunner", "ButtonNgAdd");
			NgWordNode[] saved = App.Read<NgWordNode[]>(Path.Combine(App.ConfigDir, "NgList.xml"));
			Assert.Equal(new[] { "Livetube", "speedrunner" }, new[] { saved[0].serverNg, saved[0].NgAuthorName });
			Assert.Equal(new[] { "tanaka", "painter", "speedrunner", "musician" }, Column(app, 2));
			Assert.Equal(new[] { "Livetube", "Livetube", "CaveTube", "CaveTube" }, Column(app, 4));
		}
	}

	[Fact]
	public void OpenStartsTheBrowserWithTheUrlOnlyForWebUrls() {
		using(App app = new App(config => config.hServer = true)) {
			// A file: link replaces one Himawari URL. Opening radio's row is refused and logged,
			// while the tanaka row opens with the h.livetube.cc host that hServer selects.
			app.Server.Files["/himawari0"] = app.Server.Files["/himawari0"].Replace("http://himast.in/watch.php?id=104", "file:///etc/passwd");
			app.Get<Button>("ButtonUpdate").PerformClick();
			app.ClickOn("radio", "ButtonOpen");
			app.ClickOn("tanaka", "ButtonOpen");
			Assert.Equal("http://h.livetube.cc/tanaka/asamade\n", App.OpenedUrls());
			Assert.Contains("配信URLが不正です", app.Log);
			Assert.True(app.Form.Visible);
		}
		using(App app = new App(config => config.DisableProgramListByBrowser = true)) {
			// Enter with no row selected opens nothing and leaves the form shown. Opening camera's
			// row then hides the form because DisableProgramListByBrowser is set.
			app.Call("ProgramView_KeyUp", app.View, new KeyEventArgs(Keys.Enter));
			Assert.True(app.Form.Visible);
			app.ClickOn("camera", "ButtonOpen");
			Assert.Equal("http://himast.in/watch.php?id=101\n", App.OpenedUrls());
			Assert.False(app.Form.Visible);
		}
	}

	[Fact]
	public void TheNgListTakesOutWhatItsSiteAndFieldsMatch() {
		using(App app = new App(Json)) {
			// The NG list is edited in place and UpdateProgramList rebuilds Program from it, so
			// each call to shown reflects the latest entry.
			List<NgWordNode> ng = app.Get<List<NgWordNode>>("NgWordNodeList");
			ConfigNode config = app.Get<ConfigNode>("ConfigNodeDat");
			Func<string[]> shown = () => {
				app.Call("UpdateProgramList");
				return app.Get<List<ProgramNode>>("Program").Select(node => node.server + ":" + node.AuthorName).ToArray();
			};
			ng.Add(new NgWordNode { serverNg = "CaveTube", NgAuthorName = "speedrunner", NgKeyword = "", NgTag = "" });
			Assert.Equal(new[] { "Livetube:tanaka", "Livetube:speedrunner", "Livetube:painter", "CaveTube:musician" }, shown());
			// nicolover appears only once DontShowNiconico is false, so that setting had been
			// holding it out.
			config.DontShowNiconico = false;
			Assert.Contains("CaveTube:nicolover", shown());
			// Keyword and tag must both match. Case-sensitive, the lowercase rta removes nothing;
			// ignoring case removes speedrunner on both sites.
			ng[0] = new NgWordNode { serverNg = "全部", NgAuthorName = "", NgKeyword = "rta", NgTag = "ゲーム" };
			config.keywordCvt = false;
			Assert.Equal(6, shown().Length);
			config.keywordCvt = true;
			Assert.DoesNotContain("Livetube:speedrunner", shown());
			Assert.DoesNotContain("CaveTube:speedrunner", shown());
			ng[0] = new NgWordNode { serverNg = "全部", NgAuthorName = "", NgKeyword = "", NgTag = "ピアノ" };
			Assert.Equal(new[] { "Livetube:tanaka", "Livetube:speedrunner", "Livetube:painter", "CaveTube:speedrunner", "CaveTube:nicolover" }, shown());
			// The feed's tag becomes lowercase rta. With keywordCvt still true, the tag Rta
			// matches it after the update.
			app.Server.Files["/livetube.json"] = app.Server.Files["/livetube.json"].Replace("\"RTA\"", "\"rta\"");
			app.Get<Button>("ButtonUpdate").PerformClick();
			ng[0] = new NgWordNode { serverNg = "Livetube", NgAuthorName = "", NgKeyword = "", NgTag = "Rta" };
			Assert.DoesNotContain("Livetube:speedrunner", shown());
		}
	}
}
