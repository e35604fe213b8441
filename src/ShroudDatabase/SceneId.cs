/*
 * Value type holding a scene name and an optional scenario. The constructors require a non-empty
 * Name, and a non-empty Scenario when one is passed, so only Empty (the default value) has a null
 * Name. Equality and hashing cover both fields, and text conversion goes through SceneIdExt.
 */
using Quavolia.Common.Network;
using System;

namespace ShroudDatabase
{
    public struct SceneId : IEquatable<SceneId>
    {
        public static readonly SceneId Empty = new SceneId();

        public readonly string Name;

        public readonly string Scenario;

        public SceneId(string Name)
        {
            if (string.IsNullOrEmpty (Name)) {
                throw new ArgumentNullException ("Name");
            }
            this.Name = Name;
            this.Scenario = null;
        }

        public SceneId(string Name, string Scenario)
        {
            if (string.IsNullOrEmpty (Name)) {
                throw new ArgumentNullException ("Name");
            }
            if (string.IsNullOrEmpty (Scenario)) {
                throw new ArgumentException ("Scenario");
            }
            this.Name = Name;
            this.Scenario = Scenario;
        }

        public override string ToString ()
        {
            // Serialize returns null for Empty, so this returns "" instead.
            return this.Serialize () ?? string.Empty;
        }

        public override int GetHashCode ()
        {
            // A null Name hashes as the empty string, and a null Scenario adds nothing to the
            // hash.
            int hash = (this.Name != null) ? this.Name.GetHashCode () : string.Empty.GetHashCode ();
            if (this.Scenario != null) {
                hash ^= this.Scenario.GetHashCode ();
            }
            return hash;
        }

        static bool EqualsInternal(SceneId lhs, SceneId rhs)
        {
            // string.Compare uses the current culture, treats two nulls as equal and treats null
            // as unlike any string.
            return string.Compare(lhs.Scenario, rhs.Scenario) == 0 && string.Compare(lhs.Name, rhs.Name) == 0;
        }

        public override bool Equals(object obj)
        {
            // null and non-SceneId arguments are not equal.
            if (!(obj is SceneId)) return false;
            var other = (SceneId)obj;
            return EqualsInternal(this, other);
        }

        /// <summary>
        /// Same rules as SceneIdExt.Parse: null or "" gives Empty.
        /// </summary>
        public static SceneId Parse (string Value)
        {
            return SceneIdExt.Parse (Value);
        }

        #region IEquatable

        bool IEquatable<SceneId>.Equals(SceneId other)
        {
            return EqualsInternal (this, other);
        }
        #endregion

        #region operators
        public static bool operator ==(SceneId lhs, SceneId rhs)
        {
            return EqualsInternal (lhs, rhs);
        }

        public static bool operator !=(SceneId lhs, SceneId rhs)
        {
            return !EqualsInternal (lhs, rhs);
        }
        #endregion
    }
}
