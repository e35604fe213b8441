/*
 * Converts JSONPropertyBag entries into MongoObjectId values, single or as arrays, plain or
 * nullable. Each reader accepts a MongoObjectId as is and parses a string through MongoObjectId's
 * string constructor. The single readers also wrap a raw MongoDB ObjectId, while the array readers
 * turn one into null or default. The Get forms call the matching Try form and return its out
 * value, so a failed read gives null or default(MongoObjectId) instead of an error.
 */
using System.Collections.Generic;
using ShroudDatabase;

namespace Quavolia.Common.Network
{
    public static class MongoObjectIdExt
    {
        public static bool TryGetValueAsNullableMongoObjectId(this JSONPropertyBag Owner, string key, out MongoObjectId? ObjectId)
        {
            // A raw ObjectId is wrapped; anything else that is not a MongoObjectId is cast to
            // string, so a number stored here throws.
            return Owner.TryGetValueAsNullable<MongoObjectId>(key, v => (v is MongoObjectId) ? (MongoObjectId)v : (v is MongoDB.Bson.ObjectId) ? new MongoObjectId((MongoDB.Bson.ObjectId)v) : new MongoObjectId((string)v), out ObjectId);
        }

        public static MongoObjectId? GetValueAsNullableMongoObjectId(this JSONPropertyBag Owner, string key)
        {
            MongoObjectId? result;
            Owner.TryGetValueAsNullableMongoObjectId(key, out result);
            return result;
        }

        public static MongoObjectId?[] GetValueAsNullableMongoObjectIdArray(this JSONPropertyBag Owner, string key)
        {
            MongoObjectId?[] value;
            Owner.TryGetValueAsNullableMongoObjectIdArray(key, out value);
            return value;
        }

        public static bool TryGetValueAsNullableMongoObjectIdArray(this JSONPropertyBag Owner, string key, out MongoObjectId?[] value)
        {
            object objval;
            if (!Owner.TryGetValue(key, out objval))
            {
                value = null;
                return false;
            }

            System.Collections.IList list = objval as System.Collections.IList;
            // A value that is not a list counts as success only when the stored value is null. A
            // key holding null gives true with a null array, while a key holding a single id
            // string gives false.
            if (list == null)
            {
                value = null;
                return (objval == null);
            }

            // The result has one slot per list element, in order. For a list of an id string, null
            // and the number 5, the slots hold a parsed id, null and null, since null and
            // unsupported element types, a raw ObjectId included, all become null.
            value = new MongoObjectId?[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] == null)
                {
                    value[i] = null;
                }
                else if (list[i] is string)
                {
                    value[i] = new MongoObjectId((string)list[i]);
                }
                else if (list[i] is MongoObjectId)
                {
                    value[i] = (MongoObjectId)list[i];
                }
                else if (list[i] is MongoObjectId?)
                {
                    value[i] = (MongoObjectId?)list[i];
                }
                else
                {
                    value[i] = null;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns default(MongoObjectId) when the key is missing, null or of an unsupported type.
        /// </summary>
        public static MongoObjectId GetValueAsMongoObjectId(this JSONPropertyBag Owner, string key)
        {
            MongoObjectId result;
            Owner.TryGetValueAsMongoObjectId(key, out result);
            return result;
        }

        public static bool TryGetValueAsMongoObjectId(this JSONPropertyBag Owner, string key, out MongoObjectId value)
        {
            object objval;
            // Only a present, non-null string, MongoObjectId or raw ObjectId succeeds; any other
            // type fails with default(MongoObjectId).
            if (Owner.TryGetValue(key, out objval) && (objval != null))
            {
                if (objval is string)
                {
                    value = new MongoObjectId((string)objval);
                }

                else if (objval is MongoObjectId)
                {
                    value = (MongoObjectId)objval;
                }

                else if (objval is MongoDB.Bson.ObjectId)
                {
                    value = new MongoObjectId((MongoDB.Bson.ObjectId)objval);
                }

                else
                {
                    value = default(MongoObjectId);
                    return false;
                }
                return true;
            }

            value = default(MongoObjectId);
            return false;
        }

        public static MongoObjectId[] GetValueAsMongoObjectIdArray(this JSONPropertyBag Owner, string key)
        {
            MongoObjectId[] value;
            Owner.TryGetValueAsMongoObjectIdArray(key, out value);
            return value;
        }

        public static bool TryGetValueAsMongoObjectIdArray(this JSONPropertyBag Owner, string key, out MongoObjectId[] value)
        {
            object objval;
            if (!Owner.TryGetValue(key, out objval))
            {
                value = null;
                return false;
            }
            // A stored null is a successful read with a null array; a value that is not a list
            // fails.
            if (objval == null)
            {
                value = null;
                return true;
            }

            System.Collections.IList list = objval as System.Collections.IList;
            if (list == null)
            {
                value = null;
                return false;
            }

            // Elements that are neither a string nor a MongoObjectId, including null and a raw
            // ObjectId, become default(MongoObjectId), so the array length always matches the
            // list.
            value = new MongoObjectId[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i] is string)
                {
                    value[i] = new MongoObjectId((string)list[i]);
                }
                else if (list[i] is MongoObjectId)
                {
                    value[i] = (MongoObjectId)list[i];
                }
                else
                {
                    value[i] = default(MongoObjectId);
                }
            }
            return true;
        }
    }
}
