/*
 * Defaults live in the fields, and Load in the constructor overwrites them with any valid values
 * found in the file; a missing file keeps them all. Save always writes the full set of keys,
 * including AutoUpdateChecking, which has no setter and so is written back as loaded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

// The launcher's options, kept in a plain key=value file in the launcher's data folder (beside patchsettings.txt).
// Nothing calls a save, so every setter writes the file.
public class PatchClientPreferences
{
	private const string kPreferencesFile = "launcherpreferences.txt";

	private string m_filePath;
	private string m_launchArguments = string.Empty;
	private bool m_useBitTorrent = true;
	private int m_maxUploadSpeed = 512;
	private int m_p2pListenPort = 52000;
	private bool m_closeLauncherOnPlay = false;
	private bool m_enableBorderlessWindowMode = false;
	private bool m_autoUpdateChecking = true;

	public PatchClientPreferences()
	{
		m_filePath = Path.Combine(Application.dataPath, kPreferencesFile);
		Load();
	}

	public string LaunchArguments
	{
		get { return m_launchArguments; }
		set { m_launchArguments = value ?? string.Empty; Save(); }
	}

	public bool UseBitTorrent
	{
		get { return m_useBitTorrent; }
		set { m_useBitTorrent = value; Save(); }
	}

	// KB/s, 0 = no limit
	public int MaxUploadSpeed
	{
		get { return m_maxUploadSpeed; }
		// No range check here; MonoTorrentManager clamps a negative value to 0.
		set { m_maxUploadSpeed = value; Save(); }
	}

	public int P2PListenPort
	{
		get { return m_p2pListenPort; }
		set { m_p2pListenPort = value; Save(); }
	}

	public bool CloseLauncherOnPlay
	{
		get { return m_closeLauncherOnPlay; }
		set { m_closeLauncherOnPlay = value; Save(); }
	}

	public bool EnableBorderlessWindowMode
	{
		get { return m_enableBorderlessWindowMode; }
		set { m_enableBorderlessWindowMode = value; Save(); }
	}

	public bool AutoUpdateChecking
	{
		get { return m_autoUpdateChecking; }
	}

	private void Load()
	{
		if (!File.Exists(m_filePath))
		{
			return;
		}

		Dictionary<string, string> values = new Dictionary<string, string>();
		foreach (string line in File.ReadAllLines(m_filePath))
		{
			// Only the first '=' splits the line, so a value may itself contain '='. Lines with no
			// '=' or with an empty key are skipped, and a repeated key keeps its last value.
			int separatorIndex = line.IndexOf('=');
			if (separatorIndex > 0)
			{
				values[line.Substring(0, separatorIndex)] = line.Substring(separatorIndex + 1);
			}
		}

		string launchArguments;
		if (values.TryGetValue("LaunchArguments", out launchArguments))
		{
			m_launchArguments = launchArguments;
		}
		// A missing or unparsable value keeps the field's current default through ReadBool and
		// ReadInt.
		m_useBitTorrent = ReadBool(values, "UseBitTorrent", m_useBitTorrent);
		m_maxUploadSpeed = ReadInt(values, "MaxUploadSpeed", m_maxUploadSpeed);
		m_p2pListenPort = ReadInt(values, "P2PListenPort", m_p2pListenPort);
		m_closeLauncherOnPlay = ReadBool(values, "CloseLauncherOnPlay", m_closeLauncherOnPlay);
		m_enableBorderlessWindowMode = ReadBool(values, "EnableBorderlessWindowMode", m_enableBorderlessWindowMode);
		m_autoUpdateChecking = ReadBool(values, "AutoUpdateChecking", m_autoUpdateChecking);
	}

	private void Save()
	{
		try
		{
			// Bools are written as True or False, which bool.TryParse reads back regardless of
			// case.
			File.WriteAllLines(m_filePath, new string[]
			{
				"LaunchArguments=" + m_launchArguments,
				"UseBitTorrent=" + m_useBitTorrent,
				"MaxUploadSpeed=" + m_maxUploadSpeed,
				"P2PListenPort=" + m_p2pListenPort,
				"CloseLauncherOnPlay=" + m_closeLauncherOnPlay,
				"EnableBorderlessWindowMode=" + m_enableBorderlessWindowMode,
				"AutoUpdateChecking=" + m_autoUpdateChecking
			});
		}
		catch (Exception e)
		{
			// A failed write is only logged: the new value stays in memory while the file keeps
			// its old content.
			Debug.LogWarning("Could not save launcher preferences to " + m_filePath + ": " + e.Message);
		}
	}

	private static bool ReadBool(Dictionary<string, string> values, string key, bool defaultValue)
	{
		string rawValue;
		bool value;
		if (values.TryGetValue(key, out rawValue) && bool.TryParse(rawValue, out value))
		{
			return value;
		}
		return defaultValue;
	}

	private static int ReadInt(Dictionary<string, string> values, string key, int defaultValue)
	{
		string rawValue;
		int value;
		if (values.TryGetValue(key, out rawValue) && int.TryParse(rawValue, out value))
		{
			return value;
		}
		return defaultValue;
	}
}
