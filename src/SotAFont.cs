/// <summary>
/// Font families, mapped to fonts by GlobalFontSettings. Values are stored in assets, so new fonts
/// go at the end.
/// </summary>
public enum SotAFont
{
    Standard = 0,
    Fancy = 1,
    Handwriting_Print = 2,
    Handwriting_Cursive = 3,
    Runic = 4
}
