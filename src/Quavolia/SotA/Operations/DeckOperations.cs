namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;

	/// <summary>
	/// Values are passed from client to server, server to client, or both at various stages in a player's life cycle.
	/// That is, from login to character selection to game.
	/// </summary>
	static class DeckParameter
	{
		/// <summary>
		/// Short keys for deck properties; changing one breaks stored or sent decks that use the
		/// old key.
		/// </summary>
		public const string kNamePropertyKey = "n";

		public const string kStartingNamePropertyKey = "s";

		public const string kCardsPropertyKey = "c";

		public const string kLockedCardsPropertyKey = "l";

		public const string kAssignedCardsPropertyKey = "a";

		public const string kEquipmentPropertyKey = "e";
	}

	static class DefaultDeckIdentifier
	{
		/// <summary>
		/// Reserved deck id for the default deck; a user deck must not take it.
		/// </summary>
		public const string DefaultDeckId = "def";
	}
}
