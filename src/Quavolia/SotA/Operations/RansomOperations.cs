/*
 * Lists the short keys of a ransom's info record and of its location record. Both records use "a"
 * for the ransom id and "d" for the victim's character name.
 */
namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;

	static class RansomInfoParameter
	{
		public const string kRansomId								 = "a";

		public const string kRansomStatus							 = "b";

		public const string kLocalUserIsVictim						 = "c";

		public const string kRansomVictimCharacterName				 = "d";

		public const string kRansomClaimerCharacterName				 = "e";

		/// <summary>
		/// The info keys run from "a" to "j", but "f" is not used.
		/// </summary>
		public const string kRansomInventory						 = "g";

		public const string kRansomValue							 = "h";

		public const string kRansomExpirationTime					 = "i";

		public const string kRansomType								 = "j";
	}

	static class RansomLocationParameter
	{
		public const string kRansomId								 		= "a";

		public const string kRansomLocation							 		= "b";

		/// <summary>
		/// "pcs" reverses the "spc" key used in HealthAdjustmentInfoParameter.
		/// </summary>
		public const string kPartyOrCharacterSource					 		= "pcs";

		public const string kRansomVictimCharacterName						= "d";
	}
}
