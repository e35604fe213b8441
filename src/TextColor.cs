/// <summary>
/// Standard text colours, resolved through GlobalFontSettings. Values are stored in assets, so new
/// colours go at the end.
/// </summary>
public enum TextColor
{
    Default = 0,
    White = 1,
    Black = 2,
    Cream = 3,
    Gold = 4,
    Peach = 5,
    Gray = 6,
    LightGray = 7,
    Green = 8,
    LightGreen = 9,
    Blue = 10,
    LightBlue = 11,
    Cyan = 12,
    Purple = 13,
    Red = 14,
    RedOrange = 15,
    Orange = 16,
    Yellow = 17,
    Brown = 18,
    IndianRed = 19
}
