// Stand-in for the MonoTorrent library: bencoding (integers, byte strings, lists, dictionaries).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace MonoTorrent
{
	public static class BEncode
	{
		// Integers come back as long, strings as byte[], lists as List<object>, dictionaries as SortedDictionary<string, object>.
		public static object Decode(byte[] data)
		{
			int position = 0;
			object value = Read(data, ref position);
			if (position != data.Length)
			{
				throw new FormatException("Trailing data after bencoded value");
			}
			return value;
		}

		public static byte[] Encode(object value)
		{
			MemoryStream stream = new MemoryStream();
			Write(stream, value);
			return stream.ToArray();
		}

		public static string Text(object value)
		{
			return Encoding.UTF8.GetString((byte[])value);
		}

		private static object Read(byte[] data, ref int position)
		{
			if (position >= data.Length)
			{
				throw new FormatException("Unexpected end of bencoded data");
			}

			byte kind = data[position];
			if (kind == 'i')
			{
				int end = Array.IndexOf(data, (byte)'e', position);
				if (end < 0)
				{
					throw new FormatException("Unterminated integer");
				}
				long number = long.Parse(Encoding.ASCII.GetString(data, position + 1, end - position - 1));
				position = end + 1;
				return number;
			}
			if (kind == 'l')
			{
				position++;
				List<object> list = new List<object>();
				while (position < data.Length && data[position] != 'e')
				{
					list.Add(Read(data, ref position));
				}
				position++;
				return list;
			}
			if (kind == 'd')
			{
				position++;
				SortedDictionary<string, object> dictionary = new SortedDictionary<string, object>(StringComparer.Ordinal);
				while (position < data.Length && data[position] != 'e')
				{
					string key = Text(ReadString(data, ref position));
					dictionary[key] = Read(data, ref position);
				}
				position++;
				return dictionary;
			}
			return ReadString(data, ref position);
		}

		private static byte[] ReadString(byte[] data, ref int position)
		{
			int colon = Array.IndexOf(data, (byte)':', position);
			if (colon < 0)
			{
				throw new FormatException("Bad string length");
			}
			int length = int.Parse(Encoding.ASCII.GetString(data, position, colon - position));
			if (length < 0 || colon + 1 + length > data.Length)
			{
				throw new FormatException("String runs past the end of the data");
			}
			byte[] text = new byte[length];
			Buffer.BlockCopy(data, colon + 1, text, 0, length);
			position = colon + 1 + length;
			return text;
		}

		private static void Write(Stream stream, object value)
		{
			if (value is string)
			{
				value = Encoding.UTF8.GetBytes((string)value);
			}

			if (value is byte[])
			{
				byte[] bytes = (byte[])value;
				WriteAscii(stream, bytes.Length + ":");
				stream.Write(bytes, 0, bytes.Length);
			}
			else if (value is long || value is int)
			{
				WriteAscii(stream, "i" + value + "e");
			}
			else if (value is IDictionary<string, object>)
			{
				stream.WriteByte((byte)'d');
				List<string> keys = new List<string>(((IDictionary<string, object>)value).Keys);
				keys.Sort(StringComparer.Ordinal);
				foreach (string key in keys)
				{
					Write(stream, key);
					Write(stream, ((IDictionary<string, object>)value)[key]);
				}
				stream.WriteByte((byte)'e');
			}
			else if (value is System.Collections.IEnumerable)
			{
				stream.WriteByte((byte)'l');
				foreach (object item in (System.Collections.IEnumerable)value)
				{
					Write(stream, item);
				}
				stream.WriteByte((byte)'e');
			}
			else
			{
				throw new ArgumentException("Cannot bencode " + value);
			}
		}

		private static void WriteAscii(Stream stream, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			stream.Write(bytes, 0, bytes.Length);
		}
	}
}
