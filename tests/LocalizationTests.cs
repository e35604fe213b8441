/*
 * Tests localized text, plural and gender formatting, serialized localized strings and tooltip
 * number text. The constructor points Player.ExecutablePath at a temporary LocTest.exe and writes
 * small XML documents under LocTest_Data/Resources/Localization/<code>. UseLanguage builds a
 * LanguageManager, loads those documents and installs it through reflection into the static
 * instance field. LocString, FormattedLocString and TooltipHelper then use that language. Dispose
 * restores the previous instance and path.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Quavolia.Common.LocStringFormatting;
using ShroudDatabase;
using UnityEngine;
using Xunit;

/// <summary>
/// Localized text, serialized localized text and tooltip texts. Each test runs
/// with its own data folder whose Resources hold small Scripts and Assets documents.
/// </summary>
[Collection("Player")]
public class LocalizationTests : IDisposable
{
    /// <summary>
    /// The private static singleton field of LanguageManager, which UseLanguage overwrites and
    /// Dispose restores.
    /// </summary>
    private static readonly FieldInfo m_instanceField = typeof(LanguageManager).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);

    private readonly string m_folder;
    private readonly string m_oldExecutablePath;
    private readonly object m_oldInstance;

    public LocalizationTests()
    {
        m_folder = Path.Combine(Path.GetTempPath(), "loctests-" + Guid.NewGuid().ToString("N"));
        // Both saved before being changed, so Dispose can put the shared static state back for the
        // next test.
        m_oldExecutablePath = Player.ExecutablePath;
        m_oldInstance = m_instanceField.GetValue(null);
        Player.ExecutablePath = Path.Combine(m_folder, "LocTest.exe");

        // The German document holds an empty translation (aa000002) and a duplicate id (aa000001);
        // the fallback test expects the first record of a duplicate to win.
        WriteDocument("de", "Scripts",
            Record("aa000001", "Hallo Welt"),
            Record("aa000002", ""),
            Record("aa000001", "Doppelt"),
            Record("aa000003", "{0} {?0/Sekunde/Sekunden/}"),
            Record("36192e57", "{0} {?0/Sekunde/Sekunden/}"));
        // Russian has three plural forms and French two; the French document also holds a
        // three-form gender text.
        WriteDocument("ru", "Scripts",
            Record("aa000003", "{0} {?0/секунда/секунды/секунд/}"),
            Record("36192e57", "{0} {?0/секунда/секунды/секунд/}"));
        WriteDocument("fr", "Scripts",
            Record("aa000003", "{0} {?0/seconde/secondes/}"),
            Record("aa000004", "{!0/Il/Elle/Ils/} {!0/est parti/est partie/sont partis/}."));
        // Kept separate from Scripts; the serialized string tests find their id in this document.
        WriteDocument("de", "Assets", Record("bb000001", "Schwert"));
    }

    public void Dispose()
    {
        m_instanceField.SetValue(null, m_oldInstance);
        Player.ExecutablePath = m_oldExecutablePath;
        Directory.Delete(m_folder, true);
    }

    private static string Record(string id, string text)
    {
        // SecurityElement.Escape escapes '<', '>', '&' and quotes, so the text cannot break the
        // XML.
        return string.Format("<record Id=\"{0}\"><Text>{1}</Text></record>", id, System.Security.SecurityElement.Escape(text));
    }

    private void WriteDocument(string languageCode, string name, params string[] records)
    {
        string folder = Path.Combine(m_folder, "LocTest_Data", "Resources", "Localization", languageCode);
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, name + ".xml"), "<loc>" + string.Join("", records) + "</loc>");
    }

    /// <summary>
    /// Makes LanguageManager.Instance a manager for the language, built as Instance builds one.
    /// </summary>
    private static void UseLanguage(Language language)
    {
        // Built the same way as the shared Instance, with no external partner, before it replaces
        // the singleton.
        LanguageManager manager = new LanguageManager(language, ExternalPartner.None);
        manager.LoadResources();
        m_instanceField.SetValue(null, manager);
    }

    private static string Format(string text, params object[] args)
    {
        // The text has no id, so it is formatted in the current language as written.
        return FormattedLocString.Format(new LocString(text), args).Text;
    }

    private static string Seconds(Language language, object count)
    {
        UseLanguage(language);
        // The English text is the fallback; in other languages the translation of aa000003 is
        // used, so Russian with 21 gives "21 секунда".
        return FormattedLocString.Format(new LocString(new LocId("aa000003"), "{0} {?0/second/seconds/}"), count).Text;
    }

    [Fact]
    public void LocStringShowsTheTranslationOfTheGameLanguage()
    {
        LocString hello = new LocString(new LocId("aa000001"), "Hello world");

        UseLanguage(Language.German);
        Assert.Equal("Hallo Welt", hello.LocalizedText);

        UseLanguage(Language.English);
        Assert.Equal("Hello world", hello.LocalizedText);

        UseLanguage(Language.German);
        UILabel label = new GameObject("label").AddComponent<UILabel>();
        // SetText is expected both to return the localized text and to set it on the label.
        Assert.Equal("Hallo Welt", label.SetText(hello));
        Assert.Equal("Hallo Welt", label.text);
        Player.Reset();
    }

    [Fact]
    public void LocStringFallsBackToItsOwnText()
    {
        UseLanguage(Language.German);
        // Not in the document, an empty translation, no id; a duplicate id keeps the first record.
        Assert.Equal("Missing", new LocString(new LocId("aa0000ff"), "Missing").LocalizedText);
        Assert.Equal("Empty", new LocString(new LocId("aa000002"), "Empty").LocalizedText);
        Assert.Equal("No id", new LocString("No id").LocalizedText);
        Assert.Equal("Hallo Welt", (string)new LocString(new LocId("aa000001"), "Hello world"));

        // Strings of other types with the same text hash alike but are not equal, nor is null.
        Assert.Equal(2, new HashSet<ILocString> { new LocString("No id"), new UserContentString("No id") }.Count);
        Assert.False(new UserContentString("No id").Equals(new LocString("No id")) || new LocString("No id").Equals(null));
        Assert.False(new LocId("aa000001").Equals(null) || new LocId("aa000001").Equals("aa000001"));

        // Italian has no document here.
        UseLanguage(Language.Italian);
        // Without an Italian document, ToString gives the string's own text.
        Assert.Equal("Hello world", new LocString(new LocId("aa000001"), "Hello world").ToString());
    }

    [Fact]
    public void FormattedLocStringPicksPluralAndGenderForms()
    {
        // French 0 takes the singular form, while English 0 takes the plural.
        Assert.Equal("0 seconde", Seconds(Language.French, 0));
        Assert.Equal("Elle est partie.", FormattedLocString.Format(new LocString(new LocId("aa000004"), "{!0/He/She/It/} left."),
            new NameWithGenderString("Anna", CharacterGender.Female, "Anna")).Text);
    }

    [Fact]
    public void PluralFormsFollowTheGameLanguage()
    {
        Assert.Equal("1 second", Seconds(Language.English, 1));
        Assert.Equal("0 seconds", Seconds(Language.English, 0));
        // Building the expected text with 1.5 + " seconds" uses the current culture's decimal
        // separator, so the check holds under any culture.
        Assert.Equal(1.5 + " seconds", Seconds(Language.English, 1.5));
        Assert.Equal("-1 second", Seconds(Language.English, -1));
        Assert.Equal("1 Sekunde", Seconds(Language.German, 1L));
        Assert.Equal("2 Sekunden", Seconds(Language.German, 2));
        Assert.Equal("1 seconde", Seconds(Language.French, 1));
        Assert.Equal(1.5f + " seconde", Seconds(Language.French, 1.5f));
        Assert.Equal("2 secondes", Seconds(Language.French, 2));

        // The Russian rule traced here gives the one-form for 1 and 21, the few-form for 2, 4, 22
        // and 1.5, and the many-form for 0, 5, 11, 12 and 111.
        string[] russian = { "1 секунда", "2 секунды", "4 секунды", "5 секунд", "11 секунд", "12 секунд", "21 секунда", "22 секунды", "0 секунд", "111 секунд", 1.5 + " секунды" };
        object[] counts = { 1, 2, 4, 5, 11, 12, 21, 22, 0, 111, 1.5 };
        for (int i = 0; i < counts.Length; i++)
            Assert.Equal(russian[i], Seconds(Language.Russian, counts[i]));

        // An IPlural argument gives its count; a number written as text is read too.
        Assert.Equal("3 секунды", Seconds(Language.Russian, new TooltipHelper.RangedTextResult { Text = "3", FloatPluralValue = 2.5f }));
        Assert.Equal("25 секунд", Seconds(Language.Russian, "25"));
    }

    [Fact]
    public void GenderFormsAndMarkupRules()
    {
        UseLanguage(Language.English);
        CharName bob = new CharName { FirstName = "Bob", LastName = "Stone", Gender = CharacterGender.Male };
        // A CharName argument prints its full name, and its Male gender picks the first form.
        Assert.Equal("Bob Stone drew his sword", Format("{0} drew {!0/his/her/its/} sword", bob));
        Assert.Equal("The golem drew its sword", Format("The golem drew {!0/his/her/its/} sword", new NameWithGenderString("golem", CharacterGender.Neuter, "")));

        // In a language without a neuter the neuter takes the male form, and plural has its own.
        UseLanguage(Language.French);
        Assert.Equal("Il", Format("{!0/Il/Elle/Ils/}", new NameWithGenderString("golem", CharacterGender.Neuter, "")));
        // Plural wins over the gender value, so the third form is picked although Gender is 0.
        Assert.Equal("Ils", Format("{!0/Il/Elle/Ils/}", new GroupGender()));

        // Nested choices, placeholders inside forms, escaped braces and text without markup.
        UseLanguage(Language.English);
        Assert.Equal("Anna has 3 swords", Format("{1} has {?0/one sword/{0} swords/}", 3, new NameWithGenderString("Anna", CharacterGender.Female, "")));
        Assert.Equal("her 2 swords", Format("{?0/{!1/his/her/} sword/{!1/his/her/} {0} swords/}", 2, new NameWithGenderString("Anna", CharacterGender.Female, "")));
        // Doubled braces print as single braces and are not read as markup.
        Assert.Equal("{?0/a/b/} 1", Format("{{?0/a/b/}} {0}", 1));
        // Called directly with the invariant culture; text with no markup comes back unchanged.
        Assert.Equal("plain 7 text / }", LocStringFormatter.GetGenderTxtFormat(System.Globalization.CultureInfo.InvariantCulture, "plain 7 text / }", new object[0]));

        // Wrong markup shows the text marked, instead of throwing.
        Assert.Equal("?{?0/a/b?", Format("{?0/a/b", 1));
        Assert.Equal("?{!0/his/her/}?", Format("{!0/his/her/}", 1));
        Assert.Equal("?{?1/a/b/}?", Format("{?1/a/b/}", 1));
    }

    /// <summary>
    /// Gender 0 with Plural set, so the plural form is used whatever the gender.
    /// </summary>
    private class GroupGender : IGender
    {
        public int Gender { get { return 0; } }
        public bool Plural { get { return true; } }
    }

    [Fact]
    public void LanguagesReadFromCodesAndNames()
    {
        Assert.Equal(Language.German, LanguageExt.GetLanguage("de"));
        Assert.Equal(Language.Russian, LanguageExt.GetLanguage("RUSSIAN"));
        Assert.Equal(Language.Test, LanguageExt.GetLanguage("Test"));
        Assert.Equal(Language.None, LanguageExt.GetLanguage("klingon"));
        Assert.Equal("Deutsch", LanguageExt.GetDisplayName(Language.German).LocalizedText);
        Assert.Equal("?None?", LanguageExt.GetDisplayName(Language.None).LocalizedText);

        // LanguageManager takes the system language by its SystemLanguage name.
        foreach (Language language in Enum.GetValues(typeof(Language)))
            if (language != Language.None && language != Language.Test)
                Assert.True(Enum.IsDefined(typeof(SystemLanguage), language.ToString()), language.ToString());
    }

    private static SerializedLocString RoundTrip(SerializedLocString source)
    {
        // Follows the serialization callbacks: OnBeforeSerialize fills the private data field,
        // that field alone is copied into a new instance, and OnAfterDeserialize rebuilds the copy
        // from it.
        FieldInfo data = typeof(SerializedLocString).GetField("data", BindingFlags.NonPublic | BindingFlags.Instance);
        ((ISerializationCallbackReceiver)source).OnBeforeSerialize();
        SerializedLocString copy = new SerializedLocString();
        data.SetValue(copy, data.GetValue(source));
        ((ISerializationCallbackReceiver)copy).OnAfterDeserialize();
        return copy;
    }

    [Fact]
    public void SerializedLocStringSurvivesItsJsonRoundTripAndLocalizesById()
    {
        UseLanguage(Language.German);
        // The spaces around " Sword " are expected to be trimmed in the copy.
        SerializedLocString copy = RoundTrip(new SerializedLocString(new LocId("bb000001"), " Sword ", "a weapon", SerializedLocString.Mode.Localized));

        Assert.Equal(new LocId("bb000001"), copy.Id);
        Assert.Equal("Sword", copy.UnlocalizedText);
        Assert.Equal("a weapon", copy.Comment);
        Assert.Equal("Schwert", copy.LocalizedText);
        Assert.Equal("Schwert", copy.ToLocString().LocalizedText);
        Assert.Equal("Schwert", new SerializedLocStringReference(copy).LocalizedText);
        // A reference equals neither null nor the serialized string it wraps.
        Assert.False(new SerializedLocStringReference(copy).Equals(null) || new SerializedLocStringReference(copy).Equals(copy));
    }

    [Fact]
    public void SerializedLocStringModesAndFallbacks()
    {
        UseLanguage(Language.German);
        // DoNotLocalize keeps "<3" although the German document has a translation for the id.
        SerializedLocString kept = RoundTrip(new SerializedLocString(new LocId("bb000001"), "<3", null, SerializedLocString.Mode.DoNotLocalize));
        Assert.Equal(SerializedLocString.Mode.DoNotLocalize, kept.LocMode);
        Assert.Equal("<3", kept.LocalizedText);
        Assert.Equal("<3", new SerializedLocStringReference(kept).LocalizedText);

        // No id, or the FieldNotUsed mode, gives the text marked with '?'; an id missing from the
        // document falls back to the plain text.
        Assert.Equal("?Shield?", RoundTrip(new SerializedLocString("Shield")).LocalizedText);
        Assert.Equal("?Bow?", new SerializedLocString(new LocId("bb000001"), "Bow", null, SerializedLocString.Mode.FieldNotUsed).LocalizedText);
        Assert.Equal("Axe", new SerializedLocString(new LocId("bb0000ff"), "Axe", null, SerializedLocString.Mode.Localized).LocalizedText);
        Assert.Null(new SerializedLocString().LocalizedText);
        Assert.Null(new SerializedLocString().ToLocString());

        // The id is written only with text, and an empty string serializes to nothing.
        SerializedLocString blank = RoundTrip(new SerializedLocString(new LocId("bb000001"), "  ", null, SerializedLocString.Mode.Localized));
        // Blank text after the round trip leaves the id empty.
        Assert.Equal(LocId.Empty, blank.Id);

        UseLanguage(Language.English);
        Assert.Equal("Sword", new SerializedLocString(new LocId("bb000001"), "Sword", null, SerializedLocString.Mode.Localized).LocalizedText);
    }

    private static RangeTextParameters Range(float min, float max, NumberSignOption sign)
    {
        // Positive values count as good, which drives the colour checks; Float formatting is used.
        return new RangeTextParameters { MinValue = min, MaxValue = max, Formatting = NumberFormatting.Float, NumberSignOption = sign, PositiveValuesAreGood = true };
    }

    private static string RangeText(float min, float max, NumberSignOption sign)
    {
        return TooltipHelper.GetRangeText(Range(min, max, sign)).ToString();
    }

    [Fact]
    public void TooltipShowsSignedStat()
    {
        UseLanguage(Language.English);
        Assert.Equal("+5 Strength", TooltipHelper.GetStatTooltipText(5f, new NotLocalizedString("Strength"), NumberFormatting.Float, NumberSignOption.IncludeAlways).LocalizedText);
    }

    [Fact]
    public void NumbersSignsAndRanges()
    {
        UseLanguage(Language.English);
        Assert.Equal("-2.5", RangeText(-2.5f, -2.5f, NumberSignOption.IncludeIfNegative));
        Assert.Equal("2.5", RangeText(2.5f, 2.5f, NumberSignOption.IncludeIfNegative));
        Assert.Equal("2.5", RangeText(-2.5f, -2.5f, NumberSignOption.Hide));
        Assert.Equal("+2.5", RangeText(2.5f, 2.5f, NumberSignOption.IncludeAlways));
        Assert.Equal("0", RangeText(0f, 0f, NumberSignOption.IncludeAlways));
        // 1.09 is shown as "1"; ranges with mixed signs keep a sign on each end according to the
        // option.
        Assert.Equal("1", RangeText(1.09f, 1.09f, NumberSignOption.IncludeIfNegative));
        Assert.Equal("-5 - 10", RangeText(-5f, -10f, NumberSignOption.IncludeIfNegative));
        Assert.Equal("-5 - +10", RangeText(-5f, 10f, NumberSignOption.IncludeIfNegative));
        Assert.Equal("+1 - 3", RangeText(1f, 3f, NumberSignOption.IncludeAlways));

        // Numbers are written in the culture of the game language.
        UseLanguage(Language.German);
        Assert.Equal("-2,5", RangeText(-2.5f, -2.5f, NumberSignOption.IncludeIfNegative));
    }

    [Fact]
    public void DurationsTakeTheirPluralForm()
    {
        UseLanguage(Language.English);
        Assert.Equal("1 second", TooltipHelper.GetDurationTooltipText(Range(1f, 1f, NumberSignOption.IncludeIfNegative)).LocalizedText);
        Assert.Equal("0.5 seconds", TooltipHelper.GetDurationTooltipText(Range(0.5f, 0.5f, NumberSignOption.IncludeIfNegative)).LocalizedText);
        Assert.Equal("1 - 2 seconds", TooltipHelper.GetDurationTooltipText(Range(1f, 2f, NumberSignOption.IncludeIfNegative)).LocalizedText);
        Assert.Equal("30 - 90 seconds", TooltipHelper.GetDurationTooltipText(Range(30f, 90f, NumberSignOption.IncludeIfNegative)).LocalizedText);
        // Ninety seconds as one value is split into minutes and seconds, while the 30 - 90 range
        // stays in seconds.
        Assert.Equal("1 minute 30 seconds", TooltipHelper.GetDurationTooltipText(Range(90f, 90f, NumberSignOption.IncludeIfNegative)).LocalizedText);
        Assert.Equal("1 day 2 hours", TimeSpan.FromHours(26).ToFormattedString(TimeSpanFormatting.Full).LocalizedText);

        UseLanguage(Language.Russian);
        Assert.Equal("21 секунда", TooltipHelper.GetDurationTooltipText(Range(21f, 21f, NumberSignOption.IncludeIfNegative)).LocalizedText);
        Assert.Equal("5 секунд", TooltipHelper.GetDurationTooltipText(Range(5f, 5f, NumberSignOption.IncludeIfNegative)).LocalizedText);
        // Russian writes the decimal comma and takes the few-form for 1.5.
        Assert.Equal("1,5 секунды", TooltipHelper.GetDurationTooltipText(Range(1.5f, 1.5f, NumberSignOption.IncludeIfNegative)).LocalizedText);
    }

    [Fact]
    public void ColoursFollowTheValue()
    {
        // The standard colours come from the GlobalFontSettings asset under Resources.
        FieldInfo cacheField = typeof(TextColorExt).GetField("m_encodedTextColors", BindingFlags.NonPublic | BindingFlags.Static);
        // An empty GlobalFontSettings asset under the temporary Resources, which LoadSettings then
        // reads.
        File.WriteAllText(Path.Combine(m_folder, "LocTest_Data", "Resources", "GlobalFontSettings.asset"), "");
        GlobalFontSettingsManager.LoadSettings();
        ((Dictionary<int, string>)cacheField.GetValue(null)).Clear();
        try
        {
            CheckColours();
        }
        finally
        {
            // The path is restored here and not left to Dispose, so this reload reads the original
            // resources; clearing the cache again keeps the test colours away from later tests.
            Player.ExecutablePath = m_oldExecutablePath;
            GlobalFontSettingsManager.LoadSettings();
            ((Dictionary<int, string>)cacheField.GetValue(null)).Clear();
        }
    }

    private static void CheckColours()
    {
        UseLanguage(Language.English);
        string green = TextColor.Green.GetColorEncoded();
        string red = TextColor.Red.GetColorEncoded();
        string gray = TextColor.Gray.GetColorEncoded();
        Assert.Equal(NGUIText.EncodeColor(Color.green), green);
        Assert.NotEqual(red, gray);
        ILocString name = new NotLocalizedString("Strength");

        string good = string.Format("[c][{0}]+5[-][/c]", green);
        // The whole stat text is wrapped in green, and the green number is nested inside it.
        Assert.Equal(string.Format("[c][{0}]{1} Strength[-][/c]", green, good), TooltipHelper.GetStatTooltipTextColored(5f, name, NumberFormatting.Float, NumberSignOption.IncludeAlways, true).LocalizedText);
        // PositiveValuesAreGood defaults to false here, so +5 is shown in red.
        Assert.Equal(string.Format("[c][{0}]+5[-][/c]", red), TooltipHelper.GetRangeTextColored(new RangeTextParameters { MinValue = 5f, MaxValue = 5f, NumberSignOption = NumberSignOption.IncludeAlways }).ToString());
        Assert.Equal(string.Format("[c][{0}]0[-][/c]", gray), TooltipHelper.GetRangeTextColored(Range(0f, 0f, NumberSignOption.IncludeAlways)).ToString());
        // Each end of a range is coloured on its own, red for -5 and green for +10.
        Assert.Equal(string.Format("[c][{0}]-5[-][/c] - [c][{1}]+10[-][/c]", red, green), TooltipHelper.GetRangeTextColored(Range(-5f, 10f, NumberSignOption.IncludeIfNegative)).ToString());

        // A gendered text keeps its gender through the colour tags.
        ILocString colored = TooltipHelper.ApplyTextColor(new NameWithGenderString("Anna", CharacterGender.Female, ""), TextColor.Red);
        Assert.Equal(string.Format("[c][{0}]Anna[-][/c] drew her sword", red), Format("{0} drew {!0/his/her/} sword", colored));
    }
}
