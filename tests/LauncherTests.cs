/*
 * Runs the launcher end to end through start.sh and checks what it shows and what it leaves on
 * disk. Each test starts a PatchServer on a free loopback port and calls Start with an install
 * folder under a per-test temporary root. It then steers the run by waiting for regex patterns in
 * the run's combined output and by writing commands to its standard input. After a run ends, tests
 * compare the install's settings, preferences and game data with the server's version tree.
 * Dispose stops every run, then every server, then deletes the root.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// The launcher, run as a user runs it: start.sh lays out an install and runs the launcher, whose screen
// output is read and whose standard input takes the commands; the patch server stand-in runs in the test on a free port.
[Collection("Player")]
public class LauncherTests : IDisposable
{
	/// <summary>
	/// Computed once for the type by walking up from the test binary folder; the script path and
	/// every stub executable path are built from it.
	/// </summary>
	private static readonly string kRepo = FindRepo();
	/// <summary>
	/// Read by reflection from private static fields of PatchClientGUI, so the file names the tests
	/// build match the ones the launcher itself uses.
	/// </summary>
	private static readonly string kPatcherName = Constant("kPatcherName");
	private static readonly string kGameName = Constant("kGameName");

	/// <summary>
	/// xUnit makes a new instance for each test, so every test gets its own root and installs never
	/// collide between tests.
	/// </summary>
	private readonly string m_root = Path.Combine(Path.GetTempPath(), "launchertests-" + Guid.NewGuid().ToString("N"));
	private readonly List<PatchServer> m_servers = new List<PatchServer>();
	private readonly List<Run> m_runs = new List<Run>();

	public LauncherTests()
	{
		Directory.CreateDirectory(m_root);
	}

	/// <summary>
	/// Runs are stopped before servers because a start.sh may still depend on its patch server
	/// while it winds down; a failed delete is swallowed so cleanup never fails a test.
	/// </summary>
	public void Dispose()
	{
		foreach (Run run in m_runs)
		{
			run.Stop();
		}
		foreach (PatchServer server in m_servers)
		{
			server.Stop();
		}
		try
		{
			Directory.Delete(m_root, true);
		}
		catch (Exception)
		{
		}
	}

	[Fact]
	public void UpdatePatchesTheOlderGameToTheLatestVersion()
	{
		// Server turns the pair into options["rate"] = "32", overriding the default of "0".
		PatchServer server = Server("--rate", "32");
		// "--reset" starts with '-', so Start passes it to start.sh as an argument; the patterns
		// below expect the reset install to be at version 1 and patched to 3.
		Run run = Start(server, "install", "--reset");
		// Every WaitFor searches after the previous match, so these five patterns must appear in
		// exactly this order.
		run.WaitFor(@"PatchInfoHeadline: Patching1");
		run.WaitFor(@"Downloading patch 1 -> 3: \d+%");
		run.WaitFor(@"Download: \d+ KB/s");
		run.WaitFor(@"Step 3/6");
		run.WaitFor(@"Step 6/6");
		run.Quit();

		string install = Path.Combine(m_root, "install");
		// Every file of version 3 must match byte for byte, and nothing outside that tree may
		// remain under the game data folder.
		AssertTree(server.Versions.Tree(3), install);
		Assert.False(File.Exists(Path.Combine(install, kGameName + "_Data/StreamingAssets/intro_1.bin")));
		Assert.Contains("thisVersion=3", File.ReadAllText(Settings(install)));
	}

	[Fact]
	public void UpToDateGameGoesStraightToSeeding()
	{
		PatchServer server = Server();
		// An item with '=' that does not start with '-' becomes an environment variable, so
		// start.sh sees GAME_VERSION=3 and the install already matches the online version.
		Run run = Start(server, "install", "--reset", "GAME_VERSION=3");
		run.WaitFor(@"SeedingTotalLabel: Uploaded 0 KBs");
		run.WaitFor(@"SeedingUploadSpeedLabel: Upload 0 KB/s");
		run.Quit();

		// Output holds everything the run printed, so after Quit these checks cover the whole run,
		// not only the text after the last match.
		Assert.DoesNotContain("Starting download", run.Output);
		Assert.Contains("NeedsToUpdate? thisVersion=3 onlineVersion=3", run.Output);
	}

	[Fact]
	public void LaunchStartsTheGameWithItsArgumentsThenSeedsOrQuits()
	{
		PatchServer server = Server();
		// GAME_STANDIN_SECONDS=1 goes to the environment and, as in StartGame, sets how long the
		// launched game process keeps running.
		Run run = Start(server, "install", "--reset", "GAME_VERSION=3", "GAME_STANDIN_SECONDS=1");
		run.WaitFor(@"Step 6/6");
		run.Send("click OptionsButton");
		run.WaitFor(@"LaunchArgumentInput");
		run.Send("set LaunchArgumentInput -screen-width 800");
		run.Send("click OptionsCloseButton");
		run.WaitFor(@"Options Saved");
		run.Send("click LaunchGameButton");
		string log = Path.Combine(m_root, "install", kGameName + "_Data", "sota_log.txt");
		// The whole command line is matched; the log path is escaped because it contains regex
		// characters such as '.'.
		run.WaitFor("game: started with arguments: -single-instance -screen-width 800 -logFile " + Regex.Escape(log));
		run.WaitFor(@"game: exited");
		// Close-on-play is not set yet, so the launcher must outlive the game it started.
		Assert.False(run.Exited);
		run.Quit();

		// Appending to the preferences file turns close-on-play on for the next run, which omits
		// --reset and so reuses this install.
		File.AppendAllText(Prefs("install"), "CloseLauncherOnPlay=True\n");
		// Read before the second launch; the final assertion expects this content to have been
		// moved to the ".prev" log when the game starts again.
		string firstLog = File.ReadAllText(log);
		run = Start(server, "install", "GAME_STANDIN_SECONDS=1");
		run.WaitFor(@"Step 6/6");
		run.Send("click LaunchGameButton");
		run.WaitFor(@"Application initiated quit");
		run.WaitForExit();
		Assert.Equal(firstLog, File.ReadAllText(log + ".prev"));
	}

	[Fact]
	public void RunningGameOrLauncherBlocksTheLaunch()
	{
		PatchServer server = Server();
		Run run = Start(server, "install", "--reset", "GAME_VERSION=3");
		run.WaitFor(@"Step 6/6");
		string install = Path.Combine(m_root, "install");
		// The game is started directly, outside the launcher, with HOME under the install, so its
		// pid file appears where the launcher looks for it.
		Process game = StartGame(install, 5);
		// Clicking before the pid file exists could let the launch go ahead, so the test waits up
		// to about 30 seconds for it.
		WaitUntil(() => File.Exists(Path.Combine(install, "home/.SotA.pid")));
		run.Send("click LaunchGameButton");
		run.WaitFor(@"ErrorDialogInfoString: A game instance is currently running. Please close it and try again.");
		// The game was given 5 seconds to run, so it must end on its own within the 30-second
		// wait.
		Assert.True(game.WaitForExit(30000));

		// A second start.sh on the same install while the first launcher is still running.
		Run second = Start(server, "install");
		second.WaitFor(@"ErrorDialogInfoString: A copy of the .* launcher is already running\.");
		// each start.sh keeps its patch server until every launcher of the install has ended
		second.Send("quit");
		// The second start.sh can only end after the first launcher has quit, so it is awaited
		// only after run has quit.
		run.Quit();
		second.WaitForExit();
	}

	[Fact]
	public void OptionsAndLanguageAreKeptAcrossRestarts()
	{
		PatchServer server = Server();
		Run run = Start(server, "install", "--reset", "GAME_VERSION=3");
		run.WaitFor(@"Step 6/6");
		run.Send("click OptionsButton");
		// The options screen writes an unticked checkbox as "[ ]" and a disabled control with
		// "(disabled)".
		run.WaitFor(@"EnableBorderlessWindowModeCheckbox: \[ \] \(disabled\)");
		run.Send("tick EnableP2PCheckbox off");
		run.Send("set MaxUploadInput 64");
		run.Send("set P2pListenPortInput 52011");
		run.Send("set LaunchArgumentInput -nolog");
		run.Send("tick CloseOnPlayCheckbox on");
		run.Send("choose LanguagePopup Deutsch");
		run.Send("click OptionsCloseButton");
		run.WaitFor(@"Options Saved");
		run.Quit();

		// The argument starts with '-', so the launcher receives it; without --reset the saved
		// options and language carry over.
		run = Start(server, "install", "--opt-allow-test-lang");
		run.WaitFor(@"Language=German");
		run.WaitFor(@"Step 6/6");
		// P2P was switched off, so no seeding label may appear after the last "Step 6/6".
		Assert.DoesNotContain("SeedingTotalLabel", run.Since(@"Step 6/6"));
		run.Send("click OptionsButton");
		// The \s+ gaps let the options dump put each field on its own line.
		run.WaitFor(@"EnableP2PCheckbox: \[ \]\s+MaxUploadInput: ""64""\s+P2pListenPortInput: ""52011""\s+LaunchArgumentInput: ""-nolog""\s+CloseOnPlayCheckbox: \[x\]");
		run.WaitFor(@"LanguagePopup: Deutsch .*\| T.st\}");
		run.Quit();
	}

	[Fact]
	public void ErrorPathsShowTheirMessageAndTheErrorPanelButtons()
	{
		PatchServer good = Server();
		string install = Path.Combine(m_root, "install");
		string dataFile = Path.Combine(install, kGameName + "_Data", "level0.txt");
		Run run = Start(good, "install", "--reset", "GAME_VERSION=3");
		run.WaitFor(@"Step 6/6");
		run.Quit();

		// missing settings file, then Retry once it is back
		string settings = File.ReadAllText(Settings(install));
		// The settings text is kept in memory so the file can be restored before Retry.
		File.Delete(Settings(install));
		run = Start(good, "install");
		run.WaitFor(@"ErrorDialogInfoString: Settings file not found: ");
		// A missing settings file offers Retry, but no button to ignore the error.
		Assert.DoesNotContain("IgnoreErrorButton", run.Since("Settings file not found"));
		File.WriteAllText(Settings(install), settings);
		run.Send("click RetryButton");
		run.WaitFor(@"Step 6/6");
		run.Quit();

		// patch server unreachable: the offline path finds no buildversion.txt; the game stays and Force launch starts it
		File.WriteAllText(Settings(install), settings.Replace(good.BaseUrl, "http://127.0.0.1:" + FreePort() + "/"));
		run = Start(good, "install", "GAME_STANDIN_SECONDS=1");
		run.WaitFor(@"SetError: Couldn't connect to the patch server.");
		run.WaitFor(@"ErrorDialogInfoString: File not found: buildversion.txt");
		run.Send("click ForceLaunchButton");
		run.WaitFor(@"game: started with arguments: -single-instance");
		run.Quit();
		// The unreachable server must not remove the installed game data.
		Assert.True(File.Exists(dataFile));

		// Pairs of a failure name passed to the server as --fail, followed by the error text the
		// launcher should show; the text is a regex, hence the escaped bracket.
		string[] cases = { "text", "Unable to connect to update server.", "badpatch", "Invalid patch data, unknown action: \\[X", "badzip", "Couldn't unzip the latest update", "nopatch", "No patch available for your system", "503", "Patch server is undergoing maintenance" };
		for (int i = 0; i < cases.Length; i += 2)
		{
			// Each case gets a new server and a reset install, so each failure starts from the
			// same version 1 install.
			run = Start(Server("--fail", cases[i]), "install", "--reset");
			run.WaitFor("SetError: " + cases[i + 1]);
			run.WaitFor(@"\[RetryButton\]");
			run.Quit();
			// Only the "nopatch" case (i = 4) expects the data file to be gone after the run;
			// every other failure leaves it in place.
			Assert.Equal(cases[i] != "nopatch", File.Exists(dataFile));
		}

		// on the version 1 install left by the 503 case: a folder in the way of the download, then Retry once it is gone
		File.WriteAllText(Settings(install), settings.Replace("thisVersion=3", "thisVersion=1"));
		// A folder at exactly the path of the download file the launcher writes, so writing that
		// file fails.
		string inTheWay = Path.Combine(install, "home/.SotA.GameTMP/Downloads/StandaloneLinux64_1_3.torrent");
		Directory.CreateDirectory(inTheWay);
		run = Start(good, "install");
		run.WaitFor("SetError: Could not write to path: ");
		run.WaitFor(@"\[RetryButton\]");
		Directory.Delete(inTheWay);
		run.Send("click RetryButton");
		run.WaitFor(@"Step 6/6");
		run.Quit();
	}

	[Fact]
	public void LauncherBuildTargetInstallsTheNewerLauncherAndStartsIt()
	{
		PatchServer server = Server();
		// The installed launcher is made to report version 144 while the server offers 145, which
		// forces a launcher update first.
		Run run = Start(server, "install", "--reset", "BUILD_TARGET=StandaloneLinux64Patcher", "LAUNCHER_VERSION=145");
		run.WaitFor(@"PatchClientNeedsToUpdate\? thisVersion=144 onlineVersion=145");
		run.WaitFor(@"About to start main patch client: """ + Regex.Escape(Path.Combine(m_root, "install", kPatcherName + ".x86_64")));
		run.WaitFor(@"PatchClient Awake");
		run.WaitFor(@"Step 6/6");
		run.Quit();
		string install = Path.Combine(m_root, "install");
		// After the update no Windows launcher executable may remain in the Linux install.
		Assert.False(File.Exists(Path.Combine(install, kPatcherName + ".exe")));
		// The settings must name the game build target again; removing '\r' makes the check hold
		// with either line ending.
		Assert.Contains("BuildTarget=StandaloneLinux64\n", File.ReadAllText(Settings(install)).Replace("\r", ""));
		AssertTree(server.Versions.Tree(3), install);
	}

	[Fact]
	public void LinkButtonsOpenTheirAddresses()
	{
		PatchServer server = Server();
		Run run = Start(server, "install", "--reset", "GAME_VERSION=3");
		run.WaitFor(@"Step 6/6");
		// All three clicks are sent before any wait, so the OpenURL lines are expected in click
		// order.
		run.Send("click PatchNotesButton");
		run.Send("click InstructionsButton");
		run.Send("click UpgradeAndAddonButton");
		run.WaitFor(@"OpenURL: https://www.game-portal.example/\?page_id=32989");
		run.WaitFor(@"OpenURL: https://www.game-portal.example/playerguide");
		run.WaitFor(@"OpenURL: https://www.game-portal.example/\?page_id=60538");
		run.Quit();

		// A partner file in the install changes where the upgrade button points on the next start.
		File.WriteAllText(Path.Combine(m_root, "install", "Partner.txt"), "BlackSun");
		run = Start(server, "install");
		run.WaitFor(@"Step 6/6");
		run.Send("click UpgradeAndAddonButton");
		run.WaitFor(@"OpenURL: https://partner-shop.example/shop/addons");
		run.Quit();
	}

	[Fact]
	public void QuitWhileApplyingAsksForConfirmation()
	{
		PatchServer server = Server("--rate", "64");
		Run run = Start(server, "install", "--reset");
		// Waiting until p2p starts keeps the later file swap ahead of the apply step that runs
		// xdelta3.
		run.WaitFor(@"Connecting over p2p");
		// a slow xdelta3, so that applying lasts while the user quits
		string xdelta = Path.Combine(m_root, "install", kPatcherName + "_Data", "xdelta3.x86_64");
		File.Delete(xdelta);
		File.WriteAllText(xdelta, "#!/bin/sh\nsleep 3\nexec xdelta3 \"$@\"\n");
		// WriteAllText creates the script without the execute bit; waiting for chmod ensures the
		// bit is set before the launcher runs it.
		Process.Start("chmod", "+x \"" + xdelta + "\"").WaitForExit();
		run.WaitFor(@"Applying update 1 -> 3");
		run.Send("quit");
		run.WaitFor(@"An update is being installed. Quit anyway\?");
		// Cancelling must leave the launcher running, with its main dialog shown again.
		run.Send("click CancelButton");
		run.WaitFor(@"\[UpgradeAndAddonDialog\]");
		Assert.False(run.Exited);
		run.Send("quit");
		run.WaitFor(@"ExitWhilePatchingConfirmationDialog");
		run.Send("click ConfirmButton");
		run.WaitForExit();
		// Quitting after confirmation must go through the launcher's normal quit path.
		Assert.Contains("Application initiated quit", run.Output);
	}

	[Fact]
	public void GameRunningChecksIgnoreStaleMarkers()
	{
		PatchServer server = Server();
		Run run = Start(server, "install", "--reset", "GAME_VERSION=3", "GAME_STANDIN_SECONDS=1");
		run.WaitFor(@"Step 6/6");
		string install = Path.Combine(m_root, "install");
		// a pid file naming a process that is not the game, and a SotAProcess.txt older than 24 seconds
		File.WriteAllText(Path.Combine(install, "home/.SotA.pid"), Process.GetCurrentProcess().Id + "\n");
		string processFile = Path.Combine(install, "SotAProcess.txt");
		File.WriteAllText(processFile, "old");
		// Thirty seconds back puts the marker past the 24-second age limit, so it must be ignored.
		File.SetLastWriteTimeUtc(processFile, DateTime.UtcNow.AddSeconds(-30));
		run.Send("click LaunchGameButton");
		// Both markers are stale, so the launch must go ahead.
		run.WaitFor(@"game: started with arguments");
		run.Quit();
	}

	/// <summary>
	/// Builds the server options from a free port and the stub executables. Extra items are
	/// flag/value pairs with leading dashes trimmed, so ("--fail", "503") sets options["fail"] =
	/// "503". An odd trailing item is ignored by the i + 1 bound.
	/// </summary>
	private PatchServer Server(params string[] extra)
	{
		Dictionary<string, string> options = new Dictionary<string, string>
		{
			{ "port", FreePort().ToString() },
			{ "game-name", kGameName },
			{ "game-exe", Path.Combine(kRepo, "stubs/Game/bin/Debug/net48/Game.exe") },
			{ "launcher-name", kPatcherName },
			{ "launcher-exe", Path.Combine(kRepo, "stubs/Player/bin/Debug/net48/Player.exe") },
			{ "launcher-version", "145" },
			{ "rate", "0" }
		};
		for (int i = 0; i + 1 < extra.Length; i += 2)
		{
			options[extra[i].TrimStart('-')] = extra[i + 1];
		}
		// The server is started before it is returned and recorded, so Dispose can stop it.
		PatchServer server = new PatchServer(options);
		server.Start();
		m_servers.Add(server);
		return server;
	}

	// start.sh [--reset] [launcher args], with NAME=value items as its environment
	private Run Start(PatchServer server, string install, params string[] args)
	{
		ProcessStartInfo start = new ProcessStartInfo("bash");
		StringBuilder arguments = new StringBuilder("\"" + Path.Combine(kRepo, "start.sh") + "\"");
		foreach (string arg in args)
		{
			// An item counts as environment only when '=' follows its first character and it does
			// not start with '-'; "--opt=x" stays an argument.
			int split = arg.IndexOf('=');
			if (split > 0 && !arg.StartsWith("-"))
			{
				start.EnvironmentVariables[arg.Substring(0, split)] = arg.Substring(split + 1);
			}
			else
			{
				// Arguments are appended unquoted, so an argument holding a space would reach
				// start.sh as two.
				arguments.Append(" ").Append(arg);
			}
		}
		start.Arguments = arguments.ToString();
		// The install is a name relative to the test root, so each test's installs stay inside its
		// own folder.
		start.EnvironmentVariables["LAUNCHER_INSTALL"] = Path.Combine(m_root, install);
		// Only the port is passed on; start.sh gets it from the server's base URL.
		start.EnvironmentVariables["PATCH_SERVER_PORT"] = new Uri(server.BaseUrl).Port.ToString();
		Run run = new Run(start);
		m_runs.Add(run);
		return run;
	}

	private Process StartGame(string install, int seconds)
	{
		ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + Path.Combine(install, kGameName + ".x86_64") + "\"");
		start.UseShellExecute = false;
		start.RedirectStandardOutput = true;
		// The pid file the launch tests wait for lies under this HOME.
		start.EnvironmentVariables["HOME"] = Path.Combine(install, "home");
		start.EnvironmentVariables["GAME_STANDIN_SECONDS"] = seconds.ToString();
		return Process.Start(start);
	}

	/// <summary>
	/// Takes a full install path, while Prefs takes a name relative to the test root.
	/// </summary>
	private string Settings(string install)
	{
		return Path.Combine(install, kPatcherName + "_Data", "patchsettings.txt");
	}

	private string Prefs(string install)
	{
		return Path.Combine(m_root, install, kPatcherName + "_Data", "launcherpreferences.txt");
	}

	/// <summary>
	/// A null value in the expected tree means a directory, and any other value means file
	/// contents. Leftovers are checked only under the game data folder, with logs and ".prev" files
	/// skipped. Each present entry is made relative with '/' separators, and directories get a
	/// trailing '/'. An entry passes when it is a key or a prefix of a key, so
	/// "X_Data/StreamingAssets/" passes if any expected file lies under it.
	/// </summary>
	private static void AssertTree(SortedDictionary<string, byte[]> expected, string install)
	{
		foreach (KeyValuePair<string, byte[]> entry in expected)
		{
			string path = Path.Combine(install, entry.Key);
			if (entry.Value == null)
			{
				Assert.True(Directory.Exists(path), entry.Key);
			}
			else
			{
				Assert.True(File.Exists(path), entry.Key);
				Assert.True(entry.Value.SequenceEqual(File.ReadAllBytes(path)), entry.Key);
			}
		}
		string data = Path.Combine(install, kGameName + "_Data");
		string[] present = Directory.GetFileSystemEntries(data, "*", SearchOption.AllDirectories)
			.Where(p => !p.EndsWith("sota_log.txt") && !p.EndsWith(".prev"))
			.Select(p => p.Substring(install.Length + 1).Replace('\\', '/') + (Directory.Exists(p) ? "/" : string.Empty)).ToArray();
		foreach (string path in present)
		{
			Assert.True(expected.ContainsKey(path) || expected.Keys.Any(k => k.StartsWith(path)), "left over: " + path);
		}
	}

	private static void WaitUntil(Func<bool> done)
	{
		// Polls at most 300 times, 100 ms apart, so about 30 seconds; the final assert checks once
		// more, so a condition that turns true at the last moment still passes.
		for (int i = 0; i < 300 && !done(); i++)
		{
			Thread.Sleep(100);
		}
		Assert.True(done());
	}

	private static int FreePort()
	{
		// Binding to port 0 lets the OS choose a free port; the listener is stopped right away so
		// the server can bind to that port.
		TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		int port = ((IPEndPoint)listener.LocalEndpoint).Port;
		listener.Stop();
		return port;
	}

	private static string Constant(string name)
	{
		// GetValue(null) reads a static field; the cast fails unless the field is a string.
		return (string)typeof(PatchClientGUI).GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
	}

	private static string FindRepo()
	{
		string folder = AppDomain.CurrentDomain.BaseDirectory;
		// If no folder up to the root holds start.sh, GetDirectoryName returns null and
		// Path.Combine throws, so the type fails to initialize.
		while (!File.Exists(Path.Combine(folder, "start.sh")))
		{
			// Trailing separators are trimmed first, since GetDirectoryName of "a/b/" gives "a/b"
			// rather than moving up a level.
			folder = Path.GetDirectoryName(folder.TrimEnd('/', '\\'));
		}
		return folder;
	}

	// One start.sh run: its output (stdout and stderr) as it comes, and its standard input.
	private class Run
	{
		/// <summary>
		/// This timeout applies separately to each WaitFor and each WaitForExit.
		/// </summary>
		private const int kTimeoutSeconds = 90;

		private readonly Process m_process;
		private readonly StringBuilder m_output = new StringBuilder();
		/// <summary>
		/// Index in the output just past the last WaitFor match; only WaitFor moves it, while
		/// Output and Since ignore it.
		/// </summary>
		private int m_position;

		public Run(ProcessStartInfo start)
		{
			start.UseShellExecute = false;
			start.RedirectStandardInput = true;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			m_process = new Process();
			m_process.StartInfo = start;
			// Both streams are read asynchronously, line by line, into one buffer, so stdout and
			// stderr lines are interleaved as they arrive.
			m_process.OutputDataReceived += (sender, e) => Append(e.Data);
			m_process.ErrorDataReceived += (sender, e) => Append(e.Data);
			m_process.Start();
			// The async reads can only begin after Start.
			m_process.BeginOutputReadLine();
			m_process.BeginErrorReadLine();
		}

		public string Output
		{
			get
			{
				// The data handlers run on other threads, so every access to the buffer takes this
				// lock.
				lock (m_output)
				{
					return m_output.ToString();
				}
			}
		}

		public bool Exited
		{
			get { return m_process.HasExited; }
		}

		// Waits for the pattern in the output after the last match.
		public void WaitFor(string pattern)
		{
			// Each poll takes a fresh copy of the output and matches from m_position. On success
			// m_position moves past the match, so the same text is never matched twice. Two waits
			// for "Step 6/6" therefore need two occurrences. On timeout the last 4000 characters
			// go into the failure.
			Regex regex = new Regex(pattern);
			DateTime end = DateTime.UtcNow.AddSeconds(kTimeoutSeconds);
			while (DateTime.UtcNow < end)
			{
				Match match = regex.Match(Output, m_position);
				if (match.Success)
				{
					m_position = match.Index + match.Length;
					return;
				}
				Thread.Sleep(50);
			}
			throw new Xunit.Sdk.XunitException("Timed out waiting for /" + pattern + "/ in:\n" + Tail());
		}

		public string Since(string text)
		{
			// The text is plain, not a regex, and must already be in the output, since a -1 from
			// LastIndexOf makes Substring throw.
			string output = Output;
			return output.Substring(output.LastIndexOf(text));
		}

		public void Send(string command)
		{
			m_process.StandardInput.WriteLine(command);
			// Flushing hands each command to the launcher at once instead of leaving it in the
			// writer's buffer.
			m_process.StandardInput.Flush();
		}

		public void Quit()
		{
			Send("quit");
			WaitForExit();
		}

		public void WaitForExit()
		{
			if (!m_process.WaitForExit(kTimeoutSeconds * 1000))
			{
				throw new Xunit.Sdk.XunitException("start.sh did not end:\n" + Tail());
			}
		}

		/// <summary>
		/// Used by Dispose for runs a test did not end itself; Send may throw once the input is
		/// closed, and the process is killed if it has not exited within 10 seconds.
		/// </summary>
		public void Stop()
		{
			if (!m_process.HasExited)
			{
				try
				{
					Send("quit");
				}
				catch (Exception)
				{
				}
				if (!m_process.WaitForExit(10000))
				{
					m_process.Kill();
				}
			}
		}

		private void Append(string line)
		{
			// The handlers get a null line when a stream ends, which is skipped.
			if (line != null)
			{
				lock (m_output)
				{
					m_output.Append(line).Append('\n');
				}
			}
		}

		private string Tail()
		{
			string output = Output;
			// Failure messages carry at most the last 4000 characters of output.
			return output.Length > 4000 ? output.Substring(output.Length - 4000) : output;
		}
	}
}
