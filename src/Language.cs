/// <summary>
/// Languages the game can show. The names equal Unity's SystemLanguage names and are stored by name
/// in Language.txt, so members are never renamed.
/// </summary>
public enum Language
{
    /// <summary>
    /// No language, for example a Language.txt that does not parse.
    /// </summary>
    None,
    /// <summary>
    /// Pseudo-localization for testing, read from the "test" folder.
    /// </summary>
    Test,
    English,
    German,
    French,
    Spanish,
    Italian,
    Portuguese,
    Russian
}
