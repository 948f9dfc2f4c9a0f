using System.Text;

namespace Ralvato.ZMath.Spline
{
    /// <summary>
    /// Utility helpers for arrays
    /// </summary>
    public static class ArrayUtil
    {
        public static string ToString<T>(T[] array, string format = "")
        {
            StringBuilder sb = new StringBuilder();
            // The format goes right after the index, so it must begin with ":" or ",". For
            // example, ":F2" gives "{0:F2}".
            string stringFormat = "{0" + format + "}";
            // An empty array returns an empty string.
            for (int i = 0; i < array.Length; i++)
            {
                if (i < array.Length - 1)
                {
                    // formatting at all but the last index to include a separator
                    sb.AppendFormat(stringFormat + ", ", array[i]);
                }
                else
                {
                    sb.AppendFormat(stringFormat, array[i]);
                }
            }
            return sb.ToString();
        }
    }
}
