/*
 * Pairs a string that has already been formatted for the current language with the ILocString it
 * came from. Format first applies plural selection and then gender selection to the localized
 * text, and passes the result to string.Format. When any of these steps throws, it logs the error
 * at most once per 60 seconds of game time and returns the unformatted localized text wrapped in
 * question marks. Equality, hashing and ToString look only at Text, so two values with different
 * sources but the same output compare equal.
 */
using UnityEngine;
using System;

public struct FormattedLocString : ILocString
{
    private const string kErrorFormatString = "?{0}?";
    public readonly string Text;
    private readonly ILocString Source;

    /// <summary>
    /// Shared by all instances. It starts at negative infinity so that the first error is always
    /// logged.
    /// </summary>
    private static float _lastExceptionLoggedTime = float.NegativeInfinity;

    /// <summary>
    /// Both arguments are required here, but default(FormattedLocString) skips this constructor and
    /// leaves both fields null, which is why GetHashCode guards against a null Text.
    /// </summary>
    public FormattedLocString(string Text, ILocString Source)
    {
        if (Text == null)
        {
            throw new ArgumentNullException("Text");
        }
        if (Source == null)
        {
            throw new ArgumentNullException("Source");
        }

        this.Text = Text;
        this.Source = Source;
    }

    public override bool Equals(object obj)
    {
        if (!(obj is FormattedLocString))
        {
            return false;
        }
        FormattedLocString other = (FormattedLocString)obj;
        return this == other; 
    }

    public override int GetHashCode()
    {
        return (this.Text ?? string.Empty).GetHashCode();
    }

    public override string ToString()
    {
        return this.Text;
    }

    public string LocalizedText
    {
        get { return this.Text; }
    }

    public string DebugText
    {
        get { return this.Source.DebugText; }
    }

    public static FormattedLocString Format(ILocString locString, params object[] args)
    {
        return GetTxtFormatInternal(locString, args);
    }

    public static bool operator ==(FormattedLocString lhs, FormattedLocString rhs)
    {
        return lhs.Text == rhs.Text;
    }

    public static bool operator !=(FormattedLocString lhs, FormattedLocString rhs)
    {
        return lhs.Text != rhs.Text;
    }

    public static implicit operator string(FormattedLocString locString)
    {
        return locString.Text;
    }

    private static FormattedLocString GetTxtFormatInternal(ILocString localizedFormat, object[] args)
    {
        System.Globalization.CultureInfo gameLanguage = LanguageManager.Instance.CultureForLocalizedText;

        try
        {
            // Order matters here: gender selection runs on the format string that plural selection
            // has already resolved.
            string txtFormat = Quavolia.Common.LocStringFormatting.LocStringFormatter.GetPluralsTxtFormat(gameLanguage, System.Globalization.CultureInfo.CurrentCulture, localizedFormat.LocalizedText, args);
            txtFormat = Quavolia.Common.LocStringFormatting.LocStringFormatter.GetGenderTxtFormat(gameLanguage, txtFormat, args);

            return new FormattedLocString(string.Format(txtFormat, args), localizedFormat);
        }
        catch(Exception ex)
        {
            // Errors are logged with a 60-second throttle. An error at time 10 is logged, one at
            // 50 is skipped (40 is not more than 60), and one at 71 is logged.
            if ((Time.time - _lastExceptionLoggedTime) > 60.0f)
            {
                _lastExceptionLoggedTime = Time.time;
                PortDebug.LogErrorFormat("Localization: FormatException({0}): Language:{1}, localized:\"{2}\", source:\"{3}\"\n{4}", ex.Message, LanguageManager.Instance.Language, localizedFormat.LocalizedText, localizedFormat.DebugText, ex.StackTrace);
            }
            // The localized text is passed as an argument, not as the format, so braces in it stay
            // as they are: "Hello {0}" becomes "?Hello {0}?".
            return new FormattedLocString(string.Format(kErrorFormatString, localizedFormat.LocalizedText), localizedFormat);
        }
    }
}
