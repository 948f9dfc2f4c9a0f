/*
 * String helpers: substring extraction that tolerates bad bounds, prefix tests, splitting by a
 * delimiter or into key and value, quote-aware CSV splitting, Levenshtein edit distance, joining
 * query conditions with "and", and character searches and counts. Left, Right, StartsWith and
 * Split2 all go through SafeSubstring, so an out-of-range start or an over-long length shortens or
 * empties the result instead of throwing. SplitCSVFile cuts text into rows and SplitCSVRow cuts
 * one row into fields, and both keep the quote characters.
 */
namespace BrivaNor.Knihovny
{
    using System;
    using System.Collections.Generic;

    public static class ZString
    {
        /// <summary>Koriguje index a délku podřetězce na index < s.Length && length <= s.Length - index</summary>
        /// <param name="s">String</param>
        /// <param name="startIndex">Začátek podřetězce</param>
        /// <param name="length">Délka podřetězce</param>
        /// <returns>Kontkrétní podřetězec</returns>
        public static string SafeSubstring(this string s, int startIndex, int length)
        {
            if (s == null) return "";
            if (startIndex >= s.Length) return "";
            // Clamps the length to what remains, e.g. "abcdef" with startIndex 4 and length 10
            // gets length 2 and returns "ef".
            if (startIndex + length >= s.Length) length = s.Length - startIndex;
            return s.Substring(startIndex, length);
        }

        public static string SafeSubstring(this string s, int startIndex)
        {
            if (startIndex >= s.Length) return "";
            return s.Substring(startIndex, s.Length - startIndex);
        }

        public static string Left(this string s, int length)
        {
            return SafeSubstring(s, 0, length);
        }

        public static string Right(this string s, int length)
        {
            // A negative start means the request is longer than s, so the whole string is
            // returned: "abcdef".Right(2) starts at 4 and gives "ef", and Right(10) gives
            // "abcdef".
            int start = s.Length - length;
            if (start < 0) start = 0;
            return SafeSubstring(s, start);
        }

        public static bool StartsWith(this string s, string substr, bool caseSensitive = false)
        {
            // Only the first substr.Length characters are compared, so "ab" never starts with
            // "abc". Without caseSensitive, both sides are upper-cased first.
            if (caseSensitive)
                return SafeSubstring(s, 0, substr.Length) == substr;
            return SafeSubstring(s, 0, substr.Length).ToUpper() == substr.ToUpper();
        }

        public static string[] Split(this string s, string delimiter, StringSplitOptions opts = StringSplitOptions.None)
        {
            return s.Split(new string[] { delimiter }, opts);
        }

        /// <summary>Rozdělí text na dvě poloviny. Delimiter se vynechá.</summary>
        public static bool Split2(this string s, char delimiter, out string key, out string value)
        {
            // The split happens at the first delimiter only, so "a=b=c" gives key "a" and value
            // "b=c". Without a delimiter, both outputs are null.
            if (s == null) { key = null; value = null; return false; }
            int pos = s.IndexOf(delimiter);
            if (pos < 0)
            {
                key = null;
                value = null;
                return false;
            }
            key = SafeSubstring(s, 0, pos);
            value = SafeSubstring(s, pos + 1);
            return true;
        }

        /// <summary>
        /// Split CSV file into rows, including quotation characters, excluding delimiters.
        /// </summary>
        public static string[] SplitCSVFile(this string str)
        {
            List<string> ret = new List<string>();
            bool inquote = false;
            int p = 0;
            for (int k = 0; k < str.Length; k++)
            {
                // Each quote flips the state, so a doubled quote flips twice and leaves it
                // unchanged, and newlines inside quotes stay in the row.
                if (str[k] == '"') { inquote = !inquote; }
                if (!inquote && str[k] == '\n')
                {
                    // The '\r' of CRLF endings is dropped. The k - p > 0 check avoids looking
                    // before the row start when the row is empty, so "a\r\nb\n" gives "a" and "b".
                    if (k - p > 0 && str[k - 1] == '\r')
                        ret.Add(str.SafeSubstring(p, k - p - 1));
                    else
                        ret.Add(str.SafeSubstring(p, k - p));
                    p = k + 1;
                }
            }
            // Text after the last newline becomes a row only if it is non-empty, so a trailing
            // newline adds no row. Blank lines in the middle still give "" rows.
            if (str.Length - p > 0)
            {
                ret.Add(str.SafeSubstring(p, str.Length - p));
            }
            return ret.ToArray();
        }

        /// <summary>
        /// Split CSV row into columns, including quotation characters, excluding delimiters.
        /// </summary>
        public static string[] SplitCSVRow(this string str, char delimiter)
        {
            List<string> ret = new List<string>();
            bool inquote = false;
            int p = 0;
            for (int k = 0; k < str.Length; k++)
            {
                if (str[k] == '"') { inquote = !inquote; }
                // Delimiters inside quotes are kept, so "a,\"b,c\",d" gives a, then "b,c" with its
                // quotes, then d.
                if (!inquote && str[k] == delimiter)
                {
                    ret.Add(str.SafeSubstring(p, k - p));
                    p = k + 1;
                }
            }
            // The last field is always added, so a trailing delimiter gives an empty final field.
            ret.Add(str.SafeSubstring(p, str.Length - p));
            return ret.ToArray();
        }

        /// <summary>
        /// Implementace algoritmu Levenshtein.
        /// </summary>
        /// <returns>
        /// Vzdálenost Levenshtein mezi dvěma řetějci, jinými slovy počet
        /// znakových operací (vkládání, výmaz, záměna) nutných k transformaci
        /// target na source.
        /// </returns>
        public static int Levenshtein(string source, string target)
        {
            if (string.IsNullOrEmpty(source))
            {
                if (string.IsNullOrEmpty(target)) return 0;
                return target.Length;
            }

            if (string.IsNullOrEmpty(target)) return source.Length;

            // After the swap, target is the longer string: it sets the row width, and source
            // drives the outer loop.
            if (source.Length > target.Length)
            {
                string temp = target;
                target = source;
                source = temp;
            }

            int m = target.Length;
            int n = source.Length;
            // Only two rows of the edit table are kept, and table row i lives in row i & 1. Row 0
            // starts as 0..m, the cost of building each target prefix from nothing.
            int[,] distance = new int[2, m + 1];

            // init0
            for (int i = 1; i <= m; distance[0, i] = i++) ;

            int currentRow = 0;
            for (int i = 1; i <= n; ++i)
            {
                currentRow = i & 1;
                distance[currentRow, 0] = i;

                int previousRow = currentRow ^ 1;
                for (int j = 1; j <= m; j++)
                {
                    // Each cell takes the cheapest of the cell above + 1, the cell to the left +
                    // 1, or the diagonal + cost; e.g. "kitten" and "sitting" end at 3.
                    int cost = (target[j - 1] == source[i - 1] ? 0 : 1);
                    distance[currentRow, j] = System.Math.Min(
                        System.Math.Min(distance[previousRow, j] + 1, distance[currentRow, j - 1] + 1),
                        distance[previousRow, j - 1] + cost);
                }
            }

            // currentRow is the row filled for i = n, so column m holds the distance between the
            // whole strings.
            return distance[currentRow, m];
        }

        /// <summary>
        /// Vrátí díl dotazu v tvaru: "(w1) and (w2) and (wn)".
        /// </summary>
        public static string ConcatWhere(params string[] wheres)
        {
            string res = "";
            int valid = 0;
            foreach (string wh in wheres) if (!string.IsNullOrEmpty(wh)) valid++;
            // A single non-empty condition is returned without parentheses, and with none the
            // result is "".
            if (valid == 1)
            {
                foreach (string wh in wheres) if (!string.IsNullOrEmpty(wh)) return wh;
            }
            foreach (string wh in wheres)
            {
                if (!string.IsNullOrEmpty(wh))
                {
                    // Several conditions are each parenthesized and joined, e.g. ("a=1", "",
                    // "b=2") gives "(a=1) and (b=2)".
                    if (res.Length > 0) res += " and ";
                    res += "(" + wh + ")";
                }
            }
            return res;
        }

        /// <summary>
        /// Vrací index hledaného znaku/ů ze vstupní množiny v textu.
        /// Poradí se i s velkými množinami.
        /// </summary>
        public static int IndexOfAny(this string haystack, string set)
        {
            char[] t = new char[set.Length];
            for (int i = 0; i < set.Length; i++) t[i] = set[i];
            // Returns the first position in haystack holding any character of set, or -1.
            return haystack.IndexOfAny(t);
        }

        /// <summary>
        /// Počet výskytu znaku v řetězci.
        /// </summary>
        public static int CharCount(this string s, char ch)
        {
            int count = 0;
            for (int i = 0; i < s.Length; i++) if (s[i] == ch) count++;
            return count;
        }
    }
}
