/*
 * Returns a fixed-width font, falling back to Courier when the created font's name shows Consolas
 * was replaced.
 */
using System.Drawing;


namespace BrivaNor.Knihovny
{
    public class ZFont
    {
        public static Font FixedFont(int emSize)
        {
            Font font = new Font("Consolas", emSize);
            if (font.Name != "Consolas") font = new Font("Courier", emSize);
            return font;
        }
    }

}
