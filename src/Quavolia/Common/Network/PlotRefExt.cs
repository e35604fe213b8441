/*
 * Converts a PlotRef to and from a JSONPropertyBag with three keys (scene, plot, user) and to and
 * from that bag's text. It also reads a PlotRef from a bag field stored as text, as a PlotRef or
 * as a nested bag.
 */
using ShroudDatabase;

namespace Quavolia.Common.Network
{
    public static class PlotRefExt
    {
        const string kSceneIdKey = "sc";
        const string kPlotIdKey = "pl";
        const string kUserIdKey = "us";

        public static PlotRef GetValueAsPlotRef (this JSONPropertyBag Owner, string key) {
            PlotRef value;
            TryGetValueAsPlotRef (Owner, key, out value);
            return value;
        }

        public static bool TryGetValueAsPlotRef (this JSONPropertyBag Owner, string key, out PlotRef value) {
            object obj;
            if (!Owner.TryGetValue (key, out obj)) {
                value = null;
                return false;
            }
            // A stored null is not a string, so it reaches the failure branch. An empty string
            // passes through Parse and gives null with a true result.
            if (obj is string) {
                value = Parse ((string)obj);
            }
            else if (obj is PlotRef) {
                value = ((PlotRef)obj);
            }
            else if (obj is JSONPropertyBag) {
                value = FromJSON ((JSONPropertyBag)obj);
            }
            else {
                value = null;
                return false;
            }
            return true;
        }


        /// <summary>
        /// plotRef must be non-null; its three fields go under the same keys that FromJSON reads
        /// back.
        /// </summary>
        public static JSONPropertyBag ToJSON(PlotRef plotRef) {
            return new JSONPropertyBag(3) {
                { kSceneIdKey, plotRef.SceneId },
                { kPlotIdKey, plotRef.PlotId },
                { kUserIdKey, plotRef.UserId }
            };
        }

        public static PlotRef FromJSON(JSONPropertyBag Bag)
        {
            // Missing keys are not rejected; the scene and plot readers return their defaults for
            // an absent or unreadable field.
            return new PlotRef(Bag.GetValueAsSceneId(kSceneIdKey), Bag.GetValueAsPlotId(kPlotIdKey), Bag.GetValueAsMongoObjectId(kUserIdKey));
        }

        public static PlotRef Parse (string Value) {
            if (string.IsNullOrEmpty (Value)) {
                return null;
            }
            return FromJSON (new JSONPropertyBag (Value));
        }

        public static string Serialize (PlotRef plotRef) {
            return ToJSON (plotRef).ToString ();
        }
    }
}
