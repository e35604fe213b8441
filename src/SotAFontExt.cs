/*
 * Maps a font enum value to a Font through the global font settings, returning null until they
 * load.
 */
using UnityEngine;

public static class SotAFontExt
{
    public static Font GetFont(this SotAFont font)
    {
        if(GlobalFontSettingsManager.Settings != null)
            return GlobalFontSettingsManager.Settings.Font_GetFont(font);
        else
            return null;
    }
}
