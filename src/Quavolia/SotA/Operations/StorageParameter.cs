/*
 * Holds storage limits: stack size, upload size, sub-bags per transaction, the length range of
 * user-entered item names and the number of provisional bags.
 */
namespace Quavolia.SotA.Operations
{
	using System;
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;
	using Shared.Game;

	static class StorageParameter
	{
		/// <summary>
		/// Int16.MaxValue is stored as an int, so a stack count at this cap still fits in a short.
		/// </summary>
		public const int kMaxStackCount = Int16.MaxValue; //32767

		public const int kMaxUploadSize = 256;

		public const int kMaxSubBagsPerTransaction = 16;

		public const int kMinUserInputtedItemNameLength = 3;

		public const int kMaxUserInputtedItemNameLength = 30;
		public const int kMaxProvisionalBags = 10;
	}
}
