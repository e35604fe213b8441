/*
 * Extension readers that get a PlotId, a nullable PlotId or a PlotId array from a JSONPropertyBag.
 * The stored value may be a string, a PlotId struct or a PlotIdClass. The Try methods report
 * success, while the Get wrappers ignore that flag and return the default or null when the read
 * fails.
 */
using System;
using System.Collections;
using ShroudDatabase;

namespace Quavolia.Common.Network
{
    public static partial class PlotIdExt
    {
        /// <summary>
        /// Converter passed to TryGetValueAsNullable. A value that is neither PlotId nor
        /// PlotIdClass is cast to string, so any other type throws InvalidCastException, and null
        /// reaches Parse and gives PlotId.Empty.
        /// </summary>
        private static Converter<object, PlotId> sm_plotIdCntr = new Converter<object, PlotId>(ConvertToPlotId);
        private static PlotId ConvertToPlotId(object v)
        {
            return (v is PlotId) ? ((PlotId)v) : (v is PlotIdClass ? (PlotId)(PlotIdClass)v : PlotId.Parse((string)v));
        }

        public static bool TryGetValueAsNullablePlotId(this JSONPropertyBag Owner, string key, out PlotId? plotId)
        {
            return Owner.TryGetValueAsNullable<PlotId>(key, sm_plotIdCntr, out plotId);
        }

        public static PlotId? GetValueAsNullablePlotId(this JSONPropertyBag Owner, string key)
        {
            PlotId? plotId;
            TryGetValueAsNullablePlotId(Owner, key, out plotId);
            return plotId;
        }

        public static PlotId GetValueAsPlotId(this JSONPropertyBag Owner, string key)
        {
            PlotId plotId;
            TryGetValueAsPlotId(Owner, key, out plotId);
            return plotId;
        }

        public static bool TryGetValueAsPlotId(this JSONPropertyBag Owner, string key, out PlotId value)
        {
            object obj;
            // A missing key and a stored null both return false with a default PlotId.
            if (Owner.TryGetValue(key, out obj) && (obj != null))
            {
                if (obj is string)
                {
                    // Uses the constructor, not Parse, so an empty string gives a PlotId with Id
                    // "" that is not equal to PlotId.Empty.
                    value = new PlotId((string)obj);
                }
                else if (obj is PlotId)
                {
                    value = (PlotId)obj;
                }
                else if (obj is PlotIdClass)
                {
                    value = (PlotId)(PlotIdClass)obj;
                }
                else
                {
                    value = default (PlotId);
                    return false;
                }
                return true;
            }

            value = default (PlotId);
            return false;
        }
    }
}

namespace Quavolia.Common.Network
{
    public static partial class PlotIdExt
    {
        public static PlotId[] GetValueAsPlotIdArray (this JSONPropertyBag Owner, string key) {
            PlotId[] value;
            TryGetValueAsPlotIdArray (Owner, key, out value);
            return value;
        }

        public static bool TryGetValueAsPlotIdArray (this JSONPropertyBag Owner, string key, out PlotId[] value) {
            object obj;
            if (!Owner.TryGetValue (key, out obj)) {
                value = null;
                return false;
            }
            // A stored null counts as found: the array is null but the result is true.
            if (obj == null) {
                value = null;
                return true;
            }
            // A non-list value gives null here, and false below.
            var collection = obj as IList;
            if (collection == null) {
                value = null;
                return false;
            }
            value = new PlotId[collection.Count];
            // Elements of an unknown type, null included, become default(PlotId) and do not fail
            // the read. For ["p1", 5] the result is { PlotId("p1"), default } and true.
            for (int i = 0; i < collection.Count; i++) {
                if (collection[i] is string) {
                    value[i] = PlotId.Parse ((string)collection[i]);
                }
                else if (collection[i] is PlotId) {
                    value[i] = ((PlotId)collection[i]);
                }
                else if (collection[i] is PlotIdClass) {
                    value[i] = (PlotId)((PlotIdClass)collection[i]);
                }
                else {
                    value[i] = default (PlotId);
                }
            }
            return true;
        }
    }
}
