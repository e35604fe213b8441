/*
 * Lists the replies to a duel request. Ok is 0, which is also the enum's default value.
 */
namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;

	public enum DuelRequestAnswer
	{
		Ok								,
		Declined						,
		AlreadyInADuelWithSomeoneElse
	}
}
