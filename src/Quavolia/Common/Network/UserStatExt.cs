/*
 * Converts UserStat values to and from JSONPropertyBag form under the short keys "id" and "v".
 * Readers go through GetUserStatFromObject, which accepts a UserStat, a nested bag, or JSON text
 * that Parse turns into a bag. The array readers pass that same converter to the bag's generic
 * array helpers. ToJSON builds the bag and Serialize returns its string form.
 */
using System;
using ShroudDatabase;
using Quavolia.SotA.Operations;

namespace Quavolia.Common.Network
{
    public static class UserStatExt
    {
        private const string kIdKey = "id";
        private const string kValueKey = "v";
        
        public static UserStat GetValueAsUserStat(this JSONPropertyBag Owner, string key)
        {
            UserStat result;
            Owner.TryGetValueAsUserStat(key, out result);
            return result;
        }

        public static bool TryGetValueAsUserStat(this JSONPropertyBag Owner, string key, out UserStat value)
        {
            object objval;
            // Any present non-null value counts as success, even when GetUserStatFromObject falls
            // back to default(UserStat). A stored number, for example, returns true with a default
            // stat.
            if (Owner.TryGetValue(key, out objval) && (objval != null))
            {
                value = GetUserStatFromObject(objval);
                return true;
            }
        
            value = default(UserStat);
            return false;
        }

        private static UserStat GetUserStatFromObject(object v)
        {
            if (v is System.String)
                return Parse((string)v);
            if (v is UserStat)
                return (UserStat)v;
            if (v is JSONPropertyBag)
                return UserStatExt.FromJSON((JSONPropertyBag)v);
            return default(UserStat);
        }

        /// <summary>
        /// A null bag gives a freshly constructed UserStat rather than throwing.
        /// </summary>
        private static UserStat FromJSON(JSONPropertyBag Bag)
        {
            if (Bag == null)
            {
                return new UserStat();
            }
            else
            {
                return new UserStat()
                {
                    Id = Bag.GetValueAsEnum<UserStatId>(kIdKey),
                    Value = Bag.GetValueAsInt32(kValueKey)
                };
            }
        }
        
        public static JSONPropertyBag ToJSON(UserStat Item)
        {
            return new JSONPropertyBag(2)
            {
                { kIdKey, Item.Id },
                { kValueKey, Item.Value }
            };
        }

        /// <summary>
        /// Empty text and any exception thrown while building the bag from the text both give
        /// default(UserStat), so malformed text never escapes as an error.
        /// </summary>
        private static UserStat Parse(string stringVal)
        {
            if (string.IsNullOrEmpty(stringVal))
                return default(UserStat);

            try
            {
                return UserStatExt.FromJSON(new JSONPropertyBag(stringVal));
            }
            catch (Exception)
            {
                return default(UserStat);
            }
        }

        public static string Serialize(UserStat stat)
        {
            return UserStatExt.ToJSON(stat).ToString();
        }

        public static bool TryGetValueAsUserStatArray(this JSONPropertyBag Owner, string key, out UserStat[] value)
        {
            value = null;
            return Owner.TryGetValueAsArray<UserStat>(key, GetUserStatFromObject, out value);
        }

        public static UserStat[] GetValueAsUserStatArray(this JSONPropertyBag Owner, string key)
        {
            return Owner.GetValueAsArray<UserStat>(key, GetUserStatFromObject);
        }
    
    }
}
