/*
 * Lists the type codes for binary serialization, the modes for joining a random room and a prefix
 * for private room owners.
 */
namespace Quavolia.SotA.Operations
{
    using ExitGames.Client.Photon;
    using Quavolia.Shared.Collections;
    using Quavolia.Shared.Messaging.LifeCycle;
    using Quavolia.Shared.Messaging.Mime;
    using ShroudDatabase;

    /// <summary>
    /// Backed by byte, with explicit codes from 0 to 6. None is 0.
    /// </summary>
    public enum PhotonBinarySerializeTypes : byte
    {
        None                        = 0,
        DataBuffer					= 1,
        PlotId 						= 2,
        MongoObjectId 				= 3,
        InventoryId					= 4,
        ViewState					= 5,
        ViewStateEx                 = 6
    }

    public enum JoinRandomType : int
    {
        FillRoom                    = 0,
        SerialMatching              = 1,
        RandomMatching              = 2
    }

    static class RoomOwnerPrefix
    {
        /// <summary>
        /// The prefix includes its colon, so text after "Private:" starts straight after it.
        /// </summary>
        public const string kPrivate = "Private:";
    }
}
