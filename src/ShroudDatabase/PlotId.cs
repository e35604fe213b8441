/*
 * Value type that wraps a string plot id. It compares by ordinal string equality and is written to
 * JSON as the bare string.
 */
using System;
using Quavolia.Common.Network;

namespace ShroudDatabase {
    public struct PlotId : IJSONSerializeHelper, IEquatable<PlotId> {
        /// <summary>
        /// default(PlotId) also has a null Id, so it equals Empty.
        /// </summary>
        public static readonly PlotId Empty = new PlotId(null);

        public string Id;

        public PlotId(string Id) {
            this.Id = Id;
        }

        public override string ToString () {
            return Id ?? string.Empty;
        }

        public override int GetHashCode () {
            // A null Id falls back to the ValueType hash; equal ids still give equal hashes.
            return Id?.GetHashCode() ?? base.GetHashCode();
        }

        public override bool Equals (object obj) {
            // Only another PlotId can be equal; null and other types are not.
            if (!(obj is PlotId)) return false;
            var other = (PlotId)obj;
            return Id == other.Id;
        }

        public static bool operator == (PlotId lhs, PlotId rhs) {
            return lhs.Id == rhs.Id;
        }

        public static bool operator != (PlotId lhs, PlotId rhs) {
            return lhs.Id != rhs.Id;
        }

        public static PlotId Parse (string value) {
            // Both null and "" map to Empty, while new PlotId("") keeps "" and is not equal to
            // Empty.
            if (string.IsNullOrEmpty (value)) {
                return Empty;
            }
            return new PlotId (value);
        }

        object IJSONSerializeHelper.CreateJSONSerializableObject () {
            // Empty is written as null.
            return this.Id;
        }

        bool IEquatable<PlotId>.Equals (PlotId other) {
            return this.Id == other.Id;
        }
    }
}
