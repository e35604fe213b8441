// Stand-in for Unity's engine API: Time, Screen and SystemInfo (real values of this machine where it has them).
using System;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEngine
{
	public static class Time
	{
		/// <summary>Seconds from the start of the player (or its last Reset) to the start of this frame.</summary>
		public static float time { get; internal set; }

		public static float timeSinceLevelLoad
		{
			get { return time; }
		}

		public static int frameCount { get; internal set; }
	}

	public static class Screen
	{
		public static int width { get; private set; } = 1024;

		public static int height { get; private set; } = 768;

		public static bool fullScreen { get; set; }

		public static void SetResolution(int width, int height, bool fullscreen)
		{
			Screen.width = width;
			Screen.height = height;
			fullScreen = fullscreen;
		}
	}

	public static class SystemInfo
	{
		/// <summary>No graphics device: the player draws nothing (the text renderer stands in).</summary>
		public static string graphicsDeviceName
		{
			get { return "Null Device"; }
		}

		public static UnityEngine.Rendering.GraphicsDeviceType graphicsDeviceType
		{
			get { return UnityEngine.Rendering.GraphicsDeviceType.Null; }
		}

		public static int graphicsMemorySize
		{
			get { return 0; }
		}

		public static string operatingSystem
		{
			get
			{
				string name = ReadMatch("/etc/os-release", "^PRETTY_NAME=\"?([^\"\\n]*)");
				string bits = Environment.Is64BitOperatingSystem ? " 64bit" : string.Empty;
				return name != null ? "Linux " + Environment.OSVersion.Version + " " + name + bits : Environment.OSVersion + bits;
			}
		}

		public static int processorCount
		{
			get { return Environment.ProcessorCount; }
		}

		public static string processorType
		{
			get { return ReadMatch("/proc/cpuinfo", "^model name\\s*:\\s*(.*)$") ?? Environment.GetEnvironmentVariable("PROCESSOR_IDENTIFIER") ?? "Unknown"; }
		}

		/// <summary>In megabytes.</summary>
		public static int systemMemorySize
		{
			get
			{
				string kb = ReadMatch("/proc/meminfo", "^MemTotal:\\s*(\\d+)");
				return kb != null ? (int)(long.Parse(kb) / 1024) : 0;
			}
		}

		private static string ReadMatch(string path, string pattern)
		{
			try
			{
				if (!File.Exists(path))
				{
					return null;
				}
				Match match = Regex.Match(File.ReadAllText(path), pattern, RegexOptions.Multiline);
				return match.Success ? match.Groups[1].Value.Trim() : null;
			}
			catch (IOException)
			{
				return null;
			}
			catch (UnauthorizedAccessException)
			{
				return null;
			}
		}
	}
}
