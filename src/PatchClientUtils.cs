/*
 * Finds the free space at a path. It first climbs to the nearest existing folder, then asks libc
 * statvfs on Unix and DriveInfo for the path's root elsewhere.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

public class PatchClientUtils
{
	[StructLayout(LayoutKind.Sequential)]
	private struct StatVfs
	{
		public UIntPtr f_bsize;
		public UIntPtr f_frsize;
		public UIntPtr f_blocks;
		public UIntPtr f_bfree;
		public UIntPtr f_bavail;
		public UIntPtr f_files;
		public UIntPtr f_ffree;
		public UIntPtr f_favail;
		public UIntPtr f_fsid;
		public UIntPtr f_flag;
		public UIntPtr f_namemax;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
		public int[] f_spare;
	}

	[DllImport("libc", SetLastError = true)]
	private static extern int statvfs(string path, out StatVfs buf);

	// Bytes free to this user on the file system that holds the path (the path itself need not exist yet); 0 when unknown.
	public static ulong GetFreeDiskSpace(string path)
	{
		try
		{
			string existing = Path.GetFullPath(path);
			// Climbs until a folder exists or the root is reached, where GetDirectoryName gives
			// null: for /data/a/b with only /data existing, it ends at /data.
			while (!Directory.Exists(existing) && Path.GetDirectoryName(existing) != null)
			{
				existing = Path.GetDirectoryName(existing);
			}

			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				StatVfs stats;
				if (statvfs(existing, out stats) == 0)
				{
					// Multiplies the blocks available to unprivileged users by the fragment size,
					// e.g. 1000 * 4096 = 4096000 bytes.
					return (ulong)stats.f_bavail * (ulong)stats.f_frsize;
				}
				return 0;
			}

			DriveInfo drive = new DriveInfo(Path.GetPathRoot(existing));
			return drive.IsReady ? (ulong)drive.AvailableFreeSpace : 0;
		}
		catch (Exception)
		{
		}
		return 0;
	}
}
