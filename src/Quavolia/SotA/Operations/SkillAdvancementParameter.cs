namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;
	using Quavolia.Shared.Game;

	/// <summary>
	/// Values are passed from client to server, server to client, or both at various stages in a player's life cycle.
	/// That is, from login to character selection to game.
	/// </summary>
	static class SkillAdvancementParameter
	{
		/// <summary>
		/// Experience, last decay time and advancement mode for a skill.
		/// </summary>
		public const string Experience							=	"x";

		public const string TimeOfLastDecay						=	"t";

		public const string AdvancementMode						=	"m";
	}
}
