/*
 * Checks each site reader against FeedServer on loopback. Each test downloads a stub feed to
 * FileName, parses it into ProgramNode rows and compares the fields, and the last test checks how
 * ConvertDateTime turns Atom and RSS times into text. Atom and JSON expectations pass through
 * Local, so they hold in any time zone.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Xunit;

public class FeedTests {
	static readonly string FileName = Path.Combine(Application.StartupPath, "feed.tmp");

	/// <summary>
	/// Turns an ISO time with an offset into the local clock in the readers' yyyy/MM/dd HH:mm:ss
	/// form; for example, 11:15:00Z becomes 20:15:00 on a machine at UTC+9.
	/// </summary>
	static string Local(string time) {
		return DateTimeOffset.Parse(time, CultureInfo.InvariantCulture).LocalDateTime.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture);
	}

	[Fact]
	public void LivetubeAtomFeedListsEachEntry() {
		using(FeedServer server = new FeedServer()) {
			List<ProgramNode> list = new LivetubeAtomFeed(new Logger()).getProgramList(server.Url + "livetube.atom", FileName, 5000);
			Assert.Equal(new[] { "tanaka", "speedrunner", "painter" }, list.Select(node => node.AuthorName));
			Assert.Equal("RTA練習 Part3", list[1].title);
			Assert.Equal("http://livetube.cc/speedrunner/rta3", list[1].NowLiveId);
			Assert.Equal(Local("2026-12-10T20:15:00+09:00"), list[1].updateTime);
			Assert.Equal("Livetube", list[1].server);
			// With one entry's time made unparseable, the reader leaves that entry out, so the
			// second download lists only two authors.
			server.Files["/livetube.atom"] = server.Files["/livetube.atom"].Replace("2026-12-10T19:30:10+09:00", "yesterday");
			Assert.Equal(new[] { "tanaka", "speedrunner" }, new LivetubeAtomFeed(new Logger()).getProgramList(server.Url + "livetube.atom", FileName, 5000).Select(node => node.AuthorName));
			// The download leaves no .tmp file beside FileName.
			Assert.False(File.Exists(FileName + ".tmp"));
			DownloadFile download = new DownloadFile("Test", new Logger());
			// An unsupported scheme fails with NotSupportedException instead of downloading
			// anything.
			Assert.Throws<NotSupportedException>(() => download.Download("htp://127.0.0.1/", FileName, 5000));
			// The task must finish within five seconds, which also catches a download that never
			// returns.
			Assert.True(System.Threading.Tasks.Task.Run(() => download.Download(server.Url + "livetube.atom", FileName, 5000)).Wait(5000));
		}
	}

	[Fact]
	public void LivetubeJsonFeedAddsTagsAndCounts() {
		using(FeedServer server = new FeedServer()) {
			List<ProgramNode> list = new LivetubeJsonFeed(new Logger()).getProgramList(server.Url + "livetube.json", FileName, 5000);
			Assert.Equal(new[] { "tanaka", "speedrunner", "painter" }, list.Select(node => node.AuthorName));
			Assert.Equal("http://livetube.cc/speedrunner/rta3", list[1].NowLiveId);
			Assert.Equal("ゲーム RTA", list[1].tag);
			Assert.Equal(new[] { "1200", "35", "830" }, new[] { list[1].TotalUserNum, list[1].UserNum, list[1].CommentNum });
			Assert.Equal(Local("2026-12-10T11:15:00Z"), list[1].updateTime);
		}
	}

	[Fact]
	public void CaveTubeAtomFeedReadsItsOwnFields() {
		using(FeedServer server = new FeedServer()) {
			List<ProgramNode> list = new CaveTubeAtomFeed(new Logger()).getProgramList(server.Url + "cavetube.atom", FileName, 5000);
			Assert.Equal(new[] { "speedrunner", "nicolover", "musician" }, list.Select(node => node.AuthorName));
			ProgramNode node0 = list[0];
			Assert.Equal(new[] { "CaveTube", "RTA本番", "http://gae.cavelis.net/live/speedrunner", "今日こそ自己ベスト更新", "ゲーム RTA" },
			             new[] { node0.server, node0.title, node0.NowLiveId, node0.summary, node0.tag });
			Assert.Equal(new[] { "540", "61", "48", "1320" }, new[] { node0.TotalUserNum, node0.MaxUserNum, node0.UserNum, node0.CommentNum });
			Assert.Equal(Local("2026-12-10T21:00:00+09:00"), node0.updateTime);
		}
	}

	[Fact]
	public void HimawariRssFeedReadsPagesOfThirtyAndSkipsARepeatedBroadcaster() {
		using(FeedServer server = new FeedServer()) {
			StringBuilder page = new StringBuilder("<rss><channel><title>page 0</title><description>p0</description>\n");
			for(int index = 0; index < 30; index += 1) {
				page.AppendFormat("<item>\n<title>t{0}</title>\n<link>http://himast.in/watch.php?id={0}</link>\n" +
				                  "<description>配信者:&lt;b&gt;user{0}&lt;/b&gt;</description>\n<pubDate>Thu, 10 Dec 2026 12:00:00 GMT</pubDate>\n</item>\n", index);
			}
			// The stub's own page moves to /himawari1 and a page of exactly 30 items takes
			// /himawari0. The reader asks for the base URL plus a page number, and the full first
			// page leads it on to the second, giving 30 generated rows followed by three from the
			// stub.
			server.Files["/himawari1"] = server.Files["/himawari0"];
			server.Files["/himawari0"] = page.Append("</channel></rss>").ToString();
			List<ProgramNode> list = new HimawariRssFeed(new Logger()).getProgramList(server.Url + "himawari", FileName, 5000);
			Assert.Equal(33, list.Count);
			Assert.Equal(new[] { "camera", "cook", "radio" }, list.Skip(30).Select(node => node.AuthorName));
			Assert.Equal(new[] { "ひまわりストリーム", "料理配信", "http://himast.in/watch.php?id=102", "2026/12/10 20:05:00" },
			             new[] { list[31].server, list[31].title, list[31].NowLiveId, list[31].updateTime });
		}
	}

	[Fact]
	public void FeedTimesBecomeSortableTextInLocalOrWrittenTime() {
		string local = Local("2012-10-13T12:04:05Z");
		Assert.Equal("2012/10/13 21:04:05", ConvertDateTime.ConvertAtomDateTime("2012-10-13T21:04:05+09:00", false));
		Assert.Equal(local, ConvertDateTime.ConvertAtomDateTime("2012-10-13T21:04:05+09:00", true));
		Assert.Equal("2012/10/13 12:04:05", ConvertDateTime.ConvertRssDateTime("Sat, 13 Oct 2012 12:04:05 GMT", false));
		Assert.Equal("2012/10/13 21:04:05", ConvertDateTime.ConvertRssDateTime("Sat, 13 Oct 2012 21:04:05 +0900", false));
		Assert.Equal(local, ConvertDateTime.ConvertRssDateTime("Sat, 13 Oct 2012 21:04:05 +0900", true));
		// The text sorts with an ordinal compare: day 9 is written as 09, so 2012/10/09 comes
		// before 2012/10/13.
		Assert.True(string.CompareOrdinal(ConvertDateTime.ConvertRssDateTime("Tue, 9 Oct 2012 23:00:00 GMT", false), local) < 0);
	}
}
