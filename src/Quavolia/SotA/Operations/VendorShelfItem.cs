/*
 * Holds one item listed on a vendor shelf and hands both its text form and its JSON form to
 * VendorShelfItemExt, so ToString returns JSON text.
 */
using System;
using Quavolia.Common.Network;
using ShroudDatabase;

namespace Quavolia.SotA.Operations
{
    public struct VendorShelfItem : IJSONSerializeHelper
    {
        public MongoObjectId Id;
        public JSONPropertyBag Item;
        public int Price;
        public CharName ListingCharName;
        public TimeSpan TimeRemaining;

        public override string ToString()
        {
            return VendorShelfItemExt.Serialize(this);
        }

        object IJSONSerializeHelper.CreateJSONSerializableObject()
        {
            return VendorShelfItemExt.ToJSON(this);
        }
    }
}
