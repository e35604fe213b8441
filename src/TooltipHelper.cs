/*
 * Builds NGUI-markup tooltip text for stat values and ranges. Numbers are formatted and can be
 * colored green, gray or red based on their sign and on whether positive is good. They are then
 * placed into localized templates such as "Lose {0} {1}" or "{0} {1} every {2} for {3}".
 * GetRangeText or GetRangeTextColored produce the number text for the stat templates, and the
 * over-time variants add rate and duration text from GetDurationTooltipText. The markup wrappers
 * render their input into a plain string and keep gender data when the input carries it; the only
 * shared state is a cache of begin-color tags.
 */
using System;
using System.Collections.Generic;
using Quavolia.Common.LocStringFormatting;
using UnityEngine;

public static class TooltipHelper {
	/// <summary>
	/// Range template filled by GetRangeText and GetRangeTextColored with already formatted min and
	/// max text.
	/// </summary>
	public static readonly LocString kRangeFormat2Params = new LocString(new LocId("61c595bf"), "{0} - {1}", "number range, {0} = min value, {1} = max value");

	/// <summary>
	/// The number slot gets a RangedTextResult, not a plain string, so the value's Plural goes
	/// along with its text.
	/// </summary>
	private static LocString kStatValueSingleFormat2Params = new LocString(new LocId("d241335b"), "{0} {1}", "{0} = number, {1} = stat name, example: 10 Strength");

	/// <summary>
	/// Cache for BeginTextColor(TextColor), keyed by the enum value cast to int. It is filled on
	/// first use and nothing here removes entries.
	/// </summary>
	private static readonly Dictionary<int, ILocString> m_beginTextColorTagsForTextColorEnum = new Dictionary<int, ILocString>();

    private static readonly ILocString kEndTextColor = new NotLocalizedString("[-]");

	private static readonly ILocString kEndUrl = new NotLocalizedString("[/url]");

	/// <summary>
	/// Pairs formatted number text with a plural category. Text can only be read back through
	/// ToString. Plural is either set directly or derived by FloatPluralValue.
	/// </summary>
	public struct RangedTextResult : IPlural {
		public string Text { private get; set; }

		public int Plural { get; set; }

		public float FloatPluralValue {
			set {
				// Truncates toward zero after scaling by ten. So 0.05 and -0.05 give 0, and 1.0
				// and 1.05 give 1. -2.5 floors to -3, 2.3 ceils to 3, and a fraction such as 0.5
				// gives 2.
				int roundedTen = (int)(value * 10f);
				if (roundedTen == 0)
					Plural = 0;
				else if (roundedTen == 10)
					Plural = 1;
				else if (value < 0f)
					Plural = Mathf.FloorToInt(value);
				else if (value > 1f)
					Plural = Mathf.CeilToInt(value);
				else
					Plural = 2;
			}
		}

		public override string ToString() {
			return Text;
		}
	}

	public enum ColorOption {
		Good = 0,
		Neutral = 1,
		Bad = 2,
	}

	/// <summary>
	/// Sets MinValue equal to MaxValue so the range code takes its single-number path.
	/// </summary>
	public static ILocString GetStatTooltipText(float statValue, ILocString statName, NumberFormatting formatting, NumberSignOption numberSignOption) {
		return GetStatTooltipText(statName, new RangeTextParameters {
			MinValue = statValue,
			MaxValue = statValue,
			Formatting = formatting,
			NumberSignOption = numberSignOption,
		});
	}

	public static ILocString GetStatTooltipTextColored(float statValue, ILocString statName, NumberFormatting formatting, NumberSignOption numberSignOption, bool positiveValuesAreGood) {
		return GetStatTooltipTextColored(statName, new RangeTextParameters {
			MinValue = statValue,
			MaxValue = statValue,
			Formatting = formatting,
			NumberSignOption = numberSignOption,
			PositiveValuesAreGood = positiveValuesAreGood,
		});
	}

	/// <summary>
	/// Each end of the number text gets its own color. The whole "number stat" phrase is then
	/// wrapped once more in the color that MaxValue alone decides.
	/// </summary>
	public static ILocString GetStatTooltipTextColored(ILocString statName, RangeTextParameters rangeParameters) {
		RangedTextResult rangeText = GetRangeTextColored(rangeParameters);
		
		ILocString result = FormattedLocString.Format(kStatValueSingleFormat2Params, rangeText, statName);

		return ApplyTextColor(result, GetColorOption(rangeParameters.MaxValue, rangeParameters.PositiveValuesAreGood));
	}

	public static ILocString GetStatTooltipText(ILocString statName, RangeTextParameters rangeParameters) {
		RangedTextResult rangeText = GetRangeText(rangeParameters);
		ILocString result = FormattedLocString.Format(kStatValueSingleFormat2Params, rangeText, statName);

		return result;
	}
	
	/// <summary>
	/// The template is built again on every call. Coloring works as in GetStatTooltipTextColored.
	/// </summary>
	public static ILocString GetRecoverStatTooltipText(ILocString statName, RangeTextParameters rangeParameters) {
		LocString kRecoverStatValueSingleFormat2Params = new LocString(new LocId("de6c6edc"), "Recover {0} {1}", "{0} = number, {1} = stat name, example: Recover 5 Health");

		RangedTextResult rangeText = GetRangeTextColored(rangeParameters);

		ILocString result = FormattedLocString.Format(kRecoverStatValueSingleFormat2Params, rangeText, statName);

		return ApplyTextColor(result, GetColorOption(rangeParameters.MaxValue, rangeParameters.PositiveValuesAreGood));
	}

	public static ILocString GetLoseStatTooltipText(ILocString statName, RangeTextParameters rangeParameters) {
		LocString kLoseStatValueSingleFormat2Params = new LocString(new LocId("7971e9a8"), "Lose {0} {1}", "{0} = number, {1} = stat name, example: Lose 12 Focus");

		RangedTextResult rangeText = GetRangeTextColored(rangeParameters);

		ILocString result = FormattedLocString.Format(kLoseStatValueSingleFormat2Params, rangeText, statName);

		return ApplyTextColor(result, GetColorOption(rangeParameters.MaxValue, rangeParameters.PositiveValuesAreGood));
	}

	/// <summary>
	/// Plural always follows MaxValue, even when a range is shown.
	/// </summary>
	public static RangedTextResult GetRangeText(RangeTextParameters rangeParameters) {
		if (rangeParameters.MinValue == rangeParameters.MaxValue) {
			return new RangedTextResult {
				FloatPluralValue = rangeParameters.MaxValue,
				Text = rangeParameters.MaxValue.ToFormattedString(rangeParameters.Formatting, rangeParameters.NumberSignOption),
			};
		} else {
			// Zero counts as positive here, so 0 to 5 is the same sign and -1 to 0 is not.
			bool sameNumberSigns = SameNumberSign(rangeParameters.MinValue, rangeParameters.MaxValue);

			// The min end uses the caller's sign option. The max end hides its sign when both ends
			// share one and always shows it otherwise, so -2 to 3 renders the 3 with an explicit
			// sign.
			return new RangedTextResult {
				FloatPluralValue = rangeParameters.MaxValue,
				Text = FormattedLocString.Format(
					kRangeFormat2Params,
					rangeParameters.MinValue.ToFormattedString(rangeParameters.Formatting, rangeParameters.NumberSignOption),
					rangeParameters.MaxValue.ToFormattedString(rangeParameters.Formatting, sameNumberSigns ? NumberSignOption.Hide : NumberSignOption.IncludeAlways)),
			};
		}
	}

	/// <summary>
	/// Same layout as GetRangeText, but each number is wrapped in a color from its own sign. For
	/// example, -2 to 3 with positive good gives a red min and a green max.
	/// </summary>
	public static RangedTextResult GetRangeTextColored(RangeTextParameters rangeParameters) {
		if (rangeParameters.MinValue == rangeParameters.MaxValue) {
			ILocString result = rangeParameters.MaxValue.ToFormattedString(rangeParameters.Formatting, rangeParameters.NumberSignOption);
			result = ApplyTextColor(result, GetColorOption(rangeParameters.MaxValue, rangeParameters.PositiveValuesAreGood));
			
			return new RangedTextResult {
				FloatPluralValue = rangeParameters.MaxValue,
				Text = result.ToString(),
			};
		} else {
			bool sameNumberSigns = SameNumberSign(rangeParameters.MinValue, rangeParameters.MaxValue);

			ILocString min = rangeParameters.MinValue.ToFormattedString(rangeParameters.Formatting, rangeParameters.NumberSignOption);
			min = ApplyTextColor(min, GetColorOption(rangeParameters.MinValue, rangeParameters.PositiveValuesAreGood));

			ILocString max = rangeParameters.MaxValue.ToFormattedString(rangeParameters.Formatting, sameNumberSigns ? NumberSignOption.Hide : NumberSignOption.IncludeAlways);
			max = ApplyTextColor(max, GetColorOption(rangeParameters.MaxValue, rangeParameters.PositiveValuesAreGood));

			return new RangedTextResult{
				FloatPluralValue = rangeParameters.MaxValue,
				Text = FormattedLocString.Format(
					kRangeFormat2Params, 
					min, 
					max),
			};
		}
	}

	/// <summary>
	/// True when both values are non-negative or both are negative; zero sits with the positives.
	/// </summary>
	private static bool SameNumberSign(float lhs, float rhs) {
		return (lhs >= 0 && rhs >= 0) || (lhs < 0 && rhs < 0);
	}

	/// <summary>
	/// Tick length is used directly as the time between ticks, signed only when negative.
	/// </summary>
	public static RangeTextParameters GetRateRange(float minTickLength, float maxTickLength) {
		return new RangeTextParameters {
			MinValue = minTickLength,
			MaxValue = maxTickLength,
			Formatting = NumberFormatting.Float,
			NumberSignOption = NumberSignOption.IncludeIfNegative,
		};
	}

	/// <summary>
	/// Total time is tick length times tick count at each end. For example, 1.5 s × 4 and 2 s × 5
	/// give a range of 6 to 10.
	/// </summary>
	public static RangeTextParameters GetDurationRange(float minTickLength, float maxTickLength, int minTickCount, int maxTickCount) {
		return new RangeTextParameters {
			MinValue = minTickLength * minTickCount,
			MaxValue = maxTickLength * maxTickCount,
			Formatting = NumberFormatting.Float,
			NumberSignOption = NumberSignOption.IncludeIfNegative,
		};
	}

	public static ILocString GetStatEffectOverTimeTooltipText(ILocString statName, RangeTextParameters effectValueRange, float minTickLength, float maxTickLength, int minTickCount, int maxTickCount) {
		RangeTextParameters rateRange = GetRateRange(minTickLength, maxTickLength);
		RangeTextParameters durationRange = GetDurationRange(minTickLength, maxTickLength, minTickCount, maxTickCount);

		// True only if some end of the effect has the favoured sign. With positive good, a range
		// of 0 to 0 gives false; with negative good, -5 gives true.
		bool positiveValuesAreGood = effectValueRange.PositiveValuesAreGood ?
			effectValueRange.MinValue > 0f || effectValueRange.MaxValue > 0f :
			effectValueRange.MinValue < 0f || effectValueRange.MaxValue < 0f;

		rateRange.PositiveValuesAreGood = positiveValuesAreGood;
		durationRange.PositiveValuesAreGood = positiveValuesAreGood;

		return GetStatEffectOverTimeTooltipText(statName, effectValueRange, rateRange, durationRange);
	}

	public static ILocString GetStatEffectOverTimeTooltipText(ILocString statName, RangeTextParameters effectValueRange, RangeTextParameters rateRange, RangeTextParameters durationRange) {
		// If there are no ticks or no tick length, this falls back to the plain colored stat text
		// and leaves out the "every … for …" clause.
		if (durationRange.MaxValue <= 0f || rateRange.MaxValue <= 0f) {
			return GetStatTooltipTextColored(statName, effectValueRange);
		}

		RangedTextResult effectValueResult = GetRangeTextColored(effectValueRange);
		ILocString rateText = GetDurationTooltipText(rateRange);
		ILocString durationText = GetDurationTooltipText(durationRange);
		// Arguments fill the template in order: colored amount, stat name, rate, total duration.
		return FormattedLocString.Format(
			new LocString(new LocId("430f6eff"), "{0} {1} every {2} for {3}", 
			"tooltip, {0} = number, {1} = effect name, {2} = duration, {3} = duration"),
			effectValueResult, statName, rateText, durationText);
	}

	/// <summary>
	/// Same flow as the plain over-time variant, with "Recover" templates in both the over-time and
	/// fallback paths.
	/// </summary>
	public static ILocString GetRecoverStatEffectOverTimeTooltipText(ILocString statName, RangeTextParameters effectValueRange, float minTickLength, float maxTickLength, int minTickCount, int maxTickCount) {
		RangeTextParameters rateRange = GetRateRange(minTickLength, maxTickLength);
		RangeTextParameters durationRange = GetDurationRange(minTickLength, maxTickLength, minTickCount, maxTickCount);

		bool positiveValuesAreGood = effectValueRange.PositiveValuesAreGood ?
			effectValueRange.MinValue > 0f || effectValueRange.MaxValue > 0f :
			effectValueRange.MinValue < 0f || effectValueRange.MaxValue < 0f;

		rateRange.PositiveValuesAreGood = positiveValuesAreGood;
		durationRange.PositiveValuesAreGood = positiveValuesAreGood;

		return GetRecoverStatEffectOverTimeTooltipText(statName, effectValueRange, rateRange, durationRange);
	}

	public static ILocString GetRecoverStatEffectOverTimeTooltipText(ILocString statName, RangeTextParameters effectValueRange, RangeTextParameters rateRange, RangeTextParameters durationRange) {
		// A zero or negative duration or rate falls back to "Recover {0} {1}" with no timing.
		if (durationRange.MaxValue <= 0f || rateRange.MaxValue <= 0f) {
			return GetRecoverStatTooltipText(statName, effectValueRange);
		}

		RangedTextResult effectValueResult = GetRangeTextColored(effectValueRange);
		ILocString rateText = GetDurationTooltipText(rateRange);
		ILocString durationText = GetDurationTooltipText(durationRange);
		return FormattedLocString.Format(
			new LocString(new LocId("665f0a2a"), "Recover {0} {1} every {2} for {3}",
			"tooltip, {0} = number, {1} = effect name, {2} = duration, {3} = duration"),
			effectValueResult, statName, rateText, durationText);
	}

	/// <summary>
	/// Same flow again, with "Lose" templates in both paths.
	/// </summary>
	public static ILocString GetLoseStatEffectOverTimeTooltipText(ILocString statName, RangeTextParameters effectValueRange, float minTickLength, float maxTickLength, int minTickCount, int maxTickCount) {
		RangeTextParameters rateRange = GetRateRange(minTickLength, maxTickLength);
		RangeTextParameters durationRange = GetDurationRange(minTickLength, maxTickLength, minTickCount, maxTickCount);

		bool positiveValuesAreGood = effectValueRange.PositiveValuesAreGood ?
			effectValueRange.MinValue > 0f || effectValueRange.MaxValue > 0f :
			effectValueRange.MinValue < 0f || effectValueRange.MaxValue < 0f;

		rateRange.PositiveValuesAreGood = positiveValuesAreGood;
		durationRange.PositiveValuesAreGood = positiveValuesAreGood;

		return GetLoseStatEffectOverTimeTooltipText(statName, effectValueRange, rateRange, durationRange);
	}

	public static ILocString GetLoseStatEffectOverTimeTooltipText(ILocString statName, RangeTextParameters effectValueRange, RangeTextParameters rateRange, RangeTextParameters durationRange) {
		// A zero or negative duration or rate falls back to "Lose {0} {1}" with no timing.
		if (durationRange.MaxValue <= 0f || rateRange.MaxValue <= 0f) {
			return GetLoseStatTooltipText(statName, effectValueRange);
		}

		RangedTextResult effectValueResult = GetRangeTextColored(effectValueRange);
		ILocString rateText = GetDurationTooltipText(rateRange);
		ILocString durationText = GetDurationTooltipText(durationRange);
		return FormattedLocString.Format(
			new LocString(new LocId("dca4d13d"), "Lose {0} {1} every {2} for {3}",
			"tooltip, {0} = number, {1} = effect name, {2} = duration, {3} = duration"),
			effectValueResult, statName, rateText, durationText);
	}

	/// <summary>
	/// Same as the over-time variants, but uses only total duration and no rate.
	/// </summary>
	public static ILocString GetStatWithDurationTooltipText(ILocString statName, RangeTextParameters effectValueRange, float minTickLength, float maxTickLength, int minTickCount, int maxTickCount) {
		RangeTextParameters durationRange = GetDurationRange(minTickLength, maxTickLength, minTickCount, maxTickCount);

		bool positiveValuesAreGood = effectValueRange.PositiveValuesAreGood ?
			effectValueRange.MinValue > 0f || effectValueRange.MaxValue > 0f :
			effectValueRange.MinValue < 0f || effectValueRange.MaxValue < 0f;

		durationRange.PositiveValuesAreGood = positiveValuesAreGood;

		return GetStatWithDurationTooltipText(statName, effectValueRange, durationRange);
	}

	public static ILocString GetStatWithDurationTooltipText(ILocString statName, RangeTextParameters effectValueRange, RangeTextParameters durationRange) {
		// A zero or negative total duration drops the "for" clause.
		if (durationRange.MaxValue <= 0f) {
			return GetStatTooltipTextColored(statName, effectValueRange);
		}

		bool positiveValuesAreGood = effectValueRange.PositiveValuesAreGood ?
			effectValueRange.MinValue > 0f || effectValueRange.MaxValue > 0f :
			effectValueRange.MinValue < 0f || effectValueRange.MaxValue < 0f;

		RangedTextResult effectValueResult = GetRangeTextColored(effectValueRange);
		ILocString durationText = GetDurationTooltipText(durationRange);

		ILocString result = FormattedLocString.Format(
			new LocString(new LocId("9bf1dc95"), "{0} {1} for {2}",
			"tooltip, {0} = number, {1} = effect name, {2} = duration"),
			effectValueResult, statName, durationText);

		// The outer color is only ever Good or Bad, never Neutral. For example, an effect of 0 to
		// 0 with positive good ends up Bad.
		return ApplyTextColor(result, positiveValuesAreGood ? ColorOption.Good : ColorOption.Bad);
	}

	/// <summary>
	/// Values are read as seconds. A single value of 60 or more becomes a full TimeSpan string, so
	/// 90 goes through TimeSpan formatting. Anything else, including a range such as 30 to 90, uses
	/// the seconds template with the plural taken from MaxValue.
	/// </summary>
	public static ILocString GetDurationTooltipText(RangeTextParameters durationRangeSeconds) {
		if (durationRangeSeconds.MinValue == durationRangeSeconds.MaxValue
				&& durationRangeSeconds.MaxValue >= 60f) {
			return TimeSpan.FromSeconds(durationRangeSeconds.MaxValue).ToFormattedString(TimeSpanFormatting.Full);
		} else {
			return FormattedLocString.Format(
				new LocString(new LocId("36192e57"), "{0} {?0/second/seconds/}", 
				"duration tooltip: {0}=number; Ex 3 seconds"), 
				GetRangeText(durationRangeSeconds));
		}
	}

    /// <summary>
    /// Maps Good, Neutral and Bad to green, gray and red.
    /// </summary>
    public static string GetTextColorEncoded(ColorOption colorOption) {
		switch (colorOption) {
        case ColorOption.Good:
			return TextColor.Green.GetColorEncoded();
		case ColorOption.Neutral:
			return TextColor.Gray.GetColorEncoded();
		case ColorOption.Bad:
			return TextColor.Red.GetColorEncoded();
		// Any value outside the enum is logged as an error and shown gray.
		default:
			PortDebug.LogErrorFormat("Unrecognized StatTooltipColorOption: {0}", colorOption);
			return TextColor.Gray.GetColorEncoded();
		}
    }

	/// <summary>
	/// Zero is always Neutral. Otherwise the sign is compared with the preference, so -3 with
	/// positive not good is Good.
	/// </summary>
	public static ColorOption GetColorOption(float value, bool positiveValuesAreGood) {
		if (value == 0f)
			return ColorOption.Neutral;
		else if (value > 0f)
			return positiveValuesAreGood ? ColorOption.Good : ColorOption.Bad;
		else
			return positiveValuesAreGood ? ColorOption.Bad : ColorOption.Good;
	}

	/// <summary>
	/// Wraps raw text in a plain string, colors it, and returns the rendered markup.
	/// </summary>
	public static string ApplyTextColorUnlocalized(string text, Color color) {
		ILocString colored = ApplyTextColor(new NotLocalizedString(text), NGUIText.EncodeColor(color));
		return colored.ToString();
	}

	public static ILocString ApplyTextColor(ILocString text, TextColor textColor) {
		return ApplyTextColor(text, textColor.GetColorEncoded());
	}

	public static ILocString ApplyTextColor(ILocString text, ColorOption colorOption) {
		return ApplyTextColor(text, GetTextColorEncoded(colorOption));
	}

	public static ILocString ApplyTextColor(ILocString text, Color color) {
		return ApplyTextColor(text, NGUIText.EncodeColor(color));
	}

	/// <summary>
	/// Every overload ends here. The input is rendered to a string now and wrapped in
	/// [c][color]…[-][/c]. A gendered input gets a NameWithGenderString that keeps its gender and
	/// debug text; other input becomes a NotLocalizedString.
	/// </summary>
	public static ILocString ApplyTextColor(ILocString text, string encodedColor) {
		string colored = string.Format("[c][{0}]{1}[-][/c]", encodedColor, text);

		return text is IGender ?
			new NameWithGenderString(colored, text as IGender, text.DebugText) as ILocString :
			new NotLocalizedString(colored);
	}

	public static ILocString BeginTextColor(ColorOption colorOption) {
		return BeginTextColor(GetTextColorEncoded(colorOption));
	}

	/// <summary>
	/// Only this overload uses the cache. The first call for a color builds the tag, and later
	/// calls return that same instance.
	/// </summary>
	public static ILocString BeginTextColor(TextColor textColor) {
		int key = (int)textColor;

		ILocString cached;
		if (!m_beginTextColorTagsForTextColorEnum.TryGetValue(key, out cached)) {
			cached = BeginTextColor(textColor.GetColorEncoded());
			m_beginTextColorTagsForTextColorEnum.Add(key, cached);
		}

		return cached;
	}

	public static ILocString BeginTextColor(Color color) {
		return BeginTextColor(NGUIText.EncodeColor(color));
    }

	/// <summary>
	/// Emits just the opening color tag, without the [c] wrapper that ApplyTextColor adds. Close it
	/// with EndTextColor.
	/// </summary>
	public static ILocString BeginTextColor(string encodedColor) {
		return new NotLocalizedString(string.Format("[{0}]", encodedColor));
	}

	/// <summary>
	/// Returns one shared "[-]" instance on every call.
	/// </summary>
	public static ILocString EndTextColor() {
		return kEndTextColor;
	}

	/// <summary>
	/// Adds the [c] wrapper without any color, keeping gender data as the other wrappers do.
	/// </summary>
	public static ILocString IgnoreLabelColor(ILocString text) {
		string ignored = string.Format("[c]{0}[/c]", text);

		return text is IGender ?
			new NameWithGenderString(ignored, text as IGender, text.DebugText) as ILocString :
			new NotLocalizedString(ignored);
	}

	public static ILocString ApplyBold(ILocString text) {
		string result = string.Format("[b]{0}[/b]", text);

		return text is IGender ?
			new NameWithGenderString(result, text as IGender, text.DebugText) as ILocString :
			new NotLocalizedString(result);
	}

	public static ILocString ApplyItalics(ILocString text) {
		string result = string.Format("[i]{0}[/i]", text);

		return text is IGender ?
			new NameWithGenderString(result, text as IGender, text.DebugText) as ILocString :
			new NotLocalizedString(result);
    }

	public static ILocString ApplyUnderline(ILocString text) {
		string result = string.Format("[u]{0}[/u]", text);

		return text is IGender ?
			new NameWithGenderString(result, text as IGender, text.DebugText) as ILocString :
			new NotLocalizedString(result);
	}

	/// <summary>
	/// Produces the same underline markup as ApplyUnderline.
	/// </summary>
	public static ILocString ApplyBookTitleFormat(ILocString bookTitle) {
		string result = string.Format("[u]{0}[/u]", bookTitle);

		return bookTitle is IGender ?
			new NameWithGenderString(result, bookTitle as IGender, bookTitle.DebugText) as ILocString :
			new NotLocalizedString(result);
	}

	public static ILocString BeginUrl(string url) {
		return new NotLocalizedString(string.Format("[url={0}]", url));
	}

	public static ILocString EndUrl() {
		return kEndUrl;
	}

	public static ILocString ApplyUrl(ILocString text, string url) {
		string result = string.Format("[url={0}]{1}[/url]", url, text);

		return text is IGender ?
			new NameWithGenderString(result, text as IGender, text.DebugText) as ILocString :
			new NotLocalizedString(result);
	}
	
	/// <summary>
	/// Wraps the url-tagged text in an underline. Gender is taken from the original text, not the
	/// inner result.
	/// </summary>
	public static ILocString ApplyUrlFormat(ILocString text, string url) {
		string result = string.Format("[u]{0}[/u]", ApplyUrl(text, url));

		return text is IGender ?
			new NameWithGenderString(result, text as IGender, text.DebugText) as ILocString :
			new NotLocalizedString(result);
	}

	/// <summary>
	/// Null input is treated as empty.
	/// </summary>
	public static string ApplyIndent(string text, int indent) {
		if (text == null) {
            text = string.Empty;
        }
		
		// Zero or negative indent returns the text unchanged.
		if (indent < 1) {
			return text;
		}

        string paddingStr = new string(' ', indent);
        text = text.Insert(0, paddingStr);
        // Indents every line after a newline as well as the first. For example, "a\nb" with indent
        // 2 becomes "  a\n  b".
        text = text.Replace("\n", "\n" + paddingStr);

        return text;
	}

    /// <summary>
    /// Indents the localized text. The result is a NotLocalizedString, so any gender data on the
    /// input is dropped.
    /// </summary>
    public static ILocString ApplyIndent(ILocString text, int indent) {
        return new NotLocalizedString(ApplyIndent(text.GetLocalizedText(), indent));
	}
}
