// Stands in for the game's logging server, run in-process behind the PhotonPeer stand-in: prints the logs it receives and answers from the data it holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using ExitGames.Client.Photon;

namespace LoggingServerStandIn
{
	/// <summary>
	/// Holds its data from a JSON file: { "newsOfTheDay": {..}, "internetRadioURLs": {..},
	/// "redirect": "host:port", "refuse": true }, every member optional. News and radio addresses are
	/// sent on as the JSON text found there.
	/// </summary>
	public class LoggingServer
	{
		/// <summary>
		/// One client's link to the server; messages for the client wait here until its peer takes them.
		/// </summary>
		public class Connection
		{
			private readonly LoggingServer m_server;
			private readonly Queue<byte[]> m_toClient = new Queue<byte[]>();

			internal Connection(LoggingServer server, string address)
			{
				m_server = server;
				Address = address;
			}

			public string Address { get; private set; }

			public string SessionId { get; internal set; }

			internal void Deliver(byte[] request)
			{
				m_server.Receive(this, request);
			}

			internal void Close()
			{
				m_server.Drop(this);
			}

			internal void Send(byte[] message)
			{
				lock (m_toClient)
				{
					m_toClient.Enqueue(message);
				}
			}

			internal byte[] Take()
			{
				lock (m_toClient)
				{
					return m_toClient.Count > 0 ? m_toClient.Dequeue() : null;
				}
			}
		}

		// The logging protocol's codes, as the client's LoggingClientInterfaceBase uses them.
		private enum OperationCode : byte
		{
			Connect = 1,
			Log = 2,
			PlayMode = 3,
			NewsOfTheDay = 4,
			InternetRadioURLs = 5,
		}

		private enum EventCode : byte
		{
			NewsOfTheDayChanged = 1,
		}

		private enum ParameterCode : byte
		{
			Version = 1,
			Build = 2,
			SessionId = 3,
			LogType = 4,
			Text = 5,
			OfflineMode = 6,
			Data = 7,
			Result = 8,
			RedirectAddress = 9,
		}

		private const short kResultOk = 0;
		private const short kResultOperationInvalid = 1;

		public const string kDataFile = "loggingserver.json";

		private static readonly object s_currentLock = new object();
		private static LoggingServer s_current;

		private readonly object m_lock = new object();
		private readonly List<Connection> m_connections = new List<Connection>();
		private readonly List<string> m_logs = new List<string>();
		private readonly List<string> m_connectAddresses = new List<string>();
		private string m_newsOfTheDay;
		private string m_internetRadioURLs;

		/// <summary>
		/// The server every peer reaches; made on first use from kDataFile in the working folder.
		/// </summary>
		public static LoggingServer Current
		{
			get
			{
				lock (s_currentLock)
				{
					return s_current ?? (s_current = new LoggingServer(kDataFile));
				}
			}
			set
			{
				lock (s_currentLock)
				{
					s_current = value;
				}
			}
		}

		public LoggingServer(string dataFile)
		{
			if (File.Exists(dataFile))
			{
				Dictionary<string, string> data = ReadMembers(File.ReadAllText(dataFile));
				data.TryGetValue("newsOfTheDay", out m_newsOfTheDay);
				data.TryGetValue("internetRadioURLs", out m_internetRadioURLs);
				string value;
				if (data.TryGetValue("redirect", out value))
				{
					RedirectAddress = Unquote(value);
				}
				RefuseConnections = data.TryGetValue("refuse", out value) && value == "true";
				Print("data from " + Path.GetFullPath(dataFile));
			}
			else
			{
				Print("no " + dataFile + ", holding no data");
			}
		}

		/// <summary>
		/// When set, a client that connected elsewhere is told to go to this address.
		/// </summary>
		public string RedirectAddress { get; set; }

		/// <summary>
		/// When set, connects fail.
		/// </summary>
		public bool RefuseConnections { get; set; }

		/// <summary>
		/// Every log received, as "type: text".
		/// </summary>
		public string[] Logs
		{
			get
			{
				lock (m_lock)
				{
					return m_logs.ToArray();
				}
			}
		}

		/// <summary>
		/// The address of every connect tried, in order.
		/// </summary>
		public string[] ConnectAddresses
		{
			get
			{
				lock (m_lock)
				{
					return m_connectAddresses.ToArray();
				}
			}
		}

		/// <summary>
		/// Replaces the news of the day (JSON text) and tells every connected client.
		/// </summary>
		public void SetNewsOfTheDay(string json)
		{
			m_newsOfTheDay = json;
			SendEvent((byte)EventCode.NewsOfTheDayChanged, DataParameters(json));
		}

		public void SendEvent(byte code, Dictionary<byte, object> parameters)
		{
			Connection[] connections;
			lock (m_lock)
			{
				connections = m_connections.ToArray();
			}
			foreach (Connection connection in connections)
			{
				connection.Send(Protocol.SerializeMessage(Protocol.kEvent, code, 0, null, parameters));
			}
		}

		internal Connection Accept(string address, string applicationName)
		{
			lock (m_lock)
			{
				m_connectAddresses.Add(address);
			}
			if (RefuseConnections)
			{
				Print("refused connect to " + address + " (" + applicationName + ")");
				return null;
			}
			var connection = new Connection(this, address);
			lock (m_lock)
			{
				m_connections.Add(connection);
			}
			Print("connect to " + address + " (" + applicationName + ")");
			return connection;
		}

		private void Drop(Connection connection)
		{
			lock (m_lock)
			{
				m_connections.Remove(connection);
			}
			Print("disconnect " + (connection.SessionId ?? connection.Address));
		}

		private void Receive(Connection connection, byte[] request)
		{
			byte code;
			short returnCode;
			string debugMessage;
			Dictionary<byte, object> parameters;
			Protocol.DeserializeMessage(request, out code, out returnCode, out debugMessage, out parameters);
			switch ((OperationCode)code)
			{
			case OperationCode.Connect:
				connection.SessionId = (string)parameters[(byte)ParameterCode.SessionId];
				Print(string.Format("session {0}: {1}, build {2}", connection.SessionId, parameters[(byte)ParameterCode.Version], parameters[(byte)ParameterCode.Build]));
				var answer = new Dictionary<byte, object> { { (byte)ParameterCode.Result, kResultOk } };
				string redirect = RedirectAddress;
				if (!string.IsNullOrEmpty(redirect) && redirect != connection.Address)
				{
					answer[(byte)ParameterCode.RedirectAddress] = redirect;
				}
				Respond(connection, code, kResultOk, null, answer);
				break;
			case OperationCode.Log:
				string entry = parameters[(byte)ParameterCode.LogType] + ": " + parameters[(byte)ParameterCode.Text];
				lock (m_lock)
				{
					m_logs.Add(entry);
				}
				Print("[" + connection.SessionId + "] " + entry);
				break;
			case OperationCode.PlayMode:
				Print("[" + connection.SessionId + "] offline mode " + parameters[(byte)ParameterCode.OfflineMode]);
				break;
			case OperationCode.NewsOfTheDay:
				Respond(connection, code, kResultOk, null, DataParameters(m_newsOfTheDay));
				break;
			case OperationCode.InternetRadioURLs:
				Respond(connection, code, kResultOk, null, DataParameters(m_internetRadioURLs));
				break;
			default:
				Respond(connection, code, kResultOperationInvalid, "Unknown operation " + code, null);
				break;
			}
		}

		private static void Respond(Connection connection, byte code, short returnCode, string debugMessage, Dictionary<byte, object> parameters)
		{
			connection.Send(Protocol.SerializeMessage(Protocol.kResponse, code, returnCode, debugMessage, parameters));
		}

		private static Dictionary<byte, object> DataParameters(string json)
		{
			var parameters = new Dictionary<byte, object>();
			if (json != null)
			{
				parameters[(byte)ParameterCode.Data] = json;
			}
			return parameters;
		}

		private static void Print(string text)
		{
			Console.WriteLine("LoggingServer: " + text);
		}

		/// <summary>
		/// Splits a JSON object into its members' raw JSON texts.
		/// </summary>
		private static Dictionary<string, string> ReadMembers(string json)
		{
			var members = new Dictionary<string, string>();
			int i = Expect(json, SkipSpace(json, 0), '{');
			if (json[SkipSpace(json, i)] == '}')
			{
				return members;
			}
			while (true)
			{
				int keyStart = SkipSpace(json, i);
				int keyEnd = SkipValue(json, keyStart);
				int valueStart = SkipSpace(json, Expect(json, SkipSpace(json, keyEnd), ':'));
				int valueEnd = SkipValue(json, valueStart);
				members[Unquote(json.Substring(keyStart, keyEnd - keyStart))] = json.Substring(valueStart, valueEnd - valueStart);
				i = SkipSpace(json, valueEnd);
				if (json[i] != ',')
				{
					Expect(json, i, '}');
					return members;
				}
				i++;
			}
		}

		private static int SkipSpace(string json, int i)
		{
			while (i < json.Length && char.IsWhiteSpace(json[i]))
			{
				i++;
			}
			return i;
		}

		private static int Expect(string json, int i, char c)
		{
			if (i >= json.Length || json[i] != c)
			{
				throw new FormatException("'" + c + "' expected at " + i + " in " + kDataFile);
			}
			return i + 1;
		}

		private static int SkipValue(string json, int i)
		{
			if (json[i] == '"')
			{
				for (i++; json[i] != '"'; i++)
				{
					if (json[i] == '\\')
					{
						i++;
					}
				}
				return i + 1;
			}
			if (json[i] == '{' || json[i] == '[')
			{
				int depth = 0;
				do
				{
					char c = json[i];
					if (c == '"')
					{
						i = SkipValue(json, i);
						continue;
					}
					if (c == '{' || c == '[')
					{
						depth++;
					}
					else if (c == '}' || c == ']')
					{
						depth--;
					}
					i++;
				}
				while (depth > 0);
				return i;
			}
			// A number, true, false or null.
			while (i < json.Length && ",}] \t\r\n".IndexOf(json[i]) < 0)
			{
				i++;
			}
			return i;
		}

		private static string Unquote(string jsonString)
		{
			return Regex.Unescape(jsonString.Substring(1, jsonString.Length - 2));
		}
	}
}
