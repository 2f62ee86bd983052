/*
 * Parses JSON by recursive descent over one string with a shared cursor passed by ref. Parse calls
 * Value, which looks at the next character and hands off to Obj, Arr, Str, or the literal and
 * number cases; each reader leaves the cursor just past what it consumed. Objects become
 * Dictionary<string, object>, arrays List<object>, numbers double, and true, false and null their
 * C# values. Text and Node then walk nested dictionaries by key path and return null where the
 * path breaks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace SoulFormula.Core
    {
    /// <summary>
    /// A very small JSON reader for the project's JSON resource, with no external package.
    /// </summary>
    public static class Json
        {
        public static object Parse (string text)
            {
            int i = 0;
            object value = Value (text, ref i);
            Skip (text, ref i);
            // Only whitespace may follow the value; for "{} x" the cursor stops at the x and a
            // FormatException is thrown.
            if (i < text.Length)
                throw new FormatException ("JSON: extra text at position " + i);
            return value;
            }

        static void Skip (string s, ref int i)
            {
            while (i < s.Length && char.IsWhiteSpace (s[i]))
                i++;
            }

        static object Value (string s, ref int i)
            {
            Skip (s, ref i);
            if (i >= s.Length)
                throw new FormatException ("JSON: unexpected end");
            char c = s[i];
            if (c == '{')
                return Obj (s, ref i);
            if (c == '[')
                return Arr (s, ref i);
            if (c == '"')
                return Str (s, ref i);
            // The literal checks compare only the next 4 or 5 characters, so "trueish" consumes
            // "true" and leaves "ish" for the caller to reject.
            if (s.Length - i >= 4 && string.CompareOrdinal (s, i, "true", 0, 4) == 0)
                {
                i += 4;
                return true;
                }
            if (s.Length - i >= 5 && string.CompareOrdinal (s, i, "false", 0, 5) == 0)
                {
                i += 5;
                return false;
                }
            if (s.Length - i >= 4 && string.CompareOrdinal (s, i, "null", 0, 4) == 0)
                {
                i += 4;
                return null;
                }
            // Number.
            int start = i;
            // A number is the longest run of sign, digit, point and exponent characters, given to
            // double.Parse with the invariant culture: "1.5e3" gives 1500, and a malformed run
            // such as "1-2" fails in double.Parse rather than here.
            while (i < s.Length && "+-0123456789.eE".IndexOf (s[i]) >= 0)
                i++;
            if (start == i)
                throw new FormatException ("JSON: unexpected character at position " + i);
            return double.Parse (s.Substring (start, i - start),
                                 CultureInfo.InvariantCulture);
            }

        /// <summary>
        /// Called with i on the opening brace. Keys must be strings, and a repeated key keeps its
        /// last value because the assignment overwrites.
        /// </summary>
        static Dictionary<string, object> Obj (string s, ref int i)
            {
            var d = new Dictionary<string, object> ();
            i++; // {
            Skip (s, ref i);
            if (s[i] == '}')
                {
                i++;
                return d;
                }
            while (true)
                {
                Skip (s, ref i);
                string key = Str (s, ref i);
                Skip (s, ref i);
                if (s[i] != ':')
                    throw new FormatException ("JSON: expected ':' at position " + i);
                i++;
                d[key] = Value (s, ref i);
                Skip (s, ref i);
                if (s[i] == ',')
                    {
                    i++;
                    continue;
                    }
                if (s[i] == '}')
                    {
                    i++;
                    return d;
                    }
                throw new FormatException ("JSON: expected ',' or '}' at position " + i);
                }
            }

        /// <summary>
        /// Called with i on the opening bracket; after each element only a comma or the closing
        /// bracket may follow.
        /// </summary>
        static List<object> Arr (string s, ref int i)
            {
            var a = new List<object> ();
            i++; // [
            Skip (s, ref i);
            if (s[i] == ']')
                {
                i++;
                return a;
                }
            while (true)
                {
                a.Add (Value (s, ref i));
                Skip (s, ref i);
                if (s[i] == ',')
                    {
                    i++;
                    continue;
                    }
                if (s[i] == ']')
                    {
                    i++;
                    return a;
                    }
                throw new FormatException ("JSON: expected ',' or ']' at position " + i);
                }
            }

        /// <summary>
        /// Called with i on the opening quote; returns with i just past the closing quote. Any
        /// escape other than n, r, t, b, f or u yields the escaped character itself, which covers
        /// quote, backslash and slash.
        /// </summary>
        static string Str (string s, ref int i)
            {
            if (s[i] != '"')
                throw new FormatException ("JSON: expected a string at position " + i);
            i++;
            var sb = new StringBuilder ();
            while (i < s.Length)
                {
                char c = s[i++];
                if (c == '"')
                    return sb.ToString ();
                if (c != '\\')
                    {
                    sb.Append (c);
                    continue;
                    }
                char e = s[i++];
                switch (e)
                    {
                    case 'n': sb.Append ('\n'); break;
                    case 'r': sb.Append ('\r'); break;
                    case 't': sb.Append ('\t'); break;
                    case 'b': sb.Append ('\b'); break;
                    case 'f': sb.Append ('\f'); break;
                    case 'u':
                        sb.Append ((char)int.Parse (s.Substring (i, 4), NumberStyles.HexNumber));
                        i += 4;
                        break;
                    default: sb.Append (e); break;
                    }
                }
            throw new FormatException ("JSON: unterminated string");
            }

        /// <summary>Text reached by a key path; null if the path does not exist.</summary>
        public static string Text (object node, params string[] path)
            {
            // Each key must lead into a dictionary, or null is returned. A final value that is not
            // a string, such as a number, also gives null; whitespace-only text counts as absent,
            // and other text is trimmed.
            object cur = node;
            foreach (string key in path)
                {
                var d = cur as Dictionary<string, object>;
                if (d == null || !d.TryGetValue (key, out cur))
                    return null;
                }
            var s = cur as string;
            return string.IsNullOrWhiteSpace (s) ? null : s.Trim ();
            }

        /// <summary>Object reached by a key path; null if it is not there or not an object.</summary>
        public static Dictionary<string, object> Node (object node, params string[] path)
            {
            // Walks the path the same way as Text but returns the dictionary itself; an empty path
            // returns node when it is a dictionary.
            object cur = node;
            foreach (string key in path)
                {
                var d = cur as Dictionary<string, object>;
                if (d == null || !d.TryGetValue (key, out cur))
                    return null;
                }
            return cur as Dictionary<string, object>;
            }
        }
    }
