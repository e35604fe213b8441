using System;

namespace ShroudDatabase
{
    /// <summary>
    /// The first and last name of a character. Two names are equal when both parts are.
    /// </summary>
    public struct FullName : IEquatable<FullName>
    {
        public readonly string FirstName;
        public readonly string LastName;

        public FullName(string FirstName, string LastName)
        {
            this.FirstName = FirstName;
            this.LastName = LastName;
        }

        public bool Equals(FullName other)
        {
            return FirstName == other.FirstName && LastName == other.LastName;
        }

        public override bool Equals(object obj)
        {
            return obj is FullName && Equals((FullName)obj);
        }

        public override int GetHashCode()
        {
            return (FirstName ?? string.Empty).GetHashCode() ^ ((LastName ?? string.Empty).GetHashCode() * 31);
        }

        /// <summary>
        /// The display name: "First Last", or only the part that is set.
        /// </summary>
        public override string ToString()
        {
            if (string.IsNullOrEmpty(LastName))
                return FirstName ?? string.Empty;
            if (string.IsNullOrEmpty(FirstName))
                return LastName;
            return FirstName + " " + LastName;
        }
    }
}
