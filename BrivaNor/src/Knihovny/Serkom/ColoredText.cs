/*
 * Pairs a piece of text with the colour it should be shown in.
 */
using System.Drawing;

namespace BrivaNor.Knihovny.Serkom
{
    public struct ColoredText
    {
        public Color Color;
        public string Text;

        public ColoredText(Color color, string text)
        {
            Color = color;
            Text = text;
        }
    }
}
