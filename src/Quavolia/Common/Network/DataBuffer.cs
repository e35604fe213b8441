using System.IO;

namespace Quavolia.Common.Network
{
    /// <summary>
    /// Growable byte buffer sent to Photon as a custom type and written by MiniJSON as DATA(...).
    /// The bytes in use are the first Length bytes of GetBuffer().
    /// </summary>
    public class DataBuffer : MemoryStream
    {
        public DataBuffer(int capacity)
            : base(capacity)
        {
        }

        /// <summary>
        /// The raw buffer, indexed from 0; it may be longer than Length.
        /// </summary>
        public byte[] GetBufferSegment()
        {
            return GetBuffer();
        }
    }
}
