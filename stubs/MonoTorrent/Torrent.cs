// Stand-in for the MonoTorrent library: a single-file torrent's metainfo (.torrent), with its web seeds (url-list).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace MonoTorrent
{
	public class Torrent
	{
		public string Name { get; private set; }
		public long Length { get; private set; }
		public int PieceLength { get; private set; }
		public byte[][] PieceHashes { get; private set; }
		public List<string> WebSeeds { get; private set; }
		public byte[] InfoHash { get; private set; }

		public int PieceCount
		{
			get { return PieceHashes.Length; }
		}

		public static Torrent Load(string path)
		{
			return Load(File.ReadAllBytes(path));
		}

		public static Torrent Load(byte[] metainfo)
		{
			IDictionary<string, object> root = BEncode.Decode(metainfo) as IDictionary<string, object>;
			if (root == null || !root.ContainsKey("info"))
			{
				throw new FormatException("Not a torrent: no info dictionary");
			}

			IDictionary<string, object> info = (IDictionary<string, object>)root["info"];
			// Torrents whose info dictionary lists files throw here, unlike MonoTorrent, which
			// also loads multi-file torrents.
			if (info.ContainsKey("files"))
			{
				throw new NotSupportedException("Only single-file torrents are supported");
			}

			Torrent torrent = new Torrent();
			torrent.Name = BEncode.Text(info["name"]);
			torrent.Length = (long)info["length"];
			torrent.PieceLength = (int)(long)info["piece length"];

			byte[] pieces = (byte[])info["pieces"];
			if (pieces.Length % 20 != 0 || torrent.PieceLength <= 0)
			{
				throw new FormatException("Bad piece hashes");
			}
			torrent.PieceHashes = new byte[pieces.Length / 20][];
			for (int i = 0; i < torrent.PieceHashes.Length; i++)
			{
				torrent.PieceHashes[i] = new byte[20];
				Buffer.BlockCopy(pieces, i * 20, torrent.PieceHashes[i], 0, 20);
			}
			if ((torrent.Length + torrent.PieceLength - 1) / torrent.PieceLength != torrent.PieceHashes.Length)
			{
				throw new FormatException("Piece count does not match the length");
			}

			torrent.WebSeeds = new List<string>();
			if (root.ContainsKey("url-list"))
			{
				object urls = root["url-list"];
				if (urls is byte[])
				{
					torrent.WebSeeds.Add(BEncode.Text(urls));
				}
				else
				{
					foreach (object url in (List<object>)urls)
					{
						torrent.WebSeeds.Add(BEncode.Text(url));
					}
				}
			}

			using (SHA1 sha1 = SHA1.Create())
			{
				torrent.InfoHash = sha1.ComputeHash(BEncode.Encode(info));
			}
			return torrent;
		}

		public long PieceOffset(int piece)
		{
			return (long)piece * PieceLength;
		}

		public int PieceSize(int piece)
		{
			return (int)Math.Min(PieceLength, Length - PieceOffset(piece));
		}
	}
}
