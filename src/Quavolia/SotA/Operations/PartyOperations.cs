/*
 * Holds the party invitation replies, the party size limit and the short keys for party
 * advertisements and party members. The member starting properties include user id, social info,
 * character name, permissions, actor number and a nested property set.
 */
namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;

	public enum PartyInvitationAnswer
	{
		Ok		,
		Declined
	}

	public static class PartyAdvertisementParameter
	{
		public const string LeaderName = "ln";

		public const string NumPlayers = "np";

		public const string PartyProperties = "pp";
	}

	static class PartyMemberParameter
	{
		/// <summary>
		/// "rprp" is the same string as PresenceParameter.RoomProperties.
		/// </summary>
		public const string RoomProperties = "rprp";

		public const string OverworldMapLocation = "oml";
	}

	static class PartyMemberStartingProperties
	{
		public const string UserId = "uid";
		public const string SocialInfo = "si";
		public const string CharacterName = "cn";
		public const string Permissions = "pe";
		public const string ActorNumber = "an";
		public const string Properties = "pr";
	}

	public static class PartyParameter
	{
		/// <summary>
		/// The only numeric limit here: a party holds at most 8 players.
		/// </summary>
		public const int MaxPlayers = 8;

		/// <summary>
		/// Unlike the other short keys, "_bot" starts with an underscore.
		/// </summary>
		public const string IsBot = "_bot";

		public const string Advertise = "ad";
	}
}
