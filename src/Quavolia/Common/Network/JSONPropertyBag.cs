using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace Quavolia.Common.Network
{
    /// <summary>
    /// The JSON object MiniJSON builds and writes. Values arrive in the decoder's forms: numbers as
    /// double, ids and other typed values as strings, objects as JSONPropertyBag and arrays as
    /// ArrayList, so each getter also accepts those forms. A missing key or a null value gives the
    /// type's default.
    /// </summary>
    public class JSONPropertyBag : Dictionary<string, object>
    {
        public JSONPropertyBag()
        {
        }

        public JSONPropertyBag(int capacity)
            : base(capacity)
        {
        }

        /// <summary>
        /// Parses JSON text that holds an object. Bad text, or text holding any other value, throws.
        /// </summary>
        public JSONPropertyBag(string json)
        {
            JSONPropertyBag parsed = MiniJSON.jsonDecode(json) as JSONPropertyBag;
            if (parsed == null)
            {
                throw new FormatException("JSON text is not an object: " + json);
            }

            foreach (KeyValuePair<string, object> entry in parsed)
            {
                Add(entry.Key, entry.Value);
            }
        }

        public override string ToString()
        {
            return MiniJSON.jsonEncode(this);
        }

        private object GetValueOrNull(string key)
        {
            object value;
            return TryGetValue(key, out value) ? value : null;
        }

        public string GetValueAsString(string key)
        {
            object value = GetValueOrNull(key);
            return (value == null || value is string) ? (string)value : Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Accepts the member's name (or its number as text), a number, or the enum itself.
        /// </summary>
        public T GetValueAsEnum<T>(string key) where T : struct
        {
            object value = GetValueOrNull(key);
            if (value == null)
            {
                return default(T);
            }

            if (value is T)
            {
                return (T)value;
            }

            if (value is string)
            {
                return (T)Enum.Parse(typeof(T), (string)value);
            }

            return (T)Enum.ToObject(typeof(T), Convert.ToInt64(value, CultureInfo.InvariantCulture));
        }

        public int GetValueAsInt32(string key)
        {
            object value = GetValueOrNull(key);
            return value == null ? 0 : Convert.ToInt32(value, CultureInfo.InvariantCulture);
        }

        public JSONPropertyBag GetValueAsJSONPropertyBag(string key)
        {
            return (JSONPropertyBag)GetValueOrNull(key);
        }

        /// <summary>
        /// MiniJSON writes a TimeSpan as its invariant text, e.g. "1.02:03:04".
        /// </summary>
        public TimeSpan GetValueAsTimeSpan(string key)
        {
            object value = GetValueOrNull(key);
            if (value == null)
            {
                return TimeSpan.Zero;
            }

            if (value is string)
            {
                return TimeSpan.Parse((string)value, CultureInfo.InvariantCulture);
            }

            return (TimeSpan)value;
        }

        /// <summary>
        /// A missing key returns false with null. A key holding null returns true with null, and
        /// any other value goes through converter.
        /// </summary>
        public bool TryGetValueAsNullable<T>(string key, Converter<object, T> converter, out T? value) where T : struct
        {
            object objval;
            if (!TryGetValue(key, out objval))
            {
                value = null;
                return false;
            }

            value = (objval == null) ? (T?)null : converter(objval);
            return true;
        }

        /// <summary>
        /// A missing key or a value that is not a list returns false with null; a key holding null
        /// returns true with null. Every element goes through converter.
        /// </summary>
        public bool TryGetValueAsArray<T>(string key, Converter<object, T> converter, out T[] value)
        {
            object objval;
            if (!TryGetValue(key, out objval))
            {
                value = null;
                return false;
            }

            if (objval == null)
            {
                value = null;
                return true;
            }

            IList list = objval as IList;
            if (list == null)
            {
                value = null;
                return false;
            }

            value = new T[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                value[i] = converter(list[i]);
            }

            return true;
        }

        public T[] GetValueAsArray<T>(string key, Converter<object, T> converter)
        {
            T[] value;
            TryGetValueAsArray<T>(key, converter, out value);
            return value;
        }
    }
}
