/*
 * Converts between JSON text and object graphs. Decoding yields JSONPropertyBag for objects,
 * ArrayList for arrays, double for numbers, plus bool, null, string, and DataBuffer for a
 * nonstandard DATA(...) form. Encoding walks dictionaries, enumerables, primitives and DataBuffers
 * into a StringBuilder. Decoding first copies the input into a pooled CharArray. A recursive
 * descent parser then advances one shared index by ref and reuses a single pooled StringBuilder as
 * scratch space for every string and number. Short object keys are interned through a lock-guarded
 * StringCache, and jsonDeepClone chains the encoder into the decoder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Globalization;

using UnityEngine;

namespace Quavolia.Common.Network
{
	/// <summary>
	/// This class encodes and decodes JSON strings.
	/// Spec. details, see http://www.json.org/
	/// All numbers are parsed to doubles.
	/// </summary>
    public class MiniJSON
    {
        /// <summary>
        /// Token kinds returned by nextToken and lookAhead. TOKEN_NONE means end of input or a
        /// character that starts no token, and the parse methods treat it as an error.
        /// </summary>
        private const int TOKEN_NONE = 0;
        private const int TOKEN_CURLY_OPEN = 1;
        private const int TOKEN_CURLY_CLOSE = 2;
        private const int TOKEN_SQUARED_OPEN = 3;
        private const int TOKEN_SQUARED_CLOSE = 4;
        private const int TOKEN_COLON = 5;
        private const int TOKEN_COMMA = 6;
        private const int TOKEN_STRING = 7;
        private const int TOKEN_NUMBER = 8;
        private const int TOKEN_TRUE = 9;
        private const int TOKEN_FALSE = 10;
        private const int TOKEN_NULL = 11;
        private const int TOKEN_DATA = 12;

		/// <summary>
		/// Initial capacity for StringBuilders created when the encode pool is empty.
		/// </summary>
		private const int BUILDER_CAPACITY = 2000;
        /// <summary>
        /// The byte order mark and its byte-swapped form. eatWhitespace skips both, so text that
        /// starts with a BOM still parses.
        /// </summary>
        private const char utfSignal1 = (char) 0xFEFF;
        private const char utfSignal2 = (char) 0xFFFE;

		/// <summary>
		/// Pools of at most four reusable buffers each. GetObject returns null when a pool is
		/// empty, so each caller falls back to allocating and hands the buffer back afterwards.
		/// </summary>
		private readonly static ObjCache<CharArray> _charArrayCache = new ObjCache<CharArray>(4);
		private readonly static ObjCache<StringBuilder> _encodeSBCache = new ObjCache<StringBuilder>(4);
		private readonly static ObjCache<StringBuilder> _decodeSBCache = new ObjCache<StringBuilder>(4);

		/// <summary>
		/// Preallocated strings for one-digit object keys, indexed by the digit's value, so such
		/// keys cost no allocation.
		/// </summary>
		private readonly static string[] _digits = {"0", "1", "2", "3", "4", "5", "6", "7", "8", "9"};
        /// <summary>
        /// Interns object keys of up to four characters, other than single digits, so repeated keys
        /// share one string instance. It is not synchronized itself, so every use goes through
        /// _stringCacheLocker.
        /// </summary>
        private static StringCache _stringCache = new StringCache(256);
        private static readonly object _stringCacheLocker = new object();

        /// <summary>
        /// Number of fractional digits appendDouble keeps. The value also serves as the countdown
        /// of its digit loop.
        /// </summary>
        private enum DecimalPlaces
        {
            Four = 4,
            Eight = 8
        }

        /// <summary>
        /// Reusable fixed-capacity character buffer with a separate logical length, so one
        /// allocation can hold inputs of any size up to MaxLength. The indexer checks against the
        /// logical length, not the capacity, so reading past the current content throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        protected class CharArray
        {
            private readonly char[] _chars;
            private int _length;

            public CharArray(int length)
            {
                _chars = new char[length];
                _length = length;
            }

            public int MaxLength
            {
                get { return _chars.Length; }
            }

            public int Length
            {
                get { return _length; }
            }

            public char this[int index]
            {
                get
                {
                    if (index < 0 || index >= _length)
                    {
                        throw new ArgumentOutOfRangeException();
                    }

                    return _chars[index];
                }
            }

            /// <summary>
            /// Overwrites the buffer with the string and sets Length to match. An empty string is
            /// accepted and gives Length 0, while a null or over-capacity string throws. Characters
            /// past the new length stay stale but cannot be reached through the indexer.
            /// </summary>
            public CharArray CopyFrom(string stringVal)
            {
                if (stringVal == null || stringVal.Length > _chars.Length)
                {
                    throw new ArgumentException();
                }

                int len = _length = stringVal.Length;
                for (int Idx = 0; Idx < len; ++Idx)
                {
                    _chars[Idx] = stringVal[Idx];
                }

                return this;
            }

            public CharArray CopyFrom(StringBuilder builder)
            {
                if (builder == null || builder.Length > _chars.Length)
                {
                    throw new ArgumentException();
                }

                int len = _length = builder.Length;
                for (int Idx = 0; Idx < len; ++Idx)
                {
                    _chars[Idx] = builder[Idx];
                }

                return this;
            }

            /// <summary>
            /// Unlike the other overloads, this rejects a zero length. It also rejects a length
            /// larger than either the source or this buffer.
            /// </summary>
            public CharArray CopyFrom(char[] chars, int length)
            {
                if (chars == null || length > _chars.Length || length <= 0 || length > chars.Length)
                {
                    throw new ArgumentException();
                }

                _length = length;
                Array.Copy(chars, _chars, length);

                return this;
            }

            public override string ToString()
            {
                return _chars != null ? new string(_chars, 0, _length) : base.ToString();
            }
        }

		public MiniJSON()
		{
		}

        /// <summary>
        /// Decodes the first length characters of json. A pooled CharArray is used when it is large
        /// enough; otherwise one of exactly length is allocated. Whichever array was used goes back
        /// into the pool in the finally block, even when parsing throws. The result holds no
        /// reference to the array, since strings are copied out with ToString.
        /// </summary>
        public static object jsonDecode(char[] json, int length)
        {
            if (json == null || length < 1 || length > json.Length)
            {
                throw new ArgumentException("json == null || length < 1 || length > json.Length");
            }

            CharArray charArray = _charArrayCache.GetObject();
            try
            {
                if (charArray == null || length > charArray.MaxLength)
                {
                    charArray = new CharArray(length);
                }

                charArray.CopyFrom(json, length);
                return jsonDecode(charArray);
            }
            finally
            {
                _charArrayCache.AddObject(charArray);
            }
        }

		/// <summary>
		/// Follows the same path as the char[] overload. An empty string passes CopyFrom and then
		/// fails in parseValue with a parse exception.
		/// </summary>
		public static object jsonDecode(string json)
		{
		    if (json == null)
		    {
		        throw new ArgumentNullException("json");
		    }

            CharArray charArray = _charArrayCache.GetObject();
            try
            {
                if (charArray == null || json.Length > charArray.MaxLength)
                {
                    charArray = new CharArray(json.Length);
                }

                charArray.CopyFrom(json);
			    return jsonDecode(charArray);
            }
            finally
            {
                _charArrayCache.AddObject(charArray);
            }
		}
		
		private static object jsonDecode(CharArray charArray)
		{
            // One scratch builder serves the whole parse. parseString returns it rather than a new
            // string, so each caller must copy the content out before the next string, number or
            // DATA token overwrites it.
            StringBuilder tmpBuffer = _decodeSBCache.GetObject() ?? new StringBuilder();
            try
            {
			    int index = 0;
			    // Only the first value is parsed; anything after it in the input is not examined.
			    return parseValue(charArray, ref index, tmpBuffer);
            }
            finally
            {
                tmpBuffer.Length = 0;
                _decodeSBCache.AddObject(tmpBuffer);
            }
		}
		
		/// <summary>
		/// Returns the JSON text for json, or null when serializeValue reports failure. Only the
		/// top-level value must be non-null; nested nulls are written as null. ToString copies the
		/// text out before the finally block clears the pooled builder.
		/// </summary>
		public static string jsonEncode(object json)
		{
		    if (json == null)
		    {
		        throw new ArgumentNullException();
		    }

            StringBuilder builder = _encodeSBCache.GetObject() ?? new StringBuilder(BUILDER_CAPACITY);
            try
            {
                var success = serializeValue(json, builder);
                return (success ? builder.ToString() : null);
            }
            finally
            {
                builder.Length = 0;
                _encodeSBCache.AddObject(builder);
            }
		}

        /// <summary>
        /// Encodes into a caller-supplied array instead of allocating a string. length receives the
        /// number of characters written, or 0 on failure. Output longer than outChars throws
        /// InvalidOperationException before anything is copied.
        /// </summary>
        public static bool jsonEncode(object json, char[] outChars, out int length)
        {
            if (outChars == null || json == null)
            {
                throw new ArgumentNullException();
            }

            StringBuilder builder = _encodeSBCache.GetObject() ?? new StringBuilder(BUILDER_CAPACITY);
            try
            {
                bool success = serializeValue(json, builder);
                if (success)
                {
                    if (outChars.Length < builder.Length)
                    {
                        throw new InvalidOperationException(string.Format("output size of {0} bytes exceeds buffer of size={1}", builder.Length, outChars.Length));
                    }

                    builder.CopyTo(0, outChars, 0, builder.Length);
                    length = builder.Length;
                }
                else
                {
                    length = 0;
                }

                return success;
            }
            finally
            {
                builder.Length = 0;
                _encodeSBCache.AddObject(builder);
            }
        }

        /// <summary>
        /// Copies a value by encoding it to text and decoding that text, so the result has the
        /// decoder's types rather than the original ones. Dictionaries come back as
        /// JSONPropertyBag, other collections as ArrayList, and numbers as double. Enums come back
        /// as their numeric value, DateTime as text, and Int64 values outside the Int32 range as
        /// strings. Returns null if encoding reports failure.
        /// </summary>
        public static object jsonDeepClone(object json)
        {
            if (json == null)
            {
                throw new ArgumentNullException();
            }

            StringBuilder builder = _encodeSBCache.GetObject() ?? new StringBuilder(BUILDER_CAPACITY);
            try
            {
                bool success = serializeValue(json, builder);
                if (!success)
                {
                    return null;
                }

                CharArray charArray = _charArrayCache.GetObject();
                try
                {
                    if (charArray == null || builder.Length > charArray.MaxLength)
                    {
                        charArray = new CharArray(builder.Length);
                    }

                    charArray.CopyFrom(builder);
                    return jsonDecode(charArray);
                }
                finally
                {
                    _charArrayCache.AddObject(charArray);
                }
            }
            finally
            {
                builder.Length = 0;
                _encodeSBCache.AddObject(builder);
            }
        }
		
		/// <summary>
		/// Parses an object starting at its '{' and returns after consuming the matching '}'.
		/// Commas are skipped wherever they appear, so repeated or trailing commas are accepted.
		/// Reaching end of input, or a character that starts no token, throws with the index and
		/// the whole input text in the message.
		/// </summary>
		protected static JSONPropertyBag parseDictionary(CharArray json, ref int index, StringBuilder tmpBuffer)
		{
			var table = new JSONPropertyBag(8);
			// ditch opening brace
			nextToken(json, ref index);
            while (true)
			{
				var token = lookAhead(json, index);
				if (token == TOKEN_NONE)
				{
				    throw new Exception(string.Format("MiniJSON.parseDictionary:Missing End brace, index={0}, json=\"{1}\"", index, json));
				}
				if (token == TOKEN_COMMA)
				{
					nextToken(json, ref index);
					continue;
				}
				if (token == TOKEN_CURLY_CLOSE)
				{
					nextToken(json, ref index);
					return table;
				}
				
				// name
                StringBuilder nameBuilder = parseString(json, ref index, tmpBuffer);
			    string name;
                // Picks the cheapest string for the key: the empty string, a preallocated digit,
                // an interned short key, or a fresh string when the key is longer than four
                // characters. Example: key "7" yields _digits[7], and repeated "id" keys share one
                // instance while it stays in _stringCache.
                if (nameBuilder.Length == 0)
                {
                    name = string.Empty;
                }
                else if (nameBuilder.Length == 1 && nameBuilder[0] >= '0' && nameBuilder[0] <= '9')
                {
                    name = _digits[nameBuilder[0] - '0'];
                }
                else if (nameBuilder.Length <= 4)
                {
                    try
                    {
                        lock (_stringCacheLocker)
                        {
                            name = _stringCache.InsertElement(nameBuilder);
                        }
                    }
                    catch (Exception e)
                    {
                        name = nameBuilder.ToString();
                        _stringCache = new StringCache(256);
                        UnityEngine.Debug.LogException(e);
                    }
                }
                else
                {
                    name = nameBuilder.ToString();
                }

                // :
			    token = nextToken(json, ref index);
			    if (token != TOKEN_COLON)
			    {
			        throw new Exception(string.Format("MiniJSON:Expected colon at index={0}, json=\"{1}\"", index, json));
			    }
					
				// value
				object value = parseValue(json, ref index, tmpBuffer);
				
				table[name] = value;
			}
		}
		
		/// <summary>
		/// Parses an array starting at its '[' into an ArrayList, returning after the matching ']'.
		/// As in parseDictionary, commas are skipped rather than required, so "[1 2]" yields two
		/// elements. End of input or an unknown character throws.
		/// </summary>
		protected static ArrayList parseArray(CharArray json, ref int index, StringBuilder tmpBuffer)
		{
			var array = new ArrayList();
			
			// ditch opening bracket
			nextToken(json, ref index);
			
			var done = false;
			while(!done) {
				
				var token = lookAhead(json, index);
				if (token == TOKEN_NONE) {
					throw new Exception(string.Format("MiniJSON.parseArray:Missing ending bracket, index={0}, json=\"{1}\"", index, json));
				}
				else if (token == TOKEN_COMMA) {
					nextToken(json, ref index);
				}
				else if (token == TOKEN_SQUARED_CLOSE) {
					nextToken(json, ref index);
					break;
				}
				else {
					var value = parseValue(json, ref index, tmpBuffer);
					array.Add(value);
				}
			}
			
            return array;
		}
		
		/// <summary>
		/// Dispatches on the next token without consuming it, so each parse method sees its own
		/// opening character. Literals are consumed here since they carry no further content.
		/// </summary>
		protected static object parseValue(CharArray json, ref int index, StringBuilder tmpBuffer)
		{
			switch (lookAhead(json, index))
			{
			case (TOKEN_STRING):
			    return parseString(json, ref index, tmpBuffer).ToString();
			case (TOKEN_NUMBER):
				return parseNumber(json, ref index, tmpBuffer);
			case (TOKEN_CURLY_OPEN):
				return parseDictionary(json, ref index, tmpBuffer);
			case (TOKEN_SQUARED_OPEN):
				return parseArray(json, ref index, tmpBuffer);
			case (TOKEN_TRUE):
				nextToken(json, ref index);
				return (true);
			case (TOKEN_FALSE):
				nextToken(json, ref index);
				return (false);
			case (TOKEN_NULL):
				nextToken(json, ref index);
				return (null);
			case (TOKEN_DATA):
				return parseDataBuffer(json, ref index, tmpBuffer);
			}
			throw new Exception(string.Format("MiniJSON.parseValue: Failed parse at index={0}, json=\"{1}\"", index, json));
		}
		
        /// <summary>
        /// Reads the DATA( form. nextToken consumes the five-character prefix, then the characters
        /// up to but not including ')' are gathered and decoded. Whitespace right after the prefix
        /// is skipped, but whitespace inside the payload is kept. Without a closing ')' the rest of
        /// the input is taken.
        /// </summary>
        private static DataBuffer parseDataBuffer(CharArray json, ref int index, StringBuilder tmpBuffer)
        {
            tmpBuffer.Length = 0;
            nextToken(json, ref index);
            eatWhitespace(json, ref index);

            // When the input ends right after the prefix, this read throws
            // ArgumentOutOfRangeException from the CharArray indexer.
            char input = json[index];

            while (index != json.Length)
            {
                input = json[index++];
                if (input == ')')
                {
                    break;
                }

                tmpBuffer.Append(input);
            }

            return Base64Encoder.Decode(tmpBuffer);
        }
		
        protected static StringBuilder parseString(CharArray json, ref int index, StringBuilder tmpBuffer)
        {
			char c;
			StringBuilder s = tmpBuffer;
			s.Length = 0;

			eatWhitespace(json, ref index);

			// "
			c = json[index++];
			
			bool complete = false;
			while (!complete) {
				
				if (index == json.Length) {
					break;
				}

				// get next char
				c = json[index++];
				
				// found end char?
				if (c == '"') {
					complete = true;
					break;
				
				// not escaped?	
				} 
				else if (c != '\\') {
					s.Append(c);
					continue;
				}
				
				if (index == json.Length) {
					break;
				}

				c = json[index++];

				if (c == '"') {
					s.Append('"');
					continue;
				}

				if (c == '\\') {
					s.Append('\\');
					continue;
				}
				
				if (c == '/') {
					s.Append('/');
					continue;
				}

				if (c == 'b') {
					s.Append('\b');
					continue;
				}

				if (c == 'f') {
					s.Append('\f');
					continue;
				}

				if (c == 'n') {
					s.Append('\n');
					continue;
				}

				if (c == 'r') {
					s.Append('\r');
					continue;
				}

				if (c == 't') {
					s.Append('\t');
					continue;
				}

				if (c == 'u') {
					var remainingLength = json.Length - index;
					if (remainingLength < 4) {
						break;
					}

					var codePoint = parseHexChar(json[index]);
					if (codePoint < 0) {
						break;
					}

					index++;
					
					// convert the integer codePoint to a unicode char and add to string
					int uniPoint = codePoint * 16 * 16 * 16;
					codePoint = parseHexChar(json[index]);
					if (codePoint < 0) {
						break;
					}
					
					index++;
					uniPoint += codePoint * 16 * 16;
					
					codePoint = parseHexChar(json[index]);
					if (codePoint < 0) {
						break;
					}
					index++;
					uniPoint += codePoint* 16;
					
					codePoint = parseHexChar(json[index]);
					if (codePoint < 0) {
						break;
					}
					index++;
					uniPoint += codePoint;

					c = (char)uniPoint;
					s.Append(c);
					continue;
				}
			}
			
			if(!complete) {
		        throw new Exception(string.Format("MiniJSON.parseString:missing end quote. index={0}, json=\"{1}\"", index, json));
			}

			return s;
		}
		
		/// <summary>
		/// Returns the value 0 to 15 of a hex digit in either case, or -1 for any other character.
		/// For example, 'c' gives 12.
		/// </summary>
		protected static int parseHexChar(char c)
		{
			// digits
			if (c >= '0' && c <= '9')
				return (c - '0');

			// letters uppercase
			if (c >= 'A' && c <= 'F')
				return (c - 'A' + 10);
			
			// letters lowercase
			if (c >= 'a' && c <= 'f')
				return (c - 'a' + 10);
			
			return -1;
		}
		
        /// <summary>
        /// Parses the number starting at index and leaves index just past its last character.
        /// Usually getLastIndexOfNumber computes the value directly. Only when 'e' or 'E' was seen
        /// is the span copied into the scratch builder and handed to double.Parse with invariant
        /// formatting, so the current culture's decimal separator has no effect.
        /// </summary>
        protected static double parseNumber(CharArray json, ref int index, StringBuilder tmpBuffer)
        {
            eatWhitespace(json, ref index);

            double number;
            bool fullyParsed;
            int lastIndex = getLastIndexOfNumber(json, index, out number, out fullyParsed);
            if (!fullyParsed)
            {
                // The span runs from index to lastIndex inclusive. Example: at "1e3," lastIndex is
                // 2, so three characters are copied and parsed as 1000.
                int numberLength = lastIndex - index + 1;                
                tmpBuffer.Length = 0;
                for (int i = 0; i < numberLength; i++)
                {
                    tmpBuffer.Append(json[index + i]);
                }

                number = double.Parse(tmpBuffer.ToString(), NumberFormatInfo.InvariantInfo);
            }

            index = lastIndex + 1;
            return number;
        }

        /// <summary>
        /// Scans characters from the set of digits, signs, '.', 'e' and 'E', returning the index of
        /// the last one while building the value. Each digit does result*10+digit, '.' sets
        /// divideAmount to 1, each later digit multiplies divideAmount by 10, and '-' marks the
        /// result negative. Example: "-12.50" gives 1250 / 100 = 12.5, negated to -12.5. A '+' is
        /// skipped, and 'e' or 'E' clears fullyParsed.
        /// </summary>
        protected static int getLastIndexOfNumber(CharArray json, int index, out double result, out bool fullyParsed)
        {
            fullyParsed = true;
            result = 0;

            int lastIndex;
            bool isNegative = false;
            double divideAmount = 0;

            for (lastIndex = index; lastIndex < json.Length; lastIndex++)
            {
                int i;
                // The position in this set doubles as the digit value for 0 to 9; 10 is '+', 11
                // '-', 12 '.', and 13 and 14 are the exponent letters.
                if ((i = "0123456789+-.eE".IndexOf(json[lastIndex])) == -1)
                {
                    break;
                }

                // single digit found
                if (i <= 9)
                {
                    result = result*10 + i;
                    divideAmount *= 10;
                }
                else if (i != 10)
                {
                    if (i == 11)
                    {
                        isNegative = true;

                    }
                    else if (i == 12)
                    {
                        divideAmount = 1;
                    }
                    else
                    {
                        fullyParsed = false;
                    }
                }
            }

            if (divideAmount != 0)
            {
                result = result / divideAmount;
            }

            if (isNegative)
            {
                result *= -1;
            }

			// The loop stops one past the number, so step back to its last character.
			return lastIndex - 1;
		}
		
		/// <summary>
		/// Advances index over spaces, tabs, line breaks and the two byte order marks, stopping at
		/// the first other character or at the end.
		/// </summary>
		protected static void eatWhitespace(CharArray json , ref int index)
		{
			while (index < json.Length)
			{
				var c = json[index];
				if ((c == ' ') || (c == '\t') || (c == '\n') || (c == '\r') || (c == utfSignal1) || (c == utfSignal2))
				{
					index++;
					continue;
				}
				break;
			}
		}
		
		/// <summary>
		/// Peeks at the next token by running nextToken on a copy of index, so the caller's
		/// position does not move.
		/// </summary>
		protected static int lookAhead(CharArray json, int index)
		{
			var saveIndex = index;
			return nextToken(json, ref saveIndex);
		}
		
		/// <summary>
		/// Skips whitespace, then classifies the next character and advances past the token's
		/// marker. Punctuation, a quote, or the first digit or '-' of a number advances one
		/// character; true, false, null and the DATA( prefix advance over the whole word.
		/// TOKEN_NONE is returned at end of input and for an unknown character, with index left on
		/// that character.
		/// </summary>
		protected static int nextToken(CharArray json, ref int index)
		{
			eatWhitespace(json, ref index);

			if (index == json.Length)
			{
				return TOKEN_NONE;
			}
			
			char c = json[index];
			index++;
			
			switch (c)
			{
			case '{':
				return TOKEN_CURLY_OPEN;
			case '}':
				return TOKEN_CURLY_CLOSE;
			case '[':
				return TOKEN_SQUARED_OPEN;
			case ']':
				return TOKEN_SQUARED_CLOSE;
			case ',':
				return TOKEN_COMMA;
			case '"':
				return TOKEN_STRING;

		    case '0':
		    case '1':
		    case '2':
		    case '3':
		    case '4':
		    case '5':
		    case '6':
		    case '7':
		    case '8':
		    case '9':
		    case '-':
				return TOKEN_NUMBER;
			case ':':
				return TOKEN_COLON;
			}
			
			index--;
			
			// Each keyword check first ensures enough characters remain, so the indexer never
			// reads past the content. Keywords are matched as prefixes, with no check of what
			// follows them.
			var remainingLength = json.Length - index;

			// false
            if (remainingLength >= 5)
            {
                if (json[index] == 'f' &&
                    json[index + 1] == 'a' &&
                    json[index + 2] == 'l' &&
                    json[index + 3] == 's' &&
                    json[index + 4] == 'e')
                {
                    index += 5;
                    return TOKEN_FALSE;
                }
            }

			// true			
            if (remainingLength >= 4)
            {
                if (json[index] == 't' &&
                    json[index + 1] == 'r' &&
                    json[index + 2] == 'u' &&
                    json[index + 3] == 'e')
                {
                    index += 4;
                    return TOKEN_TRUE;
                }
            }
			
			// null				
            if (remainingLength >= 4)
            {
                if (json[index] == 'n' &&
                    json[index + 1] == 'u' &&
                    json[index + 2] == 'l' &&
                    json[index + 3] == 'l')
                {
                    index += 4;
                    return TOKEN_NULL;
                }
            }
			
			// DataBuffer
			if(remainingLength >= 5) {
                if (json[index] == 'D' &&
                    json[index + 1] == 'A' &&
                    json[index + 2] == 'T' &&
                    json[index + 3] == 'A' &&
                    json[index + 4] == '(')
                {
                    index += 5;
                    return TOKEN_DATA;
                }
			}
			
			return TOKEN_NONE;
		}
		
		/// <summary>
		/// Writes {"key":value,...}, taking each key from ToString and escaping it like any string;
		/// every entry but the first is preceded by a comma. If a value reports failure it returns
		/// false at once, leaving a partial object in the builder, which the public callers clear
		/// anyway.
		/// </summary>
		protected static bool serializeDictionary(IDictionary anObject, StringBuilder builder)
		{
			builder.Append("{");

			var e = anObject.GetEnumerator();
            var firstItem = true;
            while (e.MoveNext()) {
				var key = e.Key.ToString();
				var value = e.Value;
				
                if (!firstItem) {
					builder.Append(",");
				}
				
				serializeString(key, builder);
				builder.Append(":");
				if (!serializeValue(value, builder))
					return false;

				firstItem = false;
			}

			builder.Append("}");
			return true;
		}
		
		/// <summary>
		/// Uses the same scheme as serializeDictionary for any enumerable, producing [a,b,...]; an
		/// empty one gives [].
		/// </summary>
		protected static bool serializeCollection(IEnumerable anArray, StringBuilder builder)
		{
			builder.Append("[");
			var firstItem = true;

			foreach (var value in anArray)
			{
				if (!firstItem) {
					builder.Append(",");
				}
				
				if (!serializeValue(value, builder))
                {
					return false;
				}

				firstItem = false;
			}

			builder.Append("]");
			return true;
		}

        /// <summary>
        /// The order of the checks matters. Helper objects and enums are converted first, and
        /// string is tested before IEnumerable, since a string would otherwise become an array of
        /// character codes. IDictionary is tested before IEnumerable since dictionaries are
        /// enumerable too. Non-primitive types without a case, such as decimal or Guid, are written
        /// as their ToString text in quotes.
        /// </summary>
        protected static bool serializeValue(object value, StringBuilder builder)
        {
            if (value is IJSONSerializeHelper)
            {
                value = ((IJSONSerializeHelper) value).CreateJSONSerializableObject();
            } 
            else if (value is Enum)
            {
                // An enum becomes its underlying integral value and then takes the primitive
                // branch, so a member with value 2 is written as 2.
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            }

            if (value == null)
            {
                builder.Append("null");
            } 
            else if (value is string) 
			{
                serializeString((string)value, builder);
			} 
            else if (value is IDictionary)
			{
                serializeDictionary(value as IDictionary, builder);
			} 
            else if (value is IEnumerable)
			{
                serializeCollection(value as IEnumerable, builder);
			}
            else if (value is DataBuffer)
            {
                serializeDataBuffer(value as DataBuffer, builder);
            }
            else if (value is DateTime)
            {
                // The time is converted to UTC and written with the invariant culture's default
                // format inside quotes, so it decodes as a plain string.
                builder.AppendFormat(CultureInfo.InvariantCulture, "\"{0}\"", ((DateTime)value).ToUniversalTime());
            }
            else if(value.GetType().IsPrimitive)
            {
                serializePrimitive(value as IConvertible, builder);
            }
            else
            {
                serializeValue(value.ToString(), builder);
            }


			return true;
		}
		
        /// <summary>
        /// Writes a primitive without culture-dependent formatting: booleans as true or false,
        /// integers in base ten, and char as its numeric code ('A' gives 65). float keeps up to
        /// four decimals and double up to eight. Type codes outside these cases throw
        /// InvalidOperationException.
        /// </summary>
        private static void serializePrimitive(IConvertible primValue, StringBuilder builder)
        {
            switch (primValue.GetTypeCode())
            {
                case TypeCode.Boolean:
                {
                    builder.Append((bool)primValue ? "true" : "false");
                }
                break;

                case TypeCode.Byte:
                {
                    appendUInt64(builder, (byte)primValue);
                }
                break;

                case TypeCode.SByte:
                {
                    appendInt64(builder, (sbyte)primValue);
                }
                break;

                case TypeCode.Int16:
                {
                    appendInt64(builder, (short)primValue);
                }
                break;

                case TypeCode.Int32:
                {
                    appendInt64(builder, (int)primValue);
                }
                break;

                // Int64 values that do not fit in an Int32 are written in quotes, so the decoder,
                // which turns bare numbers into double, returns them as exact strings. Example:
                // 5000000000 fails the int round trip and is written as "5000000000", while 42
                // stays bare.
                case TypeCode.Int64:
                {
                    long val = (long)primValue;
                    bool qs = !(((int)val) == val);
                    if (qs)
                    {
                        builder.Append("\"");
                    }

                    appendInt64(builder, val);
                    if (qs)
                    {
                        builder.Append("\"");
                    }
                }
                break;

                case TypeCode.UInt16:
                {
                    appendUInt64(builder, (ushort)primValue);
                }
                break;

                case TypeCode.UInt32:
                {
                    appendUInt64(builder, (uint)primValue);
                }
                break;

                // Applies the same rule to UInt64, checked against the UInt32 range.
                case TypeCode.UInt64:
                {
                    ulong val = (ulong)primValue;
                    bool qs = !(((uint)val) == val);
                    if (qs)
                    {
                        builder.Append("\"");
                    }

                    appendUInt64(builder, val);
                    if (qs)
                    {
                        builder.Append("\"");
                    }
                }
                break;

                case TypeCode.Char:
                {
                    appendInt64(builder, (char)primValue);
                }
                break;

                case TypeCode.Single:
                {
                    appendSingle(builder, (float)primValue);
                }
                break;

                case TypeCode.Double:
                {
                    appendDouble(builder, (double)primValue);
                }
                break;

                default:
                    throw new InvalidOperationException("Unhandled type: " + primValue.GetType().Name);
            }
        }

        /// <summary>
        /// Writes DATA(, the custom encoding, then ). This is not standard JSON; only nextToken's
        /// TOKEN_DATA check and parseDataBuffer read it back.
        /// </summary>
        private static void serializeDataBuffer(DataBuffer dataBuffer, StringBuilder builder)
        {
            builder.Append("DATA(");
            Base64Encoder.Encode(dataBuffer, builder);
            builder.Append(")");
        }

		protected static void serializeString(string aString, StringBuilder builder)
		{
			builder.Append("\"");

            CharArray charArray = _charArrayCache.GetObject();
            if (charArray == null || aString.Length > charArray.MaxLength)
            {
                charArray = new CharArray(aString.Length);
            }

            charArray.CopyFrom(aString);

            for(int Idx=0; Idx<charArray.Length; Idx++)
			{
                var c = charArray[Idx];
				if (c == '"')
				{
					builder.Append("\\\"");
					continue;
				}

				if (c == '\\')
				{
					builder.Append("\\\\");
					continue;
				}
					
				if (c == '\b')
				{
					builder.Append("\\b");
					continue;
				}

				if (c == '\f')
				{
					builder.Append("\\f");
					continue;
				}

				if (c == '\n')
				{
					builder.Append("\\n");
					continue;
				}

				if (c == '\r')
				{
					builder.Append("\\r");
					continue;
				}

				if (c == '\t')
				{
					builder.Append("\\t");
					continue;
				}
				
				int codepoint = c;
				if (codepoint < 32)
				{
					var div = codepoint / 16;
					var mod = codepoint % 16;
					builder.Append("\\u00");
					builder.Append(hexDigits[div]);
					builder.Append(hexDigits[mod]);
				}
				else
				{
					builder.Append(c);
				}
			}
			
			builder.Append("\"");

            _charArrayCache.AddObject(charArray);
		}
		
        private static char[] hexDigits = {
            '0', '1', '2', '3', '4', '5', '6', '7',
            '8', '9', 'A', 'B', 'C', 'D', 'E', 'F'
        };

        private static void appendUInt64(StringBuilder builder, UInt64 uintVal)
        {
            appendUInt64(builder, uintVal, 0, '0', 10);
        }

        /// <summary>
        /// Counts the digits first, at least one so that 0 prints as "0". It then appends that many
        /// pad characters, or padAmount if larger, and overwrites them from the right with the
        /// digits. Example: 407 with padAmount 5 appends "00000" and fills the last three to give
        /// "00407".
        /// </summary>
        private static void appendUInt64(StringBuilder builder, UInt64 uintVal, UInt32 padAmount, char padChar, UInt32 baseVal)
        {
            UInt32 numDigits = 0;
            UInt64 checkVal = uintVal;
            // Get number of digits to add. No leading zeros are added unless an integer other than zero was passed.
            // Example: adding the number 0 in base 10 results in "0", NOT "". 
            do
            {
                checkVal /= baseVal;
                ++numDigits;
            }
            while (checkVal > 0);

            // Add a zero for every point we are padded up
            builder.Append(padChar, (int)Math.Max(padAmount, numDigits)); // Not really a fast way of doing this

            int insertIndex = builder.Length;
            while (numDigits > 0)
            {
                --insertIndex;
                builder[insertIndex] = hexDigits[uintVal % baseVal];
                uintVal /= baseVal;
                --numDigits;
            }
        }

        private static void appendInt64(StringBuilder builder, Int64 intVal)
        {
            appendInt64(builder, intVal, 0, '0', 10);
        }

        /// <summary>
        /// Writes '-' and then the magnitude, so any padding goes after the sign. For example, -5
        /// yields -1 + 5 + 1 = 5 and prints "-5".
        /// </summary>
        private static void appendInt64(StringBuilder builder, Int64 intVal, UInt32 padAmount, char padChar, UInt32 baseVal)
        {
            if (intVal < 0)
            {
                builder.Append('-');
                // Don't care about a fast way to do this because signed numbers might be bad for performance.

                // Can't simply negate then cast because of the case of intVal == Int64.MinValue
                // -9223372036854775808 == Int64.MinValue
                // Int64.MaxValue  ==  9223372036854775807
                // Int64.MinValue  == -9223372036854775808
                //         (Int64.MaxValue + 1) == (-1 * Int64.MinValue) == Int64.MinValue
                // 
                UInt64 uintVal = unchecked((UInt64)(-1 - intVal + 1));
                appendUInt64(builder, uintVal, padAmount, padChar, baseVal);
            }
            else
            {
                appendUInt64(builder, (UInt64)intVal, padAmount, padChar, baseVal);
            }
        }

        private static void appendSingle(StringBuilder builder, Single singleVal)
        {
            appendDouble(builder, singleVal, DecimalPlaces.Four, 0, '0');
        }

        private static void appendDouble(StringBuilder builder, double doubleVal)
        {
            appendDouble(builder, doubleVal, DecimalPlaces.Eight, 0, '0');
        }

        /// <summary>
        /// Rounds to the chosen number of decimals in decimal arithmetic, where halves round to
        /// even, then writes the integer part and the fraction without trailing zeros. For example,
        /// Four turns 2.71828 into 27183 / 10000 = 2.7183. The cast to decimal throws
        /// OverflowException for NaN, infinities and magnitudes beyond the decimal range.
        /// </summary>
        private static void appendDouble(StringBuilder builder, double doubleVal, DecimalPlaces decimalPlaces, UInt32 padAmount, char padChar)
        {
            if (decimalPlaces == 0)
            {
                appendInt64(builder, (Int64)Math.Round(doubleVal), padAmount, padChar, 10);
            }
            else
            {
                int factor = decimalPlaces == DecimalPlaces.Four ? 10000 : 100000000;
                decimal first = Math.Round((decimal)doubleVal * factor) / factor;
                long firstPart = (long) first;
                // A zero integer part is written by hand so the sign of values such as -0.25
                // survives.
                if (firstPart == 0)
                {
                    builder.Append(first < 0 ? "-0" : "0");
                }
                else
                {
                    appendInt64(builder, firstPart, padAmount, padChar, 10);
                }
				// A whole number stops here, so 3.0 prints as "3" with no decimal point.
				decimal second = Math.Abs( first - firstPart );
				if( second == Math.Floor( second ) ) {
					return;
				}
                builder.Append('.');

                // Each pass shifts one decimal digit left, writing '0' while the value is still
                // below 1. Example: -0.0625 with Four writes "-0" and '.', then 0.625 writes '0'.
                // After 6.25, 62.5 and 625 the places run out and 625 is appended, giving
                // "-0.0625".
                while (decimalPlaces > 0)
                {
					if( second == Math.Floor( second ) ) {
						break;
					}
                    second *= 10;
                    if (second < 1)
                    {
                        builder.Append('0');
                    }

                    --decimalPlaces;
                }

                appendUInt64(builder, (UInt64)Math.Floor(second));
            }
        }

        // Encoding customized for the DataBuffers: every character is an offset from '0', '!' pads the end.
        public static class Base64Encoder
        {
            /// <summary>
            /// Values 0 to 63 map to '0' through 'o'. That range contains neither ')' nor the
            /// padding char, so parseDataBuffer can stop at the first ')'.
            /// </summary>
            private const char kBaseEncodeChar = '0';

            private const char kPaddingChar = '!';

            /// <summary>
            /// Packs every three bytes into four six-bit characters. The first holds b0's low six
            /// bits, the second b0's top two bits over bits 2 to 5 of b1, and the third b1's top
            /// two bits over bits 2 to 5 of b2. The fourth holds b2's top two bits over the low two
            /// bits of b1 and of b2. Decode reverses exactly this layout.
            /// </summary>
            public static void Encode(DataBuffer InBuffer, StringBuilder outString)
            {
                var dataBuff = InBuffer.GetBufferSegment();
                var length = (int)InBuffer.Length;

                int i = 0;
                for (; i + 3 <= length; i += 3)
                {
                    byte b0 = dataBuff[i];
                    byte b1 = dataBuff[i + 1];
                    byte b2 = dataBuff[i + 2];

                    char c = (char)(kBaseEncodeChar + (b0 & 0x3F));
                    outString.Append(c);
                    c = (char)(kBaseEncodeChar + ((b0 & 0xC0) + (b1 & 0x3F)) / 4);
                    outString.Append(c);
                    c = (char)(kBaseEncodeChar + ((b1 & 0xC0) + (b2 & 0x3F)) / 4);
                    outString.Append(c);
                    c = (char)(kBaseEncodeChar + ( ( (b2 & 0xC0) + ( (b1 & 0x03) * 16) ) / 4 + (b2 & 0x03) ));
                    outString.Append( c );
                }

                // One or two leftover bytes still produce four characters, with a missing second
                // byte taken as 0. remaining is 2 for one leftover byte and 1 for two, and that
                // many '!' are appended. Example: 4 bytes give 8 characters plus "!!", 10 in all.
                if (i < length) 
                {
                    int remaining = 3 - (length - i);
                    byte b0 = dataBuff[i];
                    byte b1 = (remaining == 1) ? dataBuff[i + 1] : (byte)0;

                    char c = (char)(kBaseEncodeChar + (b0 & 0x3F));
                    outString.Append( c );
                    c = (char)(kBaseEncodeChar + ( (b0 & 0xC0) + (b1 & 0x3F) ) / 4);
                    outString.Append( c );
                    c = (char)(kBaseEncodeChar + ((b1 & 0xC0) / 4));
                    outString.Append(c);
                    c = (char)(kBaseEncodeChar + ((b1 & 0x03) * 4));
                    outString.Append(c);

                    // Pad extra data with the padding char
                    if (remaining == 2)
                    {
                        outString.Append(kPaddingChar);
                    }

                    outString.Append(kPaddingChar);
                }
            }

            /// <summary>
            /// Strips the trailing '!' characters, decodes each group of four remaining characters
            /// into three bytes, then shortens the result by the number of '!' seen. Example: 10
            /// characters ending in "!!" leave 8, giving dataLen 6 and a final length of 4. Each
            /// group reads four characters, so the unpadded length must be a multiple of four.
            /// </summary>
            public static DataBuffer Decode(StringBuilder inString)
            {
	            // Determine the amount of padding chars in the string
	            int charCount = inString.Length;
	            int eqCount = 0;
	            while (charCount > 0 && inString[charCount-1] == kPaddingChar)
	            {
		            charCount--;
		            eqCount++;
	            }

	            int dataLen = charCount * 3 / 4;
	            DataBuffer outBuffer = new DataBuffer(dataLen);
	            outBuffer.Position = dataLen;
	            outBuffer.SetLength(outBuffer.Position);
	            outBuffer.Position = dataLen - eqCount;

	            var dataBuff = outBuffer.GetBufferSegment();
	            int j = 0;
	            for (int i = 0; i < charCount; i += 4)
	            {  
		            byte b0 = (byte)(inString[i] - kBaseEncodeChar);
		            byte b1 = (byte)(inString[i+1] - kBaseEncodeChar);
		            byte b2 = (byte)(inString[i+2] - kBaseEncodeChar);
		            byte b3 = (byte)(inString[i+3] - kBaseEncodeChar);

		            byte odat1 = (byte)(b0 + ((b1 & 0x30) * 4));
		            byte odat2 = (byte)(((b1 & 0x0F) * 4) + ((b2 & 0x30) * 4) + ((b3 & 0x0C) / 4));
		            byte odat3 = (byte)(((b2 & 0x0F) * 4)+((b3 & 0x30) * 4)+(b3 & 0x03));

		            dataBuff[j] = odat1;
		            dataBuff[j+1] = odat2;
		            dataBuff[j+2] = odat3;
		            j += 3;
	            }
	            outBuffer.SetLength(dataLen - eqCount);

	            return outBuffer;
            }
        }
    }

    /// <summary>
    /// Bounded set of distinct strings kept in ordinal sorted order, so lookups can binary search
    /// straight from a StringBuilder without allocating a string. When it is full, a random entry
    /// is evicted to make room.
    /// </summary>
    public class StringCache
    {
        private readonly int cacheSize;
        private readonly List<string> elements;
        private readonly System.Random rnd;

        public StringCache(int CacheSize)
        {
            if (CacheSize <= 0)
            {
                throw new ArgumentOutOfRangeException("CacheSize", "CacheSize <= 0");
            }

            cacheSize = CacheSize;
            elements = new List<string>(CacheSize);
            rnd = new System.Random();
        }

        public int Count
        {
            get { return elements.Count; }
        }

        /// <summary>
        /// Returns the cached instance equal to sb's content, or adds a new string at its sorted
        /// position. A random eviction before the insertion point shifts that point down by one.
        /// </summary>
        public string InsertElement(StringBuilder sb)
        {
            int Index = FindElement(sb);
            string retVal;

            if (Index >= 0)
            {
                // Element is already there
                retVal = elements[Index];
            }
            else
            {
                // A negative FindElement result is the complement of the insertion point. On an
                // empty cache it is -1, whose complement 0 is where the first string goes.
                Index = ~Index;
                if (elements.Count < cacheSize)
                {
                    retVal = sb.ToString();
                }
                else
                {
                    // Remove a random element
                    int randIdx = rnd.Next(elements.Count);
                    elements.RemoveAt(randIdx);
                    if (Index > randIdx)
                    {
                        --Index;
                    }

                    retVal = sb.ToString();
                }

                elements.Insert(Index, retVal);
            }

            return retVal;
        }

        /// <summary>
        /// Returns the index of the string equal to sb, or the complement of where it would be
        /// inserted. Walking sb one character at a time, it keeps [MinIndex, MaxIndex] as the run
        /// of entries sharing sb's prefix so far. FindLowElement finds the run's first entry and
        /// FindHighElement its last. An empty sb throws, so parseDictionary handles empty keys
        /// itself.
        /// </summary>
        public int FindElement(StringBuilder sb)
        {
            if (sb == null)
            {
                throw new ArgumentNullException("sb");
            }
            
            int SrcLen = sb.Length;
            if (SrcLen == 0)
            {
                throw new ArgumentOutOfRangeException("sb", "sb.Length must be > 0");
            }

            int MinIndex = 0;

            int MaxIndex = elements.Count - 1;
            int UpperMaxIndex;
            
            for (int Idx = 0; Idx < SrcLen; ++Idx)
            {
                // Example with ["ab", "abc", "b"] and sb "abd": position 0 narrows the run to
                // 0..1. Position 1 keeps 0..1, then drops "ab" because it ends there. At position
                // 2, 'c' is below 'd', so ~2 is returned and "abd" goes between "abc" and "b".
                MinIndex = FindLowElement(sb[Idx], Idx, MinIndex, MaxIndex, out UpperMaxIndex);
                if (MinIndex < 0)
                {
                    // Element doesn't exist and the one directly inserted before    
                    return MinIndex;
                }

                string check = elements[MinIndex];
                int checkLen = check.Length;
                if (Idx + 1 == SrcLen)
                {
                    // Reached the end of sb
                    // We can go ahead and return the value of MinIndex
                    // MinIndex only equals the correct value of the checked element if matches are found through each element we check,
                    // which is possible since we check elements in order of shortest to longest
                    if (checkLen > SrcLen)
                    {
                        // The element in the list is longer than the string - EXIT! 
                        // No match
                        return ~MinIndex;
                    }

                    break;
                }

                MaxIndex = FindHighElement(sb[Idx], Idx, MinIndex + 1, UpperMaxIndex);
                // No other entry shares this prefix, so the only candidate is the one at MinIndex.
                // The rest of the two strings is compared directly to decide between a match,
                // insertion before it, or insertion after it.
                if (MaxIndex < 0)
                {
                    // We can safely assume that our string is larger than the checked value 
                    int MinLength = Math.Min(SrcLen, checkLen);
                    for (++Idx; Idx < MinLength; ++Idx)
                    {
                        if (check[Idx] < sb[Idx])
                        {
                            return ~(MinIndex + 1);
                        }

                        if (check[Idx] > sb[Idx])
                        {
                            return ~MinIndex;
                        }
                    }

                    if (checkLen < SrcLen)
                    {
                        return ~(MinIndex + 1);
                    }

                    if (checkLen > SrcLen)
                    {
                        return ~MinIndex;
                    }

                    break;
                }
                
                // The entry at MinIndex is exactly the prefix read so far. Being shorter, it sorts
                // first in the run and has no character at the next position, so it is dropped
                // before that position is searched.
                if (checkLen <= Idx + 1)
                {
                    ++MinIndex;
                }
            }

            return MinIndex;
        }

        /// <summary>
        /// Binary search within [MinIndex, MaxIndex] for the first entry whose character at Pos
        /// equals MatchC. A match pulls MaxIndex onto the midpoint and keeps searching left.
        /// UpperMaxIndex reports the bound left after cuts above MatchC, so the following high
        /// search skips entries already known to be larger. With no match it returns the complement
        /// of the insertion point.
        /// </summary>
        private int FindLowElement(char MatchC, int Pos, int MinIndex, int MaxIndex, out int UpperMaxIndex)
        {
            UpperMaxIndex = MaxIndex;
			
            while (true)
            {
                if (MinIndex > MaxIndex)
                {
                    return ~MinIndex;
                }

                var MidPoint = (MinIndex + MaxIndex) / 2;
                char MidC = elements[MidPoint][Pos];
                
                if (MidC > MatchC)
                {
                    UpperMaxIndex = MaxIndex = MidPoint - 1;
                }
                else if (MidC < MatchC)
                {
                    MinIndex = MidPoint + 1;
                }
                else if (MinIndex == MaxIndex || (MaxIndex = MidPoint) == MinIndex)
                {
                    return MidPoint;
                }
            }
        }

        /// <summary>
        /// Mirrors FindLowElement to find the last matching entry. The midpoint rounds up so that
        /// moving MinIndex onto it always shrinks the range. FindElement only checks whether the
        /// result is negative.
        /// </summary>
        private int FindHighElement(char MatchC, int Pos, int MinIndex, int MaxIndex)
        {
            while (true)
            {
                if (MinIndex > MaxIndex)
                {
                    return ~MinIndex;
                }

                var MidPoint = (MinIndex + MaxIndex + 1) / 2;
                char MidC = elements[MidPoint][Pos];
                
                if (MidC > MatchC)
                {
                    MaxIndex = MidPoint - 1;
                }
                else if (MidC < MatchC)
                {
                    MinIndex = MidPoint + 1;
                }
                else if (MinIndex == MaxIndex || (MinIndex = MidPoint) == MaxIndex)
                {
                    return MidPoint;
                }
            }
        }
    }
}
