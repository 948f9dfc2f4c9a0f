/*
 * Parses day.month dates with an optional year and time against a fixed list of exact formats, and
 * formats dates in the same order with zero-padded fields.
 */
using System;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Diagnostics;
using System.Globalization;

namespace BrivaNor.Knihovny
{
    public static class ZDateTime
    {
        /// <summary>
        /// Formats without a year take the current year. Single-letter fields accept one or two
        /// digits, so "05" and "5" both match. Two-digit years follow the current culture's
        /// calendar window.
        /// </summary>
        public static string[] formats = new string[] { "d.M.yyyy H:m:s", "d.M.yyyy H:m", "d.M.yyyy H", "d.M.yyyy", "d.M.",  "d.M", 
                                                                             "d.M.yy H:m:s", "d.M.yy H:m", "d.M.yy H", "d.M.yy" };

        public static bool ZTryParse(string s, out DateTime result)
        {
            if (DateTime.TryParseExact(s, formats, CultureInfo.CurrentCulture, DateTimeStyles.AllowWhiteSpaces, out result))
            {
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Builds the text and parses it back, so an out-of-range part such as month 13 returns
        /// false instead of throwing.
        /// </summary>
        public static bool ZTryParse(int year, int month, int day, int hour, int min, int sec, out DateTime result)
        {
            string s = string.Format("{0}.{1}.{2} {3}:{4}:{5}", day, month, year, hour, min, sec);
            return DateTime.TryParseExact(s, "d.M.yyyy H:m:s",
                                              CultureInfo.CurrentCulture, 
                                              DateTimeStyles.AllowWhiteSpaces, 
                                              out result);
        }

        /// <summary>
        /// Throws on the first sample that does not parse. The sample with two spaces checks
        /// AllowWhiteSpaces.
        /// </summary>
        public static void Test()
        {
            string[] arr = new string[] { "25.08.2015 01:02:03", "25.08.2015  01:02:03", "25.08.2015 1:2:3", "5.8.2015 1:2:3", "5.8.2015 1:2", "5.8.2015 1", "5.8.2015", "5.8.15", "5.8", "1.2.03" };
            foreach (string s in arr)
            {
                DateTime dt;
                if (!ZTryParse(s, out dt)) throw new ZException("Chyba");
                Debug.Print("{0} -> {1}", s, dt.ToString());
            }
        }

        public static string D2S(this DateTime dt)
        {
            return dt.ToString("dd.MM.yyyy");
        }

        /// <summary>
        /// In a custom format, the colon stands for the current culture's time separator, not a
        /// literal colon.
        /// </summary>
        public static string T2S(this DateTime dt)
        {
            return dt.ToString("HH:mm:ss");
        }

        public static string DT2S(this DateTime dt)
        {
            return dt.ToString("dd.MM.yyyy HH:mm:ss");
        }

    }
}
