// Stand-in for the MonoTorrent library: one torrent's download (pieces fetched from its web seed over HTTP and hash-checked) and seeding.
using System;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Threading;

namespace MonoTorrent
{
	public enum TorrentState
	{
		Stopped,
		Hashing,
		Downloading,
		Seeding,
		Error
	}

	public class TorrentManager
	{
		private const int kPieceRetries = 3;

		private readonly object m_fileLock = new object();
		private bool[] m_havePieces;
		private int m_haveCount;
		private Thread m_thread;
		private long m_bytesUploaded;

		public TorrentManager(Torrent torrent, string savePath)
		{
			Torrent = torrent;
			SavePath = savePath;
			State = TorrentState.Stopped;
			m_havePieces = new bool[torrent.PieceCount];
			DownloadMeter = new SpeedMeter();
			UploadMeter = new SpeedMeter();
		}

		public Torrent Torrent { get; private set; }
		public string SavePath { get; private set; }
		public TorrentState State { get; private set; }
		public string Error { get; private set; }
		public SpeedMeter DownloadMeter { get; private set; }
		public SpeedMeter UploadMeter { get; private set; }

		public long BytesUploaded
		{
			get { return Interlocked.Read(ref m_bytesUploaded); }
		}

		public bool Complete
		{
			get { return m_haveCount == m_havePieces.Length; }
		}

		public double Progress
		{
			get { return m_havePieces.Length == 0 ? 100.0 : m_haveCount * 100.0 / m_havePieces.Length; }
		}

		public bool HasPiece(int piece)
		{
			return piece >= 0 && piece < m_havePieces.Length && m_havePieces[piece];
		}

		// Checks what is already on disk, then fetches the missing pieces; seeds when complete.
		public void Start()
		{
			if (m_thread != null)
			{
				return;
			}
			State = TorrentState.Hashing;
			m_thread = new Thread(Run);
			m_thread.IsBackground = true;
			m_thread.Start();
		}

		// Hash check only: seeds when the payload on disk is complete, else stops.
		public void CheckAndSeed()
		{
			State = TorrentState.Hashing;
			HashCheck();
			State = Complete ? TorrentState.Seeding : TorrentState.Stopped;
		}

		public byte[] ReadBlock(int piece, int begin, int length)
		{
			if (!HasPiece(piece) || begin < 0 || length <= 0 || begin + length > Torrent.PieceSize(piece))
			{
				return null;
			}
			byte[] block;
			lock (m_fileLock)
			{
				using (FileStream stream = new FileStream(SavePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
					stream.Position = Torrent.PieceOffset(piece) + begin;
					block = ClientEngine.ReadExactly(stream, length);
				}
			}
			return block;
		}

		public void AddUploaded(int bytes)
		{
			Interlocked.Add(ref m_bytesUploaded, bytes);
			UploadMeter.Add(bytes);
		}

		private void Run()
		{
			try
			{
				HashCheck();
				if (!Complete)
				{
					State = TorrentState.Downloading;
					Download();
				}
				State = TorrentState.Seeding;
			}
			catch (Exception e)
			{
				Error = e.Message;
				State = TorrentState.Error;
			}
		}

		private void HashCheck()
		{
			if (!File.Exists(SavePath) || new FileInfo(SavePath).Length != Torrent.Length)
			{
				return;
			}

			using (SHA1 sha1 = SHA1.Create())
			using (FileStream stream = new FileStream(SavePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
			{
				for (int piece = 0; piece < Torrent.PieceCount; piece++)
				{
					byte[] data = ClientEngine.ReadExactly(stream, Torrent.PieceSize(piece));
					if (SameBytes(sha1.ComputeHash(data), Torrent.PieceHashes[piece]))
					{
						SetHave(piece);
					}
				}
			}
		}

		private void Download()
		{
			// Pieces come only from web seeds in this stub, unlike MonoTorrent, which also
			// downloads from peers it finds through trackers.
			if (Torrent.WebSeeds.Count == 0)
			{
				throw new InvalidOperationException("No web seed and no peers for " + Torrent.Name);
			}

			string folder = Path.GetDirectoryName(Path.GetFullPath(SavePath));
			Directory.CreateDirectory(folder);
			lock (m_fileLock)
			{
				using (FileStream stream = new FileStream(SavePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
				{
					stream.SetLength(Torrent.Length);
				}
			}

			using (SHA1 sha1 = SHA1.Create())
			{
				for (int piece = 0; piece < Torrent.PieceCount; piece++)
				{
					if (m_havePieces[piece])
					{
						continue;
					}

					byte[] data = null;
					for (int attempt = 0; attempt < kPieceRetries && data == null; attempt++)
					{
						byte[] fetched = FetchFromWebSeed(Torrent.WebSeeds[attempt % Torrent.WebSeeds.Count], piece);
						if (SameBytes(sha1.ComputeHash(fetched), Torrent.PieceHashes[piece]))
						{
							data = fetched;
						}
					}
					if (data == null)
					{
						throw new InvalidDataException("Piece " + piece + " of " + Torrent.Name + " failed its hash check");
					}

					lock (m_fileLock)
					{
						using (FileStream stream = new FileStream(SavePath, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
						{
							stream.Position = Torrent.PieceOffset(piece);
							stream.Write(data, 0, data.Length);
						}
					}
					SetHave(piece);
				}
			}
		}

		private byte[] FetchFromWebSeed(string url, int piece)
		{
			long offset = Torrent.PieceOffset(piece);
			int size = Torrent.PieceSize(piece);

			HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
			request.Proxy = null;
			request.AddRange(offset, offset + size - 1);
			using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
			using (Stream body = response.GetResponseStream())
			{
				if (response.StatusCode == HttpStatusCode.OK)
				{
					// the seed ignored the range: skip to the piece
					byte[] skip = new byte[16384];
					long toSkip = offset;
					while (toSkip > 0)
					{
						int read = body.Read(skip, 0, (int)Math.Min(skip.Length, toSkip));
						if (read <= 0)
						{
							break;
						}
						toSkip -= read;
					}
				}

				byte[] data = new byte[size];
				int total = 0;
				while (total < size)
				{
					int read = body.Read(data, total, size - total);
					if (read <= 0)
					{
						break;
					}
					total += read;
					DownloadMeter.Add(read);
				}
				if (total < size)
				{
					Array.Resize(ref data, total);
				}
				return data;
			}
		}

		private void SetHave(int piece)
		{
			if (!m_havePieces[piece])
			{
				m_havePieces[piece] = true;
				Interlocked.Increment(ref m_haveCount);
			}
		}

		private static bool SameBytes(byte[] a, byte[] b)
		{
			if (a.Length != b.Length)
			{
				return false;
			}
			for (int i = 0; i < a.Length; i++)
			{
				if (a[i] != b[i])
				{
					return false;
				}
			}
			return true;
		}
	}
}
