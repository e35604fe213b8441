/*
 * UnZip first sums the uncompressed sizes of all entries, then extracts each one, creating folders
 * and overwriting existing files. It raises ZipProgressUpdated after every entry, with a null
 * sender.
 */
using System;
using System.IO;
using System.IO.Compression;

// Unzips the launcher's patches; progress is reported per extracted entry, by bytes.
public static class ZipUtil
{
	public class ZipUtilProgressEventArgs : EventArgs
	{
		public string FileName;
		public float progressPercent;
	}

	public static event EventHandler<ZipUtilProgressEventArgs> ZipProgressUpdated;

	public static void UnZip(string zipFile, string destinationFolder)
	{
		using (FileStream stream = File.OpenRead(zipFile))
		using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Read))
		{
			long totalBytes = 0;
			foreach (ZipArchiveEntry entry in archive.Entries)
			{
				totalBytes += entry.Length;
			}

			long doneBytes = 0;
			int doneEntries = 0;
			foreach (ZipArchiveEntry entry in archive.Entries)
			{
				string target = Path.Combine(destinationFolder, entry.FullName);
				// Entries whose names end in a slash are folders.
				if (entry.FullName.EndsWith("/") || entry.FullName.EndsWith("\\"))
				{
					Directory.CreateDirectory(target);
				}
				else
				{
					Directory.CreateDirectory(Path.GetDirectoryName(target));
					using (Stream input = entry.Open())
					using (FileStream output = File.Create(target))
					{
						input.CopyTo(output);
					}
				}

				doneBytes += entry.Length;
				doneEntries++;

				// Copied to a local, so a handler removed meanwhile cannot make it null between
				// the check and the call.
				EventHandler<ZipUtilProgressEventArgs> handler = ZipProgressUpdated;
				if (handler != null)
				{
					// Percent is bytes done over total bytes: entries of 300 and 700 bytes report
					// 30, then 100. When all entries are empty, it counts entries instead, which
					// avoids dividing by zero.
					float percent = totalBytes > 0 ? doneBytes * 100f / totalBytes : doneEntries * 100f / archive.Entries.Count;
					handler(null, new ZipUtilProgressEventArgs { FileName = entry.FullName, progressPercent = percent });
				}
			}
		}
	}
}
