using UnityEngine;
using System;
using Object = System.Object;

using ShroudDatabase;

[Serializable]
public struct LocId
{
    /// <summary>
    /// Sentinal value represents an empty or untranslated string.
    /// </summary>
    public static LocId Empty;

    /// <summary>
    /// The ID for this string.
    /// </summary>
    public readonly string Id;

    /// <summary>
    /// The locId
    /// </summary>
    /// <param name="Id">The ID for this string.</param>
    public LocId(string Id)
    {
        // A null Id is allowed and makes this value equal LocId.Empty.
        this.Id = Id;
    }

    /// <summary>
    /// Creates a LocId with a new unique id.
    /// </summary>
    public static LocId GenerateNewId()
    {
        return new LocId(MongoObjectId.GenerateNewId().Id);
    }

    /// <summary>
    /// This is used when Serializing a value into a LocId from an XML document.
    /// </summary>
    /// <returns>The Id.</returns>
    public override string ToString()
    {
        return Id;
    }

    /// <summary>
    /// Compares the Ids.
    /// </summary>
    /// <param name="obj"></param>
    /// <returns>True if this LocId and obj are the same Id.</returns>
    public override bool Equals(Object obj)
    {
        if (!(obj is LocId)) return false;
        LocId other = (LocId)obj;
        return Id == other.Id;
    }

    /// <summary>
    /// Uses the id to generate the hash. If the id is null, the empty string is used instead.
    /// </summary>
    /// <returns>The hashCode based on the string.</returns>
    public override int GetHashCode()
    {
        // Null and "" hash the same, but they do not compare equal, since == tells null from "".
        return (Id ?? string.Empty).GetHashCode();
    }

    /// <summary>
    /// Compares the locId's
    /// </summary>
    /// <param name="lhs">The current locId</param>
    /// <param name="rhs">The locId to compare to</param>
    /// <returns>True if lhs and rhs are the same Id.</returns>
    public static bool operator ==(LocId lhs, LocId rhs)
    {
        return lhs.Id == rhs.Id;
    }

    /// <summary>
    /// Inverse of operator==
    /// </summary>
    /// <param name="lhs">The current locId</param>
    /// <param name="rhs">The locId to compare to</param>
    /// <returns>True if lhs and rhs are different Id's</returns>
    public static bool operator !=(LocId lhs, LocId rhs)
    {
        return lhs.Id != rhs.Id;
    }
}
