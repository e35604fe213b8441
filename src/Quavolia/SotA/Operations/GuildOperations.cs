/*
 * Holds the guild and guild war invitation replies, each with Ok as 0, the 300 limit for guild
 * descriptions, and keys for guild war storage and trophies.
 */
namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;

	public enum GuildInvitationAnswer
	{
		Ok			,
		Declined
	}

	public static class GuildParameter
	{
		public const int MaxGuildDescriptionLength = 300;
	}

	public enum GuildWarInvitationAnswer
	{
		Ok,
		Declined
	}

	static class GuildWarParameter
	{
		/// <summary>
		/// This lowercase "gw" tag sits beside the bank tags "Gl" and "Rw".
		/// </summary>
		public const string BankStorageLocation = "gw";
	}

	static class GuildWarTrophyParameter
	{
		public const string GuildWarDescriptionKey = "w";

		public const string DateKey = "d";
	}
}
