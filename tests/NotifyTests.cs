using System;
using System.Collections.Generic;
using System.IO;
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
			app.Get<Button>("ButtonUpdate").PerformClick();
			Assert.Single(app.Balloons);
		}
		using(App app = new App(config => config.DisableFirstNotify = true, Tanaka)) {
			Assert.Empty(app.Balloons);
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
