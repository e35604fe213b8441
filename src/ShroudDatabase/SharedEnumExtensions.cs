/*
 * Bit-flag tests for the plot user and scene storage permission enums.
 */
#region Usings


#endregion

namespace ShroudDatabase
{
    public static class SharedEnumExtensions
    {
        #region Plot User Permissions

        /// <summary>
        /// True only when every bit of Flag is set in Value; a zero Flag always gives true.
        /// </summary>
        public static bool HasBitFlag(this PlotUserPermissions Value, PlotUserPermissions Flag)
        {
            return (Value & Flag) == Flag;
        }

        #endregion

        #region Scene Storage Access Permissions

        public static bool HasBitFlag(this SceneStorageAccessPermissions Value, SceneStorageAccessPermissions Flag)
        {
            return (Value & Flag) == Flag;
        }

        #endregion
    }
}
