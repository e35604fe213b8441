/*
 * Defines the replies to a trade request and two vendor transaction kinds. Ok is set to 0 and the
 * other members count up from it implicitly.
 */
namespace Quavolia.SotA.Operations
{
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;

	public enum TradeRequestAnswer : int
	{
		Ok = 0,
		Declined,
		InCombat,
		AlreadyInATradeWithSomeoneElse
	};

	public enum VendorTransactionType : int
	{
		FulfillPurchaseOrder,
		PurchaseShelfItem
	}
}
