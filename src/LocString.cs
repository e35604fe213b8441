using System;
using UnityEngine;
using Object = System.Object;

using ShroudDatabase;
using System.Text;
using Quavolia.Common.LocStringFormatting;

/// <summary>
/// All localized strings are serialized as a struct. This makes them efficient to send over the network.
/// </summary>
/// To use, call LocalizedText
public interface ILocString
{
    /// <summary>
    /// The localized text value.
    /// </summary>
    string LocalizedText { get; }

    /// <summary>
    /// Used to show strings with un-localized text and id's for support purposes.
    /// </summary>
    string DebugText { get; }
}

/// <summary>
/// Represents a localized untranslated <c>string</c>.
/// </summary>
public struct LocString : ILocString
{
    /// <summary>
    /// An empty LocId means the string is never translated and compares by Text.
    /// </summary>
    public readonly LocId LocId;
    public readonly string Text;
    public readonly string Comment;

    /// <summary>
    /// Creates a LocString without an id.
    /// </summary>
    /// <param name="Text">The untranslated text</param>
    public LocString(string Text)
    {
        LocId = LocId.Empty;
        this.Text = Text;
        this.Comment = null;
    }

    public LocString(string Text, string Comment)
    {
        LocId = LocId.Empty;
        this.Text = Text;
        this.Comment = Comment;
    }

    public LocString(LocId LocId, string Text)
    {
        this.LocId = LocId;
        this.Text = Text;
        Comment = null;
    }

    public LocString(LocId LocId, string Text, string Comment)
    {
        this.LocId = LocId;
        this.Text = Text;
        this.Comment = Comment;
    }

    /// <summary>
    /// Compares the ids, or the untranslated text when the ids are empty.
    /// </summary>
    /// <param name="obj">The other LocString to compare to</param>
    /// <returns>true if both LocStrings are the same</returns>
    public override bool Equals(Object obj)
    {
        if (!(obj is LocString)) return false;
        LocString other = (LocString)obj;
        return this == other;
    }

    /// <summary>
    /// If the id is Empty fall back to the unlocalized text. Always use the LocId unless being forced to when a text value is required.
    /// </summary>
    /// <returns>The hash code of the LocId or if its Empty, Text</returns>
    public override int GetHashCode()
    {
        // Kept consistent with ==: a non-empty id hashes the id and ignores Text, and an empty id
        // hashes Text.
        if (LocId != LocId.Empty) return LocId.GetHashCode();
        else return (Text ?? string.Empty).GetHashCode();
    }

    /// <summary>
    /// The localized text. Outside of play mode the untranslated text is returned.
    /// </summary>
    public string LocalizedText
    {
        get
        {
            // If not playing use the un-translated texts
            if (!Application.isPlaying)
                return Text;
            else
            {
                // The first use in play mode creates the manager, which reads files and loads XML.
                return LanguageManager.Instance.GetLocalizedText(this);
            }
        }
    }

    /// <summary>
    /// An empty id prints as nothing, for example "/Hello".
    /// </summary>
    public string DebugText { get { return string.Format("{0}/{1}", LocId, Text); } }

    /// <summary>
    /// Compares the ids, or the untranslated text when the ids are empty.
    /// </summary>
    /// <param name="lhs">The left string to compare to</param>
    /// <param name="rhs">The right string to compare has to</param>
    /// <returns>True if both inputs are the same</returns>
    public static bool operator ==(LocString lhs, LocString rhs)
    {
        // Two strings with the same id are equal even if their Text differs. Strings without an id
        // are equal only if their Text matches.
        if (lhs.LocId != rhs.LocId) return false;
        if (lhs.LocId != LocId.Empty) return true;
        return lhs.Text == rhs.Text;
    }

    /// <summary>
    /// <see cref="operator=="/>
    /// </summary>
    /// <param name="lhs">The left string to compare to</param>
    /// <param name="rhs">The right string to compare has to</param>
    /// <returns>False if both inputs are the same</returns>
    public static bool operator !=(LocString lhs, LocString rhs)
    {
        if (lhs.LocId != rhs.LocId) return true;
        if (lhs.LocId != LocId.Empty) return false;
        return lhs.Text != rhs.Text;
    }

    /// <summary>
    /// Implicit cast of the locString into its localized text.
    /// </summary>
    /// <param name="locString">The type to cast</param>
    /// <returns>The localized text value</returns>
    public static implicit operator string(LocString locString)
    {
        return locString.LocalizedText;
    }

    public override string ToString()
    {
        return LocalizedText;
    }
}

/// <summary>
/// Represents a name with gender information
/// </summary>
public class NameWithGenderString : ILocString, IGender
{
    public readonly string Name;
    public readonly CharacterGender Gender;
    /// <summary>
    /// Hides ILocString.DebugText as a field, so the interface member is implemented explicitly
    /// below.
    /// </summary>
    public readonly string DebugText;

    /// <summary>
    /// Do not try to create the empty value.
    /// </summary>
    /// <see cref="ShroudDatabase.CharName.Empty"/>
    public NameWithGenderString(string Name, CharacterGender Gender, string DebugText)
    {
        if (Name == null) throw new ArgumentNullException("Name");
        this.Name = Name;
        this.Gender = Gender;
        this.DebugText = DebugText;
    }

    /// <summary>
    /// Do not try to create the empty value.
    /// </summary>
    /// <see cref="ShroudDatabase.CharName.Empty"/>
    public NameWithGenderString(string Name, IGender Gender, string DebugText)
    {
        if (Name == null) throw new ArgumentNullException("Name");
        if (Gender == null) throw new ArgumentNullException("Gender");
        this.Name = Name;
        // Casts the integer gender without checking it is a defined CharacterGender value.
        this.Gender = (CharacterGender)Gender.Gender;
        this.DebugText = DebugText;
    }

    /// <summary>
    /// Do not try to create the empty value.
    /// </summary>
    /// <see cref="ShroudDatabase.CharName.Empty"/>
    public NameWithGenderString(ILocString Name, CharacterGender Gender)
    {
        if (Name == null) throw new ArgumentNullException("Name");
        // The name is localized once here, in the language active at that moment. It does not
        // follow later language changes.
        this.Name = Name.GetLocalizedText();
        this.Gender = Gender;
        this.DebugText = Name.DebugText;
    }

    /// <summary>
    /// Do not try to create the empty value.
    /// </summary>
    /// <see cref="ShroudDatabase.CharName.Empty"/>
    public NameWithGenderString(LocString Name, CharacterGender Gender)
    {
        // DebugText keeps the source text here, not the id-based DebugText of LocString.
        this.Name = Name.GetLocalizedText();
        this.Gender = Gender;
        this.DebugText = Name.Text;
    }

    /// <summary>
    /// Do not try to create the empty value.
    /// </summary>
    /// <see cref="ShroudDatabase.CharName.Empty"/>
    public NameWithGenderString(FormattedLocString Name, CharacterGender Gender)
    {
        this.Name = Name.GetLocalizedText();
        this.Gender = Gender;
        this.DebugText = Name.Text;
    }

    /// <summary>
    /// Do not try to create the empty value.
    /// </summary>
    /// <see cref="ShroudDatabase.CharName.Empty"/>
    public NameWithGenderString(FormattedLocString Name, IGender Gender)
    {
        if (Gender == null) throw new ArgumentNullException("Gender");
        this.Name = Name.GetLocalizedText();
        this.Gender = (CharacterGender)Gender.Gender;
        this.DebugText = Name.Text;
    }

    /// <summary>
    /// Good for serializing from a name.
    /// </summary>
    /// <see cref="ShroudDatabase.CharName.Empty"/>
    public NameWithGenderString(CharName Name)
    {
        // CharName.Empty is rejected here, and other constructors say not to create it either.
        if (Name == CharName.Empty) throw new ArgumentException("Name is empty");
        this.Name = Name.ToString();
        this.Gender = Name.Gender;
        this.DebugText = this.Name;
    }

    /// <summary>
    /// Gets the translated name
    /// </summary>
    public string LocalizedText
    {
        get { return Name; }
    }

    /// <summary>
    /// Gets the debug text of the name.
    /// </summary>
    string ILocString.DebugText
    {
        get { return DebugText; }
    }

    /// <summary>
    /// Compares the translated name & the Gender (not Key-Value pairs).
    /// </summary>
    /// <param name="obj">The CharName translation</param>
    /// <returns>True if the player name and the gender matches</returns>
    public override bool Equals(Object obj)
    {
        // Equality compares name and gender, but the hash uses only the name. That is consistent,
        // since equal objects share a name. A null or mismatched obj is not equal.
        NameWithGenderString other = obj as NameWithGenderString;
        if (other == null) return false;
        return Name == other.Name && Gender == other.Gender;
    }

    /// <summary>
    /// Returns the hash code based on the what the player name's value was, and not the player name key.
    /// </summary>
    /// <returns>The hash code</returns>
    public override int GetHashCode()
    {
        return (Name ?? string.Empty).GetHashCode();
    }

    /// <summary>
    /// Implicit cast of player name string to localized text value of the player name.
    /// </summary>
    /// <param name="locString">player name container</param>
    /// <returns>The localized text value of the player name.</returns>
    public static implicit operator string(NameWithGenderString locString)
    {
        return locString != null ? locString.Name : null;
    }

    public override string ToString()
    {
        return Name;
    }

    /// <summary>
    /// Casts the enum to int so IGender consumers see the same value the IGender constructors read
    /// in.
    /// </summary>
    int IGender.Gender { get { return (int)Gender; } }
    bool IGender.Plural { get { return false; } }
}

/// <summary>
/// Represents a string that comes from a user of the database created strings do not need localization.
/// </summary>
public struct UserContentString : ILocString
{
    /// <summary>
    /// The text from the user.
    /// </summary>
    public readonly string Text;

    /// <summary>
    /// Creates the user content string; Text must not be null.
    /// </summary>
    /// <param name="Text">Text from another user.</param>
    public UserContentString(string Text)
    {
        if (Text == null) throw new ArgumentNullException("Text");
        this.Text = Text;
    }

    /// <summary>
    /// The user content from another user.
    /// </summary>
    public string LocalizedText
    {
        get { return Text; }
    }

    /// <summary>
    /// Name for the user caption in written reports.
    /// </summary>
    public string DebugText
    {
        get { return "User Content"; }
    }

    /// <summary>
    /// Compares the text.
    /// </summary>
    /// <param name="obj">The other user content</param>
    /// <returns>True if user content string is the same</returns>
    public override bool Equals(Object obj)
    {
        if (!(obj is UserContentString)) return false;
        UserContentString other = (UserContentString)obj;
        return Text == other.Text;
    }

    /// <summary>
    /// Hash the text if the text is null, hash an empty string instead.
    /// </summary>
    /// <returns>The hash code</returns>
    public override int GetHashCode()
    {
        return (Text ?? string.Empty).GetHashCode();
    }

    /// <summary>
    /// Implicit cast into the user provided text string. 
    /// </summary>
    /// <param name="locString">The type to cast</param>
    /// <returns>The value of the Text</returns>
    public static implicit operator string(UserContentString locString)
    {
        return locString.Text;
    }

    public override string ToString()
    {
        return Text;
    }

    /// <summary>
    /// A default(UserContentString) skips the constructor, so Text can still be null there. This
    /// check covers it.
    /// </summary>
    public static bool IsNullOrEmpty(UserContentString locString)
    {
        return string.IsNullOrEmpty(locString.Text);
    }
}

/// <summary>
/// Represents a string that has been intentionally not translated
/// </summary>
/// This means that this string has been reviewed but has no value in being translate. 
public struct NotLocalizedString : ILocString
{
    public readonly string Text;

    public NotLocalizedString(string Text)
    {
        if (Text == null) throw new ArgumentNullException("Text");
        this.Text = Text;
    }

    /// <summary>
    /// The builder is copied at construction, so later edits to it do not show up.
    /// </summary>
    public NotLocalizedString(StringBuilder Builder)
    {
        if (Builder == null) throw new ArgumentNullException("Builder");
        this.Text = Builder.ToString();
    }

    public string LocalizedText
    {
        get { return Text; }
    }

    public string DebugText
    {
        get { return "Non-localized content"; }
    }

    public override bool Equals(Object obj)
    {
        if (!(obj is NotLocalizedString)) return false;
        NotLocalizedString other = (NotLocalizedString)obj;
        return Text == other.Text;
    }

    public override int GetHashCode()
    {
        return (Text ?? string.Empty).GetHashCode();
    }

    public static implicit operator string(NotLocalizedString locString)
    {
        return locString.Text;
    }

    public override string ToString()
    {
        return Text;
    }
}

/// <summary>
/// A marker for strings that still need localization. Better than writing an empty "" String.
/// </summary>
/// This should appear in-game.
public struct NeedsLocalizationString : ILocString
{
    public readonly string Text;
    public readonly string StackTrace;
    public readonly string Debug;

    /// <summary>
    /// Creates the marker and logs where it was created.
    /// </summary>
    /// <param name="Text">The what string is being localized.</param>
    /// <param name="DebugMessage">Testing value that defaults to variable name.</param>
    public NeedsLocalizationString(string Text, string DebugMessage)
    {
        if (Text == null) throw new ArgumentNullException("Text");
        if (DebugMessage == null) throw new ArgumentNullException("DebugMessage");
        // The text is wrapped as "?text?", for example "Fire" becomes "?Fire?", so it stands out
        // in game.
        this.Text = string.Format("?{0}?", Text);
        this.Debug = DebugMessage;

        // The throw and catch exist only to capture and log the creation stack trace. Every
        // construction logs an exception.
        try { throw new Exception(string.Format("NeedsLocalization: text:\"{0}\", debug:\"{1}\")", Text, DebugMessage)); }
        catch (Exception ex)
        {
            this.StackTrace = ex.StackTrace;
            PortDebug.LogException(ex);
        }
    }

    public string LocalizedText
    {
        get { return Text; }
    }

    public string DebugText
    {
        get { return Debug; }
    }

    public override bool Equals(Object obj)
    {
        if (!(obj is NeedsLocalizationString)) return false;
        NeedsLocalizationString other = (NeedsLocalizationString)obj;
        return Text == other.Text;
    }

    public override int GetHashCode()
    {
        return (Text ?? string.Empty).GetHashCode();
    }

    public static implicit operator string(NeedsLocalizationString locString)
    {
        return locString.Text;
    }

    public override string ToString()
    {
        return Text;
    }
}

/// <summary>
/// Represents a string that was loaded from an asset file.
/// </summary>
public class LoadedFromAssetString : ILocString
{
    public readonly string Text;
    public readonly string AssetFile;

    public LoadedFromAssetString(string Text, string AssetFile)
    {
        // An empty Text is rejected here, unlike the other string types, which accept "".
        if (string.IsNullOrEmpty(Text))
            throw new ArgumentException("Cannot be null or empty", "Text");

        if (AssetFile == null)
            throw new ArgumentNullException("AssetFile");

        this.Text = Text;
        this.AssetFile = AssetFile;
    }

    /// <summary>
    /// The text as loaded from the asset.
    /// </summary>
    public string LocalizedText
    {
		get { return Text; }
    }

    public string DebugText
    {
        get { return AssetFile; }
    }

    public override bool Equals(Object obj)
    {
        LoadedFromAssetString other = obj as LoadedFromAssetString;
        if (other == null) return false;
        return Text == other.Text;
    }

    public override int GetHashCode()
    {
        return (Text ?? string.Empty).GetHashCode();
    }

    public static implicit operator string(LoadedFromAssetString locString)
    {
        return locString != null ? locString.LocalizedText : null;
    }

    public override string ToString()
    {
        return LocalizedText;
    }
}
