/*
 * Test fixtures. FeedServer serves the stub feeds over HTTP on a free loopback port. App builds
 * the ProgramList the way Main does, but writes the config files beside the program, points the
 * feed URLs at FeedServer and uses a shell script as the browser. App reaches private fields and
 * methods by reflection so tests can read state and call handlers. Test parallelization is off
 * because every App shares the same config folder, log and opened.txt under
 * Application.StartupPath.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using LivetubeBalloon;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The sites' feed servers on loopback: serves stubs/feeds/ and whatever a test adds.
/// </summary>
sealed class FeedServer : IDisposable {
	readonly HttpListener listener = new HttpListener();
	public readonly Dictionary<string, string> Files = new Dictionary<string, string>();
	public readonly string Url;

	public FeedServer() {
		foreach(string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "feeds"))) {
			Files["/" + Path.GetFileName(file)] = File.ReadAllText(file);
		}
		// Binding port 0 lets the system pick a free port, which is read back and released so
		// HttpListener can take it.
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		Url = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port + "/";
		probe.Stop();
		listener.Prefixes.Add(Url);
		listener.Start();
		new Thread(Serve) { IsBackground = true }.Start();
	}

	void Serve() {
		while(true) {
			HttpListenerContext context;
			try {
				context = listener.GetContext();
			} catch(Exception) {
				return;
			}
			string body;
			// Each request reads Files at the moment it arrives, so tests can change or clear
			// feeds between fetches; an unknown path gets 404.
			if(Files.TryGetValue(context.Request.Url.AbsolutePath, out body)) {
				byte[] data = Encoding.UTF8.GetBytes(body);
				context.Response.OutputStream.Write(data, 0, data.Length);
			} else {
				context.Response.StatusCode = 404;
			}
			context.Response.Close();
		}
	}

	public void Dispose() {
		listener.Close();
	}
}

/// <summary>
/// The program as Main sets it up: settings written to config/ beside it, feeds on loopback,
/// BrowserPath a script that records what it is started with; each balloon is noted and, while ClickBalloons, clicked once it shows.
/// </summary>
sealed class App : IDisposable {
	const BindingFlags Flags = BindingFlags.Instance | BindingFlags.NonPublic;
	public static readonly string ConfigDir = Path.Combine(Application.StartupPath, "config");
	public static readonly string Opened = Path.Combine(Application.StartupPath, "opened.txt");
	public readonly FeedServer Server = new FeedServer();
	public readonly ProgramList Form = new ProgramList();
	public readonly List<string> Balloons = new List<string>();
	public bool ClickBalloons = true;

	public App(Action<ConfigNode> configure = null, NotifyNode[] notify = null, NgWordNode[] ng = null) {
		string browser = Path.Combine(Application.StartupPath, "browser.sh");
		// The script appends its first argument to opened.txt. chmod marks it executable, and the
		// old opened.txt is removed so each App starts with none.
		File.WriteAllText(browser, "#!/bin/sh\necho \"$1\" >> '" + Opened + "'\n");
		System.Diagnostics.Process.Start("chmod", "+x " + browser).WaitForExit();
		File.Delete(Opened);
		ConfigNode config = Read<ConfigNode>(Path.Combine(Application.StartupPath, "shipped", "Config.xml"));
		config.AtomLivetubeURL = Server.Url + "livetube.atom";
		config.JsonLivetubeURL = Server.Url + "livetube.json";
		config.AtomCaveTubeURL = Server.Url + "cavetube.atom";
		config.RssHimawariURL = Server.Url + "himawari";
		config.BrowserPath = browser;
		if(configure != null) {
			configure(config);
		}
		Write("Config.xml", config);
		Write("NotifyList.xml", notify ?? new NotifyNode[0]);
		Write("NgList.xml", ng ?? new NgWordNode[0]);
		// Subscribed before InitializeProgramList so first-fetch balloons are recorded. The click
		// is posted with BeginInvoke so it runs after the tip event returns.
		Get<NotifyIcon>("TaskTrayIcon").BalloonTipShown += (sender, e) => {
			Balloons.Add(((NotifyIcon)sender).BalloonTipTitle + " " + ((NotifyIcon)sender).BalloonTipText);
			if(ClickBalloons) {
				Form.BeginInvoke((Action)(() => Call("BaloonClick", sender, e)));
			}
		};
		Call("InitializeProgramList");
		Form.Show();
		// Waits out the whole first fetch, notify pass included. DoEvents lets the worker's Invoke
		// calls and the posted clicks run.
		while(Get<System.ComponentModel.BackgroundWorker>("NetworkThread").IsBusy) {
			Application.DoEvents();
			Thread.Sleep(50);
		}
	}

	public static T Read<T>(string path) {
		using(FileStream fs = File.OpenRead(path)) {
			return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
		}
	}

	public static void Write<T>(string name, T value) {
		Directory.CreateDirectory(ConfigDir);
		using(FileStream fs = File.Create(Path.Combine(ConfigDir, name))) {
			new XmlSerializer(typeof(T)).Serialize(fs, value);
		}
	}

	/// <summary>
	/// Lets the program run until the condition holds or the time is up.
	/// </summary>
	public static bool RunUntil(Func<bool> condition, int milliseconds = 5000) {
		// Checks every 50 ms while pumping messages, then tests the condition once more at the end
		// so a late success still counts.
		for(int waited = 0; condition() == false && waited < milliseconds; waited += 50) {
			Application.DoEvents();
			Thread.Sleep(50);
		}
		return condition();
	}

	public T Get<T>(string name) {
		return (T)typeof(ProgramList).GetField(name, Flags).GetValue(Form);
	}

	public object Call(string name, params object[] args) {
		return typeof(ProgramList).GetMethod(name, Flags).Invoke(Form, args);
	}

	/// <summary>
	/// What the browser script has been started with, once it has written it.
	/// </summary>
	public static string OpenedUrls() {
		// Waits up to 50 times 100 ms for the script's file, then 100 ms more so the script has
		// finished writing. Returns an empty string if nothing was written.
		for(int wait = 0; wait < 50 && File.Exists(Opened) == false; wait += 1) {
			Thread.Sleep(100);
		}
		Thread.Sleep(100);
		return File.Exists(Opened) ? File.ReadAllText(Opened) : "";
	}

	public ListView View {
		get { return Get<ListView>("ProgramView"); }
	}

	public string Log {
		get { return File.ReadAllText(Path.Combine(Application.StartupPath, "LivetubeBalloon.log")); }
	}

	/// <summary>
	/// Selects the broadcaster's first row and clicks the named button.
	/// </summary>
	public void ClickOn(string author, string button) {
		// SubItems[2] is the author column; First throws when no row has that author.
		View.Items.Cast<ListViewItem>().First(item => item.SubItems[2].Text == author).Selected = true;
		Get<Button>(button).PerformClick();
		Application.DoEvents();
	}

	public void Dispose() {
		Server.Dispose();
		Form.Dispose();
	}
}
