// Stand-in for the MonoTorrent library: the engine holding the torrents; it listens for peers on the listen port and serves
// them pieces (BitTorrent peer wire: handshake, bitfield, unchoke, request -> piece) within the upload limit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace MonoTorrent
{
	public class EngineSettings
	{
		public int ListenPort;
		// bytes per second, 0 = no limit
		public int MaxUploadSpeed;
	}

	public class ClientEngine
	{
		private const string kProtocol = "BitTorrent protocol";
		private const int kMaxBlock = 1 << 17;

		private readonly List<TorrentManager> m_torrents = new List<TorrentManager>();
		private readonly byte[] m_peerId = Encoding.ASCII.GetBytes("-ST0001-" + Guid.NewGuid().ToString("N").Substring(0, 12));
		private TcpListener m_listener;

		public ClientEngine(EngineSettings settings)
		{
			Settings = settings;
		}

		public EngineSettings Settings { get; private set; }

		public bool Listening
		{
			get { return m_listener != null; }
		}

		public IList<TorrentManager> Torrents
		{
			get
			{
				lock (m_torrents)
				{
					return m_torrents.ToArray();
				}
			}
		}

		public int TotalDownloadSpeed
		{
			get
			{
				int total = 0;
				foreach (TorrentManager torrent in Torrents)
				{
					total += torrent.DownloadMeter.BytesPerSecond;
				}
				return total;
			}
		}

		public int TotalUploadSpeed
		{
			get
			{
				int total = 0;
				foreach (TorrentManager torrent in Torrents)
				{
					total += torrent.UploadMeter.BytesPerSecond;
				}
				return total;
			}
		}

		/// <summary>
		/// Unlike MonoTorrent, which throws when a torrent is registered twice, this stub adds it
		/// again without a check.
		/// </summary>
		public void Register(TorrentManager torrent)
		{
			lock (m_torrents)
			{
				m_torrents.Add(torrent);
			}
		}

		public void StartListening()
		{
			if (m_listener != null)
			{
				return;
			}
			// This stub listens on loopback only, so peers on other machines cannot connect;
			// MonoTorrent listens on all addresses.
			m_listener = new TcpListener(IPAddress.Loopback, Settings.ListenPort);
			m_listener.Start();
			Thread thread = new Thread(AcceptLoop);
			thread.IsBackground = true;
			thread.Start();
		}

		public void StopListening()
		{
			if (m_listener != null)
			{
				m_listener.Stop();
				m_listener = null;
			}
		}

		private void AcceptLoop()
		{
			TcpListener listener = m_listener;
			while (listener != null)
			{
				TcpClient client;
				try
				{
					client = listener.AcceptTcpClient();
				}
				catch (Exception)
				{
					return;
				}
				Thread thread = new Thread(() => ServePeer(client));
				thread.IsBackground = true;
				thread.Start();
			}
		}

		/// <summary>
		/// This stub only serves requested blocks and never downloads from peers, while the
		/// MonoTorrent engine downloads as well as seeds.
		/// </summary>
		private void ServePeer(TcpClient client)
		{
			using (client)
			{
				try
				{
					NetworkStream stream = client.GetStream();
					byte[] handshake = ReadExactly(stream, 1 + kProtocol.Length + 8 + 20 + 20);
					if (handshake[0] != kProtocol.Length || Encoding.ASCII.GetString(handshake, 1, kProtocol.Length) != kProtocol)
					{
						return;
					}
					byte[] infoHash = new byte[20];
					Buffer.BlockCopy(handshake, 1 + kProtocol.Length + 8, infoHash, 0, 20);
					TorrentManager torrent = Find(infoHash);
					if (torrent == null)
					{
						return;
					}

					MemoryStream reply = new MemoryStream();
					reply.WriteByte((byte)kProtocol.Length);
					reply.Write(Encoding.ASCII.GetBytes(kProtocol), 0, kProtocol.Length);
					reply.Write(new byte[8], 0, 8);
					reply.Write(infoHash, 0, 20);
					reply.Write(m_peerId, 0, 20);
					byte[] bitfield = new byte[(torrent.Torrent.PieceCount + 7) / 8];
					for (int piece = 0; piece < torrent.Torrent.PieceCount; piece++)
					{
						if (torrent.HasPiece(piece))
						{
							bitfield[piece / 8] |= (byte)(0x80 >> (piece % 8));
						}
					}
					WriteMessage(reply, 5, bitfield);
					// Every peer is unchoked at once here; MonoTorrent chooses which peers to
					// unchoke.
					WriteMessage(reply, 1, new byte[0]);
					stream.Write(reply.ToArray(), 0, (int)reply.Length);

					while (true)
					{
						int length = ReadInt(ReadExactly(stream, 4), 0);
						if (length == 0)
						{
							continue;
						}
						byte[] message = ReadExactly(stream, length);
						if (message[0] != 6 || length != 13)
						{
							continue;
						}

						int index = ReadInt(message, 1);
						int begin = ReadInt(message, 5);
						int size = ReadInt(message, 9);
						byte[] block = size <= kMaxBlock ? torrent.ReadBlock(index, begin, size) : null;
						if (block == null)
						{
							continue;
						}

						MemoryStream piece = new MemoryStream();
						byte[] header = new byte[8];
						WriteInt(header, 0, index);
						WriteInt(header, 4, begin);
						byte[] payload = new byte[8 + block.Length];
						Buffer.BlockCopy(header, 0, payload, 0, 8);
						Buffer.BlockCopy(block, 0, payload, 8, block.Length);
						WriteMessage(piece, 7, payload);
						Throttle(block.Length);
						stream.Write(piece.ToArray(), 0, (int)piece.Length);
						torrent.AddUploaded(block.Length);
					}
				}
				catch (Exception)
				{
				}
			}
		}

		private void Throttle(int bytes)
		{
			int limit = Settings.MaxUploadSpeed;
			if (limit > 0)
			{
				Thread.Sleep((int)(bytes * 1000L / limit));
			}
		}

		private TorrentManager Find(byte[] infoHash)
		{
			foreach (TorrentManager torrent in Torrents)
			{
				if (Convert.ToBase64String(torrent.Torrent.InfoHash) == Convert.ToBase64String(infoHash))
				{
					return torrent;
				}
			}
			return null;
		}

		private static void WriteMessage(Stream stream, byte id, byte[] payload)
		{
			byte[] header = new byte[5];
			WriteInt(header, 0, payload.Length + 1);
			header[4] = id;
			stream.Write(header, 0, 5);
			stream.Write(payload, 0, payload.Length);
		}

		internal static byte[] ReadExactly(Stream stream, int length)
		{
			byte[] buffer = new byte[length];
			int total = 0;
			while (total < length)
			{
				int read = stream.Read(buffer, total, length - total);
				if (read <= 0)
				{
					throw new EndOfStreamException();
				}
				total += read;
			}
			return buffer;
		}

		private static int ReadInt(byte[] data, int offset)
		{
			return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
		}

		private static void WriteInt(byte[] data, int offset, int value)
		{
			data[offset] = (byte)(value >> 24);
			data[offset + 1] = (byte)(value >> 16);
			data[offset + 2] = (byte)(value >> 8);
			data[offset + 3] = (byte)value;
		}
	}
}
