static public class SerializedLocStringExt
{
	static public bool IsNullOrEmpty(this SerializedLocString locString)
	{
		return locString == null || string.IsNullOrEmpty(locString.UnlocalizedText);
	}

	/// <summary>
	/// Returns null when there is no text, even if an id is set.
	/// </summary>
	static public ILocString ToLocString(this SerializedLocString locString)
	{
		if (locString.IsNullOrEmpty())
			return null;

		if (!UnityEngine.Application.isPlaying)
		{
			// In Editor, we don't have the loc system loaded.
			// Just set the text as is provided and move on.
			return new NameWithGenderString(locString.UnlocalizedText, ShroudDatabase.CharacterGender.Male, locString.DebugText);
		}

		return new SerializedLocString._LocString(locString);
	}

	static public bool IsNullOrEmpty(this SerializedLocStringReference locString)
	{
		return locString == null || string.IsNullOrEmpty(locString.UnlocalizedText);
	}

	/// <summary>
	/// Same rules as the SerializedLocString overload: null for empty text and a fixed male gender
	/// name outside play mode.
	/// </summary>
	static public ILocString ToLocString(this SerializedLocStringReference locString)
	{
		if (locString.IsNullOrEmpty())
			return null;

		if (!UnityEngine.Application.isPlaying)
		{
			// In Editor, we don't have the loc system loaded.
			// Just set the text as is provided and move on.
			return new NameWithGenderString(locString.UnlocalizedText, ShroudDatabase.CharacterGender.Male, locString.DebugText);
		}

		return new SerializedLocString._LocString(locString);
	}
};
