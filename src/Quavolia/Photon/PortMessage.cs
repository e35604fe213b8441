/*
 * A CacheContext hands out PortMessages through AllocPortMessage, reusing pooled ones, and
 * remembers each one; CreateFrom then fills a message from a Photon event or operation response.
 * ReturnToCache resets them all and puts the messages and the context back into the static caches.
 * The caller must stop using both after that call.
 */
using System.Collections.Generic;
using System.Text;
using ExitGames.Client.Photon;
using Quavolia.Common;

namespace Quavolia.Photon
{
    /// <summary>
    /// One received Photon response or event: its code and parameters. Messages are pooled; a
    /// message is valid until the CacheContext that allocated it is returned to the cache.
    /// </summary>
    public class PortMessage
    {
        public class CacheContext
        {
            private readonly List<PortMessage> messages = new List<PortMessage>();

            public PortMessage AllocPortMessage()
            {
                // A null from the cache means none is pooled, so a new message is made.
                PortMessage message = PortMessageCache.GetObject() ?? new PortMessage();
                messages.Add(message);
                return message;
            }

            /// <summary>
            /// Gives back every message allocated here and then the context itself.
            /// </summary>
            public void ReturnToCache()
            {
                for (int i = 0; i < messages.Count; i++)
                {
                    // Clearing Parameters drops the reference to the old dictionary before the
                    // message is reused.
                    messages[i].OpCode = 0;
                    messages[i].Parameters = null;
                    PortMessageCache.AddObject(messages[i]);
                }
                messages.Clear();
                CacheContextCache.AddObject(this);
            }
        }

        private const int kCacheSize = 16;

        public static readonly ObjCache<CacheContext> CacheContextCache = new ObjCache<CacheContext>(kCacheSize);
        private static readonly ObjCache<PortMessage> PortMessageCache = new ObjCache<PortMessage>(kCacheSize);

        public byte OpCode { get; private set; }

        public Dictionary<byte, object> Parameters { get; private set; }

        /// <summary>
        /// Parameters holds the event's own dictionary, not a copy, so later changes to it show
        /// through the message.
        /// </summary>
        public PortMessage CreateFrom(EventData eventData)
        {
            OpCode = eventData.Code;
            Parameters = eventData.Parameters;
            return this;
        }

        public PortMessage CreateFrom(OperationResponse operationResponse)
        {
            OpCode = operationResponse.OperationCode;
            Parameters = operationResponse.Parameters;
            return this;
        }

        public override string ToString()
        {
            var builder = new StringBuilder();
            // Gives e.g. "OpCode=3, Parameters={1=abc, 2=5}", or "Parameters={}" when there are
            // none.
            builder.Append("OpCode=").Append(OpCode).Append(", Parameters={");
            if (Parameters != null)
            {
                string separator = string.Empty;
                foreach (KeyValuePair<byte, object> parameter in Parameters)
                {
                    builder.Append(separator).Append(parameter.Key).Append('=').Append(parameter.Value);
                    separator = ", ";
                }
            }
            return builder.Append('}').ToString();
        }
    }
}
