namespace Quavolia.Common.LocStringFormatting
{
    /// <summary>
    /// A value or a range of values to show in a tooltip, with how to write and colour them.
    /// </summary>
    public struct RangeTextParameters
    {
        public float MinValue;
        public float MaxValue;
        public NumberFormatting Formatting;
        public NumberSignOption NumberSignOption;

        /// <summary>
        /// True when a positive value is good for the player (shown green), false when it is bad.
        /// </summary>
        public bool PositiveValuesAreGood;
    }
}
