namespace Quavolia.Common.LocStringFormatting
{
    /// <summary>
    /// How a number is written by ToFormattedString.
    /// </summary>
    public enum NumberFormatting
    {
        /// <summary>
        /// At most one decimal digit, cut toward zero: 2.57 gives "2.5", 3 gives "3".
        /// </summary>
        Float
    }

    /// <summary>
    /// Which sign ToFormattedString writes before a number. Zero never gets a sign.
    /// </summary>
    public enum NumberSignOption
    {
        /// <summary>
        /// No sign at all: -5 gives "5".
        /// </summary>
        Hide,
        /// <summary>
        /// Always a sign: "+5", "-5".
        /// </summary>
        IncludeAlways,
        /// <summary>
        /// Only the minus sign: "5", "-5".
        /// </summary>
        IncludeIfNegative
    }

    /// <summary>
    /// How a time span is written by ToFormattedString.
    /// </summary>
    public enum TimeSpanFormatting
    {
        /// <summary>
        /// Every non-zero part in words: "1 hour 30 minutes".
        /// </summary>
        Full
    }
}
