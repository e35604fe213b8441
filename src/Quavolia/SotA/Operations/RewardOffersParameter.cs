/*
 * Holds the bank storage location tag for rewards, "Rw", beside "Gl" and "gw".
 */
namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;

	static class RewardOffersParameter
	{
		public const string kRewardBankStorageLocation = "Rw";
	}
}
