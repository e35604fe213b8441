/*
 * Holds the size limits and short keys for player-written books, sheet music and item text. Books
 * and sheet music share a 32 title limit, an 8000 content limit and a cap of 20 descriptions,
 * while custom item text is capped at 1000.
 */
namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;

	static class CustomBookParameter
	{
		public const int kMaxTitleLength = 32;

		public const int kMaxContentLength = 8000;

		public const int kMaxBookDescriptionsLength = 20;

		public const string kTitleKey = "t";

		public const string kAuthorCharacterNameKey = "ac";

		public const string kAuthorUserIdKey = "u";

		public const string kContentKey = "c";

		public const string kFontKey = "f";
	}
    
	static class SheetMusicParameter
	{
		public const int kMaxTitleLength = 32;

		public const int kMaxContentLength = 8000;

		public const int kMaxMusicDescriptionsLength = 20;        
	}

	static class CustomItemTextParameter
	{
		public const int kMaxTextLength = 1000;
	}
}
