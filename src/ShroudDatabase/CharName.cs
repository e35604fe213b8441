/*
 * Identifies a character by object id, first and last name and gender, with value equality and
 * ordering over all four fields. Its JSON form is the comma-joined text "id,first,last,gender",
 * which CharNameExt.TryGetCharNameFromString splits back apart and Parse reuses. ToString shows
 * only the full name, so it is not the text that Parse reads.
 */
using System;
using Quavolia.Common.LocStringFormatting;

namespace ShroudDatabase
{
    public struct CharName: Quavolia.Common.Network.IJSONSerializeHelper, IGender, IEquatable<CharName>, IComparable<CharName>
    {
        public MongoObjectId CharacterId;
        
        /// <summary>
        /// First name of the character
        /// </summary>
        public string FirstName;
        
        /// <summary>
        /// Last name of the character
        /// </summary>
        public string LastName;

        /// <summary>
        /// All fields are at their defaults: null names, gender 0 and default(MongoObjectId) as the
        /// id.
        /// </summary>
        public static readonly CharName Empty = new CharName();

        /// <summary>
        /// Gender of the character
        /// </summary>
        public CharacterGender Gender;

        public FullName FullName
        {
            // Each get builds a new FullName. Set copies only the two names and leaves CharacterId
            // and Gender alone.
            get { return new FullName(this.FirstName, this.LastName); }
            set { this.FirstName = value.FirstName; this.LastName = value.LastName; }
        }

        #region Quavolia.Common.Network.IJSONSerializeHelper Members
        public object CreateJSONSerializableObject()
        {
            // Null names are written as empty, so the text always has four comma-separated parts;
            // an id, "Ann", a null last name and gender 1 give the id text followed by ",Ann,,1".
            // Gender goes out as its int so int.Parse reads it back.
            return string.Format("{0},{1},{2},{3}", this.CharacterId, this.FirstName ?? string.Empty, this.LastName ?? string.Empty, (int)this.Gender);
        }

        #endregion

        public override bool Equals(object obj)
        {
            if (!(obj is CharName))
                return false;

            CharName name = (CharName)obj;

            return EqualsInternal(this, name);
        }

        public override int GetHashCode()
        {
            return this.CharacterId.GetHashCode() ^ this.FullName.GetHashCode() ^ this.Gender.GetHashCode();
        }

        public static bool operator ==(CharName lhs, CharName rhs)
        {
            return EqualsInternal(lhs, rhs);
        }

        public static bool operator !=(CharName lhs, CharName rhs)
        {
            return !EqualsInternal(lhs, rhs);
        }

        public static CharName Parse(string val)
        {
            // Null throws. Text with fewer than three parts returns default(CharName) instead,
            // because the success flag is ignored.
            if (val == null)
                throw new ArgumentNullException("val");

            CharName result;
            Quavolia.Common.Network.CharNameExt.TryGetCharNameFromString(out result, val);
            return result;
        }

        private static bool EqualsInternal(CharName lhs, CharName rhs)
        {
            return (lhs.CharacterId == rhs.CharacterId && lhs.FirstName == rhs.FirstName && lhs.LastName == rhs.LastName && lhs.Gender == rhs.Gender);
        }

        #region IEquatable<CharName> Members

        public bool Equals(CharName other)
        {
            return EqualsInternal(this, other);
        }

        /// <summary>
        /// Lets callers hand a CharName comparer to collections. Its members are explicit interface
        /// implementations, so they are reachable only through IEqualityComparer&lt;CharName&gt;.
        /// </summary>
        public class EqualityComparer : System.Collections.Generic.IEqualityComparer<CharName>
        {
            #region IEqualityComparer<CharName> Members

            bool System.Collections.Generic.IEqualityComparer<CharName>.Equals(CharName x, CharName y)
            {
                return CharName.EqualsInternal(x, y);
            }

            int System.Collections.Generic.IEqualityComparer<CharName>.GetHashCode(CharName obj)
            {
                return obj.GetHashCode();
            }

            #endregion
        }
        #endregion

        public override string ToString()
        {
            return this.FullName.ToString();
        }

        #region IComparable<CharName> Members

        /// <summary>
        /// Orders by id first, then first name, last name and gender. string.Compare is
        /// culture-sensitive and puts null before any other string.
        /// </summary>
        public int CompareTo(CharName other)
        {
            int result = this.CharacterId.CompareTo(other.CharacterId);
            if (result == 0)
                result = string.Compare(this.FirstName, other.FirstName);
            if (result == 0)
                result = string.Compare(this.LastName, other.LastName);
            if (result == 0)
                result = this.Gender.CompareTo(other.Gender);
            return result;
        }

        #endregion

        #region IGender Members
        int IGender.Gender
        {
            get { return (int)this.Gender; }
        }

        bool IGender.Plural
        {
            get { return false; }
        }

        #endregion
    }
}
