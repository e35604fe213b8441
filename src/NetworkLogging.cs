/*
 * Ships the game's exception logs to a remote logging server over a Photon peer and receives
 * server news and radio URLs in return. Captured entries queue in a locked backlog. Update pumps
 * the peer, reconnects when it is disconnected, and drains the backlog while connected. After a
 * connection error, a back-off blocks reconnects and empties the backlog instead of queueing. On
 * connect the server may redirect to another address; otherwise news and radio URLs are requested
 * and their answers are handled by the interface callbacks.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Net;
using System.Text;
using Quavolia.Common.Network;
using Quavolia.Encoding;
using static CustomTypes;

using ExitGames.Client.Photon;
using Quavolia.SotA.LoggingServer.Client;
using Quavolia.SotA.Operations;
using Quavolia.Photon;

using UnityEngine;

using ExitGames.Logging;


#pragma warning disable 168

internal class NetworkLogging : MonoBehaviour, IPhotonPeerListener, LoggingClientInterfaceBase.IOperationResponse, LoggingClientInterfaceBase.IEvent
{
	private struct LogMessage
	{
		public string Condition;

		public LogType Type;
	}
    public const string kDefaultAddress = "gameserver.example";
    private static string _serverPort = "5057";
	private const float kReconnectTimeSec = 300f;

	private static ExitGames.Logging.ILogger _log = LogManager.GetCurrentClassLogger();
    private string _serverAddress;
    private ConnectionProtocol _connectionProtocol;
	private PhotonPeer _peer;
	private LoggingClientInterfaceBase _loggingClientInterface;

	/// <summary>
	/// Set while a log request is being sent, so anything logged from inside that send is dropped
	/// instead of re-entering the queue.
	/// </summary>
	private bool _recursionGuard;

    private LinkedList<LogMessage> _messageBacklog = new LinkedList<LogMessage>();
	private object _messageBacklogLocker = new object();

	/// <summary>
	/// Zero means no error is pending; any other value is the level time at which the back-off
	/// started.
	/// </summary>
	private float _receivedConnectionErrorTime;
	private string _prevCondition;
	private string _prevDebugReturnMessage;
	private bool _isOfflineLoggingMode;
	private string _loggingSessionId;

	public string LoggingSessionId => _loggingSessionId;

	public event Action<JSONPropertyBag, JSONPropertyBag> NewsOfTheDayChanged;

	public JSONPropertyBag ServerMessages
	{
		get;
		protected set;
	}

	public JSONPropertyBag InternetRadioURLs
	{
		get;
		protected set;
	}

	public PhotonPeer Peer => _peer;

	public void Awake()
	{
		// The host is resolved to an IPv4 string once here and reused for every reconnect; if
		// resolution fails, the name itself is kept.
		_serverAddress = ResolveHost(kDefaultAddress) + ":"+_serverPort;
		_peer = new PhotonPeer(this, _connectionProtocol);
		_peer.DisconnectTimeout = 30000;
		_peer.SentCountAllowance = 15;
		_loggingClientInterface = new LoggingClientInterfaceBase(_log);
		ServerMessages = new JSONPropertyBag();
		InternetRadioURLs = new JSONPropertyBag();
		_loggingSessionId = Utilities.RandomString(6).ToUpper();

		Application.logMessageReceived += LogCallbackThreaded;

		// These entries only join the backlog; they are sent once Update has a connected peer.
		LogSystemInfo();
		string versionInfo = string.Format("{0}, LocalTime={1}, Patch={2}", GameVersion.GetFullVersionString(), DateTime.Now, @"kesslerun.2");
		Debug.Log(versionInfo);
		LogEvent(versionInfo, LogType.Warning);
	}

	private void LogCallbackThreaded(string condition, string stackTrace, LogType type)
	{
		// Only exceptions are forwarded; ordinary logs, warnings and errors never reach the
		// server.
		if (type != LogType.Exception)
		{
			return;
		}
		if (_recursionGuard)
		{
			return;
		}
		if (_receivedConnectionErrorTime == 0f)
		{
			if (condition.StartsWith("Skipped rendering"))
			{
				return;
			}
			if (stackTrace != null && type == LogType.Exception)
			{
				condition = condition + " " + stackTrace;
			}
			// Line breaks become tabs so an exception and its stack trace travel as one line, and
			// an entry identical to the previous one is dropped.
			condition = condition.Replace("\r\n", "\t").Replace("\n", "\t");
			if (condition == _prevCondition)
			{
				return;
			}
			_prevCondition = condition;
			LogEvent(condition, type);
		}
	}

	public void SetOfflineLoggingMode(bool OfflineLoggingMode)
	{
		// Nothing is sent if the value is unchanged or the peer is not connected; in the latter
		// case the Connect handler sends it later, but only when it is on.
		if (_isOfflineLoggingMode != OfflineLoggingMode)
		{
			_isOfflineLoggingMode = OfflineLoggingMode;
			if (_peer.PeerState == PeerStateValue.Connected)
			{
				_loggingClientInterface.Request_PlayMode(_peer, _isOfflineLoggingMode);
			}
		}
	}

	public void LogEvent(string message, LogType type)
	{
		if (_receivedConnectionErrorTime == 0f)
		{
			if (string.IsNullOrEmpty(message))
			{
				return;
			}
			// A 1,000-character message is cut to its first 900 characters plus " ...", 904 in
			// all.
			if (message.Length > 900)
			{
				message = message.Substring(0, 900) + " ...";
			}
			lock (_messageBacklogLocker)
			{
				_messageBacklog.AddLast(new LinkedListNode<LogMessage>(new LogMessage
				{
					Condition = message,
					Type = type,
				}));
			}
		}
		else
		{
			// During the back-off, pending messages are discarded rather than kept for the next
			// connection.
			lock (_messageBacklogLocker)
			{
				_messageBacklog.Clear();
			}
		}
	}

	private void Update()
	{
		_peer.Service();
		DeserializeCacheContext.ReturnToCache();
		if (_receivedConnectionErrorTime != 0f)
		{
			float timeSinceLevelLoad = Time.timeSinceLevelLoad;
			// The back-off ends once 300 seconds have passed, or when level time falls below the
			// recorded value, as it does after a new level loads.
			if (timeSinceLevelLoad < _receivedConnectionErrorTime || _receivedConnectionErrorTime + kReconnectTimeSec < timeSinceLevelLoad)
			{
				_receivedConnectionErrorTime = 0f;
			}
		}
		// Connect is issued only from here, so after a plain disconnect or a redirect the peer
		// reconnects on the next frame.
		if (_receivedConnectionErrorTime == 0f && _peer.PeerState == PeerStateValue.Disconnected)
		{
			_peer.Connect(_serverAddress, "Logging");
		}
		SendQueuedMessages();
	}

	protected void OnDestroy()
	{
		Application.logMessageReceived -= LogCallbackThreaded;
		if (_peer != null && _peer.PeerState != PeerStateValue.Disconnected)
		{
			_peer.StopThread();
		}
	}

	private void SendLogMessage(string condition, LogType type)
	{
		if (_recursionGuard)
		{
			return;
		}
		try
		{
			_recursionGuard = true;
			_loggingClientInterface.Request_Log(_peer, type.ToString(), condition);
		}
		finally
		{
			_recursionGuard = false;
		}
	}

	private void SendQueuedMessages()
	{
		// Draining stops when the backlog is empty or the peer leaves the Connected state; any
		// remaining entries wait for a later frame.
		while (_peer.PeerState == PeerStateValue.Connected && ServerMessages != null)
		{
            LinkedListNode<LogMessage> node;
            lock (_messageBacklogLocker)
			{
				node = _messageBacklog.First;
				if (node == null)
				{
					break;
				}
				_messageBacklog.Remove(node);
			}
			// Each node is removed under the lock but sent outside it, so other logging is not
			// held up by the network call.
			SendLogMessage(condition: node.Value.Condition, type: node.Value.Type);
		}
	}

	private static string ResolveHostWithPort(string hostString)
	{
		// Splits at the first colon only: for "host:6000" the resolved host keeps port 6000, while
		// a bare "host" gets the default port 5057.
		string[] parts = hostString.Split(new char[1] { ':' }, 2);
		hostString = ResolveHost(parts[0]);
		if (parts.Length > 1)
		{
			hostString = hostString + ":" + parts[1];
		}
		else
		{
			hostString = hostString + ":" + _serverPort;
		}
		return hostString;
	}

	private static string ResolveHost(string hostString)
	{
		try
		{
			// The first IPv4 address wins; if there is none or the lookup throws, the original
			// string is returned.
			foreach (IPAddress address in Dns.GetHostAddresses(hostString))
			{
				if (address != null && address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
				{
					return address.ToString();
				}
			}
		}
		catch (Exception ex)
		{
			PortDebug.Log("Exception caught! " + ex.Source + " Message: " + ex.Message);
		}
		return hostString;
	}

	public void LogSystemInfo()
	{
		string systemInfo = GetSystemInfo();
		Debug.Log(systemInfo);
		LogEvent(systemInfo, LogType.Warning);
	}

	public static string GetSystemInfo()
	{
		var stringBuilder = new StringBuilder(256);
		// Produces "SystemInfo, graphicsDeviceName=X, graphicsMemorySize=Y, ..."; the first pair
		// gets an empty separator so no comma precedes it.
		string format = "{0}{1}={2}";
		string separator = ", ";
		stringBuilder.Append("SystemInfo, ");
		stringBuilder.AppendFormat(format, string.Empty, "graphicsDeviceName", SystemInfo.graphicsDeviceName);
		stringBuilder.AppendFormat(format, separator, "graphicsMemorySize", SystemInfo.graphicsMemorySize);
		stringBuilder.AppendFormat(format, separator, "graphicsDeviceType", SystemInfo.graphicsDeviceType);
		stringBuilder.AppendFormat(format, separator, "operatingSystem", SystemInfo.operatingSystem);
		stringBuilder.AppendFormat(format, separator, "processorCount", SystemInfo.processorCount);
		stringBuilder.AppendFormat(format, separator, "processorType", SystemInfo.processorType);
		stringBuilder.AppendFormat(format, separator, "systemMemorySize", SystemInfo.systemMemorySize);
		return stringBuilder.ToString();
	}

	private void HandleNewMessageData(JSONPropertyBag Data)
	{
		JSONPropertyBag oldMessages = ServerMessages;
		string[] keys = new string[Data.Count];
		Data.Keys.CopyTo(keys, 0);
		// Each key that is new, or whose value differs from the stored one, is replaced by its
		// nested bag, and NewsOfTheDayChanged fires once per such key, so one update can raise it
		// several times.
		for (int i = 0; i < keys.Length; i++)
		{
			string key = keys[i];


			if (ServerMessages.ContainsKey(key))
			{
				if (ServerMessages[key] != Data[key])
				{
					ServerMessages[key] = Data.GetValueAsJSONPropertyBag(key);
					if (this.NewsOfTheDayChanged != null)
					{
						this.NewsOfTheDayChanged(oldMessages, ServerMessages);
					}
				}
			}
			else
			{
				ServerMessages[key] = Data.GetValueAsJSONPropertyBag(key);
				if (this.NewsOfTheDayChanged != null)
				{
					this.NewsOfTheDayChanged(oldMessages, ServerMessages);
				}
			}

		}
	}

	private void HandleServerMessagesChanged(JSONPropertyBag Data)
	{
		Data = EnsureValidMessageData(Data);
		HandleNewMessageData(Data);
	}

	private JSONPropertyBag EnsureValidMessageData(JSONPropertyBag messageData)
	{
		// Keys are copied first so removals don't alter the collection being walked. Only "m" and
		// keys that parse as integers survive: "m", "3" and "x" leave "m" and "3". The bag passed
		// in is changed in place.
		string[] keys = new string[messageData.Count];
		messageData.Keys.CopyTo(keys, 0);
		for (int i = 0; i < keys.Length; i++)
		{
			if (keys[i] != "m")
			{
				int result = -1;
				if (!int.TryParse(keys[i], out result))
				{
					messageData.Remove(keys[i]);
				}
			}
		}
		return messageData;
	}

	void IPhotonPeerListener.DebugReturn(DebugLevel level, string message)
	{
		if (message != _prevDebugReturnMessage)
		{
			_prevDebugReturnMessage = message;
			_log.Debug("NetworkLogging: " + message);
		}
	}

	void IPhotonPeerListener.OnEvent(EventData eventData)
	{
        // A pooled cache context is reused when one is available and is returned after dispatch so
        // its port message can be recycled.
        PortMessage.CacheContext cacheContext = PortMessage.CacheContextCache.GetObject() ?? new PortMessage.CacheContext();
		PortMessage portMessage = cacheContext.AllocPortMessage().CreateFrom(eventData);
		if (!_loggingClientInterface.RcvEvent(this, portMessage))
		{
			_log.DebugFormat("Unhandled event: {0}, Parameters: {1}", portMessage.OpCode, portMessage.Parameters);
		}
		cacheContext.ReturnToCache();
	}

	void IPhotonPeerListener.OnOperationResponse(OperationResponse operationResponse)
	{
        PortMessage.CacheContext cacheContext = PortMessage.CacheContextCache.GetObject() ?? new PortMessage.CacheContext();
        PortMessage portMessage = cacheContext.AllocPortMessage().CreateFrom(operationResponse);
		if (operationResponse.ReturnCode != 0)
		{
			string message = string.Format("Received error response \"{0}\" for message={1}", operationResponse.DebugMessage, portMessage);
			_log.Warn(message);
			cacheContext.ReturnToCache();
			return;
		}
		else
		{
			if (operationResponse.DebugMessage != null)
			{
				_log.Debug("DEBUG Message: " + operationResponse.DebugMessage);
			}
			if (!_loggingClientInterface.RcvOperationResponse(this, portMessage))
			{
				string message = "OnOperationResponse: UNKNOWN OpCode: " + portMessage.OpCode;
				_log.Warn(message);
			}
		}
		cacheContext.ReturnToCache();
	}

	void IPhotonPeerListener.OnStatusChanged(StatusCode statusCode)
	{
		switch (statusCode)
		{
		case StatusCode.Connect:
			// Play mode goes out before the Connect request only when offline mode is on.
			if (_isOfflineLoggingMode)
			{
				_loggingClientInterface.Request_PlayMode(_peer, _isOfflineLoggingMode);
			}
			_loggingClientInterface.Request_Connect(_peer, GameVersion.GetFullVersionString(), GameVersion.Build, _loggingSessionId);
			break;
		case StatusCode.EncryptionEstablished:
			break;
		// A plain disconnect sets no back-off, so Update reconnects straight away.
		case StatusCode.Disconnect:
			break;
		case StatusCode.ExceptionOnReceive:
		case StatusCode.DisconnectByServer:
		case StatusCode.DisconnectByServerUserLimit:
		case StatusCode.DisconnectByServerLogic:
		case StatusCode.ExceptionOnConnect:
		case StatusCode.Exception:
			_log.Debug("NetworkLogging: OnStatusChanged:" + statusCode);
			// Subtracting up to 60 seconds spreads retries: for an error at 100 s, the recorded
			// time lies between 40 and 100, so reconnecting is allowed somewhere between 340 and
			// 400 s.
			_receivedConnectionErrorTime = Time.timeSinceLevelLoad - UnityEngine.Random.Range(0f, 60f);
			break;
		}
	}

	void LoggingClientInterfaceBase.IOperationResponse.NewsOfTheDayResponse(JSONPropertyBag Data)
	{
		HandleServerMessagesChanged(Data);
	}

	void LoggingClientInterfaceBase.IOperationResponse.InternetRadioURLsResponse(JSONPropertyBag Data)
	{
		InternetRadioURLs = Data;
	}

	void LoggingClientInterfaceBase.IOperationResponse.ConnectResponse(ErrorCode Result, string RedirectAddress)
	{
		if (Result != ErrorCode.Ok)
		{
			_log.Debug("NetworkLogging: ConnectResponse: " + Result);
			return;
		}
		// A redirect to a different resolved address is stored and the peer is dropped so the next
		// Update connects there; a redirect to the current address falls through to the normal
		// requests.
		if (RedirectAddress != null)
		{
			string resolvedAddress = ResolveHostWithPort(RedirectAddress);
			if (_serverAddress != resolvedAddress)
			{
				_serverAddress = resolvedAddress;
				Peer.Disconnect();
				return;
			}
		}
		_loggingClientInterface.Request_NewsOfTheDay(_peer);
		_loggingClientInterface.Request_InternetRadioURLs(_peer);
	}

	void LoggingClientInterfaceBase.IEvent.NewsOfTheDayChanged(JSONPropertyBag Data)
	{
		HandleServerMessagesChanged(Data);
	}
}
