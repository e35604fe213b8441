/*
 * Converts between Language values and text: GetLanguage parses a language name or a two-letter
 * code, and GetDisplayName gives each known language's name as written in that language.
 */
using System;
using Quavolia.Common;
using UnityEngine;

public static class LanguageExt
{
    /// <summary>
    /// Converts languageName into a <c>Language</c> enum value.
    /// </summary>
    /// <returns>A <c>Language</c> enum value or <c>Language.None</c> if it fails.</returns>
    /// <param name="languageName">The language string to convert to enum.
    ///     This needs to either match a language code
    ///     OR match the language name exactly (case-insensitive).</param>
    public static Language GetLanguage(string languageName)
    {
        // Lowercasing with the invariant culture lets "DE", "de" and "German" all map to German on
        // any system locale, while a null name throws here instead of returning None.
        switch (languageName.ToLowerInvariant())
        {
            case "test":
                return Language.Test;
            case "english":
            case "en":
                return Language.English;
            case "german":
            case "de":
                return Language.German;
            case "french":
            case "fr":
                return Language.French;
            case "spanish":
            case "es":
                return Language.Spanish;
            case "italian":
            case "it":
                return Language.Italian;
            case "portuguese":
            case "pt":
                return Language.Portuguese;
            case "russian":
            case "ru":
                return Language.Russian;
            default:
                break;
        }
        // Any unmatched input, such as "deutsch" or "en-US", falls through to None instead of
        // throwing.
        return Language.None;
    }

    public static ILocString GetDisplayName(this Language language)
    {
        // These names are NotLocalizedString because each is already written in its own language
        // and must not be translated again.
        switch (language)
        {
            case Language.Test:
                return new NotLocalizedString("Tëst");
            case Language.English:
                return new NotLocalizedString("English");
            case Language.German:
                return new NotLocalizedString("Deutsch");
            case Language.French:
                return new NotLocalizedString("Français");
            case Language.Spanish:
                return new NotLocalizedString("Español");
            case Language.Italian:
                return new NotLocalizedString("Italiano");
            case Language.Portuguese:
                return new NotLocalizedString("Português");
            case Language.Russian:
                return new NotLocalizedString("ру́сский язы́к");
        }
        // Values with no case, such as None, become a NeedsLocalizationString that wraps the enum
        // name in question marks, so None becomes ?None?, and logs an exception on each call.
        return new NeedsLocalizationString(language.ToString(), "language");
    }
}
