/*
 * Holds the asset name for an empty home and the scene name under which user-placed NPC data is
 * kept.
 */
namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;
	using Shared.Game;

	public static class SceneLockerParameter
	{
		public const string EmptyHomeAssetName = "port_empty";
	}

	public static class UserPlacedNPCParameter
	{
		public const string SceneNameForUserPlacedNPCData = "UserPlacedNPCs";
	}
}
