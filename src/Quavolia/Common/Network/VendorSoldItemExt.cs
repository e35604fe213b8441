/*
 * Converts VendorSoldItem values to and from JSONPropertyBag form under the short keys "id", "sc",
 * "it", "pr", "bn" and "k". GetVendorSoldItemFromObject is the single converter behind every
 * reader, taking a VendorSoldItem, a nested bag, or JSON text that Parse turns into a bag. ToJSON
 * writes the bag and Serialize turns it into text. VendorSoldItem's ToString and
 * IJSONSerializeHelper members call those two.
 */
using System;
using ShroudDatabase;
using Quavolia.SotA.Operations;

namespace Quavolia.Common.Network
{
    public static class VendorSoldItemExt
    {
        /// <summary>
        /// Holds the vendor's int id. VendorShelfItemExt uses the same "id" key for a
        /// MongoObjectId, so the keys only have meaning per type.
        /// </summary>
        private const string kVendorIdKey = "id";
        private const string kSceneIdKey = "sc";
        private const string kItemKey = "it";
        private const string kProceedsKey = "pr";
        private const string kBuyerNameKey = "bn";
        private const string kKindKey = "k";

        public static VendorSoldItem GetValueAsVendorSoldItem(this JSONPropertyBag Owner, string key)
        {
            VendorSoldItem result;
            Owner.TryGetValueAsVendorSoldItem(key, out result);
            return result;
        }

        public static bool TryGetValueAsVendorSoldItem(this JSONPropertyBag Owner, string key, out VendorSoldItem value)
        {
            object objval;
            // True for any present non-null value, even one that converts to
            // default(VendorSoldItem).
            if (Owner.TryGetValue(key, out objval) && (objval != null))
            {
                value = GetVendorSoldItemFromObject(objval);
                return true;
            }

            value = default(VendorSoldItem);
            return false;
        }

        private static VendorSoldItem GetVendorSoldItemFromObject(object v)
        {
            if (v is System.String)
                return Parse((string)v);
            if (v is VendorSoldItem)
                return (VendorSoldItem)v;
            if (v is JSONPropertyBag)
                return VendorSoldItemExt.FromJSON((JSONPropertyBag)v);
            return default(VendorSoldItem);
        }

        private static VendorSoldItem FromJSON(JSONPropertyBag bag)
        {
            if (bag == null)
                return new VendorSoldItem();
            // SceneId is written as its ToString text and read back through GetValueAsSceneId.
            // Kind is read as the eKind enum, where 0 is Sale and 1 is Refund.
            return new VendorSoldItem()
                {
                    VendorId = bag.GetValueAsInt32(kVendorIdKey),
                    SceneId = bag.GetValueAsSceneId(kSceneIdKey),
                    Item = bag.GetValueAsJSONPropertyBag(kItemKey),
                    Proceeds = bag.GetValueAsInt32(kProceedsKey),
                    BuyerName = bag.GetValueAsString(kBuyerNameKey),
                    Kind = bag.GetValueAsEnum<VendorSoldItem.eKind>(kKindKey)
                };
        }

        public static JSONPropertyBag ToJSON(VendorSoldItem Item)
        {
            return new JSONPropertyBag(4)
            {
                { kVendorIdKey, Item.VendorId },
                { kSceneIdKey, Item.SceneId.ToString() },
                { kItemKey, Item.Item },
                { kProceedsKey, Item.Proceeds },
                { kBuyerNameKey, Item.BuyerName },
                { kKindKey, Item.Kind},
            };
        }

        /// <summary>
        /// Empty text and any exception while building the bag give default(VendorSoldItem).
        /// </summary>
        private static VendorSoldItem Parse(string stringVal)
        {
            if (string.IsNullOrEmpty(stringVal))
                return default(VendorSoldItem);

            try
            {
                return VendorSoldItemExt.FromJSON(new JSONPropertyBag(stringVal));
            }
            catch (Exception)
            {
                return default(VendorSoldItem);
            }
        }

        public static string Serialize(VendorSoldItem soldItem)
        {
            return VendorSoldItemExt.ToJSON(soldItem).ToString();
        }

        public static bool TryGetValueAsVendorSoldItemArray(this JSONPropertyBag Owner, string key, out VendorSoldItem[] value)
        {
            value = null;
            return Owner.TryGetValueAsArray<VendorSoldItem>(key, GetVendorSoldItemFromObject, out value);
        }

        /// <summary>
        /// Each array element goes through GetVendorSoldItemFromObject, which returns a default
        /// value for elements of unsupported types.
        /// </summary>
        public static VendorSoldItem[] GetValueAsVendorSoldItemArray(this JSONPropertyBag Owner, string key)
        {
            return Owner.GetValueAsArray<VendorSoldItem>(key, GetVendorSoldItemFromObject);
        }

    }
}
