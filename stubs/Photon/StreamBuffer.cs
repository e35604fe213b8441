// Stands in for the Photon client library's StreamBuffer: the growable byte stream that custom type serializers write to and read from.
using System.IO;

namespace ExitGames.Client.Photon
{
	public class StreamBuffer : MemoryStream
	{
		public StreamBuffer(int size = 0)
			: base(size)
		{
		}

		public StreamBuffer(byte[] buffer)
			: base(buffer, 0, buffer.Length, true, true)
		{
		}
	}
}
