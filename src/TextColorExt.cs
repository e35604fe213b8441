/*
 * Turns TextColor values into colours from the global font settings, white when none are loaded,
 * and into NGUI colour-encoded strings.
 */
using System.Collections.Generic;
using UnityEngine;

public static class TextColorExt
{
    private static readonly Dictionary<int, string> m_encodedTextColors = new Dictionary<int, string>();

    public static Color GetColor(this TextColor textColor)
    {
        if(GlobalFontSettingsManager.Settings != null)
            return GlobalFontSettingsManager.Settings.GetTextColor( textColor );
        else
            return Color.white;
    }

    public static string GetColorEncoded(this TextColor textColor)
    {
        int enumInt = (int)textColor;
        string color;
        // Encoded strings are cached per enum value on first use and never recomputed, so later
        // settings changes or reloads don't reach them.
        if(!m_encodedTextColors.TryGetValue(enumInt, out color))
        {
            color = NGUIText.EncodeColor(GetColor(textColor));
            m_encodedTextColors.Add(enumInt, color);
        }
        return color;
    }
}
