/*
 * Wraps one ClientEngine. The constructor sets up the downloads folder and the engine. AddTorrent
 * registers and starts the torrent to watch, and the caller then polls PollWatchedTorrent until it
 * gives false. SeedOldTorrents registers each older torrent that is ready to seed. Each of these
 * entry points first calls ApplyPreferences, so the upload limit and listening follow the current
 * preferences. If the constructor fails, Enabled stays false, and the methods that check it return
 * false or zero or do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using MonoTorrent;
using UnityEngine;

// The launcher's torrent manager: keeps the downloaded torrents in the launcher's downloads folder, downloads the watched one
// (the payload lands beside the .torrent, named as the torrent names it: .sotapatch or .zip) and seeds the finished ones.
public class MonoTorrentManager
{
	private PatchClientPreferences m_preferences;
	private ClientEngine m_engine;
	private TorrentManager m_watchedTorrent;
	private string m_downloadsDirectory;

	public MonoTorrentManager(PatchClientPreferences preferences)
	{
		m_preferences = preferences;
		try
		{
			// Strips a trailing "/Documents" from the documents folder to reach the home folder,
			// so "/home/u/Documents" gives "/home/u"; a path without that ending is kept as it is.
			string home = Regex.Replace(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), @"[\/]Documents$", string.Empty);
			m_downloadsDirectory = home + "/.SotA.GameTMP/Downloads/";
			Directory.CreateDirectory(m_downloadsDirectory);

			m_engine = new ClientEngine(new EngineSettings());
			ApplyPreferences();
			Enabled = true;
		}
		catch (Exception e)
		{
			Debug.LogError("Torrent manager could not start: " + e.Message);
			Enabled = false;
		}
	}

	public bool Enabled { get; private set; }

	public double ActiveDownloadProgressPercent
	{
		get { return m_watchedTorrent != null ? m_watchedTorrent.Progress : 0.0; }
	}

	public int GlobalDownloadSpeed
	{
		get { return Enabled ? m_engine.TotalDownloadSpeed : 0; }
	}

	public int GlobalUploadSpeed
	{
		get { return Enabled ? m_engine.TotalUploadSpeed : 0; }
	}

	public long TotalBytesUploaded
	{
		get
		{
			long total = 0;
			if (Enabled)
			{
				foreach (TorrentManager torrent in m_engine.Torrents)
				{
					total += torrent.BytesUploaded;
				}
			}
			return total;
		}
	}

	/// <summary>
	/// Reads only the .torrent file, so it works even when the manager is disabled; an unreadable
	/// file gives 0.
	/// </summary>
	public long GetDownloadSizeForTorrent(string torrentPath)
	{
		try
		{
			return Torrent.Load(torrentPath).Length;
		}
		catch (Exception e)
		{
			Debug.LogWarning("Could not read torrent " + torrentPath + ": " + e.Message);
			return 0;
		}
	}

	public bool AddTorrent(string torrentPath)
	{
		if (!Enabled)
		{
			return false;
		}

		Torrent torrent;
		try
		{
			torrent = Torrent.Load(torrentPath);
		}
		catch (Exception e)
		{
			Debug.LogWarning("Could not read torrent " + torrentPath + ": " + e.Message);
			return false;
		}

		ApplyPreferences();
		// A torrent with the same info hash may already be registered, for example by
		// SeedOldTorrents. It is then reused and restarted rather than registered twice.
		m_watchedTorrent = FindLoaded(torrent);
		if (m_watchedTorrent == null)
		{
			// The payload path is the .torrent path with the extension of the torrent's name:
			// Downloads/p5.torrent naming data.zip gives Downloads/p5.zip.
			m_watchedTorrent = new TorrentManager(torrent, PayloadPath(torrentPath, torrent));
			m_engine.Register(m_watchedTorrent);
		}
		m_watchedTorrent.Start();
		return true;
	}

	// true while the watched torrent is still downloading
	public bool PollWatchedTorrent()
	{
		if (m_watchedTorrent == null)
		{
			return false;
		}

		TorrentState state = m_watchedTorrent.State;
		// Hashing counts as still downloading. Any other state ends polling, and an Error state is
		// logged on every poll that sees it.
		if (state == TorrentState.Hashing || state == TorrentState.Downloading)
		{
			return true;
		}
		if (state == TorrentState.Error)
		{
			Debug.LogError("Torrent download failed: " + m_watchedTorrent.Error);
		}
		return false;
	}

	public void SeedOldTorrents()
	{
		if (!Enabled)
		{
			return;
		}

		ApplyPreferences();
		foreach (string torrentPath in Directory.GetFiles(m_downloadsDirectory, "*.torrent"))
		{
			try
			{
				Torrent torrent = Torrent.Load(torrentPath);
				if (FindLoaded(torrent) != null)
				{
					continue;
				}
				TorrentManager manager = new TorrentManager(torrent, PayloadPath(torrentPath, torrent));
				// Only a manager that is Seeding right after CheckAndSeed is registered; the
				// others are dropped. A bad file is logged without stopping the loop.
				manager.CheckAndSeed();
				if (manager.State == TorrentState.Seeding)
				{
					m_engine.Register(manager);
				}
			}
			catch (Exception e)
			{
				Debug.LogWarning("Could not seed " + torrentPath + ": " + e.Message);
			}
		}
	}

	private void ApplyPreferences()
	{
		// The preference is in KB/s and the engine setting in bytes per second, so 512 becomes
		// 524288. A negative value is clamped to 0, which means no limit.
		m_engine.Settings.MaxUploadSpeed = Math.Max(0, m_preferences.MaxUploadSpeed) * 1024;
		if (m_preferences.UseBitTorrent && !m_engine.Listening)
		{
			try
			{
				// The port is set only before listening starts. A port changed while already
				// listening takes effect only after UseBitTorrent turns listening off and on
				// again.
				m_engine.Settings.ListenPort = m_preferences.P2PListenPort;
				m_engine.StartListening();
			}
			catch (Exception e)
			{
				Debug.LogWarning("Could not listen for peers on port " + m_preferences.P2PListenPort + ": " + e.Message);
			}
		}
		else if (!m_preferences.UseBitTorrent && m_engine.Listening)
		{
			m_engine.StopListening();
		}
	}

	private TorrentManager FindLoaded(Torrent torrent)
	{
		foreach (TorrentManager loaded in m_engine.Torrents)
		{
			if (Convert.ToBase64String(loaded.Torrent.InfoHash) == Convert.ToBase64String(torrent.InfoHash))
			{
				return loaded;
			}
		}
		return null;
	}

	private static string PayloadPath(string torrentPath, Torrent torrent)
	{
		return Path.ChangeExtension(torrentPath, Path.GetExtension(torrent.Name));
	}
}
