/*
 * Records one vendor sale or refund, with eKind telling which. It hands both its string and JSON
 * forms to VendorSoldItemExt, whose ToJSON stores SceneId as text.
 */
using Quavolia.Common.Network;
using ShroudDatabase;

namespace Quavolia.SotA.Operations
{
    public struct VendorSoldItem : IJSONSerializeHelper
    {
        public int VendorId;
        public SceneId SceneId;
        public JSONPropertyBag Item;
        public int Proceeds;
        public string BuyerName;
        public eKind Kind;

        public override string ToString()
        {
            return VendorSoldItemExt.Serialize(this);
        }

        object IJSONSerializeHelper.CreateJSONSerializableObject()
        {
            return VendorSoldItemExt.ToJSON(this);
        }

        public enum eKind : int
        {
            Sale = 0,
            Refund = 1,
        }
    }
}
