// Stands in for the Photon client library's PhotonPeer; its traffic goes to the in-process logging server stand-in instead of a network.
using System;
using System.Collections.Generic;
using LoggingServerStandIn;

namespace ExitGames.Client.Photon
{
	public class PhotonPeer
	{
		private readonly IPhotonPeerListener m_listener;
		private readonly Queue<byte[]> m_outgoing = new Queue<byte[]>();
		private readonly Queue<StatusCode> m_statusChanges = new Queue<StatusCode>();
		private LoggingServer.Connection m_connection;
		private string m_serverAddress;
		private string m_applicationName;

		/// <summary>
		/// protocolType is ignored here; the real PhotonPeer uses it to choose the transport, such
		/// as UDP or TCP.
		/// </summary>
		public PhotonPeer(IPhotonPeerListener listener, ConnectionProtocol protocolType)
		{
			m_listener = listener;
			PeerState = PeerStateValue.Disconnected;
		}

		/// <summary>
		/// DisconnectTimeout and SentCountAllowance are only stored in this stub and change
		/// nothing, whereas the real peer uses them for its connection timeout and its resends.
		/// </summary>
		public int DisconnectTimeout { get; set; }

		public int SentCountAllowance { get; set; }

		public PeerStateValue PeerState { get; private set; }

		public static bool RegisterType(Type customType, byte code, SerializeStreamMethod serializeMethod, DeserializeStreamMethod constructor)
		{
			return Protocol.RegisterType(customType, code, serializeMethod, constructor);
		}

		/// <summary>
		/// Starts connecting; the outcome reaches the listener's OnStatusChanged from Service().
		/// </summary>
		public bool Connect(string serverAddress, string applicationName)
		{
			if (PeerState != PeerStateValue.Disconnected)
			{
				m_listener.DebugReturn(DebugLevel.ERROR, "Connect() failed: the peer is not disconnected");
				return false;
			}
			m_serverAddress = serverAddress;
			m_applicationName = applicationName;
			PeerState = PeerStateValue.Connecting;
			return true;
		}

		public void Disconnect()
		{
			if (PeerState == PeerStateValue.Connected || PeerState == PeerStateValue.Connecting)
			{
				PeerState = PeerStateValue.Disconnecting;
			}
		}

		/// <summary>
		/// Drops the connection at once, without telling the listener.
		/// </summary>
		public void StopThread()
		{
			if (m_connection != null)
			{
				m_connection.Close();
				m_connection = null;
			}
			m_outgoing.Clear();
			m_statusChanges.Clear();
			PeerState = PeerStateValue.Disconnected;
		}

		/// <summary>
		/// Queues an operation; it is handed to the server by the next Service().
		/// </summary>
		public bool OpCustom(byte customOpCode, Dictionary<byte, object> customOpParameters, bool sendReliable)
		{
			if (PeerState != PeerStateValue.Connected)
			{
				m_listener.DebugReturn(DebugLevel.ERROR, "OpCustom() failed: not connected, operation " + customOpCode);
				return false;
			}
			// sendReliable is ignored: every operation is queued and delivered in order, unlike
			// the real peer, which sends unreliable operations without resending them.
			m_outgoing.Enqueue(Protocol.SerializeMessage(Protocol.kRequest, customOpCode, 0, null, customOpParameters));
			return true;
		}

		/// <summary>
		/// Sends what is queued, then calls the listener for every status change, response and event
		/// that arrived.
		/// </summary>
		public void Service()
		{
			switch (PeerState)
			{
			case PeerStateValue.Connecting:
				m_connection = LoggingServer.Current.Accept(m_serverAddress, m_applicationName);
				if (m_connection == null)
				{
					PeerState = PeerStateValue.Disconnected;
					m_statusChanges.Enqueue(StatusCode.ExceptionOnConnect);
				}
				else
				{
					PeerState = PeerStateValue.Connected;
					m_statusChanges.Enqueue(StatusCode.Connect);
				}
				break;
			case PeerStateValue.Connected:
				while (m_outgoing.Count > 0)
				{
					m_connection.Deliver(m_outgoing.Dequeue());
				}
				break;
			case PeerStateValue.Disconnecting:
				m_outgoing.Clear();
				if (m_connection != null)
				{
					m_connection.Close();
					m_connection = null;
				}
				PeerState = PeerStateValue.Disconnected;
				m_statusChanges.Enqueue(StatusCode.Disconnect);
				break;
			}

			while (m_statusChanges.Count > 0)
			{
				m_listener.OnStatusChanged(m_statusChanges.Dequeue());
			}
			byte[] message;
			while (m_connection != null && (message = m_connection.Take()) != null)
			{
				byte code;
				short returnCode;
				string debugMessage;
				Dictionary<byte, object> parameters;
				byte kind = Protocol.DeserializeMessage(message, out code, out returnCode, out debugMessage, out parameters);
				if (kind == Protocol.kEvent)
				{
					m_listener.OnEvent(new EventData { Code = code, Parameters = parameters });
				}
				else
				{
					m_listener.OnOperationResponse(new OperationResponse { OperationCode = code, ReturnCode = returnCode, DebugMessage = debugMessage, Parameters = parameters });
				}
			}
		}
	}
}
