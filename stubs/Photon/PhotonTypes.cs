// Stands in for the Photon client library's (Photon3Unity3D) listener interface, enums, delegates and message classes.
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
	public delegate short SerializeStreamMethod(StreamBuffer outStream, object customObject);

	public delegate object DeserializeStreamMethod(StreamBuffer inStream, short length);

	public enum ConnectionProtocol
	{
		Udp,
	}

	public enum DebugLevel
	{
		ERROR,
	}

	public enum PeerStateValue
	{
		Disconnected,
		Connecting,
		Connected,
		Disconnecting,
	}

	/// <summary>
	/// The members are numbered from 0 in order here, unlike Photon, which gives status codes fixed
	/// values such as 1024 for Connect.
	/// </summary>
	public enum StatusCode
	{
		Connect,
		EncryptionEstablished,
		Disconnect,
		ExceptionOnReceive,
		DisconnectByServer,
		DisconnectByServerUserLimit,
		DisconnectByServerLogic,
		ExceptionOnConnect,
		Exception,
	}

	public interface IPhotonPeerListener
	{
		void DebugReturn(DebugLevel level, string message);

		void OnOperationResponse(OperationResponse operationResponse);

		void OnStatusChanged(StatusCode statusCode);

		void OnEvent(EventData eventData);
	}

	public class OperationResponse
	{
		public byte OperationCode;

		public short ReturnCode;

		public string DebugMessage;

		public Dictionary<byte, object> Parameters;
	}

	public class EventData
	{
		public byte Code;

		public Dictionary<byte, object> Parameters;
	}
}
