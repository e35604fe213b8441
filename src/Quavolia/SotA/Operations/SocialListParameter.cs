namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;

	static class SocialListParameter
	{												// actor type
		public const string UserId					=   "uid";		// string

		public const string CharacterName			=	"cn";		// string

		public const string Status					=	"st";		// int

		public const string ModTimeTs				=	"mt";		// double
		public const string Online					=	"ol";		// bool

		public const string Guild                   =   "gu";       // string
		/// <summary>
		/// Guild permissions fit in a byte, matching GuildUserPermissions.
		/// </summary>
		public const string GuildPermissions        =   "gp";       // byte

		public const string AckStatus               =   "ack";      // int
		public const string Presence                =   "pse";      // hashtable

		/// <summary>
		/// The "Rev" keys describe the friendship from the other player's side.
		/// </summary>
		public const string RevStatus				=	"rst";		// int reverse status

		public const string RevModTimeTs			=	"rmt";		// double modTs of reverse friending

		public const string RevLastOnlineTs			=	"lot";		// double last time online of reverse friending

		public const string Note					=	"nt";		// string note
		/// <summary>
		/// Note length limit in characters.
		/// </summary>
		public const int	MaxNoteLength			= 128;
	}
}
