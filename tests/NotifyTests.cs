/*
 * Runs the whole program through App with one notify entry for tanaka. It checks which balloons
 * appear, that a click opens the live URL, that the fetch worker waits on each balloon, and what
 * DisableFirstNotify keeps. The second test calls IsNotifyProgram by reflection on one program to
 * pin down its matching rules.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using LivetubeBalloon;
using Xunit;

public class NotifyTests {
	static readonly NotifyNode[] Tanaka = { new NotifyNode { server = "Livetube", author = "tanaka", nickName = "tanaka" } };

	[Fact]
	public void AMatchGetsOneBalloonWhoseClickOpensIt() {
		using(App app = new App(null, Tanaka)) {
			Assert.Equal(new[] { "tanaka 朝まで雑談配信" }, app.Balloons);
			Assert.Equal("http://livetube.cc/tanaka/asamade\n", App.OpenedUrls());
			// A second fetch finds tanaka's id already in the entry's NowLiveIdList, so no new
			// balloon appears.
			app.Get<Button>("ButtonUpdate").PerformClick();
			Assert.Single(app.Balloons);
			app.ClickOn("painter", "ButtonAdd");
			app.ClickOn("speedrunner", "ButtonAdd");
			// From here on, balloons are not clicked, so the worker stays in ShowBalloon until
			// BaloonClick is called by hand; this is checked for each of the next two balloons.
			app.ClickBalloons = false;
			app.Call("NetworkTimer_Tick", null, EventArgs.Empty);
			System.ComponentModel.BackgroundWorker worker = app.Get<System.ComponentModel.BackgroundWorker>("NetworkThread");
			foreach(int shown in new[] { 2, 3 }) {
				Assert.True(App.RunUntil(() => app.Balloons.Count >= shown));
				Assert.False(App.RunUntil(() => worker.IsBusy == false, 500));
				app.Call("BaloonClick", null, EventArgs.Empty);
			}
			Assert.True(App.RunUntil(() => worker.IsBusy == false));
			Assert.Equal(new[] { "painter お絵かき配信 & 雑談", "speedrunner RTA練習 Part3" }, app.Balloons.Skip(1));
		}
		using(App app = new App(config => config.DisableFirstNotify = true, Tanaka)) {
			Assert.Empty(app.Balloons);
			// No balloon was shown, yet the live id was recorded, so this program will not raise a
			// balloon on later fetches.
			Assert.Equal(new[] { "http://livetube.cc/tanaka/asamade" }, app.Get<List<NotifyNode>>("NotifyNodeList")[0].NowLiveIdList);
		}
	}

	[Fact]
	public void AnEntryMatchesWhenItsSiteAndEveryFieldItFillsHold() {
		using(App app = new App()) {
			ProgramNode node = new ProgramNode { server = "CaveTube", AuthorName = "speedrunner", title = "RTA本番", tag = "ゲーム RTA" };
			Func<string, string, string, string, bool> matches = (server, author, keyword, tag) =>
				(bool)app.Call("IsNotifyProgram", new NotifyNode { server = server, author = author, keyword = keyword, tag = tag }, node);
			ConfigNode config = app.Get<ConfigNode>("ConfigNodeDat");
			config.keywordCvt = false;
			Assert.True(matches("CaveTube", "speedrunner", "", ""));
			Assert.True(matches("全部", "speedrunner", "", null));
			Assert.False(matches("Livetube", "speedrunner", "", ""));
			Assert.False(matches("全部", "", "", ""));
			// The author must be the whole name, and with keywordCvt false the keyword and tag
			// checks are case-sensitive.
			Assert.False(matches("全部", "speed", "", ""));
			Assert.True(matches("全部", "speedrunner", "本番", "RTA"));
			Assert.False(matches("全部", "speedrunner", "練習", ""));
			Assert.False(matches("全部", "", "rta", ""));
			Assert.False(matches("全部", "", "", "rta"));
			config.keywordCvt = true;
			Assert.True(matches("全部", "", "rta", ""));
			Assert.True(matches("全部", "", "", "rta"));
			Assert.False(matches("全部", "SPEEDRUNNER", "", ""));
		}
	}
}
