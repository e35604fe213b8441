/*
 * A reference-type form of CharName. Equality, hashing and text all come from converting to
 * CharName, and the two conversions map null to CharName.Empty and back.
 */
namespace ShroudDatabase {
    public class CharNameClass {
        public readonly MongoObjectId CharacterId;

        public readonly string FirstName;

        public readonly string LastName;

        public readonly CharacterGender Gender;

        public CharNameClass (MongoObjectId CharacterId, string FirstName, string LastName, CharacterGender Gender) {
            this.CharacterId = CharacterId;
            this.FirstName = FirstName;
            this.LastName = LastName;
            this.Gender = Gender;
        }

        public override string ToString () {
            return ((CharName)this).ToString ();
        }

        public override int GetHashCode () {
            return ((CharName)this).GetHashCode ();
        }

        public override bool Equals (object obj) {
            // Any object that is not a CharNameClass is unequal. A null argument converts to
            // CharName.Empty, so it equals an instance only when that instance also converts to
            // Empty.
            var other = obj as CharNameClass;
            if (obj != null && other == null) return false;
            return (CharName)this == (CharName)other;
        }

        /// <summary>
        /// A null instance converts to CharName.Empty.
        /// </summary>
        public static implicit operator CharName (CharNameClass lhs) {
            if (lhs == null) {
                return CharName.Empty;
            }
            return new CharName { CharacterId = lhs.CharacterId, FirstName = lhs.FirstName, LastName = lhs.LastName, Gender = lhs.Gender };
        }

        /// <summary>
        /// Empty maps back to null, as PlotIdClass does.
        /// </summary>
        public static explicit operator CharNameClass (CharName lhs) {
            if (lhs == CharName.Empty) {
                return null;
            }
            // Every other CharName gives a new instance, so the pair round-trips, except that an
            // instance converting to Empty comes back as null.
            return new CharNameClass (lhs.CharacterId, lhs.FirstName, lhs.LastName, lhs.Gender);
        }
    }
}
