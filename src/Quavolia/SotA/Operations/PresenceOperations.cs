/*
 * Names the key for room properties in presence data and, inside those properties, the
 * battleground flag, which holds a bool.
 */
namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;

	static class PresenceParameter
	{
		public const string RoomProperties = "rprp";
	}

	static class PresenceRoomProperties
	{
		public const string IsBattleGround = "IsBattle";  // bool
	}
}
