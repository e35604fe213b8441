/*
 * Names the two keys of a linked equipment entry: "i" for the item id and "a" for the archetype
 * asset name.
 */
namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;

	static class LinkedEquipmentParameter
	{
		public const string kItemIdKey = "i";

		public const string kArchetypeAssetNameKey = "a";
	}
}
