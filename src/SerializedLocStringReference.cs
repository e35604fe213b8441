using System;
using UnityEngine;



/// <summary>
/// This is needed by existing asset bundles.
/// </summary>
[Serializable]
public class SerializedLocStringReference : ISerializedLocString
{
	/// <summary>
	/// Copies the raw id, text and mode, so the reference no longer depends on the source object.
	/// </summary>
	public SerializedLocStringReference(SerializedLocString serializedLocString)
	{
		if (serializedLocString == null)
			throw new ArgumentNullException("serializedLocString");
		this.id = serializedLocString.Id.Id;
		this.text = serializedLocString.UnlocalizedText;
		this.mode = serializedLocString.LocMode;
	}

	/// <summary>
	/// An empty id is mapped to a null LocId.
	/// </summary>
	public LocId Id { get { return new LocId(!string.IsNullOrEmpty(this.id) ? this.id : null); } }
	public string UnlocalizedText { get { return text; } }
	public SerializedLocString.Mode LocMode { get { return mode; } }

	public override bool Equals(object obj)
	{
		// null and other types are not equal.
		var otherLoc = obj as SerializedLocStringReference;
		if (otherLoc == null)
			return false;
		// If IDs are not the same, then not equal.
		if (this.id != otherLoc.id)
			return false;
		// If IDs are non-null, then true (b/c we know they are the same at this point)
		if (this.id != null)
			return true;
		// Since IDs are null, we need to compare Text.
		return this.text == otherLoc.text;
	}

	public override int GetHashCode()
	{
		// This must match Equals: the hash comes from the id when it is set, and otherwise from
		// the text.
		if (this.id != null)
			return this.id.GetHashCode();
		else
			return (this.text ?? string.Empty).GetHashCode();
	}


	public override string ToString() { return this.LocalizedText; }

	public string LocalizedText
	{
		get
		{
			// Outside play mode LanguageManager isn't used and the raw text, or "<null>", is
			// returned.
			if (!Application.isPlaying)
			{
				return this.UnlocalizedText ?? "<null>";
			}
			return LanguageManager.Instance.GetLocalizedText(this);
		}
	}

	public string DebugText { get { return UnlocalizedText; } }

	/// <summary>
	/// A null reference throws here instead of converting to null.
	/// </summary>
	public static implicit operator string(SerializedLocStringReference locString)
	{
		return locString.LocalizedText;
	}

	[SerializeField]
	string id;
	[SerializeField]
	string text;
	[SerializeField]
	SerializedLocString.Mode mode;
};
