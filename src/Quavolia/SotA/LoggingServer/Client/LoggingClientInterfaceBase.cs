using System.Collections.Generic;
using ExitGames.Client.Photon;
using ExitGames.Logging;
using Quavolia.Common.Network;
using Quavolia.Photon;
using Quavolia.SotA.Operations;

namespace Quavolia.SotA.LoggingServer.Client
{
	/// <summary>
	/// The logging server's protocol on the client side: sends its requests through a PhotonPeer and
	/// hands received responses and events to a handler by their code. News of the day and radio
	/// addresses travel as JSON text.
	/// </summary>
	public class LoggingClientInterfaceBase
	{
		public interface IOperationResponse
		{
			void NewsOfTheDayResponse(JSONPropertyBag Data);

			void InternetRadioURLsResponse(JSONPropertyBag Data);

			void ConnectResponse(ErrorCode Result, string RedirectAddress);
		}

		public interface IEvent
		{
			void NewsOfTheDayChanged(JSONPropertyBag Data);
		}

		public enum OperationCode : byte
		{
			Connect = 1,
			Log = 2,
			PlayMode = 3,
			NewsOfTheDay = 4,
			InternetRadioURLs = 5,
		}

		public enum EventCode : byte
		{
			NewsOfTheDayChanged = 1,
		}

		public enum ParameterCode : byte
		{
			Version = 1,			// string
			Build = 2,				// int
			SessionId = 3,			// string
			LogType = 4,			// string
			Text = 5,				// string
			OfflineMode = 6,		// bool
			Data = 7,				// string, JSON
			Result = 8,				// short, ErrorCode
			RedirectAddress = 9,	// string, host[:port]
		}

		private readonly ILogger m_log;

		public LoggingClientInterfaceBase(ILogger log)
		{
			m_log = log;
		}

		public bool Request_Connect(PhotonPeer peer, string fullVersion, int build, string sessionId)
		{
			return Send(peer, OperationCode.Connect, new Dictionary<byte, object>
			{
				{ (byte)ParameterCode.Version, fullVersion },
				{ (byte)ParameterCode.Build, build },
				{ (byte)ParameterCode.SessionId, sessionId },
			});
		}

		public bool Request_Log(PhotonPeer peer, string logType, string text)
		{
			return Send(peer, OperationCode.Log, new Dictionary<byte, object>
			{
				{ (byte)ParameterCode.LogType, logType },
				{ (byte)ParameterCode.Text, text },
			});
		}

		public bool Request_PlayMode(PhotonPeer peer, bool offlineMode)
		{
			return Send(peer, OperationCode.PlayMode, new Dictionary<byte, object>
			{
				{ (byte)ParameterCode.OfflineMode, offlineMode },
			});
		}

		public bool Request_NewsOfTheDay(PhotonPeer peer)
		{
			return Send(peer, OperationCode.NewsOfTheDay, new Dictionary<byte, object>());
		}

		public bool Request_InternetRadioURLs(PhotonPeer peer)
		{
			return Send(peer, OperationCode.InternetRadioURLs, new Dictionary<byte, object>());
		}

		/// <summary>
		/// Returns false for a code this protocol has no response for.
		/// </summary>
		public bool RcvOperationResponse(IOperationResponse handler, PortMessage message)
		{
			switch ((OperationCode)message.OpCode)
			{
			case OperationCode.Connect:
				object redirectAddress;
				message.Parameters.TryGetValue((byte)ParameterCode.RedirectAddress, out redirectAddress);
				handler.ConnectResponse((ErrorCode)(short)message.Parameters[(byte)ParameterCode.Result], (string)redirectAddress);
				return true;
			case OperationCode.NewsOfTheDay:
				handler.NewsOfTheDayResponse(GetData(message));
				return true;
			case OperationCode.InternetRadioURLs:
				handler.InternetRadioURLsResponse(GetData(message));
				return true;
			default:
				return false;
			}
		}

		/// <summary>
		/// Returns false for a code this protocol has no event for.
		/// </summary>
		public bool RcvEvent(IEvent handler, PortMessage message)
		{
			switch ((EventCode)message.OpCode)
			{
			case EventCode.NewsOfTheDayChanged:
				handler.NewsOfTheDayChanged(GetData(message));
				return true;
			default:
				return false;
			}
		}

		private bool Send(PhotonPeer peer, OperationCode code, Dictionary<byte, object> parameters)
		{
			bool sent = peer.OpCustom((byte)code, parameters, true);
			if (!sent)
			{
				m_log.DebugFormat("LoggingClient: {0} not sent", code);
			}
			return sent;
		}

		/// <summary>
		/// A response without data gives an empty bag.
		/// </summary>
		private static JSONPropertyBag GetData(PortMessage message)
		{
			object data;
			if (message.Parameters.TryGetValue((byte)ParameterCode.Data, out data))
			{
				return new JSONPropertyBag((string)data);
			}
			return new JSONPropertyBag();
		}
	}
}
