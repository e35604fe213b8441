/// <summary>
/// Two strings shown one after the other. Each part is localized on every read, so the whole
/// follows a language change.
/// </summary>
public class ConcatenatedLocString : ILocString
{
	public readonly ILocString First;
	public readonly ILocString Second;

	public ConcatenatedLocString(ILocString first, ILocString second)
	{
		First = first;
		Second = second;
	}

	public string LocalizedText
	{
		get { return First.GetLocalizedText() + Second.GetLocalizedText(); }
	}

	public string DebugText
	{
		get { return (First != null ? First.DebugText : null) + (Second != null ? Second.DebugText : null); }
	}

	public override string ToString()
	{
		return LocalizedText;
	}
}

public static class LocStringConcatExt
{
	public static ILocString Concat(this ILocString lhs, ILocString rhs)
	{
		return new ConcatenatedLocString(lhs, rhs);
	}
}
