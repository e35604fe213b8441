/*
 * Holds the keys of a recall location (type, scene and plot) and a spawn point name.
 */
namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;

	static class RecallLocationParameter
	{
		/// <summary>
		/// Unlike the short keys below it, this is a full spawn point name.
		/// </summary>
		public const string kTownCrierSpawnPointName		 = "PlayerSpawnLocation_TownCrier";

		public const string LocationType					 = "t";

		public const string SceneId							 = "s";

		public const string PlotId							 = "p";
	}
}
