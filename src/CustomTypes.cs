/*
 * Registers custom Photon serializers for DataBuffer, PlotId, MongoObjectId and InventoryId under
 * type codes 1 to 4, and pools the DataBuffers made while deserializing. Register has to run
 * before any of these types is sent or received through PhotonPeer. Each serializer writes zero
 * bytes for a null or empty value, and each deserializer maps a length of zero back to null or the
 * type's Empty. Deserialized DataBuffers come from DeserializeCacheContext, which tracks them
 * until ReturnToCache clears them and hands them back to the shared ObjCache. A MongoObjectId's 24
 * hex characters are packed into 12 bytes, and InventoryId reuses that encoding.
 */
using System;
using System.Linq;
using Quavolia.Common;
using Quavolia.Common.Network;
using ExitGames.Client.Photon;
using Quavolia.SotA.Operations;
using ShroudDatabase;

internal static class CustomTypes
{
    public delegate object DeserializeMethod(DataBuffer Reader, int RegistrationIndex);
    public delegate void SerializeMethod(DataBuffer Writer, int RegistrationIndex, object InObject);

    /// <summary>
    /// Tracks up to Size buffers taken from the shared pool so that all of them can be given back
    /// in one call. Slots fill from the highest index downward.
    /// </summary>
    public class CacheContext
    {
        private readonly DataBuffer[] buffers;

        public CacheContext(int Size)
        {
            this.buffers = new DataBuffer[Size];
        }

        public DataBuffer AllocDataBuffer(int BufferSize)
        {
            // Takes a pooled buffer or makes a new one. A pooled buffer that is smaller than
            // BufferSize is dropped and replaced by a new buffer of the requested size.
            DataBuffer dBuff = CustomTypes.DataBufferCache.GetObject() ?? new DataBuffer(BufferSize);
            if (dBuff.Capacity < BufferSize)
            {
                dBuff = new DataBuffer(BufferSize);
            }
            dBuff.SetLength(0L);
            dBuff.Position = 0L;
            // Stores the buffer in the highest empty slot. When every slot is taken, the buffer is
            // still returned to the caller but is not tracked, so ReturnToCache will not recycle
            // it.
            for (int i = this.buffers.Length; --i >= 0; )
            {
                if (this.buffers[i] == null)
                {
                    this.buffers[i] = dBuff;
                    break;
                }
            }
            return dBuff;
        }

        public void ReturnToCache()
        {
            // Walks downward from the top slot and stops at the first empty one, which depends on
            // AllocDataBuffer filling slots contiguously from the top. For example, with Size 50,
            // three allocations fill slots 49, 48 and 47; this loop clears those three and stops
            // at slot 46.
            for (int i = this.buffers.Length; --i >= 0 && this.buffers[i] != null; )
            {
                this.buffers[i].SetLength(0L);
                CustomTypes.DataBufferCache.AddObject(this.buffers[i]);
                this.buffers[i] = null;
            }
        }
    }

    private const int kNumTypeCodes = 19;
    private const int kDataBufferCacheSize = 50;

    private static SerializeStreamMethod photonSerializeDataBufferDelegate;
    private static DeserializeStreamMethod photonDeserializeDataBufferDelegate;
    private static SerializeStreamMethod photonSerializeMongoObjectIdDelegate;
    private static DeserializeStreamMethod photonDeserializeMongoObjectIdDelegate;
    private static SerializeStreamMethod photonSerializePlotIdDelegate;
    private static DeserializeStreamMethod photonDeserializePlotIdDelegate;
    private static SerializeStreamMethod photonSerializeInventoryIdDelegate;
    private static DeserializeStreamMethod photonDeserializeInventoryIdDelegate;

    private static ObjCache<DataBuffer> DataBufferCache = new ObjCache<DataBuffer>(kDataBufferCacheSize);

    /// <summary>
    /// Both contexts draw from the same pool of 50, and each can track up to 50 buffers of its own.
    /// </summary>
    public static readonly CacheContext DeserializeCacheContext = new CacheContext(kDataBufferCacheSize);
    public static readonly CacheContext QueuedViewUpdateCacheContext = new CacheContext(kDataBufferCacheSize);

    internal static void Register()
    {
        // The byte codes identify each type on the wire, so both ends of the connection must
        // register the same code for the same type.
        PhotonPeer.RegisterType(typeof(DataBuffer), (byte)1, PhotonSerializeDataBuffer, PhotonDeserializeDataBuffer);
        PhotonPeer.RegisterType(typeof(PlotId), (byte)2, PhotonSerializePlotId, PhotonDeserializePlotId);
        PhotonPeer.RegisterType(typeof(MongoObjectId), (byte)3, PhotonSerializeMongoObjectId, PhotonDeserializeMongoObjectId);
        PhotonPeer.RegisterType(typeof(InventoryId), (byte)4, PhotonSerializeInventoryId, PhotonDeserializeInventoryId);
    }

    private static short PhotonSerializeDataBuffer(StreamBuffer outStream, object DataBufferObj)
    {
        DataBuffer DataBuffer = (DataBuffer)DataBufferObj;
        // A null or empty buffer writes nothing and reports length 0, which the deserializer turns
        // back into null.
        if(DataBuffer == null || DataBuffer.Length == 0L)
        {
            return 0;
        }

        DataBuffer.WriteTo(outStream);
        // The checked cast throws OverflowException for a buffer longer than 32767 bytes
        // (short.MaxValue).
        return checked((short)DataBuffer.Length);
    }

    private static object PhotonDeserializeDataBuffer(StreamBuffer inStream, short length)
    {
        if (inStream == null || length == 0)
        {
            return null;
        }

        // The new buffer belongs to DeserializeCacheContext and will be cleared and pooled on that
        // context's next ReturnToCache.
        DataBuffer newDataBuffer = DeserializeCacheContext.AllocDataBuffer(length);
        newDataBuffer.SetLength(length);
        // Copies exactly length bytes from the stream into the start of the buffer's backing
        // array.
        inStream.Read(newDataBuffer.GetBuffer(), 0, length);

        return newDataBuffer;
    }

    private static short PhotonSerializePlotId(StreamBuffer outStream, object PlotIdObj)
    {
        PlotId PlotId = (PlotId)PlotIdObj;

        if (PlotId == PlotId.Empty)
        {
            return 0;
        }

        // This is the UTF-8 byte count, not the character count: "é" is one char but two bytes,
        // and the returned length has to match the number of bytes the deserializer reads.
        int maxUnicodeLength = System.Text.Encoding.UTF8.GetByteCount(PlotId.Id);

        long initialPosition = outStream.Position;
        // Grows the stream so the raw buffer has room to be written into at the current position.
        // Math.Max keeps a stream that is already longer than needed at its current length.
        outStream.SetLength(Math.Max(outStream.Length, outStream.Position + maxUnicodeLength));

        System.Text.Encoding.UTF8.GetBytes(PlotId.Id, 0, PlotId.Id.Length, outStream.GetBuffer(), (int)initialPosition);
        // The bytes went straight into the backing array, so the position has to be advanced by
        // hand past them.
        outStream.Position = initialPosition + maxUnicodeLength;

        return checked((short)maxUnicodeLength);
    }

    private static object PhotonDeserializePlotId(StreamBuffer inStream, short length)
    {
        if(inStream == null) 
        {
            return null;
        }
        if(length == 0)
        {
            return PlotId.Empty;
        }

        // Decodes in place from the backing array at the current position, then moves past the
        // bytes it consumed.
        string id = System.Text.Encoding.UTF8.GetString(inStream.GetBuffer(), (int)inStream.Position, length);
        inStream.Position += length;
        
        return new PlotId(id);
    }

    private static short PhotonSerializeMongoObjectId(StreamBuffer outStream, object MongoIdObj)
    {
        MongoObjectId MongoId = (MongoObjectId)MongoIdObj;

        if (MongoId != MongoObjectId.Empty)
        {
            // MongoObjectIds are encoded as lowercase hex strings, with no null-terminator. So..
            // Interpret them as 12-byte numbers and encode them with 2 ASCII characters = 1 byte
            for (int i = 0; i < 12; ++i)
            {
                // Each pair of hex characters becomes one byte, e.g. "0a" gives b0 = 0 and b1 =
                // 10, so the byte is 0x0A. An id shorter than 24 characters throws
                // IndexOutOfRangeException when it is indexed.
                char c0 = MongoId.Id[i * 2];
                char c1 = MongoId.Id[i * 2 + 1];
                byte b0 = (byte)((c0 >= 'a' ? (c0 - 'a' + 10) : (c0 - '0')));
                byte b1 = (byte)((c1 >= 'a' ? (c1 - 'a' + 10) : (c1 - '0')));

                // Characters outside 0-9 and a-f fail this check. Uppercase 'A' comes out as 'A' -
                // '0' = 17, and '-' comes out as -3, which wraps to 253 in the byte cast. Both are
                // above 0x0F, so both throw.
                if (b0 > 0x0F || b1 > 0x0F)
                {
                    throw new FormatException("Id is not a valid mongoId");
                }

                byte b2 = (byte)(b0 << 4 | b1);
                outStream.WriteByte(b2);
            }

            return 12;
        }

        return 0;
    }

    /// <summary>
    /// A single builder shared by every call, which is why deserialization locks on it.
    /// </summary>
    private static System.Text.StringBuilder _builderForDeserializeMongoId = new System.Text.StringBuilder();

    private static object PhotonDeserializeMongoObjectId(StreamBuffer inStream, short length)
    {
        if (inStream == null)
        {
            return null;
        }

        if (length == 0)
        {
            return MongoObjectId.Empty;
        }

        // Also, MongoObjectIds need to be returned as all lower-case
        lock (_builderForDeserializeMongoId)
        {
            // Setting the length to 24 sizes the builder, and the loop overwrites every character.
            _builderForDeserializeMongoId.Length = 24; // Pre-allocated

            bool empty = true;

            for (int i = 0; i < 12; ++i)
            {
                // Always reads exactly 12 bytes, whatever the length argument says, as long as it
                // is not zero.
                byte b = (byte)inStream.ReadByte();

                int nibble = b >> 4;
                char c0 = (char)(nibble > 9 ? 'a' + nibble - 10 : '0' + nibble);

                nibble = (b & 0x0F);
                char c1 = (char)(nibble > 9 ? 'a' + nibble - 10 : '0' + nibble);

                _builderForDeserializeMongoId[i * 2] = c0;
                _builderForDeserializeMongoId[i * 2 + 1] = c1;

                // When all 12 bytes are zero, the result is MongoObjectId.Empty rather than a new
                // id built from the decoded text.
                empty &= (b == 0);
            }

            return (empty ? MongoObjectId.Empty : new MongoObjectId(_builderForDeserializeMongoId.ToString()));
        }
    }

    private static short PhotonSerializeInventoryId(StreamBuffer outStream, object InventoryIdObj)
    {
        // Serialized the same as MongoObjectIds..
        MongoObjectId MongoId = new MongoObjectId(((InventoryId)InventoryIdObj).Id);
        return PhotonSerializeMongoObjectId(outStream, MongoId);
    }

    private static object PhotonDeserializeInventoryId(StreamBuffer inStream, short length)
    {
        // The result of the MongoObjectId decoder is unwrapped and its Id is wrapped again as an
        // InventoryId.
        return new InventoryId(((MongoObjectId)PhotonDeserializeMongoObjectId(inStream, length)).Id);
    }
}
