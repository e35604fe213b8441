/*
 * File helpers for patching. The delete helpers clear attributes first so read-only files can be
 * removed, and MD5FromFile gives a file's MD5 digest as hex.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class UtilsPatcher
{
	public static void DeleteFile(string path)
	{
		if (File.Exists(path))
		{
			File.SetAttributes(path, FileAttributes.Normal);
			File.Delete(path);
		}
	}

	public static void DeleteFolderRecursive(DirectoryInfo folder)
	{
		if (!folder.Exists)
		{
			return;
		}

		// Files go first, then subfolders, then the folder itself, because a Delete without
		// recursion needs the folder empty.
		foreach (FileInfo file in folder.GetFiles())
		{
			file.Attributes = FileAttributes.Normal;
			file.Delete();
		}

		foreach (DirectoryInfo child in folder.GetDirectories())
		{
			if ((child.Attributes & FileAttributes.ReparsePoint) != 0)
			{
				// a link: remove the link, not what it points at
				child.Delete();
			}
			else
			{
				DeleteFolderRecursive(child);
			}
		}

		folder.Delete();
	}

	public static string MD5FromFile(string path)
	{
		using (MD5 md5 = MD5.Create())
		using (FileStream stream = File.OpenRead(path))
		{
			byte[] hash = md5.ComputeHash(stream);
			StringBuilder hex = new StringBuilder(hash.Length * 2);
			foreach (byte b in hash)
			{
				// Two lowercase hex digits per byte give a 32-character MD5 string.
				hex.Append(b.ToString("x2"));
			}
			return hex.ToString();
		}
	}
}
