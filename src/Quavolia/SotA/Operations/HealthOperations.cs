/*
 * Lists the short keys of a health adjustment record and the single key for health lock state.
 * Most keys are single letters from a to o. The source party-or-character key uses "spc" instead.
 */
namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;

	static class HealthAdjustmentInfoParameter
	{
		/// <summary>
		/// This is the only numeric member in the class: a length limit of 32. Every other member
		/// is a string key.
		/// </summary>
		public const int kMaxAnimationStateLength = 32;
		public const string kAmountKey = "a";
		public const string kDamageFlagsKey = "b";
		public const string kDamageLocationKey = "c";
		public const string kDamageTypeKey = "d";
		public const string kHitAnimationStateKey = "e";
		public const string kHitTypeKey = "f";
		public const string kIsDOTKey = "g";
		public const string kRuneIdKey = "h";
		public const string kDontShowCombatTextKey = "i";
		public const string kSourceKey = "j";
		public const string kTargetKey = "k";
		public const string kWeaponVelocityKey = "l";
		/// <summary>
		/// "spc" breaks the single-letter pattern. RansomLocationParameter names its similar field
		/// with the reversed "pcs".
		/// </summary>
		public const string kSourcePartyOrCharacterKey = "spc";
		public const string kSourceActorIdKey = "n";
		public const string kDetailKey = "m";
		public const string kCurrentHealthKey = "o";
	}

	public static class HealthLockStateParameter
	{
		public const string HealthLockState = "ls";
	}
}
