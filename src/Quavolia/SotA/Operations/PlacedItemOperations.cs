/*
 * Lists the keys of a placed item's data and the reasons an admin may change player content. The
 * trailing comments give the value type under each key. Position, rotation, parent, permission
 * groups and vendor data each get their own key.
 */
namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;

	static class PlacedItemParameter
	{
		public const string kPositionKey = "pos";  // Vector3

		public const string kRotationKey = "rot";  // Quaternion

		public const string kRotationDegreesYKey = "ryd"; // float

		public const string kRotationDegreesZKey = "rzd"; // float

		/// <summary>
		/// The parent id is stored as an object id, as its trailing comment says.
		/// </summary>
		public const string kParentIdKey = "par"; // objectId

		public const string kPlacementType = "pt"; // EPlacementType

		public const string kPlantGrowthRate = "gr"; // int

		public const string kPrivateItemUserId = "id";   // string

		/// <summary>
		/// These four permission group keys each hold an int.
		/// </summary>
		public const string kRemoveOrModifyItemPermGroup = "re"; // int

		public const string kContainerPutPermissionsGroup = "cp"; // int

		public const string kContainerTakePermissionsGroup = "ta"; // int

		public const string kPlayerVendorPermGroup = "pv"; // int

		/// <summary>
		/// "ou" and "rn" are the same strings that PlotStateParameter uses for OwningUserId and
		/// Revision.
		/// </summary>
		public const string kItemOwnerUserId = "ou"; // string

		public const string kPlayerVendorMostRecentListing = "li"; // bool

		public const string kPlayerVendorRevisionNumber = "rn"; // int
	}

	/// <summary>
	/// Numbered implicitly from 0, so None is the default value and inserting a member shifts later
	/// reasons.
	/// </summary>
	public enum PlayerContentChangedByAdminReason : int
	{
		None,
		TOSViolation,
		PlayerRequest,
		Testing
	}
}
