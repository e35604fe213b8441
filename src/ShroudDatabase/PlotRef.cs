/*
 * Immutable group of scene, plot and user, compared field by field. PlotRefExt serializes it as a
 * JSON bag with three keys, and ToString returns that bag's text.
 */
using Quavolia.Common.Network;

namespace ShroudDatabase {
    public class PlotRef : IJSONSerializeHelper {
        public readonly SceneId SceneId;

        public readonly PlotId PlotId;

        public readonly MongoObjectId UserId;

        public PlotRef (SceneId SceneId, PlotId PlotId, MongoObjectId UserId) {
            this.SceneId = SceneId;
            this.PlotId = PlotId;
            this.UserId = UserId;
        }

        public override string ToString () {
            return PlotRefExt.Serialize (this);
        }

        public override bool Equals (object obj) {
            // A non-PlotRef argument is not equal; null is handled in EqualsInternal.
            var other = obj as PlotRef;
            if (obj != null && other == null) return false;
            return EqualsInternal (this, other);
        }

        public override int GetHashCode () {
            // XOR of the three field hashes; equal refs have equal fields and therefore equal
            // hashes.
            return this.SceneId.GetHashCode () ^ this.PlotId.GetHashCode() ^ this.UserId.GetHashCode ();
        }

        static bool EqualsInternal (PlotRef lhs, PlotRef rhs) {
            // The same reference, two nulls included, is equal, and exactly one null is not. The
            // operators also come here, so == on null refs does not throw.
            if (object.ReferenceEquals (lhs, rhs))
                return true;
            if (object.ReferenceEquals (lhs, null) || object.ReferenceEquals (rhs, null))
                return false;

            // Each field is compared with its own == operator.
            return lhs.SceneId == rhs.SceneId && lhs.PlotId == rhs.PlotId && lhs.UserId == rhs.UserId;
        }

        public static bool operator == (PlotRef lhs, PlotRef rhs) {
            return EqualsInternal (lhs, rhs);
        }

        public static bool operator != (PlotRef lhs, PlotRef rhs) {
            return !EqualsInternal (lhs, rhs);
        }

        #region IJSONSerializeHelper implementation

        object IJSONSerializeHelper.CreateJSONSerializableObject () {
            return PlotRefExt.ToJSON (this);
        }

        #endregion
    }
}
