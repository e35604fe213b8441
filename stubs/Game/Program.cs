// Stand-in for the game executable: prints its arguments, writes its log where -logFile says, and while it runs shows itself
// as running the way the launcher checks (its pid file in the home folder and a fresh SotAProcess.txt beside it).
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;

public class GameProgram
{
	public static int Main(string[] args)
	{
		Console.WriteLine("game: started with arguments: " + string.Join(" ", args));

		int seconds = 20;
		string secondsText = Environment.GetEnvironmentVariable("GAME_STANDIN_SECONDS");
		if (!string.IsNullOrEmpty(secondsText))
		{
			seconds = int.Parse(secondsText);
		}

		string home = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
		string pidFile = Path.Combine(home, ".SotA.pid");
		string processFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SotAProcess.txt");
		File.WriteAllText(pidFile, Process.GetCurrentProcess().Id + "\n");

		int logIndex = Array.IndexOf(args, "-logFile");
		if (logIndex >= 0 && logIndex + 1 < args.Length)
		{
			File.WriteAllText(args[logIndex + 1], "game log, started " + DateTime.Now.ToString("o") + " with: " + string.Join(" ", args) + "\n");
		}

		DateTime end = DateTime.UtcNow.AddSeconds(seconds);
		while (DateTime.UtcNow < end)
		{
			File.WriteAllText(processFile, DateTime.UtcNow.ToString("o") + "\n");
			Thread.Sleep(Math.Min(5000, Math.Max(0, (int)(end - DateTime.UtcNow).TotalMilliseconds)));
		}

		File.Delete(processFile);
		File.Delete(pidFile);
		Console.WriteLine("game: exited");
		return 0;
	}
}
