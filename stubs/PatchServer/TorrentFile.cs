// Stand-in for the game's patch server: writes a single-file torrent (bencoded metainfo) whose web seed is the payload's URL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public static class TorrentFile
{
	private const int kPieceLength = 16384;

	public static byte[] Make(string name, byte[] payload, string webSeed)
	{
		MemoryStream hashes = new MemoryStream();
		using (SHA1 sha1 = SHA1.Create())
		{
			for (int offset = 0; offset < payload.Length; offset += kPieceLength)
			{
				byte[] hash = sha1.ComputeHash(payload, offset, Math.Min(kPieceLength, payload.Length - offset));
				hashes.Write(hash, 0, hash.Length);
			}
		}

		MemoryStream torrent = new MemoryStream();
		Write(torrent, "d");
		String(torrent, "info");
		Write(torrent, "d");
		String(torrent, "length");
		Write(torrent, "i" + payload.Length + "e");
		String(torrent, "name");
		String(torrent, name);
		String(torrent, "piece length");
		Write(torrent, "i" + kPieceLength + "e");
		String(torrent, "pieces");
		Bytes(torrent, hashes.ToArray());
		Write(torrent, "e");
		String(torrent, "url-list");
		Write(torrent, "l");
		String(torrent, webSeed);
		Write(torrent, "ee");
		return torrent.ToArray();
	}

	private static void String(Stream stream, string text)
	{
		Bytes(stream, Encoding.UTF8.GetBytes(text));
	}

	private static void Bytes(Stream stream, byte[] bytes)
	{
		Write(stream, bytes.Length + ":");
		stream.Write(bytes, 0, bytes.Length);
	}

	private static void Write(Stream stream, string text)
	{
		byte[] bytes = Encoding.ASCII.GetBytes(text);
		stream.Write(bytes, 0, bytes.Length);
	}
}
