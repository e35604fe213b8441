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
	public enum CharacterExperienceType : int
	{
		/// <summary>
		/// Explicit values matter because these travel as ints; Producer is 1 and Adventurer is 0,
		/// the reverse of declaration order.
		/// </summary>
		Producer = 1,
		Adventurer = 0
	}

	public enum CreateCharacterResult : int
	{
		/// <summary>
		/// Negative results are failures outside name checks; zero is success and positive values
		/// are name or game-state refusals.
		/// </summary>
		InternalServerError = -2,
		NotAuthorized = -1,
		Ok = 0,
		NameNotAllowed = 1,
		NameAlreadyInUseByOther = 2,
		NameAlreadyInUseBySelf = 3,
		WaitingOnPreviousGame = 4
	}

	/// <summary>
	/// Keys name entries in a character sheet payload; both ends must use the same strings.
	/// </summary>
	static class CharacterSheetParameter
	{
		/// <summary>
		/// Version keys sit beside the values they version so each side can tell whether its copy
		/// is current.
		/// </summary>
		public const string AdventurerExperienceVersion = "AdvExpVer";

		public const string ProducerExperienceVersion = "ProdExpVer";

		public const string AdventurerSkillsVersion = "AdvSkillVer";

		public const string AdventurerExperience = "AdvExp";

		/// <summary>
		/// Pooled values are kept under separate keys from the earned experience they sit beside.
		/// </summary>
		public const string PooledAdventurerExperience = "AdvExpPool";

		public const string ProducerExperience = "ProExp";

		public const string PooledProducerExperience = "ProExpPool";

		// No longer used
		public const string MaxAdventurerExperience = "MaxAdvExp";

		public const string MaxProducerExperience = "MaxProExp";

		public const string DailyAdventurerExperience = "DailyAdvExp";

		public const string DailyProducerExperience = "DailyProExp";

		public const string Gold = "Gold";

		public const string StartingCharacterContext = "StartChar";

		public const string CharacterCreationEra = "CreEra";

		public const string Equipment = "Eqp";
	}
}
