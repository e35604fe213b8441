// Stands in for the Photon client library's binary protocol: how messages and their parameters are written to and read from the wire.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace ExitGames.Client.Photon
{
	internal static class Protocol
	{
		private class CustomType
		{
			public Type Type;
			public byte Code;
			public SerializeStreamMethod Serialize;
			public DeserializeStreamMethod Deserialize;
		}

		public const byte kRequest = (byte)'q';
		public const byte kResponse = (byte)'r';
		public const byte kEvent = (byte)'e';

		private const byte kNull = (byte)'*';
		private const byte kBool = (byte)'o';
		private const byte kShort = (byte)'k';
		private const byte kInt = (byte)'i';
		private const byte kString = (byte)'s';
		private const byte kCustom = (byte)'c';

		private static readonly Dictionary<Type, byte> s_plainCodes = new Dictionary<Type, byte>
		{
			{ typeof(bool), kBool },
			{ typeof(short), kShort },
			{ typeof(int), kInt },
			{ typeof(string), kString },
		};
		private static readonly Dictionary<byte, Type> s_plainTypes = new Dictionary<byte, Type>();

		private static readonly object s_customLock = new object();
		private static readonly Dictionary<Type, CustomType> s_customByType = new Dictionary<Type, CustomType>();
		private static readonly Dictionary<byte, CustomType> s_customByCode = new Dictionary<byte, CustomType>();

		static Protocol()
		{
			foreach (KeyValuePair<Type, byte> pair in s_plainCodes)
			{
				s_plainTypes[pair.Value] = pair.Key;
			}
		}

		public static bool RegisterType(Type type, byte code, SerializeStreamMethod serialize, DeserializeStreamMethod deserialize)
		{
			lock (s_customLock)
			{
				if (s_customByType.ContainsKey(type) || s_customByCode.ContainsKey(code))
				{
					return false;
				}
				var custom = new CustomType { Type = type, Code = code, Serialize = serialize, Deserialize = deserialize };
				s_customByType[type] = custom;
				s_customByCode[code] = custom;
				return true;
			}
		}

		public static byte[] SerializeMessage(byte kind, byte code, short returnCode, string debugMessage, Dictionary<byte, object> parameters)
		{
			var stream = new StreamBuffer();
			stream.WriteByte(kind);
			stream.WriteByte(code);
			if (kind == kResponse)
			{
				// BitConverter writes numbers in the machine's byte order here, unlike Photon's
				// protocol, which writes them big-endian.
				WriteBytes(stream, BitConverter.GetBytes(returnCode));
				Write(stream, debugMessage);
			}
			int count = parameters == null ? 0 : parameters.Count;
			WriteBytes(stream, BitConverter.GetBytes((short)count));
			if (parameters != null)
			{
				foreach (KeyValuePair<byte, object> parameter in parameters)
				{
					stream.WriteByte(parameter.Key);
					Write(stream, parameter.Value);
				}
			}
			return stream.ToArray();
		}

		public static byte DeserializeMessage(byte[] message, out byte code, out short returnCode, out string debugMessage, out Dictionary<byte, object> parameters)
		{
			var stream = new StreamBuffer(message);
			byte kind = ReadByte(stream);
			code = ReadByte(stream);
			returnCode = 0;
			debugMessage = null;
			if (kind == kResponse)
			{
				returnCode = BitConverter.ToInt16(ReadBytes(stream, 2), 0);
				debugMessage = (string)Read(stream);
			}
			int count = BitConverter.ToInt16(ReadBytes(stream, 2), 0);
			parameters = new Dictionary<byte, object>(count);
			for (int i = 0; i < count; i++)
			{
				byte key = ReadByte(stream);
				parameters[key] = Read(stream);
			}
			return kind;
		}

		private static CustomType FindCustom(Type type)
		{
			lock (s_customLock)
			{
				CustomType custom;
				s_customByType.TryGetValue(type, out custom);
				return custom;
			}
		}

		private static CustomType FindCustom(byte code)
		{
			lock (s_customLock)
			{
				CustomType custom;
				if (!s_customByCode.TryGetValue(code, out custom))
				{
					throw new InvalidDataException("Unknown custom type code " + code);
				}
				return custom;
			}
		}

		private static void Write(StreamBuffer stream, object value)
		{
			if (value == null)
			{
				stream.WriteByte(kNull);
				return;
			}
			Type type = value.GetType();
			WriteType(stream, type);
			WriteValue(stream, type, value);
		}

		private static void WriteType(StreamBuffer stream, Type type)
		{
			byte code;
			CustomType custom;
			if (s_plainCodes.TryGetValue(type, out code))
			{
				stream.WriteByte(code);
			}
			else if ((custom = FindCustom(type)) != null)
			{
				stream.WriteByte(kCustom);
				stream.WriteByte(custom.Code);
			}
			else
			{
				// Only bool, short, int, string and registered custom types are written here;
				// Photon also writes byte, long, float, double, arrays, dictionaries and
				// hashtables, which throw in this stub.
				throw new InvalidDataException("Cannot serialize type " + type + ": not registered with PhotonPeer.RegisterType");
			}
		}

		private static void WriteValue(StreamBuffer stream, Type type, object value)
		{
			if (value is bool)
			{
				stream.WriteByte((bool)value ? (byte)1 : (byte)0);
			}
			else if (value is short)
			{
				WriteBytes(stream, BitConverter.GetBytes((short)value));
			}
			else if (value is int)
			{
				WriteBytes(stream, BitConverter.GetBytes((int)value));
			}
			else if (value is string)
			{
				byte[] bytes = Encoding.UTF8.GetBytes((string)value);
				// Strings carry a four-byte length here, unlike Photon's 16-bit protocol, which
				// gives them a two-byte length.
				WriteBytes(stream, BitConverter.GetBytes(bytes.Length));
				WriteBytes(stream, bytes);
			}
			else
			{
				CustomType custom = FindCustom(type);
				// The length goes in front of the data, so it is filled in once the serializer is done.
				long lengthPosition = stream.Position;
				WriteBytes(stream, new byte[2]);
				short length = custom.Serialize(stream, value);
				long end = stream.Position;
				stream.Position = lengthPosition;
				WriteBytes(stream, BitConverter.GetBytes(length));
				stream.Position = end;
			}
		}

		private static object Read(StreamBuffer stream)
		{
			long start = stream.Position;
			if (ReadByte(stream) == kNull)
			{
				return null;
			}
			stream.Position = start;
			Type type = ReadType(stream);
			return ReadValue(stream, type);
		}

		private static Type ReadType(StreamBuffer stream)
		{
			byte code = ReadByte(stream);
			Type type;
			if (s_plainTypes.TryGetValue(code, out type))
			{
				return type;
			}
			if (code == kCustom)
			{
				return FindCustom(ReadByte(stream)).Type;
			}
			throw new InvalidDataException("Unknown type code " + code);
		}

		private static object ReadValue(StreamBuffer stream, Type type)
		{
			if (type == typeof(bool))
			{
				return ReadByte(stream) != 0;
			}
			if (type == typeof(short))
			{
				return BitConverter.ToInt16(ReadBytes(stream, 2), 0);
			}
			if (type == typeof(int))
			{
				return BitConverter.ToInt32(ReadBytes(stream, 4), 0);
			}
			if (type == typeof(string))
			{
				int length = BitConverter.ToInt32(ReadBytes(stream, 4), 0);
				return Encoding.UTF8.GetString(ReadBytes(stream, length));
			}
			CustomType custom = FindCustom(type);
			short customLength = BitConverter.ToInt16(ReadBytes(stream, 2), 0);
			long start = stream.Position;
			object value = custom.Deserialize(stream, customLength);
			stream.Position = start + customLength;
			return value;
		}

		private static void WriteBytes(StreamBuffer stream, byte[] bytes)
		{
			stream.Write(bytes, 0, bytes.Length);
		}

		private static byte ReadByte(StreamBuffer stream)
		{
			int value = stream.ReadByte();
			if (value < 0)
			{
				throw new EndOfStreamException();
			}
			return (byte)value;
		}

		private static byte[] ReadBytes(StreamBuffer stream, int count)
		{
			var bytes = new byte[count];
			if (stream.Read(bytes, 0, count) != count)
			{
				throw new EndOfStreamException();
			}
			return bytes;
		}
	}
}
