/*
 * Keeps a bag of colors that can be averaged into one: Add appends entries, Remove takes out one
 * matching entry, and Blend averages the red, green and blue channels of the colors that remain.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using BrivaNor.Knihovny;

namespace BrivaNor.Prvky.ZFifo
{
    public class ColorStack
    {
        private List<Color> Colors = new List<Color>();

        public void Add(Color c)
        {
            Colors.Add(c);
        }

        public void Add(IEnumerable<Color> colors)
        {
            if (colors == null)
                return;

            foreach (Color c in colors)
                Add(c);
        }

        public void Remove(Color c)
        {
            // Removes only the first equal entry, so a color added twice needs two removals;
            // removing a color that is not present changes nothing.
            Colors.Remove(c);
        }

        public void Remove(IEnumerable<Color> colors)
        {
            if (colors == null)
                return;

            foreach (Color c in colors)
                Remove(c);
        }

        public Color Blend()
        {
            int
                r = 0, g = 0, b = 0;
            foreach (Color c in Colors)
            {
                r += c.R;
                g += c.G;
                b += c.B;
            }
            int n = Colors.Count;

            // Integer average per channel; an empty stack has no color to give.
            if (n == 0) return Color.Empty;
            // Alpha is always 255; red (255,0,0) blended with blue (0,0,255) gives (127,0,127).
            return Color.FromArgb(r / n, g / n, b / n);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            
            foreach(Color c in Colors)
            {
                if (sb.Length > 0)
                    sb.Append(" + ");
                sb.AppendFormat("{0}.{1}.{2}", c.R, c.G, c.B);
            }

            return sb.ToString();
        }
    }
}
