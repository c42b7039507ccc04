/*
 * Parses JSON text by recursive descent. Parse starts one value at offset zero, and each reader
 * moves a shared position passed by ref. ReadValue looks at the first non-space character and
 * hands off to the object, array, string, number or keyword reader, and those call back into
 * ReadValue for nested values. Every error is built by Error, which counts newlines up to the
 * offset to give a line number. The getters below Parse only look up or cast what Parse produced:
 * dictionaries, lists, strings, boxed doubles, bools and null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Seldenor.Util
{
    /// <summary>
    /// A small JSON reader for the perk database. Objects become
    /// <c>Dictionary&lt;string, object&gt;</c> (entries in document order), arrays
    /// <c>List&lt;object&gt;</c>, numbers boxed doubles, and true/false/null
    /// bool or null. The getters never throw: a missing or mistyped value gives
    /// the fallback.
    /// </summary>
    internal static class Json
    {
        /// <summary>Parses a whole document. Throws FormatException on bad input.</summary>
        internal static object Parse(string text)
        {
            if (text == null) throw new FormatException("JSON text is null");
            int pos = 0;
            object value = ReadValue(text, ref pos);
            SkipSpace(text, ref pos);
            // Trailing whitespace is allowed, but anything else after the first value, such as a
            // second document, is rejected rather than ignored.
            if (pos < text.Length) throw Error(text, pos, "unexpected text after the document");
            return value;
        }

        /// <summary>The member <paramref name="key"/> of an object, or null.</summary>
        internal static object Get(object obj, string key)
        {
            var dict = obj as Dictionary<string, object>;
            // A non-object (an array included) or a null key gives null, the same as a missing
            // member; a member whose JSON value is null also gives null, so these cases cannot be
            // told apart here.
            if (dict == null || key == null) return null;
            object value;
            return dict.TryGetValue(key, out value) ? value : null;
        }

        /// <summary>The value as an object (keys in document order), or null.</summary>
        internal static Dictionary<string, object> Obj(object value)
        {
            return value as Dictionary<string, object>;
        }

        /// <summary>The value as an array, or null.</summary>
        internal static List<object> Arr(object value)
        {
            return value as List<object>;
        }

        /// <summary>The string member <paramref name="key"/>, or the fallback.</summary>
        internal static string Str(object obj, string key, string fallback)
        {
            string s = Get(obj, key) as string;
            return s ?? fallback;
        }

        /// <summary>The number member <paramref name="key"/> as a float, or the fallback.</summary>
        internal static float Num(object obj, string key, float fallback)
        {
            object value = Get(obj, key);
            // Only doubles count, since ReadNumber boxes every number as one, so a numeric string
            // such as "3" gives the fallback; a double beyond float range becomes infinity in the
            // cast.
            return value is double ? (float)(double)value : fallback;
        }

        /// <summary>The number member <paramref name="key"/> rounded to an int, or the fallback.</summary>
        internal static int Int(object obj, string key, int fallback)
        {
            object value = Get(obj, key);
            // Math.Round here rounds halves to the even neighbour, so 2.5 gives 2 and 3.5 gives 4.
            return value is double ? (int)Math.Round((double)value) : fallback;
        }

        /// <summary>The bool member <paramref name="key"/>, or the fallback.</summary>
        internal static bool Bool(object obj, string key, bool fallback)
        {
            object value = Get(obj, key);
            return value is bool ? (bool)value : fallback;
        }

        /// <summary>
        /// The strings of the array member <paramref name="key"/>; never null.
        /// Entries that are not strings are skipped.
        /// </summary>
        internal static List<string> StrList(object obj, string key)
        {
            var list = new List<string>();
            // Arr turns both a missing member and a non-array member into null, so both end as the
            // empty list.
            List<object> raw = Arr(Get(obj, key));
            if (raw == null) return list;
            foreach (object item in raw)
            {
                string s = item as string;
                if (s != null) list.Add(s);
            }
            return list;
        }

        private static object ReadValue(string text, ref int pos)
        {
            SkipSpace(text, ref pos);
            if (pos >= text.Length) throw Error(text, pos, "unexpected end of text");

            char c = text[pos];
            switch (c)
            {
                case '{': return ReadObject(text, ref pos);
                case '[': return ReadArray(text, ref pos);
                case '"': return ReadString(text, ref pos);
                // Only the first letter picks the keyword; ReadWord then demands the whole word,
                // so "nil" or "tru" fails there rather than here.
                case 't': ReadWord(text, ref pos, "true"); return true;
                case 'f': ReadWord(text, ref pos, "false"); return false;
                case 'n': ReadWord(text, ref pos, "null"); return null;
                default:
                    // Only a '-' or a digit can start a number, so "+1" and ".5" are rejected as
                    // unexpected characters.
                    if (c == '-' || (c >= '0' && c <= '9')) return ReadNumber(text, ref pos);
                    throw Error(text, pos, "unexpected character '" + c + "'");
            }
        }

        private static Dictionary<string, object> ReadObject(string text, ref int pos)
        {
            var dict = new Dictionary<string, object>();
            // The caller has already seen '{' at pos, so stepping past it needs no check.
            pos++; // '{'
            SkipSpace(text, ref pos);
            // An empty object is handled before the loop because the loop demands a key first; a
            // trailing comma such as {"a":1,} therefore fails with "expected a key".
            if (pos < text.Length && text[pos] == '}')
            {
                pos++;
                return dict;
            }

            while (true)
            {
                SkipSpace(text, ref pos);
                if (pos >= text.Length || text[pos] != '"') throw Error(text, pos, "expected a key");
                string key = ReadString(text, ref pos);
                SkipSpace(text, ref pos);
                if (pos >= text.Length || text[pos] != ':') throw Error(text, pos, "expected ':'");
                pos++;
                // A repeated key keeps its first place and takes the last value.
                dict[key] = ReadValue(text, ref pos);

                SkipSpace(text, ref pos);
                // Running out of text after a value means the closing brace is missing.
                if (pos >= text.Length) throw Error(text, pos, "unterminated object");
                if (text[pos] == ',') { pos++; continue; }
                if (text[pos] == '}') { pos++; return dict; }
                throw Error(text, pos, "expected ',' or '}'");
            }
        }

        private static List<object> ReadArray(string text, ref int pos)
        {
            var list = new List<object>();
            pos++; // '['
            SkipSpace(text, ref pos);
            // Checked before the loop because the loop reads a value first; [1,] fails in
            // ReadValue, which meets ']' as an unexpected character.
            if (pos < text.Length && text[pos] == ']')
            {
                pos++;
                return list;
            }

            while (true)
            {
                list.Add(ReadValue(text, ref pos));
                SkipSpace(text, ref pos);
                if (pos >= text.Length) throw Error(text, pos, "unterminated array");
                if (text[pos] == ',') { pos++; continue; }
                if (text[pos] == ']') { pos++; return list; }
                throw Error(text, pos, "expected ',' or ']'");
            }
        }

        private static string ReadString(string text, ref int pos)
        {
            var sb = new StringBuilder();
            pos++; // opening quote
            while (pos < text.Length)
            {
                char c = text[pos++];
                if (c == '"') return sb.ToString();
                if (c != '\\')
                {
                    sb.Append(c);
                    continue;
                }

                // A backslash as the last character leaves the loop and ends in the
                // unterminated-string error.
                if (pos >= text.Length) break;
                char e = text[pos++];
                switch (e)
                {
                    case '"': sb.Append('"'); break;
                    case '\\': sb.Append('\\'); break;
                    case '/': sb.Append('/'); break;
                    case 'b': sb.Append('\b'); break;
                    case 'f': sb.Append('\f'); break;
                    case 'n': sb.Append('\n'); break;
                    case 'r': sb.Append('\r'); break;
                    case 't': sb.Append('\t'); break;
                    case 'u':
                        // int.Parse raises its own FormatException, without the line and offset
                        // text, when the four characters are not hex.
                        if (pos + 4 > text.Length) throw Error(text, pos, "bad \\u escape");
                        sb.Append((char)int.Parse(text.Substring(pos, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        pos += 4;
                        break;
                    // pos has already moved past the escape letter, so pos - 1 points the error at
                    // that letter.
                    default: throw Error(text, pos - 1, "bad escape '\\" + e + "'");
                }
            }
            throw Error(text, pos, "unterminated string");
        }

        private static object ReadNumber(string text, ref int pos)
        {
            // The scan takes any run of sign, digit, dot and exponent characters, and TryParse
            // decides validity: "1.5e3" gives 1500, while "1-2" is collected whole and fails as a
            // bad number.
            int start = pos;
            while (pos < text.Length && "+-0123456789.eE".IndexOf(text[pos]) >= 0) pos++;
            double value;
            if (!double.TryParse(text.Substring(start, pos - start), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
            {
                throw Error(text, start, "bad number");
            }
            return value;
        }

        private static void ReadWord(string text, ref int pos, string word)
        {
            // A length-limited ordinal compare covers only the characters that remain, so a word
            // cut off at the end of the text fails instead of reading past it.
            if (string.CompareOrdinal(text, pos, word, 0, word.Length) != 0) throw Error(text, pos, "expected '" + word + "'");
            pos += word.Length;
        }

        /// <summary>
        /// char.IsWhiteSpace accepts more than JSON's four whitespace characters, for example a
        /// non-breaking space.
        /// </summary>
        private static void SkipSpace(string text, ref int pos)
        {
            while (pos < text.Length && char.IsWhiteSpace(text[pos])) pos++;
        }

        private static FormatException Error(string text, int pos, string what)
        {
            int line = 1;
            for (int i = 0; i < pos && i < text.Length; i++)
            {
                if (text[i] == '\n') line++;
            }
            return new FormatException("JSON: " + what + " at line " + line + " (offset " + pos + ")");
        }
    }
}
