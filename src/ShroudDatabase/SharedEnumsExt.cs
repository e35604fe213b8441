/*
 * Role and title checks over shared enums. Guild roles come from permission bits through two fixed
 * masks, party leadership from one flag, and founder status from a fixed list of titles.
 */
namespace ShroudDatabase
{
    public static class SharedEnumsExt
    {
        /// <summary>
        /// Unlike HasBitFlag, these masks are tested for any overlap: a value counts as soon as it
        /// shares one bit with the mask.
        /// </summary>
        const GuildUserPermissions kOfficerOrLeaderMask = (GuildUserPermissions)63;
        const GuildUserPermissions kLeaderMask = (GuildUserPermissions)44;

        public static bool IsOfficer(this GuildUserPermissions Permissions)
        {
            // Officer means an officer-or-leader bit with no leader bit, so IsOfficer is false for
            // every value that IsLeader accepts.
            return !Permissions.IsLeader() && Permissions.IsOfficerOrLeader();
        }

        public static bool IsOfficerOrLeader(this GuildUserPermissions Permissions)
        {
            return (Permissions & kOfficerOrLeaderMask) != 0;
        }

        public static bool IsLeader(this GuildUserPermissions Permissions)
        {
            return (Permissions & kLeaderMask) != 0;
        }

        public static bool IsLeader(this PartyMemberPermissions Permissions)
        {
            // Any value that contains the Leader flag counts, whatever other flags it carries.
            return (Permissions & PartyMemberPermissions.Leader) != 0;
        }

        public static bool IsFounder(this CharacterTitle Title)
        {
            // Only the titles listed here count. Any title not listed, new enum members included,
            // falls to default and returns false until a case is added for it.
            switch (Title)
            {
                case CharacterTitle.Count:
                case CharacterTitle.Duke:
                case CharacterTitle.Earl:
                case CharacterTitle.Explorer:
                case CharacterTitle.Founder:
                case CharacterTitle.GrandDuke:
                case CharacterTitle.HighBaron:
                case CharacterTitle.HoherEdelmann:
                case CharacterTitle.ImmortalAdventurer:
                case CharacterTitle.KnightCommander:
                case CharacterTitle.Lord:
                case CharacterTitle.LordOfTheManor:
                case CharacterTitle.NobleCitizen:
                case CharacterTitle.Pioneer:
                case CharacterTitle.RoyalAncestor:
                case CharacterTitle.RoyalArchivist:
                case CharacterTitle.RoyalArtisan:
                case CharacterTitle.RoyalCartographer:
                case CharacterTitle.RoyalCurator:
                case CharacterTitle.RoyalKnightMarshal:
                case CharacterTitle.RoyalLordMarshal:
                case CharacterTitle.RoyalNavigator:
                case CharacterTitle.RoyalPatron:
                case CharacterTitle.RoyalTinkerer:
                case CharacterTitle.RoyalFounder:
                case CharacterTitle.BaronFounder:
                case CharacterTitle.SirFounder:
                case CharacterTitle.KnightFounder:
                    return true;
                default:
                    return false;
            }
        }
    }
}
