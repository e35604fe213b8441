/*
 * Converts VendorShelfItem values to and from JSONPropertyBag form using the short keys "id",
 * "it", "pr", "sn" and "tr". Reading goes through GetVendorShelfItemFromObject, which takes a
 * VendorShelfItem, a nested bag or JSON text parsed by Parse, and the array readers reuse it
 * through the bag's generic array helpers. Field reads lean on the other extensions: the id comes
 * through GetValueAsMongoObjectId and the listing name through GetValueAsCharName, so each field
 * keeps those readers' fallbacks to default values.
 */
using System;
using ShroudDatabase;
using Quavolia.SotA.Operations;

namespace Quavolia.Common.Network
{
    public static class VendorShelfItemExt
    {
        private const string kIdKey = "id";
        private const string kItemKey = "it";
        private const string kPriceKey = "pr";
        private const string kListingCharNameKey = "sn";
        private const string kTimeRemainingKey = "tr";
        
        public static VendorShelfItem GetValueAsVendorShelfItem(this JSONPropertyBag Owner, string key)
        {
            VendorShelfItem result;
            Owner.TryGetValueAsVendorShelfItem(key, out result);
            return result;
        }

        public static bool TryGetValueAsVendorShelfItem(this JSONPropertyBag Owner, string key, out VendorShelfItem value)
        {
            object objval;
            // Success means only that a non-null value was present; an unsupported value type
            // still returns true with default(VendorShelfItem).
            if (Owner.TryGetValue(key, out objval) && (objval != null))
            {
                value = GetVendorShelfItemFromObject(objval);
                return true;
            }
        
            value = default(VendorShelfItem);
            return false;
        }

        private static VendorShelfItem GetVendorShelfItemFromObject(object v)
        {
            if (v is System.String)
                return Parse((string)v);
            if (v is VendorShelfItem)
                return (VendorShelfItem)v;
            if (v is JSONPropertyBag)
                return VendorShelfItemExt.FromJSON((JSONPropertyBag)v);
            return default(VendorShelfItem);
        }

        private static VendorShelfItem FromJSON(JSONPropertyBag Bag)
        {
            if (Bag == null)
            {
                return new VendorShelfItem();
            }
            else
            {
                // Each field is read independently, so a missing or unreadable key leaves just
                // that field at whatever its Get reader returns; a missing "sn" gives
                // default(CharName).
                return new VendorShelfItem()
                {
                    Id = Bag.GetValueAsMongoObjectId(kIdKey),
                    Item = Bag.GetValueAsJSONPropertyBag(kItemKey),
                    Price = Bag.GetValueAsInt32(kPriceKey),
                    ListingCharName = Bag.GetValueAsCharName(kListingCharNameKey),
                    TimeRemaining = Bag.GetValueAsTimeSpan(kTimeRemainingKey)
                };
            }
        }
        
        public static JSONPropertyBag ToJSON(VendorShelfItem Item)
        {
            // ListingCharName is stored as the CharName itself, and CharName's
            // CreateJSONSerializableObject gives the comma-joined text that GetValueAsCharName can
            // parse back.
            return new JSONPropertyBag(4)
            {
                { kIdKey, Item.Id },
                { kItemKey, Item.Item },
                { kPriceKey, Item.Price },
                { kListingCharNameKey, Item.ListingCharName },
                { kTimeRemainingKey, Item.TimeRemaining }
            };
        }

        /// <summary>
        /// Empty text and any exception while building the bag give default(VendorShelfItem).
        /// </summary>
        private static VendorShelfItem Parse(string stringVal)
        {
            if (string.IsNullOrEmpty(stringVal))
                return default(VendorShelfItem);

            try
            {
                return VendorShelfItemExt.FromJSON(new JSONPropertyBag(stringVal));
            }
            catch (Exception)
            {
                return default(VendorShelfItem);
            }
        }

        /// <summary>
        /// VendorShelfItem.ToString calls this, so an item's string form is this JSON text.
        /// </summary>
        public static string Serialize(VendorShelfItem shelfItem)
        {
            return VendorShelfItemExt.ToJSON(shelfItem).ToString();
        }

        public static bool TryGetValueAsVendorShelfItemArray(this JSONPropertyBag Owner, string key, out VendorShelfItem[] value)
        {
            value = null;
            return Owner.TryGetValueAsArray<VendorShelfItem>(key, GetVendorShelfItemFromObject, out value);
        }

        public static VendorShelfItem[] GetValueAsVendorShelfItemArray(this JSONPropertyBag Owner, string key)
        {
            return Owner.GetValueAsArray<VendorShelfItem>(key, GetVendorShelfItemFromObject);
        }
    
    }
}
