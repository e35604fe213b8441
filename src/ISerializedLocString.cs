/// <summary>
/// A localized string stored in an asset: its id, source text and mode, and the text for the
/// current language.
/// </summary>
public interface ISerializedLocString
{
    /// <summary>
    /// Empty when the string has no id.
    /// </summary>
    LocId Id { get; }

    /// <summary>
    /// The source text as written in the asset.
    /// </summary>
    string UnlocalizedText { get; }

    SerializedLocString.Mode LocMode { get; }

    /// <summary>
    /// The text in the current language.
    /// </summary>
    string LocalizedText { get; }

    /// <summary>
    /// Used to show strings with un-localized text for support purposes.
    /// </summary>
    string DebugText { get; }
}
