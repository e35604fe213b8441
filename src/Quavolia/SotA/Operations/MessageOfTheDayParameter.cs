/*
 * Names the keys of message of the day data: "m" for the messages, and "t", "l" and "e" for a
 * message's text, login and enabled properties.
 */
namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;

	static class MessageOfTheDayParameter
	{
		public const string kMessagesPropertyKey = "m";

		public const string kTextPropertyKey = "t";

		public const string kForLoginPropertyKey = "l";

		/// <summary>
		/// Message is disabled if "e" is not 1
		/// </summary>
		public const string kEnabledPropertyKey = "e";
	}
}
