/*
 * Reports the build number and builds version strings from fixed constants plus runtime facts: the
 * process bitness, the platform tag and the current local date in MM.dd.yy form.
 */
using System;

public class GameVersion
{
    private const int MAJOR = 0;
    private const int BUILD = 144;
    private const string DATE = "00.00.00";

    public static int Build
    {
        get { return GameVersion.BUILD; }
    }

    public static string Description
    {
        get { return string.Format("{0}.{1}", MAJOR, BUILD); }
    }

    public static string GetFullVersionString()
    {
        // BuildType returns null here, so the shorter format is produced, such as
        // SotA.Win.64.144.Date.05.17.24 in a 64-bit process.
        if (string.IsNullOrEmpty(GameVersion.BuildType))
            return string.Format("SotA.{0}.{1}.{2}.Date.{3}", GameVersion.Platform, GameVersion.Bit, GameVersion.Build, GameVersion.Date);

        return string.Format("SotA.{0}.{1}.{2}.{3}.Date.{4}", 
            GameVersion.BuildType, GameVersion.Platform, GameVersion.Bit, GameVersion.Build, GameVersion.Date);
    }

    public static string Date
    {
        get { return DATE.Equals(DATE) ? System.DateTime.Now.ToString("MM.dd.yy") : DATE; }
    }

    public static string BuildType
    {
        get
        {
            return null;
        }
    }

    public static string Platform
    {
        get
        {
            return "Win";
        }
    }

    public static int Bit
    {
        // IntPtr.Size is 4 or 8 bytes, giving 32 or 64.
        get { return IntPtr.Size*8; }
    }
}
