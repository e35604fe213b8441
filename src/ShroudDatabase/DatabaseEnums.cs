/*
 * Defines the enums for database records: virtue flags, bank deposit causes, book fonts, customer
 * service message kinds, creation era, gender, titles, bank clearing flags, emote teachability,
 * equipment slots, external partners, guild interactions, guild permissions and guild war end
 * reasons. Where values are explicit, stored numbers stay fixed. Where they are implicit,
 * inserting a member shifts every later value.
 */
namespace ShroudDatabase
{
	using System;

	/// <summary>
	/// Each symbol is one bit from 0x001 to 0x800, so several can be combined; for example, Valor |
	/// Justice is 0x00C.
	/// </summary>
	[Flags]
	public enum AstrologySymbol : int
	{
		None = 0,
		Honesty = 0x001,
		Compassion = 0x002,
		Valor = 0x004,
		Justice = 0x008,
		Sacrifice = 0x010,
		Honor = 0x020,
		Spirituality = 0x040,
		Humility = 0x080,
		Truth = 0x100,
		Love = 0x200,
		Courage = 0x400,
		EthicalHedonism = 0x800
	}

	/// <summary>
	/// The value 3 is not assigned.
	/// </summary>
	public enum BankDepositAction : int
	{
		None = 0,
		Banker = 1,
		MovePlotToStorage = 2,
		Rewards = 4,
		GuildWarVictory = 5,
		ExpiredPlayerVendorSale = 6,
		VendorPurchaseOrderProceeds = 7,
		Migration = 8
	}

	public enum BookFont : int
	{
		Default,
		Runic
	}

	/// <summary>
	/// Every value is explicit. The numbers 8, 9 and 15 are unused.
	/// </summary>
	public enum CSMessageKind : int
	{
		None = 0,
		ServerReceivedUnexpectedData = 1,
		CharacterNameChangedByAdmin = 2,
		GuildNameChangedByAdmin = 3,
		LotDeedExpired = 4,
		TrialAccountReset = 5,
		EvictedFromTown = 6,
		CustomerServiceMessage = 7,
		GuildDescriptionRemovedByAdmin = 10,
		GuildWarTrophyAwarded = 11,
		LotDeedExpiredDueToTaxes = 12,
		BookBanned = 13,
		ItemTextBanned = 14,
		DailyGoldGiveaway = 16,
		InvalidItemNameRemoved = 17,
		NewMail = 18,
		DailyEXPBonus = 19
	}

	public enum CharacterCreationEra : int
	{
		None = 0,
		Release40 = 1,
		/// <summary>
		/// Current is an alias for Release40, so both names mean 1.
		/// </summary>
		Current = Release40
	}

	public enum CharacterGender : int
	{
		Male,
		Female,
		Neuter
	}

	/// <summary>
	/// Numbered implicitly from None (0). For example, Adventurer is 1 and FilmStar, 80 lines after
	/// None, is 80. Inserting a member anywhere but the end renumbers every title after it.
	/// </summary>
	public enum CharacterTitle : int
	{
		None,
		Adventurer,
		Ancestor,
		Archduke,
		Archivist,
		Artisan,
		Baron,
		Benefactor,
		Cartographer,
		Citizen,
		Count,
		Curator,
		Governor,
		Duke,
		Earl,
		Edelmann,
		Explorer,
		Founder,
		GrandDuke,
		HighBaron,
		Highness,
		HoherEdelmann,
		ImmortalAdventurer,
		Knight,
		KnightCommander,
		KnightMarshal,
		Lord,
		LordMarshal,
		LordOfTheManor,
		Marquis,
		Navigator,
		NobleCitizen,
		Patron,
		Pilgrim,
		Pioneer,
		Prince,
		MasterOfHats,
		RoyalAncestor,
		RoyalArchivist,
		RoyalArtisan,
		RoyalCartographer,
		RoyalCurator,
		RoyalKnightMarshal,
		RoyalLordMarshal,
		RoyalNavigator,
		RoyalPatron,
		RoyalTinkerer,
		Sir,
		Tinkerer,
		Viscount,
		KnightOfNewBritannia,
		RoyalFounder,
		Sovereign,
		Regent,
		Chancellor,
		CourtierOfNewBritannia,
		Taskmaster,
		RoyalHistorian,
		RoyalWarrantHolder,
		RoyalCrier,
		BaronFounder,
		EminenceGrise,
		Outlander,
		Hospitaller,
		PestController,
		PestControllerExpert,
		PestControllerMaster,
		PestControllerRoyal,
		ChaoticOfNewBritannia,
		InterfectoremRegis,
		Scribe,
		RoyalScrivener,
		TrophyRoomDecorator,
		TrailerContest2017,
		VideoWalkthroughContest2017,
		SirFounder,
		KnightFounder,
		RoyalHerald,
		Astronomer,
		CommunityAmbassador,
		FilmStar
	}

	/// <summary>
	/// Location bits and storage-kind bits are combined separately. All is 0x01 | 0x02 | 0x04 |
	/// 0x08, which is 0x0F.
	/// </summary>
	[Flags]
	public enum ClearBankStorageFlags
	{
		None = 0,
		CurrentLocation = 0x01,
		OtherLocations = 0x02,
		PlotStorage = 0x04,
		NonPlotStorage = 0x08,
		AnyLocation = CurrentLocation | OtherLocations,
		PlotAndNonPlotStorage = PlotStorage | NonPlotStorage,
		All = AnyLocation | PlotAndNonPlotStorage,
	}

	public enum EmoteTeachability : int
	{
		NotTeachable,
		Teachable,
		Reteachable
	}

	public enum EquipmentSlot : int
	{
		/// <summary>
		/// DefaultSlot is -1, outside the 0 to 28 range of real slots.
		/// </summary>
		DefaultSlot = -1,
		Head = 0,
		Torso = 1,
		Legs = 2,
		Feet = 3,
		Hands = 4,
		RightHand = 5,
		LeftHand = 6,
		LeftRing = 7,
		Instrument = 8,
		Cloak = 9,
		Hidden = 10,
		Necklace = 11,
		Belt = 12,
		ForestryTool = 13,
		MiningTool = 14,
		SkinningTool = 15,
		ForagingTool = 16,
		AgricultureTool = 17,
		FishingTool = 18,
		BlacksmithingTool = 19,
		CarpentryTool = 20,
		CookingTool = 21,
		TailoringTool = 22,
		SmeltingTool = 23,
		MillingTool = 24,
		TanningTool = 25,
		TextilesTool = 26,
		ButcheryTool = 27,
		AlchemyTool = 28,
		/// <summary>
		/// EquipmentSlotCount is 29, one past the last real slot, so it can serve as the length of
		/// an array indexed by slot.
		/// </summary>
		EquipmentSlotCount = 29
	}

	public enum ExternalPartner : int
	{
		None,
		Travian,
		BlackSun
	}

	public enum GuildInteractionType : int
	{
		None,
		SetPermissions,
		KickFromGuild,
		InviteToGuild,
		CancelInvite,
		AcceptedInvite,
		DeclinedInvite,
		LeaveGuild,
		CreateGuild
	}

	/// <summary>
	/// Backed by byte. Each permission is one bit from 0x01 to 0x20.
	/// </summary>
	[Flags]
	public enum GuildUserPermissions : byte
	{
		None = 0,
		Invite = 0x01,
		KickMember = 0x02,
		KickOfficer = 0x04,
		SetPermissions = 0x08,
		SetDescription = 0x10,
		InitiateWar = 0x20,
		/// <summary>
		/// Officer is 0x01 | 0x02 | 0x10, which is 0x13. It lacks KickOfficer, SetPermissions and
		/// InitiateWar.
		/// </summary>
		Officer = Invite | KickMember | SetDescription,
		/// <summary>
		/// Leader combines all six bits, which is 0x3F.
		/// </summary>
		Leader = Invite | KickMember | KickOfficer | SetPermissions | SetDescription | InitiateWar
	}

	public enum GuildWarEndReason : int
	{
		None,
		ForfeitedByGuildA,
		ForfeitedByGuildB,
		Expired
	}
}
