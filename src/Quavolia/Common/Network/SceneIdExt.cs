/*
 * Reads SceneId values from a JSONPropertyBag as a single value, a nullable value or an array. It
 * also converts a SceneId to and from text of the form Name or Name/Scenario. Each reader accepts
 * a stored string, SceneId struct or SceneIdClass and sends strings through Parse, so JSON and XML
 * text follow the same rules. The Get methods wrap the Try methods and return the default or null
 * when the read fails.
 */
namespace Quavolia.Common.Network
{
    public static partial class SceneIdExt
    {
        /// <summary>
        /// Unlike the PlotId converter, this maps unknown types and null to default(SceneId) and
        /// does not throw.
        /// </summary>
        static System.Converter<object, ShroudDatabase.SceneId> sm_sceneIdCntr = new System.Converter<object, ShroudDatabase.SceneId>((object v) => {
                return (v is ShroudDatabase.SceneId) ? ((ShroudDatabase.SceneId)v) :
                    (v is ShroudDatabase.SceneIdClass) ? ((ShroudDatabase.SceneId)(ShroudDatabase.SceneIdClass)v) :
                    (v is string) ? Parse((string)v) :
                    default(ShroudDatabase.SceneId);
            });

        public static bool TryGetValueAsNullableSceneId(this JSONPropertyBag Owner, string key, out ShroudDatabase.SceneId? sceneId)
        {
            return Owner.TryGetValueAsNullable<ShroudDatabase.SceneId>(key, sm_sceneIdCntr, out sceneId);
        }

        public static System.Nullable<ShroudDatabase.SceneId> GetValueAsNullableSceneId(this JSONPropertyBag Owner, string key)
        {
            ShroudDatabase.SceneId? sceneId;
            Owner.TryGetValueAsNullableSceneId(key, out sceneId);
            return sceneId;
        }

        public static ShroudDatabase.SceneId GetValueAsSceneId(this JSONPropertyBag Owner, string key)
        {
            ShroudDatabase.SceneId sceneId;
            TryGetValueAsSceneId(Owner, key, out sceneId);
            return sceneId;
        }

        public static bool TryGetValueAsSceneId(this JSONPropertyBag Owner, string key, out ShroudDatabase.SceneId value)
        {
            object obj;
            // A missing key and a stored null both end at the default with false.
            if (Owner.TryGetValue(key, out obj))
            {
                if (obj != null)
                {
                    if (obj is string)
                    {
                        value = Parse((string)obj);
                    }
                    else if (obj is ShroudDatabase.SceneId)
                    {
                        value = (ShroudDatabase.SceneId)obj;
                    }
                    else if(obj is ShroudDatabase.SceneIdClass)
                    {
                        value = (ShroudDatabase.SceneId)(ShroudDatabase.SceneIdClass)obj;
                    }
                    else
                    {
                        value = default(ShroudDatabase.SceneId);
                        return false;
                    }
                    return true;
                }
            }
            value = default(ShroudDatabase.SceneId);
            return false;
        }
    }
}

namespace Quavolia.Common.Network
{
    public static partial class SceneIdExt
    {
        public static ShroudDatabase.SceneId[] GetValueAsSceneIdArray (this JSONPropertyBag Owner, string key) {
            ShroudDatabase.SceneId[] value;
            TryGetValueAsSceneIdArray (Owner, key, out value);
            return value;
        }

        public static bool TryGetValueAsSceneIdArray (this JSONPropertyBag Owner, string key, out ShroudDatabase.SceneId[] value) {
            object obj;
            if (!Owner.TryGetValue (key, out obj)) {
                value = null;
                return false;
            }
            // A stored null counts as found: the array is null and the result is true.
            if (obj == null) {
                value = null;
                return true;
            }
            // A non-list value gives null here, and false below.
            var collection = obj as System.Collections.IList;
            if (collection == null) {
                value = null;
                return false;
            }
            value = new ShroudDatabase.SceneId[collection.Count];
            // Unrecognised elements, null included, become default(SceneId) and do not fail the
            // read.
            for (int i = 0; i < collection.Count; i++) {
                if (collection[i] is string) {
                    value[i] = ShroudDatabase.SceneId.Parse ((string)collection[i]);
                }
                else if (collection[i] is ShroudDatabase.SceneId) {
                    value[i] = ((ShroudDatabase.SceneId)collection[i]);
                }
                else if (collection[i] is ShroudDatabase.SceneIdClass) {
                    value[i] = ((ShroudDatabase.SceneId)((ShroudDatabase.SceneIdClass)collection[i]));
                }
                else {
                    value[i] = default (ShroudDatabase.SceneId);
                }
            }
            return true;
        }
    }



    public static partial class SceneIdExt
    {
        public static ShroudDatabase.SceneId Parse (string value)
        {
            // Null or empty text gives SceneId.Empty, whose Name and Scenario are both null.
            if (string.IsNullOrEmpty (value)) {
                return ShroudDatabase.SceneId.Empty;
            }

            // Only the first slash splits the text, so "a/b/c" gives Name "a" and Scenario "b/c".
            int idx = value.IndexOf ('/');
            if (idx < 0) {
                return new ShroudDatabase.SceneId (value);
            }

            // A slash only at the end is dropped, so "town/" gives Name "town" with no scenario. A
            // lone "/" trims to empty, and the constructor throws ArgumentNullException.
            if (idx == value.Length - 1) {
                return new ShroudDatabase.SceneId (value.TrimEnd ('/'));
            } else {
                // For "town/siege" idx is 4, so Name is "town" and Scenario is the 5 characters
                // from index 5, "siege". A leading slash leaves an empty Name, and the constructor
                // throws.
                return new ShroudDatabase.SceneId (value.Substring (0, idx), value.Substring (idx + 1, value.Length-(idx+1)));
            }
        }

        /// <summary>
        /// Reverse of Parse. With no scenario it writes only Name, which is null for Empty;
        /// otherwise it writes Name/Scenario. Parse gives back the same value as long as Name holds
        /// no slash.
        /// </summary>
        public static string Serialize (this ShroudDatabase.SceneId SceneId)
        {
            if (SceneId.Scenario == null) {
                return SceneId.Name;
            } else {
                return (SceneId.Name ?? string.Empty) + "/" + SceneId.Scenario;
            }
        }
    }
}
