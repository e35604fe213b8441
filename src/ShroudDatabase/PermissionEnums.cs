/*
 * Flag enums of permissions; only PartyMemberPermissions defines a bit, Leader.
 */
namespace ShroudDatabase
{
	using System;

	[Flags]
	public enum PartyMemberPermissions : int
	{
		None = 0,
		Leader = 0x01
	}

	[Flags]
	public enum PlotUserPermissions : int
	{
		None = 0
	}

	[Flags]
	public enum SceneStorageAccessPermissions : int
	{
		None = 0
	}
}
