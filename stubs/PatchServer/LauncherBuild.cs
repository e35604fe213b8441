// Stand-in for the game's patch server: a launcher build for the "Patcher" build target, zipped under a folder named by its
// version: the launcher program (its exe and dlls) and its data folder with settings for the game's build target.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

public static class LauncherBuild
{
	public static byte[] Make(string launcherExe, string launcherName, int version, string serverUrl, string gameTarget)
	{
		string root = version + "/";
		MemoryStream zipBytes = new MemoryStream();
		using (ZipArchive zip = new ZipArchive(zipBytes, ZipArchiveMode.Create, true))
		{
			Add(zip, root + launcherName + ".x86_64", File.ReadAllBytes(launcherExe));
			foreach (string dll in Directory.GetFiles(Path.GetDirectoryName(Path.GetFullPath(launcherExe)), "*.dll"))
			{
				Add(zip, root + Path.GetFileName(dll), File.ReadAllBytes(dll));
			}
			string settings = "universalPatchInfo=" + serverUrl + "patchinfo\nthisVersion=0\nBuildTarget=" + gameTarget + "\n";
			Add(zip, root + launcherName + "_Data/patchsettings.txt", Encoding.ASCII.GetBytes(settings));
		}
		return zipBytes.ToArray();
	}

	private static void Add(ZipArchive zip, string name, byte[] bytes)
	{
		using (Stream stream = zip.CreateEntry(name).Open())
		{
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
