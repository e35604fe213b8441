/*
 * Wraps a MongoDB ObjectId with value equality, ordering and a cached string form. Equality,
 * hashing and comparison use only the wrapped ObjectId, so the cached text never changes how two
 * ids compare.
 */
using System;
using MongoDB.Bson;

namespace ShroudDatabase
{
    public struct MongoObjectId: IEquatable<MongoObjectId>, IComparable<MongoObjectId>
    {
        /// <summary>
        /// Runs before Empty is first used and pre-fills its cached text, so reading Empty.Id does
        /// not format it.
        /// </summary>
        static MongoObjectId()
        {
            Empty = new MongoObjectId(ObjectId.Empty);
            Empty.cachedId = ObjectId.Empty.ToString();
        }

        public static MongoObjectId Empty;
        
        private readonly ObjectId objectId;
        private string cachedId;

        public MongoObjectId(ObjectId obj)
        {
            this.objectId = obj;
            this.cachedId = null;
        }

        /// <summary>
        /// Keeps the text as given for Id and ToString, so they return the caller's string instead
        /// of reformatting the parsed value.
        /// </summary>
        public MongoObjectId(string Id)
        {
            this.objectId = new ObjectId(Id);
            this.cachedId = Id;
        }

        public static MongoObjectId GenerateNewId()
        {
            return new MongoObjectId(ObjectId.GenerateNewId());
        }

        public string Id
        {
            get {
                // Fills the cache on first read. Because this is a struct, the write lands only in
                // the instance being read, and copies taken earlier still format again.
                return cachedId ?? (cachedId = objectId.ToString());
            }
        }
        
        public override string ToString()
        {
            return this.Id;
        }

        public override bool Equals(object obj)
        {
            if (!(obj is MongoObjectId))
                return false;

            MongoObjectId other = (MongoObjectId)obj;
            
            return this.objectId == other.objectId;
        }

        public override int GetHashCode()
        {
            return this.objectId.GetHashCode();
        }

        #region IEquatable<MongoObjectId> Members

        public bool Equals(MongoObjectId other)
        {
            return this.objectId == other.objectId;
        }

        #endregion

        #region IComparable<MongoObjectId> Members

        public int CompareTo(MongoObjectId other)
        {
            return this.objectId.CompareTo(other.objectId);
        }

        #endregion

        public static bool operator ==(MongoObjectId lhs, MongoObjectId rhs)
        {
            return lhs.objectId == rhs.objectId;
        }

        public static bool operator !=(MongoObjectId lhs, MongoObjectId rhs)
        {
            return lhs.objectId != rhs.objectId;
        }

        public static implicit operator MongoDB.Bson.ObjectId(MongoObjectId lhs)
        {
            return lhs.objectId;
        }
        
        /// <summary>
        /// Its signature matches Comparison&lt;MongoObjectId&gt;, so it can be passed straight to
        /// sorting methods such as Array.Sort.
        /// </summary>
        public static int Compare(MongoObjectId lhs, MongoObjectId rhs)
        {
            return lhs.CompareTo(rhs);
        }
    }
}
