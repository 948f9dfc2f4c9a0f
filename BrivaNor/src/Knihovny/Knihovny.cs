/*
 * Converts text to and from HTML character entities, maps a number between 0 and 1 to a palette
 * color with cached pens and brushes, estimates an hourly rate from recorded timestamps, and keeps
 * a list in order with a range search over it. ZHtmlChars fills one shared char-to-entity table in
 * its static constructor. ToHtmlChar reads that table forwards, FromHtmlChar searches it backwards
 * and then falls back to numeric references, and FromHtml applies FromHtmlChar across a whole
 * string. ZPalette fills its color array once in the constructor, builds the matching pens or
 * brushes on first request and frees them in Dispose. ZSortedList keeps its order only while items
 * go in through ZAdd, and ZSearchRange depends on that order; Test checks both using the small
 * class C.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using System.Management;
using System.Net.Sockets;
using System.Numerics;
using System.Net.NetworkInformation;
using Microsoft.Win32;
using System.Text;
using System.ServiceProcess;
using System.Xml.Serialization;
using System.Windows;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Security.Cryptography;
using BrivaNor;
using System.Drawing.Drawing2D;

namespace BrivaNor.Knihovny
{
    /// <summary>
    /// Two-way mapping between single characters and named HTML entities; characters missing from
    /// the table pass through ToHtmlChar unchanged.
    /// </summary>
    public class ZHtmlChars
    {
        /// <summary>
        /// Static and shared by every call, filled once before first use. Keys are unique because
        /// Dictionary.Add rejects a repeated key, and the values shown are unique too, so the
        /// reverse lookup in FromHtmlChar has one answer per name.
        /// </summary>
        static private Dictionary<char, string> Table;

        static ZHtmlChars()
        {
            Table = new Dictionary<char, string>();
            Table.Add(' ', "&nbsp;");
            Table.Add('"', "&quot;");
            Table.Add('&', "&amp;");
            Table.Add('\'', "&apos;");
            Table.Add('<', "&lt;");
            Table.Add('>', "&gt;");
            Table.Add('¡', "&iexcl;");
            Table.Add('¢', "&cent;");
            Table.Add('£', "&pound;");
            Table.Add('¤', "&curren;");
            Table.Add('¥', "&yen;");
            Table.Add('¦', "&brvbar;");
            Table.Add('§', "&sect;");
            Table.Add('¨', "&uml;");
            Table.Add('©', "&copy;");
            Table.Add('ª', "&ordf;");
            Table.Add('«', "&laquo;");
            Table.Add('¬', "&not;");
            Table.Add('®', "&reg;");
            Table.Add('¯', "&macr;");
            Table.Add('°', "&deg;");
            Table.Add('±', "&plusmn;");
            Table.Add('²', "&sup2;");
            Table.Add('³', "&sup3;");
            Table.Add('´', "&acute;");
            Table.Add('µ', "&micro;");
            Table.Add('¶', "&para;");
            Table.Add('·', "&middot;");
            Table.Add('¸', "&cedil;");
            Table.Add('¹', "&sup1;");
            Table.Add('º', "&ordm;");
            Table.Add('»', "&raquo;");
            Table.Add('¼', "&frac14;");
            Table.Add('½', "&frac12;");
            Table.Add('¾', "&frac34;");
            Table.Add('¿', "&iquest;");
            Table.Add('À', "&Agrave;");
            Table.Add('Á', "&Aacute;");
            Table.Add('Â', "&Acirc;");
            Table.Add('Ã', "&Atilde;");
            Table.Add('Ä', "&Auml;");
            Table.Add('Å', "&Aring;");
            Table.Add('Æ', "&AElig;");
            Table.Add('Ç', "&Ccedil;");
            Table.Add('È', "&Egrave;");
            Table.Add('É', "&Eacute;");
            Table.Add('Ê', "&Ecirc;");
            Table.Add('Ë', "&Euml;");
            Table.Add('Ì', "&Igrave;");
            Table.Add('Í', "&Iacute;");
            Table.Add('Î', "&Icirc;");
            Table.Add('Ï', "&Iuml;");
            Table.Add('Ð', "&ETH;");
            Table.Add('Ñ', "&Ntilde;");
            Table.Add('Ò', "&Ograve;");
            Table.Add('Ó', "&Oacute;");
            Table.Add('Ô', "&Ocirc;");
            Table.Add('Õ', "&Otilde;");
            Table.Add('Ö', "&Ouml;");
            Table.Add('×', "&times;");
            Table.Add('Ø', "&Oslash;");
            Table.Add('Ù', "&Ugrave;");
            Table.Add('Ú', "&Uacute;");
            Table.Add('Û', "&Ucirc;");
            Table.Add('Ü', "&Uuml;");
            Table.Add('Ý', "&Yacute;");
            Table.Add('Þ', "&THORN;");
            Table.Add('ß', "&szlig;");
            Table.Add('à', "&agrave;");
            Table.Add('á', "&aacute;");
            Table.Add('ã', "&atilde;");
            Table.Add('ä', "&auml;");
            Table.Add('å', "&aring;");
            Table.Add('æ', "&aelig;");
            Table.Add('ç', "&ccedil;");
            Table.Add('è', "&egrave;");
            Table.Add('é', "&eacute;");
            Table.Add('ê', "&ecirc;");
            Table.Add('ë', "&euml;");
            Table.Add('ì', "&igrave;");
            Table.Add('í', "&iacute;");
            Table.Add('î', "&icirc;");
            Table.Add('ï', "&iuml;");
            Table.Add('ð', "&eth;");
            Table.Add('ñ', "&ntilde;");
            Table.Add('ò', "&ograve;");
            Table.Add('ó', "&oacute;");
            Table.Add('ô', "&ocirc;");
            Table.Add('õ', "&otilde;");
            Table.Add('ö', "&ouml;");
            Table.Add('÷', "&divide;");
            Table.Add('ø', "&oslash;");
            Table.Add('ù', "&ugrave;");
            Table.Add('ú', "&uacute;");
            Table.Add('û', "&ucirc;");
            Table.Add('ü', "&uuml;");
            Table.Add('ý', "&yacute;");
            Table.Add('þ', "&thorn;");
            Table.Add('ÿ', "&yuml;");
            Table.Add('•', "&bull;");
            Table.Add('∞', "&infin;");
            Table.Add('‰', "&permil;");
            Table.Add('⋅', "&sdot;");
            Table.Add('†', "&dagger;");
            Table.Add('—', "&mdash;");
            Table.Add('€', "&euro;");
            Table.Add('™', "&trade;");
            Table.Add('α', "&alpha;");
            Table.Add('β', "&beta;");
            Table.Add('γ', "&gamma;");
            Table.Add('δ', "&delta;");
            Table.Add('ε', "&epsilon;");
            Table.Add('ζ', "&zeta;");
            Table.Add('η', "&eta;");
            Table.Add('θ', "&theta;");
            Table.Add('ι', "&iota;");
            Table.Add('κ', "&kappa;");
            Table.Add('λ', "&lambda;");
            Table.Add('μ', "&mu;");
            Table.Add('ν', "&nu;");
            Table.Add('ξ', "&xi;");
            Table.Add('ο', "&omicron;");
            Table.Add('π', "&pi;");
            Table.Add('ρ', "&rho;");
            Table.Add('σ', "&sigma;");
            Table.Add('τ', "&tau;");
            Table.Add('υ', "&upsilon;");
            Table.Add('φ', "&phi;");
            Table.Add('χ', "&chi;");
            Table.Add('ψ', "&psi;");
            Table.Add('ω', "&omega;");
            Table.Add('Α', "&Alpha;");
            Table.Add('Β', "&Beta;");
            Table.Add('Γ', "&Gamma;");
            Table.Add('Δ', "&Delta;");
            Table.Add('Ε', "&Epsilon;");
            Table.Add('Ζ', "&Zeta;");
            Table.Add('Η', "&Eta;");
            Table.Add('Θ', "&Theta;");
            Table.Add('Ι', "&Iota;");
            Table.Add('Κ', "&Kappa;");
            Table.Add('Λ', "&Lambda;");
            Table.Add('Μ', "&Mu;");
            Table.Add('Ν', "&Nu;");
            Table.Add('Ξ', "&Xi;");
            Table.Add('Ο', "&Omicron;");
            Table.Add('Π', "&Pi;");
            Table.Add('Ρ', "&Rho;");
            Table.Add('Σ', "&Sigma;");
            Table.Add('Τ', "&Tau;");
            Table.Add('Υ', "&Upsilon;");
            Table.Add('Φ', "&Phi;");
            Table.Add('Χ', "&Chi;");
            Table.Add('Ψ', "&Psi;");
            Table.Add('Ω', "&Omega;");
        }

        /// <summary>
        /// Returns the entity for a mapped character, otherwise the character as a one-character
        /// string: 'é' gives "&amp;eacute;", 'a' gives "a", and a plain space gives "&amp;nbsp;".
        /// </summary>
        static public string ToHtmlChar(char c)
        {
            if (Table.ContainsKey(c))
                return Table[c];
            else
                return "" + c;
        }

        /// <summary>
        /// Expects the whole reference, including the leading &amp; and the trailing ;. A named
        /// entity is found by a linear scan over the table values, matched exactly and
        /// case-sensitively, so "&amp;Eacute;" and "&amp;eacute;" give different characters.
        /// Anything not found in the table is read as a numeric reference, and '\0' is returned
        /// when that parse also fails.
        /// </summary>
        static public char FromHtmlChar(string html)
        {
            foreach (KeyValuePair<char, string> pair in Table)
            {
                if (pair.Value == html)
                {
                    return pair.Key;
                }
            }

            // Strips the first and last character, so "&#65;" becomes "#65" and then "65".
            string s = html.Substring(1, html.Length - 2);
            // A name without # skips this step and reaches the decimal parse, so an unknown name
            // such as "&foo;" fails to parse and ends as '\0'.
            if (s.StartsWith("#"))
                s = s.Substring(1);
            int i;
            // A leading x or X, in either case, marks a hexadecimal reference, so "&#x41;" parses
            // "41" as hex, giving 65.
            if (s.ToUpper().StartsWith("X"))
            {
                s = s.Substring(1);
                if (int.TryParse(s, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out i))
                {
                    return (char)i;
                }
            }
            else
            {
                // The decimal parse uses the current culture and the default integer style, unlike
                // the invariant hex parse above; "&#233;" gives 233, cast to 'é'.
                if (int.TryParse(s, out i))
                {
                    return (char)i;
                }
            }
            // '\0' doubles as the failure marker, so FromHtml drops an unrecognised reference
            // rather than copying it through.
            return '\0';
        }

        /// <summary>
        /// Decodes every &amp;...; reference and copies all other characters as they are, so
        /// "a&amp;lt;b&amp;amp;c" becomes "a&lt;b&amp;c". An ampersand with no later semicolon ends
        /// the scan, so everything from that ampersand onward is left out of the result.
        /// </summary>
        static public string FromHtml(string htmlStr)
        {
            StringBuilder sb = new StringBuilder();
            int i = 0;

            while (i < htmlStr.Length)
            {
                char c = htmlStr[i];
                if (c != '&')
                {
                    sb.Append(c);
                }
                else
                {
                    // The reference runs from the ampersand to the nearest following semicolon,
                    // whatever lies between them.
                    int j = htmlStr.IndexOf(';', i + 1);
                    if (j < 0)
                        break;
                    string s = htmlStr.Substring(i, j - i + 1);
                    c = FromHtmlChar(s);
                    if (c != '\0')
                    {
                        sb.Append(c);
                    }
                    // Moves to the semicolon; the i++ below then steps past it, so scanning
                    // resumes after the reference.
                    i = j;
                }
                i++;
            }
            return sb.ToString();
        }
    }

    /// <summary>
    /// Lookup table of colors indexed by a fraction. Pens and brushes are created on first use, one
    /// for each color, and stay owned by the palette, which frees them in Dispose.
    /// </summary>
    public class ZPalette : IDisposable
    {
        private ZPaletteType Type;
        /// <summary>
        /// Fixed once the constructor returns; Pens and Brushs, once built, have the same length
        /// and indexing as Colors.
        /// </summary>
        private Color[] Colors;
        private Pen[] Pens;
        private Brush[] Brushs;

        /// <summary>
        /// Gray gives 256 entries from black to white. SDR gives 864 entries in four ramps laid end
        /// to end, 128 + 256 + 256 + 224; j is the write position running across all four loops.
        /// </summary>
        public ZPalette(ZPaletteType type)
        {
            Type = type;
            int i;

            switch (Type)
            {
                case ZPaletteType.Gray:
                    Colors = new Color[256];
                    for (i = 0; i < 256; i++)
                    {
                        Colors[i] = Color.FromArgb(255, i, i, i);
                    }
                    break;

                case ZPaletteType.SDR:
                    Colors = new Color[864];
                    int j = 0;
                    // Black to blue: 128 entries with blue rising in steps of 2, so entry 0 is
                    // (0,0,0) and entry 127 is (0,0,254).
                    for (i = 128; i < 256; i++)
                    {
                        int index1 = (i - 128) * 2;
                        Colors[j++] = Color.FromArgb(255, 0, 0, index1);
                    }

                    // Blue to cyan: green rises from 0 to 255 at full blue, filling entries 128 to
                    // 383.
                    for (i = 256; i < 512; i++)
                    {
                        int index1 = i - 256;
                        Colors[j++] = Color.FromArgb(255, 0, index1, 255);
                    }

                    // Cyan to yellow: red rises while blue falls by the same amount, filling
                    // entries 384 to 639.
                    for (i = 512; i < 768; i++)
                    {
                        int index1 = i - 512;
                        int index2 = 255 - index1;
                        Colors[j++] = Color.FromArgb(255, index1, 255, index2);
                    }

                    // Yellow toward red, stopping short: green falls from 255 to 32, so the last
                    // entry, 863, is (255,32,0).
                    for (i = 768; i < 768 + 256 - 32; i++)
                    {
                        int index1 = i - 768;
                        int index2 = 255 - index1;
                        Colors[j++] = Color.FromArgb(255, 255, index2, 0);
                    }

                    break;
            }
        }

        // value od 0.0 do 1.0
        public Color GetColor(double value)
        {
            // Values outside the range are clamped to the first or last entry. With the 256-entry
            // gray table, 0.5 gives index 128 and 1.0 gives 256, which is clamped to 255.
            // Math.Round rounds exact halves to even by default, so a product of 2.5 lands on
            // index 2.
            int index = (int)Math.Round(value * Colors.Length);
            if (index < 0)
                index = 0;
            if (index >= Colors.Length)
                index = Colors.Length - 1;
            return Colors[index];
        }

        public Pen GetPen(double value)
        {
            // Built on the first call with one Pen per color; later calls hand out the same
            // objects, so a returned pen is shared and is freed by Dispose.
            if (Pens == null)
            {
                Pens = new Pen[Colors.Length];
                for (int i = 0; i < Pens.Length; i++)
                {
                    Pens[i] = new Pen(Colors[i]);
                }
            }

            // Uses the same index rule as GetColor, so a given value yields a pen of the same
            // color GetColor returns.
            int index = (int)Math.Round(value * Pens.Length);
            if (index < 0)
                index = 0;
            if (index >= Pens.Length)
                index = Pens.Length - 1;
            return Pens[index];
        }

        /// <summary>
        /// Uses the same lazy build and index rule as GetPen, with one SolidBrush per color.
        /// </summary>
        public Brush GetBrush(double value)
        {
            if (Brushs == null)
            {
                Brushs = new Brush[Colors.Length];
                for (int i = 0; i < Brushs.Length; i++)
                {
                    Brushs[i] = new SolidBrush(Colors[i]);
                }
            }

            int index = (int)Math.Round(value * Brushs.Length);
            if (index < 0)
                index = 0;
            if (index >= Brushs.Length)
                index = Brushs.Length - 1;
            return Brushs[index];
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Frees only the cached pens and brushes; an array that was never requested is still null
        /// and is skipped. The Color values hold nothing that needs freeing.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Pens != null)
                {
                    foreach (Pen pen in Pens)
                        pen.Dispose();
                }
                if (Brushs != null)
                {
                    foreach (Brush brush in Brushs)
                        brush.Dispose();
                }
            }
        } // Dispose(bool disposing)
    }

    /// <summary>
    /// Counts Tick calls and reports them as a rate per hour, measured with the local clock; every
    /// tick stays in the list.
    /// </summary>
    public class ZRate
    {
        List<DateTime> Ticks = new List<DateTime>();

        public void Tick()
        {
            Ticks.Add(DateTime.Now);
        }

        /// <summary>
        /// With no ticks the rate is 0; otherwise it is the number of ticks in the last hour. When
        /// there are at least two ticks and even the first one lies inside that hour, the history
        /// is shorter than an hour, so the count minus one is divided by the hours elapsed since
        /// the first tick. Example: three ticks, the first 30 minutes ago, give (3 − 1) / 0.5 = 4
        /// per hour, while a single tick gives 1.
        /// </summary>
        public double RatePerHour()
        {
            if (Ticks.Count == 0)
                return 0.0;

            DateTime pt = DateTime.Now.AddHours(-1.0);
            double rateCount = 0.0;

            foreach (DateTime t in Ticks)
            {
                if (t >= pt)
                    rateCount += 1.0;
            }

            // Ticks[0] is the first tick recorded, because Tick only appends.
            if ((Ticks.Count >= 2) && (Ticks[0] > pt))
            {
                TimeSpan ts = DateTime.Now - Ticks[0];
                // Subtracting one counts the gaps after the first tick rather than the ticks
                // themselves.
                rateCount -= 1.0;
                rateCount = rateCount / ts.TotalHours;
            }

            return rateCount;
        }
    }

    /// <summary>
    /// Wraps one int and orders instances by it. ZSortedList.Test uses it as the element type,
    /// calling Compare on an element with two arguments.
    /// </summary>
    [DebuggerDisplay("{Ms}")]
    public class C : IComparer<C>
    {
        public int Ms { get; set; }

        [DebuggerStepThrough]
        public C(int ms)
        {
            Ms = ms;
        }

        [DebuggerStepThrough]
        public int Compare(C a, C b)
        {
            // Negative when a is smaller, zero when equal and positive when larger; Compare(C(10),
            // C(11)) gives −1.
            return a.Ms - b.Ms;
        }
    }

    /// <summary>
    /// Kept in ascending order by the elements' own Compare method, but only while items are added
    /// through ZAdd; the inherited Add and Insert do not keep that order.
    /// </summary>
    public class ZSortedList<T> : List<T> where T : class, IComparer<T>
    {
        /// <summary>
        /// Instance state shared by DoSearch and ZSearchRange: DoSearch sets it on a miss, and once
        /// set it stops the rest of the recursion. ZSearchRange clears it before each search.
        /// </summary>
        private int? Nearest = null;
        
        public ZSortedList() { }

        /// <summary>
        /// Linear scan that inserts before the first element greater than the new one, so equal
        /// values keep their insertion order: adding 11 to [10, 11, 12] puts it at index 2, after
        /// the existing 11. Null entries are skipped, and an item larger than every element goes at
        /// the end.
        /// </summary>
        public void ZAdd(T toAdd)
        {
            for (int i = 0; i < Count; i++)
            {
                T c = this[i];
                if (c == null)
                    continue;
                if (c.Compare(c, toAdd) > 0)
                {
                    Insert(i, toAdd);
                    return;
                }
            }
            Add(toAdd);
        }

        /// <summary>
        /// Finds the elements v with from ≤ v &lt; to. index is the first element equal to from, or
        /// otherwise the slot recorded in Nearest; when neither exists, index is −1 and count is 0.
        /// Traced on [10, 11]: from 11 to 12 gives index 1 and count 1; from 9 to 10 gives index 0
        /// and count 0, because 10 is not below 10; from 12 to 13 gives −1 and 0.
        /// </summary>
        public void ZSearchRange(T from, T to, out int index, out int count)
        {
            Nearest = null;
            int? i = DoSearch(from, 0, this.Count, true);
            if (i.HasValue)
            {
                index = i.Value;
            }
            else if (Nearest.HasValue && (Nearest.Value >= 0) && (Nearest.Value < Count))
            {
                index = Nearest.Value;
            }
            else
            {
                index = -1;
                count = 0;
                return;
            }

            if (index < 0)
                index = 0;

            // Equal elements sit next to each other and the search may land on any of them, so
            // this steps back to the first element of that run.
            for ( ; ; )
            {
                if (index == 0)
                    break;
                if (from.Compare(from, this[index - 1]) != 0)
                    break;
                index = index - 1;
            }

            // Advances while elements stay below to; the check calls from's Compare with to as the
            // left operand.
            int j = index;
            // Counts the run of elements below to.
            while ((j < Count) && (from.Compare(to, this[j]) > 0))
                j++;

            // Zero when the element at index is already at or above to.
            count = j - index;
        }

        /// <summary>
        /// Recursive binary search over [from, from+count). On a miss the left search records in
        /// Nearest the first slot whose element is above the value, the right search the slot past
        /// the position where it ended.
        /// </summary>
        private int? DoSearch(T toSearch, int from, int count, bool left)
        {
            // from can equal Count at this point, so the bounds check has to come before reading
            // the element.
            if (count <= 0)
            {
                if (left)
                {
                    if ((from < Count) && (toSearch.Compare(toSearch, this[from]) < 0))
                    {
                        Nearest = from;
                    }
                }
                else
                {
                    if ((from < Count) && (toSearch.Compare(toSearch, this[from]) > 0))
                    {
                        Nearest = from + 1;
                    }
                }
                return null;
            }

            // Tests the middle element, then the left part [from, middle), then the right part
            // after middle, so a miss can visit every element before giving up.
            int middle = from + count / 2;

            if (toSearch.Compare(this[middle], toSearch) == 0)
            {
                return middle;
            }

            int recurseCount = middle - from;
            int? ret = DoSearch(toSearch, from, recurseCount, left);
            // Once a miss in the left part has recorded a slot, the right part is not searched.
            if (Nearest != null)
                return null;
            if (ret != null)
                return ret;

            // Size of the right part: with from 0 and count 5, middle is 2, the left part holds 2
            // elements and the right part 5 − 2 + 0 − 1 = 2, with the middle making the fifth.
            recurseCount = count - middle + from - 1;
            ret = DoSearch(toSearch, middle + 1, recurseCount, left);
            if (Nearest != null)
                return null;
            if (ret != null)
                return ret;

            return null;
        }

        /// <summary>
        /// Self-check that throws ZException on the first failed case. It checks that an empty list
        /// finds nothing and that, after adding 10 and then 11, each value is found alone while the
        /// ranges next to them come back empty.
        /// </summary>
        static public void Test()
        {
            ZSortedList<C> sl = new ZSortedList<C>();
            int index, count;

            sl.ZSearchRange(new C(1), new C(2), out index, out count);
            if (count != 0)
                throw new ZException("Nalezena hodnota v prázdném listu");

            sl.ZAdd(new C(10));
            sl.ZSearchRange(new C(9), new C(10), out index, out count);
            if (count != 0)
                throw new ZException("Nalezena neexistující hodnota");
            sl.ZSearchRange(new C(10), new C(11), out index, out count);
            if ((count != 1) || (sl[index].Ms != 10))
                throw new ZException("Hodnota 10 nenalezena");
            sl.ZSearchRange(new C(11), new C(12), out index, out count);
            if (count != 0)
                throw new ZException("Nalezena neexistující hodnota");

            sl.ZAdd(new C(11));
            sl.ZSearchRange(new C(9), new C(10), out index, out count);
            if (count != 0)
                throw new ZException("Nalezena neexistující hodnota");
            sl.ZSearchRange(new C(10), new C(11), out index, out count);
            if ((count != 1) || (sl[index].Ms != 10))
                throw new ZException("Hodnota 10 nenalezena");
            sl.ZSearchRange(new C(11), new C(12), out index, out count);
            if ((count != 1) || (sl[index].Ms != 11))
                throw new ZException("Hodnota 11 nenalezena");
            sl.ZSearchRange(new C(12), new C(13), out index, out count);
            if (count != 0)
                throw new ZException("Nalezena neexistující hodnota");
        }
    }
}
