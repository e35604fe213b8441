/*
 * Holds the constants and enums that client and server share: a patch version string, short string
 * keys for named fields, and numeric result codes. Keys are grouped into static classes by kind of
 * record, so the same short string can stand for different fields in different groups. The "rs"
 * key in the four customer service message groups is one example, and "ct" in CSMessageParameter
 * and DeedInfoParameter is another. Enums that give explicit values keep their numbers when
 * members are reordered. Enums that number implicitly count up from 0 in declaration order.
 */
namespace Quavolia.SotA.Operations
{
	// Do not change this value until "Account 2.0" is fully deployed.
	public static class AuthParameter
	{
		/// <summary>
		/// As a public const, this value is copied into every referencing assembly when that
		/// assembly is compiled, so a change reaches another assembly only after it is rebuilt.
		/// </summary>
		public const string PatchVersion = "kesslerun.2";
	}

	static class BankParameter
	{
		/// <summary>
		/// Storage location tag. Compare it with "gw" in GuildWarParameter and "Rw" in
		/// RewardOffersParameter.
		/// </summary>
		public const string kGlobalBankStorageLocation = "Gl";
	}

	static class CSMessageParameter
	{
		/// <summary>
		/// The same string, "ct", is used as the claim time key in DeedInfoParameter.
		/// </summary>
		public const string kCreationTimeKey = "ct";

		/// <summary>
		/// Each nested class groups the keys of one message kind, and the class names match
		/// CSMessageKind members. For example, ItemTextBanned corresponds to
		/// CSMessageKind.ItemTextBanned, which is 14.
		/// </summary>
		public static class ItemTextBanned
		{
			public const string kBannedState = "bs";

			public const string kReasonKey = "rs";

			public const string kBannedText = "bt";
		}

		public static class CharacterNameChanged
		{
			/// <summary>
			/// "rs" and "co" repeat across the admin change groups, so code that reads a reason or
			/// comment can use the same key for each of those kinds.
			/// </summary>
			public const string kReasonKey = "rs";

			public const string kCommentKey = "co";

			public const string kOldCharacterNameKey = "on";

			public const string kNewCharacterNameKey = "nn";
		}

		public static class GuildNameChanged
		{
			public const string kReasonKey = "rs";

			public const string kCommentKey = "co";

			public const string kOldGuildNameKey = "on";

			/// <summary>
			/// The new guild name uses "ng", while the new character name uses "nn". Both groups
			/// share "on" for the old name.
			/// </summary>
			public const string kNewGuildNameKey = "ng";
		}

		public static class GuildDescriptionRemoved
		{
			public const string kReasonKey = "rs";

			public const string kCommentKey = "co";
		}

		public static class LotDeedExpired
		{
			public const string kSceneIdKey = "sc";
		}

		public static class GuildWarTrophyAwarded
		{
			public const string kTrophyKey = "tr";
		}

		public static class BookBanned
		{
			public const string kBannedState = "bs";

			public const string kReasonKey = "rs";

			/// <summary>
			/// "bt" is also the banned text key in ItemTextBanned, so the same key holds a title
			/// here and a text there.
			/// </summary>
			public const string kBookTitle = "bt";
		}

		public static class DailyGoldGiveaway
		{
			public const string kGoldGiven = "g";

			public const string kCotoGiven = "c";
		}

		public static class ItemNameRemoved
		{
			public const string kName = "n";

			public const string kItem = "i";
		}

		public static class NewMail
		{
			public const string kMail = "m";
		}

		public static class CustomerServiceMessage
		{
			public const string kMessageKey = "mg";
		}

		public static class DailyEXPBonus
		{
			public const string kPooledXPGiven = "x";
		}        
	}

	static class DeedInfoParameter
	{
		/// <summary>
		/// The trailing comments give the type of the value stored under each key.
		/// </summary>
		public const string kDeedId = "id"; // int

		public const string kDeedInventory = "in"; // string / objectid

		public const string kSceneId = "sc"; // uint

		public const string kPlotId = "pl"; // uint

		public const string kDisplayName = "dn"; // string

		public const string kPrivacy = "dp"; // int

		public const string kTaxType = "tt"; // int

		/// <summary>
		/// Claim time uses "ct" and creation time uses "crt", so the two must not be swapped.
		/// </summary>
		public const string kClaimTime = "ct"; // ulong

		public const string kCreationTime = "crt"; // ulong

		public const string kDaysPaidForTaxes = "dpt"; // int
	}

	/// <summary>
	/// Backed by short. Every value is explicit, so the numbers stay fixed whatever the member
	/// order. The numbers 10 and 26 are not assigned.
	/// </summary>
	public enum ErrorCode : short
	{
		Ok							=   (0),
		OperationInvalid			=	(1),
		InternalServerError			=	(2),
		InvalidAuthentication		=	(3),
		GameIdAlreadyExists			=	(4),
		GameFull					=	(5),
		GameClosed					=	(6),
		ServerFull					=	(7),
		WebServerError				=	(8),
		NoMatchFound				=	(9),
		// rarely-used error codes
		GameIdNotExists				=	(11),
		DevPlusAccessRequired		=	(12),
		RedundantOperation			=	(13),
		// operational error codes
		NotOwnedByYou				=	(14),
		PlotAlreadyOwnedByYou		=	(15),
		InsufficientAccess			=	(16),
		PatchVersionMismatch		=	(17),
		PublicAccessDisabled		=	(18),
		AccountIsBanned				=	(19),
		ExceededMaxQueuedIoOperations = (20),
		AccountNoAccess				=	(21),
		ExceedsSizeLimit			=	(22),
		TradeRevisionMismatch		=	(23),
		ItemAlreadyLocked			=	(24),
		CharacterNameNotFound		=	(25),
		InsufficientResources		=	(27),
		MaintenanceModeEnabled		= (28),
		InvalidSteamAuthentication	=	(29),
		SteamAccountNotLinked		=	(30),
		UsernameAlreadyInUse		=	(31),
		EmailAlreadyInUse			=	(32),
		UnavailableForMaintenance	=	(33),
		BlockedByAdmin				=	(34),
		BlockedByOwner				=	(35),
		ItemLockPending				=	(36),
		PendingItemLockTimeout		=	(37),
		WaitingOnPreviousGame		=	(38),
		NewCharacterSequenceNotComplete = (39),
		BusyTryAgainLater			=	(40),
		LockedByAdmin				=	(41),
		NameNotAllowed				=   (42),
		AddresseeInboxFull			=	(43),
		PlayerHasBlockedRequest		=	(44),
		PlotPropertiesRevisionMismatch	= (45),
		TrialUser					= (46),

		/// <summary>
		/// These three count down from 32757, which is just below short.MaxValue (32767), far from
		/// the operational codes above.
		/// </summary>
		MaxCcuReached				= (32757),
		InvalidRegion				= (32756),
		AppAuthenticationFailed		= (32755)
	}

	/// <summary>
	/// Numbered implicitly from 0, so inserting a member shifts every later value. Names shared
	/// with ErrorCode carry different numbers: PlayerHasBlockedRequest is 3 here and 44 there, and
	/// InternalServerError is 5 here and 2 there. A cast between the two enums therefore maps by
	/// number, not by name.
	/// </summary>
	public enum GroupErrorCode : int
	{
		Ok							,
		NameNotFound				,
		PlayerIsNotOnline			,
		PlayerHasBlockedRequest		,
		InvalidOperation			,
		InternalServerError			,
		PriviledgedOperation		,
		PlayerIsBusy				,
		PlayerIsNotInThisInstance	,
		NameAlreadyExists			,
		NameNotAllowed				,
		PlayerNotInGuild			,
		PlayerAlreadyInGuild		,
		PlayerAlreadyInvited		,
		MaxGuildInvitationsExceeded	,
		BlockedByAdmin				,
		PartyIsFull					,
		PlayerAlreadyInParty		,
		PlayerNotInParty			
	}

	/// <summary>
	/// Refund is 0 and Purchase is 1, the same numbers as in MerchantTransactionType.
	/// </summary>
	public enum CrownMerchantTransactionType : int
	{
		Refund,
		Purchase
	}

	/// <summary>
	/// Values are explicit, so Test keeps the value 2 even though it is declared last. None (0) is
	/// the enum's default value.
	/// </summary>
	public enum AddItemsContext : int
	{
		None = 0,

		DevConsole = 1,

		WorldItem = 3,

		// This is only used for testing purposes
		Test = 2
	}
}
