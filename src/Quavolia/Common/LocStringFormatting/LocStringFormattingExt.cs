using System;
using System.Collections.Generic;
using System.Globalization;

namespace Quavolia.Common.LocStringFormatting
{
    /// <summary>
    /// Writes numbers and time spans for display, in the culture of the game language.
    /// </summary>
    public static class LocStringFormattingExt
    {
        private static readonly LocString kDaysFormat = new LocString(new LocId("5e0b7c21"), "{0} {?0/day/days/}", "time span part, {0} = number of days");
        private static readonly LocString kHoursFormat = new LocString(new LocId("a3d84f16"), "{0} {?0/hour/hours/}", "time span part, {0} = number of hours");
        private static readonly LocString kMinutesFormat = new LocString(new LocId("c97f2e58"), "{0} {?0/minute/minutes/}", "time span part, {0} = number of minutes");
        private static readonly LocString kSecondsFormat = new LocString(new LocId("1b46d0ea"), "{0} {?0/second/seconds/}", "time span part, {0} = number of seconds");

        /// <summary>
        /// Float keeps at most one decimal digit and cuts toward zero, as
        /// TooltipHelper.RangedTextResult counts tenths for its plural, so the shown number and its
        /// plural form agree: 1.09 gives "1", -2.57 gives "-2.5". A number shown as zero has no
        /// sign.
        /// </summary>
        public static NotLocalizedString ToFormattedString(this float value, NumberFormatting formatting, NumberSignOption numberSignOption)
        {
            CultureInfo culture = LanguageManager.Instance.CultureForLocalizedText;

            double shown;
            string digits;
            switch (formatting)
            {
                case NumberFormatting.Float:
                    shown = Math.Truncate((double)(float)(value * 10f)) / 10.0;
                    digits = Math.Abs(shown).ToString("0.#", culture);
                    break;
                default:
                    throw new ArgumentOutOfRangeException("formatting", formatting, "Unknown NumberFormatting");
            }

            if (shown < 0 && numberSignOption != NumberSignOption.Hide)
                return new NotLocalizedString(culture.NumberFormat.NegativeSign + digits);
            if (shown > 0 && numberSignOption == NumberSignOption.IncludeAlways)
                return new NotLocalizedString(culture.NumberFormat.PositiveSign + digits);
            return new NotLocalizedString(digits);
        }

        /// <summary>
        /// Full writes each non-zero part from days down to whole seconds, for example "1 hour 30
        /// minutes"; a span under a second gives "0 seconds".
        /// </summary>
        public static ILocString ToFormattedString(this TimeSpan value, TimeSpanFormatting formatting)
        {
            switch (formatting)
            {
                case TimeSpanFormatting.Full:
                    List<string> parts = new List<string>();
                    if (value.Days != 0)
                        parts.Add(FormattedLocString.Format(kDaysFormat, value.Days));
                    if (value.Hours != 0)
                        parts.Add(FormattedLocString.Format(kHoursFormat, value.Hours));
                    if (value.Minutes != 0)
                        parts.Add(FormattedLocString.Format(kMinutesFormat, value.Minutes));
                    if (value.Seconds != 0 || parts.Count == 0)
                        parts.Add(FormattedLocString.Format(kSecondsFormat, value.Seconds));
                    return new NotLocalizedString(string.Join(" ", parts.ToArray()));
                default:
                    throw new ArgumentOutOfRangeException("formatting", formatting, "Unknown TimeSpanFormatting");
            }
        }
    }
}
