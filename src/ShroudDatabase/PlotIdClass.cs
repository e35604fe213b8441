/*
 * Reference-type form of a plot id. It converts implicitly to PlotId and explicitly back, mapping
 * a null reference and PlotId.Empty onto each other.
 */
namespace ShroudDatabase {
    public class PlotIdClass {
        public readonly string Id;

        public PlotIdClass (string Id) {
            this.Id = Id;
        }

        public override string ToString () {
            return Id ?? string.Empty;
        }

        public override int GetHashCode () {
            return Id?.GetHashCode() ?? base.GetHashCode();
        }

        public override bool Equals (object obj) {
            // Any non-PlotIdClass argument is not equal; a null argument reaches EqualsInternal
            // and compares as a null Id.
            var other = obj as PlotIdClass;
            if (obj != null && other == null) return false;
            return EqualsInternal(this, other);
        }

        static bool EqualsInternal (PlotIdClass lhs, PlotIdClass rhs) {
            var lhsId = lhs != null ? lhs.Id : null;
            var rhsId = rhs != null ? rhs.Id : null;
            // string.Compare uses the current culture, and two null ids compare as equal.
            return string.Compare (lhsId, rhsId) == 0;
        }

        public static implicit operator PlotId (PlotIdClass lhs) {
            // A null reference becomes a PlotId with a null Id, which equals PlotId.Empty.
            return new PlotId (lhs != null ? lhs.Id : null);
        }

        public static explicit operator PlotIdClass (PlotId lhs) {
            // Only a null Id matches Empty, so PlotId("") still gives an object.
            if (lhs == PlotId.Empty) {
                return null;
            }
            return new PlotIdClass (lhs.Id);
        }
    }
}
