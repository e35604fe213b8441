/*
 * A reference-type form of SceneId. Equality, hashing and text come from converting to SceneId,
 * with null standing for SceneId.Empty.
 */
namespace ShroudDatabase {
    public class SceneIdClass {
        public readonly string Name;

        public readonly string Scenario;

        public SceneIdClass (string Name, string Scenario) {
            this.Name = Name;
            this.Scenario = Scenario;
        }

        public override string ToString () {
            return ((SceneId)this).ToString ();
        }

        public override int GetHashCode () {
            return ((SceneId)this).GetHashCode ();
        }

        public override bool Equals (object obj) {
            var other = obj as SceneIdClass;
            // Objects that are not a SceneIdClass are unequal; a null argument is compared as
            // SceneId.Empty.
            if (obj != null && other == null) return false;
            return (SceneId)this == (SceneId)other;
        }

        /// <summary>
        /// A null instance, or one without a Name, converts to SceneId.Empty.
        /// </summary>
        public static implicit operator SceneId (SceneIdClass lhs) {
            if (lhs == null || lhs.Name == null) {
                return SceneId.Empty;
            }
            // A Name with no Scenario uses the one-argument SceneId constructor. A Scenario
            // without a Name is lost, since that case gives Empty.
            return lhs.Scenario == null ? new SceneId (lhs.Name) : new SceneId (lhs.Name, lhs.Scenario);
        }

        /// <summary>
        /// Empty maps back to null, as PlotIdClass does.
        /// </summary>
        public static explicit operator SceneIdClass (SceneId lhs) {
            if (lhs == SceneId.Empty) {
                return null;
            }
            return new SceneIdClass (lhs.Name, lhs.Scenario);
        }
    }
}
