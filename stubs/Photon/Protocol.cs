// Stands in for the Photon client library's binary protocol: how messages and their parameters are written to and read from the wire.
using System;
using System.Collections;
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
		private const byte kObject = (byte)'z';
		private const byte kBool = (byte)'o';
		private const byte kByte = (byte)'b';
		private const byte kShort = (byte)'k';
		private const byte kInt = (byte)'i';
		private const byte kLong = (byte)'l';
		private const byte kFloat = (byte)'f';
		private const byte kDouble = (byte)'d';
		private const byte kString = (byte)'s';
		private const byte kByteArray = (byte)'x';
		private const byte kHashtable = (byte)'h';
		private const byte kArray = (byte)'y';
		private const byte kDictionary = (byte)'D';
		private const byte kCustom = (byte)'c';

		private static readonly Dictionary<Type, byte> s_plainCodes = new Dictionary<Type, byte>
		{
			{ typeof(object), kObject },
			{ typeof(bool), kBool },
			{ typeof(byte), kByte },
			{ typeof(short), kShort },
			{ typeof(int), kInt },
			{ typeof(long), kLong },
			{ typeof(float), kFloat },
			{ typeof(double), kDouble },
			{ typeof(string), kString },
			{ typeof(byte[]), kByteArray },
			{ typeof(Hashtable), kHashtable },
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
			else if (type.IsArray && type.GetArrayRank() == 1)
			{
				stream.WriteByte(kArray);
				WriteType(stream, type.GetElementType());
			}
			else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
			{
				stream.WriteByte(kDictionary);
				Type[] arguments = type.GetGenericArguments();
				WriteType(stream, arguments[0]);
				WriteType(stream, arguments[1]);
			}
			else
			{
				throw new InvalidDataException("Cannot serialize type " + type + ": not registered with PhotonPeer.RegisterType");
			}
		}

		private static void WriteValue(StreamBuffer stream, Type type, object value)
		{
			CustomType custom;
			if (value is bool)
			{
				stream.WriteByte((bool)value ? (byte)1 : (byte)0);
			}
			else if (value is byte)
			{
				stream.WriteByte((byte)value);
			}
			else if (value is short)
			{
				WriteBytes(stream, BitConverter.GetBytes((short)value));
			}
			else if (value is int)
			{
				WriteBytes(stream, BitConverter.GetBytes((int)value));
			}
			else if (value is long)
			{
				WriteBytes(stream, BitConverter.GetBytes((long)value));
			}
			else if (value is float)
			{
				WriteBytes(stream, BitConverter.GetBytes((float)value));
			}
			else if (value is double)
			{
				WriteBytes(stream, BitConverter.GetBytes((double)value));
			}
			else if (value is string)
			{
				byte[] bytes = Encoding.UTF8.GetBytes((string)value);
				WriteBytes(stream, BitConverter.GetBytes(bytes.Length));
				WriteBytes(stream, bytes);
			}
			else if (value is byte[])
			{
				byte[] bytes = (byte[])value;
				WriteBytes(stream, BitConverter.GetBytes(bytes.Length));
				WriteBytes(stream, bytes);
			}
			else if ((custom = FindCustom(type)) != null)
			{
				// The length goes in front of the data, so it is filled in once the serializer is done.
				long lengthPosition = stream.Position;
				WriteBytes(stream, new byte[2]);
				short length = custom.Serialize(stream, value);
				long end = stream.Position;
				stream.Position = lengthPosition;
				WriteBytes(stream, BitConverter.GetBytes(length));
				stream.Position = end;
			}
			else if (value is Array)
			{
				var array = (Array)value;
				WriteBytes(stream, BitConverter.GetBytes(array.Length));
				foreach (object item in array)
				{
					Write(stream, item);
				}
			}
			else
			{
				var dictionary = (IDictionary)value;
				WriteBytes(stream, BitConverter.GetBytes(dictionary.Count));
				foreach (DictionaryEntry entry in dictionary)
				{
					Write(stream, entry.Key);
					Write(stream, entry.Value);
				}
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
			switch (code)
			{
			case kCustom:
				return FindCustom(ReadByte(stream)).Type;
			case kArray:
				return ReadType(stream).MakeArrayType();
			case kDictionary:
				Type keyType = ReadType(stream);
				Type valueType = ReadType(stream);
				return typeof(Dictionary<,>).MakeGenericType(keyType, valueType);
			default:
				throw new InvalidDataException("Unknown type code " + code);
			}
		}

		private static object ReadValue(StreamBuffer stream, Type type)
		{
			CustomType custom;
			if (type == typeof(bool))
			{
				return ReadByte(stream) != 0;
			}
			if (type == typeof(byte))
			{
				return ReadByte(stream);
			}
			if (type == typeof(short))
			{
				return BitConverter.ToInt16(ReadBytes(stream, 2), 0);
			}
			if (type == typeof(int))
			{
				return BitConverter.ToInt32(ReadBytes(stream, 4), 0);
			}
			if (type == typeof(long))
			{
				return BitConverter.ToInt64(ReadBytes(stream, 8), 0);
			}
			if (type == typeof(float))
			{
				return BitConverter.ToSingle(ReadBytes(stream, 4), 0);
			}
			if (type == typeof(double))
			{
				return BitConverter.ToDouble(ReadBytes(stream, 8), 0);
			}
			if (type == typeof(string))
			{
				int length = BitConverter.ToInt32(ReadBytes(stream, 4), 0);
				return Encoding.UTF8.GetString(ReadBytes(stream, length));
			}
			if (type == typeof(byte[]))
			{
				int length = BitConverter.ToInt32(ReadBytes(stream, 4), 0);
				return ReadBytes(stream, length);
			}
			if ((custom = FindCustom(type)) != null)
			{
				short length = BitConverter.ToInt16(ReadBytes(stream, 2), 0);
				long start = stream.Position;
				object value = custom.Deserialize(stream, length);
				stream.Position = start + length;
				return value;
			}
			if (type.IsArray)
			{
				int count = BitConverter.ToInt32(ReadBytes(stream, 4), 0);
				Array array = Array.CreateInstance(type.GetElementType(), count);
				for (int i = 0; i < count; i++)
				{
					array.SetValue(Read(stream), i);
				}
				return array;
			}
			var dictionary = (IDictionary)Activator.CreateInstance(type);
			int entries = BitConverter.ToInt32(ReadBytes(stream, 4), 0);
			for (int i = 0; i < entries; i++)
			{
				object key = Read(stream);
				dictionary[key] = Read(stream);
			}
			return dictionary;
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
