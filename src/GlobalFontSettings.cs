/*
 * Holds a serialized set of fonts and text colors in a ScriptableObject asset, and resolves the
 * SotAFont and TextColor enums to them through two switch lookups. The field initializers only
 * supply values for a newly created asset; values saved in the asset replace them when it loads.
 * Unknown enum values are reported through PortDebug.LogErrorFormat. After that, a font lookup
 * returns null and a color lookup falls back to the default.
 */
using UnityEngine;

// Settings that are bundled together for easy maintenance or reference with specific font name behaviors
public class GlobalFontSettings : ScriptableObject
{
	/// <summary>
	/// Each font stays null until it is assigned in the asset, and Font_GetFont returns that null
	/// unchanged.
	/// </summary>
	[SerializeField] private Font Fonts_Standard = null;
	[SerializeField] private Font Fonts_Fancy = null;
	[SerializeField] private Font Fonts_Handwriting_Print = null;
	[SerializeField] private Font Fonts_Handwriting_Cursive = null;
	[SerializeField] private Font Fonts_Runic = null;

    [SerializeField] private Color TextColor_White = Color.white;
    [SerializeField] private Color TextColor_Black = Color.black;
    /// <summary>
    /// NGUIText.ParseColor turns the hex string into a Color when the object is constructed.
    /// </summary>
    [SerializeField] private Color TextColor_Cream = NGUIText.ParseColor("FFE4A3");
    [SerializeField] private Color TextColor_Gold = Color.yellow;
    [SerializeField] private Color TextColor_Peach = Color.yellow;
    [SerializeField] private Color TextColor_Gray = Color.gray;
    /// <summary>
    /// Color.Lerp mixes each component separately: halfway from white (1,1,1) to gray (0.5,0.5,0.5)
    /// gives (0.75,0.75,0.75).
    /// </summary>
    [SerializeField] private Color TextColor_LightGray = Color.Lerp(Color.white, Color.gray, 0.5f);
    [SerializeField] private Color TextColor_Green = Color.green;
    /// <summary>
    /// The same mixing applies here: white (1,1,1) and green (0,1,0) at 0.5 give (0.5,1,0.5). Blue
    /// and LightBlue below move 0.5 and 0.25 toward blue, giving (0.5,0.5,1) and (0.75,0.75,1).
    /// </summary>
    [SerializeField] private Color TextColor_LightGreen = Color.Lerp(Color.white, Color.green, 0.5f);
    [SerializeField] private Color TextColor_Blue = Color.Lerp(Color.white, Color.blue, 0.5f);
    [SerializeField] private Color TextColor_LightBlue = Color.Lerp(Color.white, Color.blue, 0.25f);
    [SerializeField] private Color TextColor_Cyan = Color.cyan;
    [SerializeField] private Color TextColor_Purple = NGUIText.ParseColor("8000FF");
    [SerializeField] private Color TextColor_Red = Color.red;
    [SerializeField] private Color TextColor_RedOrange = NGUIText.ParseColor("FF3B0F");
    [SerializeField] private Color TextColor_Orange = Color.Lerp(Color.yellow, Color.red, 0.5f);
    [SerializeField] private Color TextColor_Yellow = Color.yellow;
    [SerializeField] private Color TextColor_Brown = Color.white;
    [SerializeField] private Color TextColor_IndianRed = NGUIText.ParseColor("E37272");

    /// <summary>
    /// Default text uses the white slot, so TextColor.Default and TextColor.White return the same
    /// color.
    /// </summary>
    public Color DefaultTextColor { get { return TextColor_White; } }

	public Font Font_GetFont(SotAFont font)
	{
		switch (font)
		{
			case SotAFont.Standard: return Fonts_Standard;
			case SotAFont.Fancy: return Fonts_Fancy;
			case SotAFont.Handwriting_Print: return Fonts_Handwriting_Print;
			case SotAFont.Handwriting_Cursive: return Fonts_Handwriting_Cursive;
			case SotAFont.Runic: return Fonts_Runic;
			// Callers must handle the null returned for an unrecognized value.
			default: PortDebug.LogErrorFormat("Unrecognized SotAFont: {0}", font); return null;
		}
	}

    public Color GetTextColor(TextColor textColor)
    {
        switch (textColor)
        {
            case TextColor.Default: return DefaultTextColor;
            case TextColor.White: return TextColor_White;
            case TextColor.Black: return TextColor_Black;
            case TextColor.Cream: return TextColor_Cream;
            case TextColor.Gold: return TextColor_Gold;
            case TextColor.Peach: return TextColor_Peach;
            case TextColor.Gray: return TextColor_Gray;
            case TextColor.LightGray: return TextColor_LightGray;
            case TextColor.Green: return TextColor_Green;
            case TextColor.LightGreen: return TextColor_LightGreen;
            case TextColor.Blue: return TextColor_Blue;
            case TextColor.LightBlue: return TextColor_LightBlue;
            case TextColor.Cyan: return TextColor_Cyan;
            case TextColor.Purple: return TextColor_Purple;
            case TextColor.Red: return TextColor_Red;
            case TextColor.RedOrange: return TextColor_RedOrange;
            case TextColor.Orange: return TextColor_Orange;
            case TextColor.Yellow: return TextColor_Yellow;
            case TextColor.Brown: return TextColor_Brown;
            case TextColor.IndianRed: return TextColor_IndianRed;

            default:
                // An unrecognized value still yields a usable color: the error is logged and the
                // white slot is returned.
                PortDebug.LogErrorFormat("Unrecognized TextColor: {0}", textColor);
                return DefaultTextColor;
        }
    }
}
