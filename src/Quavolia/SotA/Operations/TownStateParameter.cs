/*
 * Names the short keys of town state: whether the place is a town, the owning character's name and
 * the selected spawn.
 */
namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;

	static class TownStateParameter
	{
		public const string IsTown = "it";

		public const string TownOwnerCharacterName = "to";

		public const string SelectedSpawn = "ss";
	}
}
