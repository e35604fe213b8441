// Stand-in for the game's patch server: the game versions it holds (small generated trees) and the patches between them
// (a zip holding PATCHDATA.M2H with C/E/N/R lines, new files, and xdelta3 deltas for edited files).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;

public class GameVersions
{
	private string m_gameName;
	private string m_gameExe;
	private int m_assetKB;

	public GameVersions(string gameName, string gameExe, int latest, int assetKB)
	{
		m_assetKB = assetKB;
		m_gameName = gameName;
		m_gameExe = gameExe;
		Latest = latest;
	}

	public int Latest { get; private set; }

	// Files by relative path; a path ending in '/' is an empty folder. Version 0 is no game at all.
	public SortedDictionary<string, byte[]> Tree(int version)
	{
		SortedDictionary<string, byte[]> tree = new SortedDictionary<string, byte[]>(StringComparer.Ordinal);
		if (version <= 0)
		{
			return tree;
		}

		string data = m_gameName + "_Data/";
		if (m_gameExe != null)
		{
			tree[m_gameName + ".x86_64"] = File.ReadAllBytes(m_gameExe);
		}
		tree[data + "gameversion.txt"] = Encoding.ASCII.GetBytes(version + "\n");

		StringBuilder level = new StringBuilder();
		for (int line = 0; line < 200; line++)
		{
			level.AppendLine("level0 row " + line + (line % 50 == version ? " changed in version " + version : string.Empty));
		}
		tree[data + "level0.txt"] = Encoding.ASCII.GetBytes(level.ToString());

		byte[] assets = new byte[m_assetKB * 1024];
		new Random(7).NextBytes(assets);
		for (int i = 0; i < 256; i++)
		{
			assets[version * 4096 + i] = (byte)version;
		}
		tree[data + "sharedassets0.assets"] = assets;

		byte[] intro = new byte[m_assetKB * 1024];
		new Random(version).NextBytes(intro);
		tree[data + "StreamingAssets/intro_" + version + ".bin"] = intro;
		tree[data + "Cache" + version + "/"] = null;
		if (version >= 2)
		{
			tree[data + "Plugins/x86_64/libaudio.so"] = Encoding.ASCII.GetBytes("audio plugin added in version 2\n");
		}
		return tree;
	}

	public void Export(int version, string folder)
	{
		foreach (KeyValuePair<string, byte[]> entry in Tree(version))
		{
			string target = Path.Combine(folder, entry.Key);
			Directory.CreateDirectory(entry.Value == null ? target : Path.GetDirectoryName(target));
			if (entry.Value != null)
			{
				File.WriteAllBytes(target, entry.Value);
			}
		}
	}

	public byte[] MakePatch(int from, int to, bool badData)
	{
		SortedDictionary<string, byte[]> oldTree = Tree(from);
		SortedDictionary<string, byte[]> newTree = Tree(to);
		HashSet<string> oldFolders = Folders(oldTree);
		HashSet<string> newFolders = Folders(newTree);

		List<string> lines = new List<string>();
		MemoryStream zipBytes = new MemoryStream();
		using (ZipArchive zip = new ZipArchive(zipBytes, ZipArchiveMode.Create, true))
		{
			foreach (string folder in newFolders.Where(f => !oldFolders.Contains(f)).OrderBy(f => f, StringComparer.Ordinal))
			{
				lines.Add("C" + folder);
			}
			foreach (KeyValuePair<string, byte[]> entry in newTree)
			{
				if (entry.Value == null)
				{
					continue;
				}
				byte[] oldBytes;
				if (!oldTree.TryGetValue(entry.Key, out oldBytes))
				{
					lines.Add("N" + entry.Key);
					Add(zip, entry.Key, entry.Value);
				}
				else if (!oldBytes.SequenceEqual(entry.Value))
				{
					lines.Add("E" + entry.Key);
					Add(zip, entry.Key, Delta(oldBytes, entry.Value));
				}
			}
			foreach (string folder in oldFolders.Where(f => !newFolders.Contains(f)).OrderBy(f => f, StringComparer.Ordinal))
			{
				if (!oldFolders.Any(parent => parent != folder && folder.StartsWith(parent) && !newFolders.Contains(parent)))
				{
					lines.Add("R" + folder);
				}
			}
			foreach (KeyValuePair<string, byte[]> entry in oldTree)
			{
				if (entry.Value != null && !newTree.ContainsKey(entry.Key) && !oldFolders.Any(f => !newFolders.Contains(f) && entry.Key.StartsWith(f)))
				{
					lines.Add("R" + entry.Key);
				}
			}
			if (badData)
			{
				lines.Insert(0, "X" + m_gameName + "_Data/unknown.txt");
			}
			Add(zip, "PATCHDATA.M2H", Encoding.ASCII.GetBytes(string.Join("\n", lines.ToArray()) + "\n"));
		}
		return zipBytes.ToArray();
	}

	private static HashSet<string> Folders(SortedDictionary<string, byte[]> tree)
	{
		HashSet<string> folders = new HashSet<string>();
		foreach (string path in tree.Keys)
		{
			for (int slash = path.IndexOf('/'); slash >= 0; slash = path.IndexOf('/', slash + 1))
			{
				folders.Add(path.Substring(0, slash + 1));
			}
		}
		return folders;
	}

	private static void Add(ZipArchive zip, string name, byte[] bytes)
	{
		using (Stream stream = zip.CreateEntry(name).Open())
		{
			stream.Write(bytes, 0, bytes.Length);
		}
	}

	private byte[] Delta(byte[] oldBytes, byte[] newBytes)
	{
		string folder = Path.Combine(Path.GetTempPath(), "patchserver-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(folder);
		try
		{
			string oldFile = Path.Combine(folder, "old");
			string newFile = Path.Combine(folder, "new");
			string deltaFile = Path.Combine(folder, "delta");
			File.WriteAllBytes(oldFile, oldBytes);
			File.WriteAllBytes(newFile, newBytes);
			ProcessStartInfo start = new ProcessStartInfo("xdelta3", "-e -f -s \"" + oldFile + "\" \"" + newFile + "\" \"" + deltaFile + "\"");
			start.UseShellExecute = false;
			start.RedirectStandardError = true;
			using (Process process = Process.Start(start))
			{
				string errors = process.StandardError.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
				{
					throw new InvalidOperationException("xdelta3 failed: " + errors);
				}
			}
			return File.ReadAllBytes(deltaFile);
		}
		finally
		{
			Directory.Delete(folder, true);
		}
	}
}
