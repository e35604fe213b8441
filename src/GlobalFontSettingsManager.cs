/*
 * Loads the global font settings from Resources the first time the class is touched; Settings
 * stays null if no such resource exists, and LoadSettings can be called again to reload it.
 */
using UnityEngine;

public static class GlobalFontSettingsManager 
{
    public static GlobalFontSettings Settings { get { return m_settings; } }

    private const string SettingsFileName = "GlobalFontSettings"; // No extension, we're loading it from resources.
    private static GlobalFontSettings m_settings;

    static GlobalFontSettingsManager()
    {
        LoadSettings();
    }

    public static void LoadSettings()
    {
        m_settings = Resources.Load<GlobalFontSettings>(SettingsFileName);
    }
}
