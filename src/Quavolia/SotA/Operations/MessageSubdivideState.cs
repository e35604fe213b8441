/*
 * Marks the stages of a subdivided message with one bit each, so stages can be combined; for
 * example, Begin | Complete is 5. No member has the value 0, which is the enum's default.
 */
namespace Quavolia.SotA.Operations
{
	using System;
	using ExitGames.Client.Photon;
	using Quavolia.Shared.Collections;
	using Quavolia.Shared.Messaging.LifeCycle;
	using Quavolia.Shared.Messaging.Mime;
	using ShroudDatabase;

	[Flags]
	public enum MessageSubdivideState 
	{
		Begin = 0x01,
		Update = 0x02,
		Complete = 0x04
	}

}
