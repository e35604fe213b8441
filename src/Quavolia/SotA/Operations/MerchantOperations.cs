/*
 * Caps merchant shelves at 300 items and lists the transaction kinds Refund (0) and Purchase (1).
 * These numbers match CrownMerchantTransactionType.
 */
namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;

	public static class MerchantParameter
	{
		public const int kMaxShelfItems = 300;
	}

	public enum MerchantTransactionType : int
	{
		Refund,
		Purchase
	}
}
