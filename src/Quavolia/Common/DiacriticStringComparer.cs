/*
 * Compares, hashes and searches strings while treating accented letters below U+0100 as their base
 * letters, with optional case folding. The static constructor builds two 256-entry tables: one
 * strips diacritics, and the other also lowercases. Characters at U+0100 or above pass through
 * unchanged, or are only lowercased in the case-folding paths. Compare, Equals and GetHashCode all
 * use the same per-character mapping, chosen by ignoreCase, so strings that compare equal also
 * hash equal.
 */
using System;
using Quavolia.Common;

namespace Quavolia.Common
{
    public class DiacriticStringComparer : StringComparer
    {
        private const int MapSize = 256;
        private static readonly char[] toNonDiacritic = new char[MapSize];
        private static readonly char[] toNonDiacriticLowerCase = new char[MapSize];
        private static readonly System.Text.StringBuilder builder = new System.Text.StringBuilder();

        private readonly bool ignoreCase;
        static DiacriticStringComparer()
        {
            for (int i = 0; i < MapSize; i++)
            {

                char c = (char)i;
                // Non-letters map to themselves in both tables.
                if (!Char.IsLetter(c))
                {
                    toNonDiacritic[i] = toNonDiacriticLowerCase[i] = c;
                }
                else
                {
                    if (i < 128)
                    {
                        toNonDiacritic[i] = c;
                        toNonDiacriticLowerCase[i] = Char.ToLowerInvariant(c);
                    }
                    else
                    {
                        // FormD splits a precomposed letter into a base letter plus combining
                        // marks, and only the base is kept. For example, 'é' (U+00E9) becomes 'e',
                        // and 'Ç' becomes 'C', or 'c' in the lowercase table. A letter with no
                        // decomposition maps to itself.
                        string norm = c.ToString().Normalize(System.Text.NormalizationForm.FormD);
                        toNonDiacritic[i] = norm[0];
                        toNonDiacriticLowerCase[i] = Char.ToLowerInvariant(norm[0]);
                    }
                }
            }
        }

        public DiacriticStringComparer()
        {
        }
        public DiacriticStringComparer(bool IgnoreCase)
        {
            this.ignoreCase = IgnoreCase;
        }
        /// <summary>
        /// Every static helper reuses this one builder and resets its length on each call.
        /// </summary>
        private static System.Text.StringBuilder GetStringBuilder()
        {
            builder.Length = 0;
            return builder;
        }

        public static string RemoveDiacritics(string inString)
        {
            if (String.IsNullOrEmpty(inString))
            {
                return inString;
            }

            System.Text.StringBuilder sb = GetStringBuilder();
            bool mutated = false;
            for (int i = 0; i < inString.Length; i++)
            {
                char c = inString[i];
                int cIndex = c;
                if (cIndex < MapSize)
                {
                    // Records whether any character changed. When none did, the original instance
                    // is returned and the builder's contents are never turned into a new string.
                    mutated = mutated || (c != toNonDiacritic[cIndex]);
                    c = toNonDiacritic[cIndex];
                }
                sb.Append(c);
            }
            return (mutated ? sb.ToString() : inString);
        }
        public static string ToLowerRemoveDiacritics(string inString)
        {
            if (String.IsNullOrEmpty(inString))
            {
                return inString;
            }

            System.Text.StringBuilder sb = GetStringBuilder();
            bool mutated = false;
            for (int i = 0; i < inString.Length; i++)
            {
                char c = inString[i];
                int cIndex = c;
                if (cIndex < MapSize)
                {
                    mutated = mutated || (c != toNonDiacriticLowerCase[cIndex]);
                    c = toNonDiacriticLowerCase[cIndex];
                }
                else
                {
                    // Above the table range, only the case can change.
                    mutated = mutated || (c != Char.ToLowerInvariant(c));
                    c = Char.ToLowerInvariant(c);
                }
                sb.Append(c);
            }
            return (mutated ? sb.ToString() : inString);
        }

        public static char RemoveDiacritic(char c)
        {
            int cIndex = c;
            if (cIndex < MapSize)
            {
                return toNonDiacritic[cIndex];
            }
            else
            {
                return c;
            }
        }

        public static char ToLowerRemoveDiacritic(char c)
        {
            int cIndex = c;
            if (cIndex < MapSize)
            {
                return toNonDiacriticLowerCase[cIndex];
            }
            else
            {
                return Char.ToLowerInvariant(c);
            }
        }

        /// <summary>
        /// Null sorts before any string, and two nulls are equal.
        /// </summary>
        public static int CompareIgnoringDiacritics(string x, string y)
        {
            if (null == x || null == y)
            {
                if (null != x)
                {
                    return 1;
                }
                if (null != y)
                {
                    return -1;
                }
                return 0;
            }

            for (int i = 0; i < x.Length; i++)
            {
                if (i >= y.Length)
                {
                    return 1;
                }

                // Returns the raw difference of the mapped character codes, not -1, 0 or 1. For
                // example, "ébc" against "ebd" matches on 'e' and 'b', then returns 'c' - 'd' =
                // -1.
                int result = RemoveDiacritic(x[i]) - RemoveDiacritic(y[i]);
                if (result != 0)
                {
                    return result;
                }
            }

            // When x is a prefix of y, x sorts first: "ab" against "abc" gives -1.
            if (y.Length > x.Length)
            {
                return -1;
            }
            return 0;
        }

        public static int CompareIgnoringDiacriticsAndCase(string x, string y)
        {
            if (null == x || null == y)
            {
                if (null != x)
                {
                    return 1;
                }
                if (null != y)
                {
                    return -1;
                }
                return 0;
            }

            for(int i = 0; i < x.Length; i++)
            {
                if(i >= y.Length)
                {
                    return 1;
                }

                int result = ToLowerRemoveDiacritic(x[i]) - ToLowerRemoveDiacritic(y[i]);
                if(result != 0)
                {
                    return result;
                }
            }

            if(y.Length > x.Length)
            {
                return -1;
            }
            return 0;
        }

        /// <summary>
        /// Compares only the first maxLength characters. For "Résumé" against "resum" with
        /// maxLength 5, all five characters match, and because x is at least 5 long the result is
        /// 0. For "re" against "resume", both characters match, x is shorter than the window and y
        /// is longer, so the result is -1.
        /// </summary>
        public static int CompareIgnoringDiacriticsAndCaseSubset(string x, string y, int maxLength)
        {
            if(null == x || null == y)
            {
                if(null != x)
                {
                    return 1;
                }
                if(null != y)
                {
                    return -1;
                }
                return 0;
            }

            for(int i = 0; i < x.Length && i < maxLength; i++)
            {
                if(i >= y.Length)
                {
                    return ((i >= maxLength) ? 0 : 1);
                }

                int result = ToLowerRemoveDiacritic(x[i]) - ToLowerRemoveDiacritic(y[i]);
                if(result != 0)
                {
                    return result;
                }
            }

            // Once the window has matched and x fills it, the strings count as equal however much
            // longer y is.
            if(x.Length >= maxLength)
            {
                return 0;
            }
            if(y.Length > x.Length)
            {
                return -1;
            }
            return 0;
        }

        public static bool ContainsIgnoringDiacriticsAndCase(string lhs, string rhs)
        {
            if(string.IsNullOrEmpty(lhs) || string.IsNullOrEmpty(rhs))
            {
                return false;
            }

            // Number of start positions where rhs still fits inside lhs. When rhs is longer than
            // lhs this is zero or less, and the loop never runs. For "Café" and "fe" it is 3, and
            // the match is found at index 2 because 'é' maps to 'e'.
            int count = lhs.Length - rhs.Length + 1;
            for(int i=0; i<count; ++i)
            {
                if(ToLowerRemoveDiacritic(lhs[i]) == ToLowerRemoveDiacritic(rhs[0]))
                {
                    if (ContainsIgnoringDiacriticsAndCaseInternal(lhs, rhs, i))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private static bool ContainsIgnoringDiacriticsAndCaseInternal(string lhs, string rhs, int startIndex)
        {
            // Starts at index 1 because the caller has already matched the first character.
            for(int i=1; i<rhs.Length; ++i)
            {
                if(ToLowerRemoveDiacritic(lhs[startIndex + i]) != ToLowerRemoveDiacritic(rhs[i]))
                {
                    return false;
                }
            }

            return true;
        }
        public override int Compare(string x, string y)
        {
            if (ignoreCase)
            {
                return CompareIgnoringDiacriticsAndCase(x, y);
            }
            return CompareIgnoringDiacritics(x, y);
        }

        public override bool Equals(string x, string y)
        {
            if (ignoreCase)
            {
                return CompareIgnoringDiacriticsAndCase(x, y) == 0;
            }
            return CompareIgnoringDiacritics(x, y) == 0;
        }

        /// <summary>
        /// Null and "" both hash as string.Empty. This fits the rule that equal strings hash equal,
        /// because null and "" do not compare equal.
        /// </summary>
        public override int GetHashCode(string obj)
        {
            if (string.IsNullOrEmpty(obj))
            {
                return string.Empty.GetHashCode();
            }

            // Use FNV-1
            // If this needs to be more efficient, we should replace this method with RemoveDiacritics, then use whatever comparison is used
            // this  is ok because this hashcode function would produce the same hash code for outputs of RemoveDiacritics
            ulong hash = 14695981039346656037;
            for(int i = 0; i < obj.Length; ++i)
            {
                // Uses the same mapping as Equals for the current ignoreCase setting, so strings
                // that differ only in accents (or case) give the same hash.
                char charToUse = (ignoreCase ? ToLowerRemoveDiacritic(obj[i]) : RemoveDiacritic(obj[i]));
                ushort charValue = charToUse;
                hash ^= (ulong)(charValue >> 8);
                hash *= 1099511628211;
                hash ^= (ulong)(charValue & 0xFF);
                hash *= 1099511628211;
            }

            return (int)hash;
        }
    }
}
