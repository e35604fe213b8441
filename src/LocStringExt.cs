using System;
using System.Collections.Generic;
using System.Linq;

using ShroudDatabase;

using UnityEngine;

/*
 LocString is meant to replace most uses of the <c>string</c> type.
 Because of this, test writers need to be aware that NULL strings do not equal the same as empty strings.
 */
internal class LocStringComparer : IEqualityComparer<ILocString>, IComparer<ILocString>
{
    /// <summary>
    /// Compares the localized text, so strings from different types with the same output are equal.
    /// </summary>
    public bool Equals(ILocString x, ILocString y)
    {
        return LocStringExt.TextEquals(x, y);
    }

    public int GetHashCode(ILocString obj)
    {
        // Throws on a null obj or null localized text.
        return obj.LocalizedText.GetHashCode();
    }

    public int Compare(ILocString x, ILocString y)
    {
        return LocStringExt.CompareTo(x, y);
    }
}

/// <summary>
/// Class that contains extension methods for the localized strings. ILocStrings are support LocStrings,
/// and recommend if a string makes gramatical sense it should be localized.
/// </summary>
/// These should still be used and preferred over the <c>string</c> type because debug text can be
/// displayed instead of returning the localized text.
public static class LocStringExt
{
    /// <summary>
    /// Tests whether the specified object is the same or not.
    /// </summary>
    /// <param name="lhs">The object to test</param>
    /// <param name="rhs">The object to test against</param>
    /// <returns>true if the values are the same</returns>
    /// Null Localized text values are equal to each other, but not empty values.
    public static bool TextEquals(this ILocString lhs, ILocString rhs)
    {
        // Struct implementations are boxed when passed as ILocString, so ReferenceEquals matches
        // only identical references or two nulls.
        if (System.Object.ReferenceEquals(lhs, rhs)) return true; // if same value or both null
        if (System.Object.ReferenceEquals(lhs, null)) return false; // don't have the value for comparing
        if (System.Object.ReferenceEquals(rhs, null)) return false; // don't have the value for comparing
        return lhs.LocalizedText == rhs.LocalizedText; // get value for comparing
    }

    /// <summary>
    /// Tests whether the specified object is the same or not.
    /// </summary>
    /// <param name="lhs">The object to test</param>
    /// <param name="rhs">The string to test against</param>
    /// <returns>true if the values are the same</returns>
    /// Null Localized text values are equal to each other, but not empty values.
    public static bool TextEquals(this ILocString lhs, string rhs)
    {
        // Two nulls are equal; a null text from one side does not equal an empty string on the
        // other.
        if (System.Object.ReferenceEquals(lhs, null) && System.Object.ReferenceEquals(rhs, null)) return true;
        if (System.Object.ReferenceEquals(lhs, null)) return false; // don't have the value for comparing
        if (System.Object.ReferenceEquals(rhs, null)) return false; // don't have the value for comparing
        return lhs.LocalizedText == rhs;
    }

    /// <summary>
    /// Tests whether the specified object is the same or not.
    /// </summary>
    /// <param name="lhs">The object to test</param>
    /// <param name="rhs">The object to test against</param>
    /// <returns>true if the values are the same</returns>
    /// Null Localized text values are equal to each other, but not empty values.
    public static bool TextEquals(this ILocString lhs, NameWithGenderString rhs)
    {
        if (System.Object.ReferenceEquals(lhs, rhs)) return true; // if same value or both null
        if (System.Object.ReferenceEquals(lhs, null)) return false; // don't have the value for comparing
        if (System.Object.ReferenceEquals(rhs, null)) return false; // don't have the value for comparing
        return lhs.LocalizedText == rhs.LocalizedText; // get value for comparing
    }

    /// <summary>
    /// Tests whether the specified object is the same or not.
    /// </summary>
    /// <param name="lhs">The object to test</param>
    /// <param name="rhs">The object to test against</param>
    /// <returns>true if the values are the same</returns>
    public static bool TextEquals(this ILocString lhs, LocString rhs)
    {
        // A null lhs is never equal, even when rhs localizes to null.
        if (lhs == null)
            return false;
        else
            return lhs.LocalizedText == rhs.LocalizedText;
    }

    public static int CompareTo(this ILocString lhs, ILocString rhs)
    {
        if (System.Object.ReferenceEquals(lhs, rhs)) return 0;
        // Null sorts before any value.
        if (System.Object.ReferenceEquals(lhs, null)) return -1;
        if (System.Object.ReferenceEquals(rhs, null)) return 1;
        // Uses culture-sensitive comparison with the current thread culture. A null localized text
        // on lhs throws.
        return lhs.LocalizedText.CompareTo(rhs.LocalizedText);
    }

    /// <summary>
    /// Assigns out a reference to the localized text string.
    /// </summary>
    /// <param name="locString">The input text string</param>
    /// <param name="localizedText">The out reference of a localized value</param>
    /// <returns>The output value that is supplied as a reference</returns>
    /// This is good for saving by reference and not calling the get property of the string everytime.
    public static string AssignTo(this ILocString locString, out string localizedText)
    {
        // When locString is null, the out value is set to null as well, so the caller always gets
        // a defined value.
        if (locString == null)
        {
            localizedText = null;
            return null;
        }
        else
            return localizedText = locString.LocalizedText;
    }

    /// <summary>
    /// Returns the localized text, or null if <paramref name="lhs"/> is null.
    /// </summary>
    /// <param name="lhs">The LocString to localize</param>
    /// <returns>The localized string</returns>
    public static string GetLocalizedText(this ILocString lhs)
    {
        if (lhs == null)
            return null;
        return lhs.LocalizedText;
    }

    /// <summary>
    /// Returns the localized text equal to the ILocsStrings value, then set that
    /// value to the controls text field.
    /// </summary>
    /// <param name="lhs">The Unity UI Label Text Field</param>
    /// <param name="locString">The LocString to localize</param>
    /// <returns>The localized string</returns>
    public static string SetText(this UILabel lhs, ILocString locString)
    {
        // A null label is skipped and null is returned, while the text is still left unlocalized.
        if (lhs != null)
            return lhs.text = GetLocalizedText(locString);
        return default(string);
    }

    /// <summary>
    /// Localizes the value and adds it with <see cref="UITextList.Add(string)"/>.
    /// </summary>
    /// <param name="lhs">Unity UI Text List</param>
    /// <param name="text">string value to localize</param>
    public static void Add(this UITextList lhs, ILocString text)
    {
        // Unlike SetText, a null list here throws.
        lhs.Add(GetLocalizedText(text));
        return;
    }

    /// <summary>
    /// Returns the value from a <see cref="UIInput.value"/> then sets localized
    /// value.
    /// </summary>
    /// <param name="lhs">Unity UI Text Input Field</param>
    /// <param name="text">string value to localize</param>
    /// <returns>The localized string</returns>
    public static string SetValue(this UIInput lhs, ILocString text)
    {
        return lhs.value = GetLocalizedText(text);
    }

    /// <summary>
    /// Returns the value from a <see cref="UIPopupList.value"/> then sets localized
    /// value.
    /// </summary>
    /// <param name="lhs">Unity UI Popup List</param>
    /// <param name="text">string value to localize</param>
    /// <returns>The localized string</returns>
    public static string SetValue(this UIPopupList lhs, ILocString text)
    {
        return lhs.value = GetLocalizedText(text);
    }

    /// <summary>
    /// Localizes the text and adds it with <see cref="UIPopupList.AddItem(string)"/>.
    /// </summary>
    /// <param name="lhs">Unity UI Popup List</param>
    /// <param name="text">string value to localize</param>
    /// <param name="data">object data associated with the string value</param>
    public static void AddItem(this UIPopupList lhs, ILocString text, object data)
    {
        lhs.AddItem(GetLocalizedText(text), data);
    }

    /// <summary>
    /// Localizes the value and adds it with <see cref="UIPopupList.AddItem(string)"/>.
    /// </summary>
    /// <param name="lhs">Unity UI Popup List</param>
    /// <param name="text">string value to localize</param>
    public static void AddItem(this UIPopupList lhs, ILocString text)
    {
        lhs.AddItem(GetLocalizedText(text));
    }

    /// <summary>
    /// Localizes the list of values and sets them as the popup list items.
    /// </summary>
    /// <param name="lhs">Unity UI Popup List</param>
    /// <param name="items">Range of string values to localize</param>
    /// <returns>The localized strings</returns>
    public static List<string> SetItems(this UIPopupList lhs, IEnumerable<ILocString> items)
    {
        // A null sequence clears the popup's items to null rather than an empty list.
        if (items == null)
            return lhs.items = null;
        // Items are localized once, at the time of the call, and do not update after a language
        // change.
        return lhs.items = items.Select(GetLocalizedText).ToList();
    }

    /// <summary>
    /// Tests whether the popup list holds the localized text of <paramref name="locString"/>.
    /// </summary>
    /// <param name="lhs">Unity UI Popup List</param>
    /// <param name="locString">The LocString to look for</param>
    /// <returns>True if the localized string is an item</returns>
    public static bool Items_Contains(this UIPopupList lhs, ILocString locString)
    {
        // Throws if the popup's items were set to null.
        return lhs.items.Contains(GetLocalizedText(locString));
    }
}
