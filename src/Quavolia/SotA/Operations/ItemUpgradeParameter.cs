/*
 * Names the two keys of an item upgrade: "a" for the starting item archetype and "b" for the
 * archetype it upgrades to.
 */
namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;

	static class ItemUpgradeParameter
	{
		public const string kStartItemArchetypeId = "a";

		public const string kUpgradeToItemArchetypeId = "b";
	}
}
