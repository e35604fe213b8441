/*
 * A localizable string that Unity can serialize. It holds a lookup id, the source text, a
 * translator comment and a mode, and packs them into one JSON string in the data field.
 * OnBeforeSerialize packs the fields with ToJSONString before Unity saves, and OnAfterDeserialize
 * unpacks them with FromJSONString after Unity loads. During play the shown text comes from
 * LanguageManager; otherwise the raw text is returned. Equality goes by id when one is set, and by
 * text otherwise.
 */
using UnityEngine;
using System;
using Quavolia.Common.Network;

[System.Serializable]
public class SerializedLocString : ISerializedLocString, ISerializationCallbackReceiver
{
    /// <summary>
    /// These are the JSON keys that both ToJSONString and FromJSONString use, so renaming one stops
    /// data that was already saved from being read back.
    /// </summary>
    private const String kTextFieldName = "text";
    private const String kIdFieldName = "serializedLocStringId";
    private const String kCommentFieldName = "comment";
    private const String kModeFieldName = "mode";

    public enum Mode
    {
        Localized,      // This is how standard loc strings should be declared. Draws in inspector. Normal case.
        FieldNotUsed,   // This is still localized, but does NOT draw in the inspector. Use case is when the "text/string" field is used.
        DoNotLocalize   // Do NOT localize this text. Suitable for text like "<3" or any protected words.
    }

    /// <summary>
    /// These four fields are private and have no SerializeField, so Unity does not save them
    /// directly; they persist only through the JSON in data.
    /// </summary>
    private String id;

    private String text = null;

    private String comment = null;

    private SerializedLocString.Mode mode = SerializedLocString.Mode.Localized;

    /// <summary>
    /// This is for inspector serialization, is an optional field
    /// on how to localize this text
    /// </summary>
    [SerializeField]
    protected string data;

    public SerializedLocString()
    {
    }

    public SerializedLocString(String text)
    {
        this.text = text;
    }

    public SerializedLocString(String text, String comment)
    {
        this.text = text;
        this.comment = comment;

    }

    public SerializedLocString(LocId id, String text, String comment, Mode mode)
    {
        this.id = id.Id;
        this.text = text;
        this.comment = comment;
        this.mode = mode;
    }

    public LocId Id
    {
        // An empty id becomes null in the LocId, so callers see no difference between "" and null.
        get { return new LocId(string.IsNullOrEmpty(this.id) ? null : this.id); }
    }

    public String UnlocalizedText
    {
        get { return this.text; }
    }

    public String Comment
    {
        get { return this.comment; }
    }

    public Mode LocMode
    {
        get { return this.mode; }
    }

    #region Generic helper functions, implicit cast operator and so on

    /// <summary>
    /// The ids are compared first, and null equals null. If both share a non-null id, the text is
    /// ignored. If both ids are null, the text decides: two ids of null with text "Play" are equal.
    /// </summary>
    override public bool Equals(System.Object obj)
    {
        SerializedLocString serializedLocString = obj as SerializedLocString;

        if (serializedLocString == null)
        {
            return false;
        }

        if (this.id != serializedLocString.id)
        {
            return false;
        }

        if (this.id != null)  // Both are not null and are equal
        {
            return true;
        }

        return this.text == serializedLocString.text;
    }

    /// <summary>
    /// This matches Equals: it hashes the id when one is set, or else the text, with null text
    /// hashed as the empty string.
    /// </summary>
    override public int GetHashCode()
    {
        if (this.id != null)
        {
            return this.id.GetHashCode();
        }

        return (this.text ?? string.Empty).GetHashCode();
    }

    override public String ToString()
    {
        // Many different scenarios to call this function,
        // definitely makes this cause allocation,
        // the others use locid based off of this class and call LocalizedText directly
        return this.LocalizedText;
    }

    public String LocalizedText
    {
        get
        {
            // Outside play mode LanguageManager is not consulted, and null text shows as "<null>".
            if (Application.isPlaying == false)
            {
                return this.UnlocalizedText ?? "<null>";
            }

            return LanguageManager.Instance.GetLocalizedText(this);
        }
    }

    public String DebugText
    {
        get { return this.UnlocalizedText; }
    }

    /// <summary>
    /// locString must not be null, because its LocalizedText is read without a check.
    /// </summary>
    public static implicit operator string(SerializedLocString locString)
    {
        return locString.LocalizedText;
    }

    /// <summary>
    /// Every member forwards to the parent, so each read reflects the parent's current values.
    /// </summary>
    internal class _LocString : ILocString
    {
        private readonly ISerializedLocString parent;

        public _LocString(ISerializedLocString Parent)
        {
            this.parent = Parent;
        }

        public override string ToString()
        {
            return this.parent.ToString();
        }

        string ILocString.DebugText
        {
            get { return this.parent.DebugText; }
        }

        String ILocString.LocalizedText
        {
            get { return this.parent.LocalizedText; }
        }
    }

    #endregion

    #region Serialization functions

    static public String ToJSONString(SerializedLocString locString)
    {
        if (locString == null)
        {
            return null;
        }

        // Capacity 4 gives one slot for each possible key.
        JSONPropertyBag jsonBag = new JSONPropertyBag(4);

        String trimmedText = locString.text != null ? locString.text.Trim() : null;
        String trimmedComment = locString.comment != null ? locString.comment.Trim() : null;
        
        // Text and comment are stored trimmed. The id is written only together with non-empty
        // text, so an id with blank text is not saved.
        if (!string.IsNullOrEmpty(trimmedText))
        {
            jsonBag.Add(SerializedLocString.kTextFieldName, trimmedText);
            jsonBag.Add(SerializedLocString.kIdFieldName, locString.id);
        }

        if (!string.IsNullOrEmpty(trimmedComment))
        {
            jsonBag.Add(SerializedLocString.kCommentFieldName, trimmedComment);
        }

        // Only a mode other than Localized is written, and it is stored by its enum name.
        if (locString.mode != Mode.Localized)
        {
            jsonBag.Add(SerializedLocString.kModeFieldName, locString.mode.ToString());
        }

        // With nothing to store it returns null, so data becomes null and OnAfterDeserialize skips
        // reading.
        if (jsonBag.Count == 0)
        {
            return null;
        }

        return jsonBag.ToString();
    }

    static public SerializedLocString FromJSONString(SerializedLocString locString, String jsonString)
    {
        // On empty input the passed locString is left untouched and a fresh default instance comes
        // back.
        if (string.IsNullOrEmpty(jsonString))
        {
            return new SerializedLocString();
        }

        JSONPropertyBag jsonBag = (JSONPropertyBag) MiniJSON.jsonDecode(jsonString);

        String text = jsonBag.GetValueAsString(SerializedLocString.kTextFieldName);
        String id = jsonBag.GetValueAsString(SerializedLocString.kIdFieldName);
        String comment = jsonBag.GetValueAsString(SerializedLocString.kCommentFieldName);
        Mode mode = jsonBag.GetValueAsEnum<Mode>(SerializedLocString.kModeFieldName);

        // A null locString gets a new instance. Otherwise its fields are overwritten in place,
        // which is how OnAfterDeserialize fills this object.
        if (locString == null)
        {
            locString = new SerializedLocString(new LocId(id), text, comment, mode);
        }
        else
        {
            locString.id = id;
            locString.text = text;
            locString.comment = comment;
            locString.mode = mode;
        }

        return locString;
    }

    void ISerializationCallbackReceiver.OnAfterDeserialize()
    {
        //Without this, for some reason Unity changes 'text' -> 'data' when getter/setter custom serialization is used
        //hopefully this should fix that
        if (!string.IsNullOrEmpty(this.data))
        {
            // All four reads come before any assignment, so a cast or parse failure leaves the
            // fields as they were. The error is logged, not thrown.
            try
            {
                SerializedLocString.FromJSONString(this, this.data);
            }
            catch (Exception e)
            {
                PortDebug.LogErrorFormat("ISerializationCallbackReceiver.OnAfterDeserialize:Exception({0}) data=\"{1}\", Message={2}, Callstack=\n{3}"
                    , e.GetType(), this.data, e.Message, e.StackTrace);
            }
        }
    }

    void ISerializationCallbackReceiver.OnBeforeSerialize()
    {
        // This runs before Unity writes the object, so data always mirrors the current fields.
        this.data = SerializedLocString.ToJSONString(this);
    }

    #endregion
}
