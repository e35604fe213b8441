// Stand-in for Unity's engine API: Application (paths, platform, quit, log events) and its enums.
using System;
using System.Globalization;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		WindowsEditor = 7,
		LinuxPlayer = 13
	}

	public enum SystemLanguage
	{
		English, French, German, Italian, Portuguese, Russian, Spanish, Unknown
	}

	public enum LogType
	{
		Error = 0,
		Warning = 2,
		Log = 3,
		Exception = 4
	}

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		/// <summary>Raised on the player thread for each Debug message (messages from other threads arrive with the next frame).</summary>
		public static event LogCallback logMessageReceived;

		internal static bool s_quitCancelled;

		public static bool isPlaying
		{
			get { return true; }
		}

		public static int targetFrameRate { get; set; } = -1;

		/// <summary>As in a Unity player: &lt;folder of the executable&gt;/&lt;executable name without extension&gt;_Data, with forward slashes.</summary>
		public static string dataPath
		{
			get
			{
				string exe = Path.GetFullPath(Player.ExecutablePath);
				string folder = Path.GetDirectoryName(exe);
				return Path.Combine(folder, Path.GetFileNameWithoutExtension(exe) + "_Data").Replace('\\', '/');
			}
		}

		public static RuntimePlatform platform
		{
			get
			{
				switch (Environment.OSVersion.Platform)
				{
					case PlatformID.Win32NT:
					case PlatformID.Win32Windows:
					case PlatformID.Win32S:
					case PlatformID.WinCE:
						return RuntimePlatform.WindowsPlayer;
					case PlatformID.MacOSX:
						return RuntimePlatform.OSXPlayer;
					default:
						return Directory.Exists("/System/Library/CoreServices") ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
				}
			}
		}

		/// <summary>The language of the user's culture, by its English name; Unknown when it has none.</summary>
		public static SystemLanguage systemLanguage
		{
			get
			{
				CultureInfo culture = CultureInfo.CurrentUICulture;
				while (!culture.IsNeutralCulture && !culture.Equals(CultureInfo.InvariantCulture))
				{
					culture = culture.Parent;
				}
				string englishName = culture.EnglishName.Split(' ')[0];
				foreach (SystemLanguage language in Enum.GetValues(typeof(SystemLanguage)))
				{
					if (language.ToString() == englishName)
					{
						return language;
					}
				}
				return SystemLanguage.Unknown;
			}
		}

		/// <summary>There is no browser here: the address is printed.</summary>
		public static void OpenURL(string url)
		{
			Console.WriteLine("OpenURL: " + url);
		}

		/// <summary>Quits at the end of the current frame (at once outside a frame): every live MonoBehaviour gets OnApplicationQuit, and CancelQuit there keeps the player running.</summary>
		public static void Quit()
		{
			Player.RequestQuit();
		}

		public static void CancelQuit()
		{
			s_quitCancelled = true;
		}

		internal static void RaiseLog(string condition, string stackTrace, LogType type)
		{
			LogCallback handler = logMessageReceived;
			if (handler != null)
			{
				handler(condition, stackTrace, type);
			}
		}
	}
}
