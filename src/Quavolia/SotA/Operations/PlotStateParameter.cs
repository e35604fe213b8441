/*
 * Names the short keys of a plot's state: owner, house name, access permissions, options, two
 * revision counters, expiration, town claiming, PVP, guild data, tax flag, item store and display
 * name. Each key is distinct within the class.
 */
namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;

	static class PlotStateParameter
	{
		public const string HouseName							=   "hn";

		public const string OwningCharacterName					=   "ocn";

		public const string OwningUserId						=   "ou";

		public const string AccessPermissions					=   "ap";

		public const string Options							    =   "op";

		/// <summary>
		/// Revision and PlotPropertiesRevision are kept under separate keys ("rn" and "ppr"), so
		/// each can be tracked on its own.
		/// </summary>
		public const string Revision							=   "rn";

		public const string PlotPropertiesRevision				=   "ppr";

		public const string InactivityExpirationTime			=	"ex";

		public const string TownRestrictedClaiming				=	"tc";

		public const string TownClaimPermissionCharacterName	=	"tu";

		public const string PVPEnabled							=	"pv";

		public const string GuildLot							= "gl";

		public const string GuildId								= "gi";

		public const string Taxable								= "tx";

		public const string ItemStoreId							= "is";
		/// <summary>
		/// DisplayName is the only single-letter key in this class.
		/// </summary>
		public const string DisplayName							= "n";
	}
}
