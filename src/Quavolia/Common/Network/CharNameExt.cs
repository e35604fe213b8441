/*
 * Reads CharName values out of a JSONPropertyBag, accepting a CharName, a CharNameClass or the
 * comma-joined text "id,first,last[,gender]" that CharName.CreateJSONSerializableObject writes.
 * TryGetCharNameFromString does the string parsing. GetCharNameFromString and CharName.Parse call
 * it but drop its success flag, and the array and nullable readers hand those converters to the
 * bag's generic TryGetValueAsArray and TryGetValueAsNullable helpers. The Get forms return
 * whatever the Try forms leave, so a missing key yields default(CharName).
 */
using ShroudDatabase;

namespace Quavolia.Common.Network
{
    public static class CharNameExt
    {
        public static bool TryGetValueAsCharName(this JSONPropertyBag Owner, string key, out CharName value)
        {
            object objval;
            if (!Owner.TryGetValue(key, out objval) || objval == null)
            {
                value = default(CharName);
                return false;
            }

            if (objval is CharName)
            {
                value = (CharName)objval;
                return true;
            }
            if (objval is CharNameClass)
            {
                value = (CharName)(CharNameClass)objval;
                return true;
            }
            if (objval is string)
            {
                return TryGetCharNameFromString(out value, (objval as string));
            }

            value = default(CharName);
            return false;
        }

        public static bool TryGetCharNameFromString(out CharName value, string val)
        {
            // Splits on every comma, and fewer than three parts fails. For "id,Ann,Lee" parts has
            // three entries and Gender becomes 0, while "id,Ann,Lee,1" sets Gender to 1. Parts
            // past the fourth are ignored, and a non-numeric fourth part makes int.Parse throw.
            string[] parts = val.Split(new char[] { ',' });
            if (parts.Length < 3)
            {
                value = default(CharName);
                return false;
            }
            value.CharacterId = new MongoObjectId(parts[0]);
            value.FirstName = parts[1];
            value.LastName = parts[2];
            value.Gender = (CharacterGender)((parts.Length < 4) ? 0 : int.Parse(parts[3]));
            return true;
        }

        /// <summary>
        /// Ignores the success flag, so text with fewer than three parts yields default(CharName)
        /// rather than failing.
        /// </summary>
        private static CharName GetCharNameFromString(string val)
        {
            CharName charName;
            TryGetCharNameFromString(out charName, val);
            return charName;
        }
        
        public static bool TryGetValueAsCharNameArray(this JSONPropertyBag Owner, string key, out CharName[] value)
        {
            value = null;
            // The element converter casts each element to string, so it handles only the
            // comma-joined form, unlike TryGetValueAsCharName, which also takes CharName and
            // CharNameClass.
            return Owner.TryGetValueAsArray<CharName>(key, obj => { 
                
                return GetCharNameFromString((string)obj); 
                }, out value);
        }
        
        public static CharName[] GetValueAsCharNameArray(this JSONPropertyBag Owner, string key)
        {
            return Owner.GetValueAsArray<CharName>(key, obj => { 
                
                return GetCharNameFromString((string)obj); 
                });
        }

        public static CharName GetValueAsCharName(this JSONPropertyBag Owner, string key)
        {
            CharName result;
            Owner.TryGetValueAsCharName(key, out result);
            return result;
        }

        public static bool TryGetValueAsNullableCharName(this JSONPropertyBag Owner, string key, out CharName? value)
        {
            return Owner.TryGetValueAsNullable<CharName>(key, v => 
            {
                // A string with fewer than three parts still converts, to default(CharName),
                // because CharName.Parse ignores the parse result.
                return (v is CharName) ? (CharName)v :
                       (v is CharNameClass) ? (CharName)(CharNameClass)v :
                       CharName.Parse((string)v);
            }, out value);
        }
        
        public static CharName? GetValueAsNullableCharName(this JSONPropertyBag Owner, string key)
        {
            CharName? result;
            Owner.TryGetValueAsNullableCharName(key, out result);
            return result;
        }
    }
}
