using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Quavolia.Common.LocStringFormatting
{
    /// <summary>
    /// Chooses the plural and gender forms written in a localized format string. The result is
    /// still a format string: string.Format fills in the arguments afterwards.
    ///
    /// Plural: {?N/form/form/.../} takes the form that fits the count of argument N, by the plural
    /// rules of the game language. The forms, in order:
    ///   English (and Test), German, Italian, Spanish: one (1) / other.
    ///     "{0} {?0/second/seconds/}" gives "1 second", "0 seconds", "1.5 seconds".
    ///   French, Portuguese (the game's pt-BR; pt-PT goes as English): one (0 and 1, also 1.5) /
    ///     other.
    ///   Russian: one (1, 21, 101...) / few (2-4, 22-24...) / many (0, 5-20, 25-30...). A fraction
    ///     takes the few form, as after "1,5".
    /// The count comes from an IPlural argument, from a number, or from a number written as text in
    /// the current culture; a negative count counts as positive. A form missing at the end falls
    /// back to the last form written.
    ///
    /// Gender: {!N/male/female/neuter/plural/} takes the form that fits the IGender argument N. In
    /// languages without a neuter (French, Spanish, Italian, Portuguese) the neuter form is not
    /// written: {!N/male/female/plural/}, and a neuter takes the male form. The plural form is used
    /// when IGender.Plural is set and may be left out. A form not written falls back to the first.
    ///
    /// A form may hold placeholders such as {0}, escaped braces and further markup, but no '/' and
    /// no '}' outside braces. The '/' before the closing '}' may be left out. A string without
    /// markup comes back unchanged; a wrong markup or argument throws FormatException.
    /// </summary>
    public static class LocStringFormatter
    {
        private const char kPluralMarker = '?';
        private const char kGenderMarker = '!';
        private const char kFormSeparator = '/';

        public static string GetPluralsTxtFormat(CultureInfo gameLang, CultureInfo current, string format, object[] args)
        {
            return ReplaceChoices(format, kPluralMarker, delegate(int argIndex, List<string> forms)
            {
                int formIndex = GetPluralFormIndex(gameLang, GetArgument(args, argIndex), current);
                return forms[Math.Min(formIndex, forms.Count - 1)];
            });
        }

        public static string GetGenderTxtFormat(CultureInfo gameLang, string format, object[] args)
        {
            return ReplaceChoices(format, kGenderMarker, delegate(int argIndex, List<string> forms)
            {
                IGender gender = GetArgument(args, argIndex) as IGender;
                if (gender == null)
                    throw new FormatException(string.Format("Argument {0} of a gender choice is not an IGender", argIndex));

                // Genders count as ShroudDatabase.CharacterGender: Male, Female, Neuter.
                int genderCount = LanguageHasNeuter(gameLang) ? 3 : 2;
                int formIndex = gender.Plural ? genderCount : gender.Gender;
                if (!gender.Plural && formIndex >= genderCount)
                    formIndex = 0;

                return (formIndex >= 0 && formIndex < forms.Count) ? forms[formIndex] : forms[0];
            });
        }

        private static object GetArgument(object[] args, int argIndex)
        {
            if (args == null || argIndex >= args.Length)
                throw new FormatException(string.Format("Choice names argument {0}, but there are {1} arguments", argIndex, args == null ? 0 : args.Length));
            return args[argIndex];
        }

        private static bool LanguageHasNeuter(CultureInfo gameLang)
        {
            switch (gameLang.TwoLetterISOLanguageName)
            {
                case "fr":
                case "es":
                case "it":
                case "pt":
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns the position of the plural form for the value in the game language's form order.
        /// </summary>
        private static int GetPluralFormIndex(CultureInfo gameLang, object value, CultureInfo current)
        {
            // n is the absolute value, i its integer part, and wholeNumber is true when no fraction
            // digits are shown.
            double n;
            bool wholeNumber;
            if (value is IPlural)
            {
                n = Math.Abs(((IPlural)value).Plural);
                wholeNumber = true;
            }
            else if (value is decimal || value is string)
            {
                decimal number = value is decimal ? (decimal)value : decimal.Parse((string)value, NumberStyles.Number, current);
                n = (double)Math.Abs(number);
                wholeNumber = ((decimal.GetBits(number)[3] >> 16) & 0xFF) == 0;
            }
            else if (value is IConvertible && IsNumber(((IConvertible)value).GetTypeCode()))
            {
                n = Math.Abs(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                wholeNumber = n == Math.Truncate(n);
            }
            else
            {
                throw new FormatException(string.Format("Argument of a plural choice is not a number or an IPlural: {0}", value));
            }
            double i = Math.Truncate(n);

            switch (gameLang.TwoLetterISOLanguageName)
            {
                case "ru":
                    if (!wholeNumber)
                        return 1;
                    double mod10 = i % 10;
                    double mod100 = i % 100;
                    if (mod10 == 1 && mod100 != 11)
                        return 0;
                    if (mod10 >= 2 && mod10 <= 4 && (mod100 < 12 || mod100 > 14))
                        return 1;
                    return 2;
                case "fr":
                    return i <= 1 ? 0 : 1;
                case "pt":
                    if (gameLang.Name != "pt-PT")
                        return i <= 1 ? 0 : 1;
                    return i == 1 && wholeNumber ? 0 : 1;
                case "es":
                    return n == 1 ? 0 : 1;
                default:
                    return i == 1 && wholeNumber ? 0 : 1;
            }
        }

        private static bool IsNumber(TypeCode typeCode)
        {
            return typeCode >= TypeCode.SByte && typeCode <= TypeCode.Decimal;
        }

        /// <summary>
        /// Replaces every {marker N/form/.../} in format by the form that choose picks; the chosen
        /// form is searched again for nested choices. Everything else is copied as it is.
        /// </summary>
        private static string ReplaceChoices(string format, char marker, Func<int, List<string>, string> choose)
        {
            if (format == null || format.IndexOf("{" + marker, StringComparison.Ordinal) < 0)
                return format;

            StringBuilder result = new StringBuilder(format.Length);
            int pos = 0;
            while (pos < format.Length)
            {
                char c = format[pos];
                if ((c == '{' || c == '}') && pos + 1 < format.Length && format[pos + 1] == c)
                {
                    // An escaped brace is copied whole, so "{{?" stays text.
                    result.Append(c, 2);
                    pos += 2;
                }
                else if (c == '{' && pos + 1 < format.Length && format[pos + 1] == marker)
                {
                    int end;
                    List<string> parts = SplitChoice(format, pos, out end);

                    int argIndex;
                    if (!int.TryParse(parts[0], NumberStyles.None, CultureInfo.InvariantCulture, out argIndex))
                        throw new FormatException(string.Format("Bad argument index \"{0}\" in choice at {1}", parts[0], pos));
                    parts.RemoveAt(0);
                    if (parts.Count > 1 && parts[parts.Count - 1].Length == 0)
                        parts.RemoveAt(parts.Count - 1);
                    if (parts.Count == 0)
                        throw new FormatException(string.Format("Choice at {0} has no forms", pos));

                    result.Append(ReplaceChoices(choose(argIndex, parts), marker, choose));
                    pos = end + 1;
                }
                else
                {
                    result.Append(c);
                    pos++;
                }
            }
            return result.ToString();
        }

        /// <summary>
        /// Splits the choice starting at start at its top-level '/' and returns the argument index
        /// followed by the forms; end is the position of the closing '}'.
        /// </summary>
        private static List<string> SplitChoice(string format, int start, out int end)
        {
            List<string> parts = new List<string>();
            int depth = 0;
            int partStart = start + 2;
            int pos = partStart;
            while (pos < format.Length)
            {
                char c = format[pos];
                if (c == '{')
                {
                    if (pos + 1 < format.Length && format[pos + 1] == '{')
                        pos++;
                    else
                        depth++;
                }
                else if (c == '}')
                {
                    if (depth == 0)
                    {
                        parts.Add(format.Substring(partStart, pos - partStart));
                        end = pos;
                        return parts;
                    }
                    depth--;
                }
                else if (c == kFormSeparator && depth == 0)
                {
                    parts.Add(format.Substring(partStart, pos - partStart));
                    partStart = pos + 1;
                }
                pos++;
            }
            throw new FormatException(string.Format("Choice at {0} is not closed", start));
        }
    }
}
