/*
 * Collects the color changes attached to raw text offsets of a row and works out where each one
 * falls in the displayed text. DispPropList.Add merges RawProp entries into one DispProp per raw
 * offset, kept in ascending order. ApplyRowOffsets then sets each DispOffset by summing the
 * display length that the row's Raw2Disp gives for every character before that offset. Position is
 * a row and column pair with a shared invalid value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using System.Windows.Forms;
using BrivaNor.Knihovny;

namespace BrivaNor.Prvky.ZFifo
{
    class DispProp
    {
        public int RawOffset { get; set; }
        public int DispOffset { get; set; }
        public List<Color> StartForeColors { get; set; }
        public List<Color> EndForeColors { get; set; }
        public List<Color> StartBackColors { get; set; }
        public List<Color> EndBackColors { get; set; }

        /// <summary>
        /// Each color present is appended to its own list, so several RawProps at one offset add up
        /// their colors; a list stays null until its first color arrives.
        /// </summary>
        public void Merge(RawProp prop)
        {
            RawOffset = prop.RawOffset;

            if (prop.StartForeColor.HasValue)
            {
                if (StartForeColors == null)
                    StartForeColors = new List<Color>();
                StartForeColors.Add(prop.StartForeColor.Value);
            }

            if (prop.EndForeColor.HasValue)
            {
                if (EndForeColors == null)
                    EndForeColors = new List<Color>();
                EndForeColors.Add(prop.EndForeColor.Value);
            }

            if (prop.StartBackColor.HasValue)
            {
                if (StartBackColors == null)
                    StartBackColors = new List<Color>();
                StartBackColors.Add(prop.StartBackColor.Value);
            }

            if (prop.EndBackColor.HasValue)
            {
                if (EndBackColors == null)
                    EndBackColors = new List<Color>();
                EndBackColors.Add(prop.EndBackColor.Value);
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("RO={0}  DO={1}", RawOffset, DispOffset);

            ListToString(EndForeColors, sb, "EndFore");
            ListToString(StartForeColors, sb, "StartFore");
            ListToString(EndBackColors, sb, "EndBack");
            ListToString(StartBackColors, sb, "StartBack");

            return sb.ToString();
        }

        /// <summary>
        /// Writes nothing for a null or empty list, otherwise something like "  EndFore=(255.0.0 +
        /// 0.0.255)".
        /// </summary>
        private void ListToString(List<Color> list, StringBuilder sb, string name)
        {
            if ((list == null) || (list.Count == 0))
                return;

            sb.AppendFormat("  {0}=(", name);
            bool first = true;
            foreach (Color c in list)
            {
                if (!first)
                    sb.Append(" + ");
                first = false;
                sb.AppendFormat("{0}.{1}.{2}", c.R, c.G, c.B);
            }
            sb.Append(")");
        }
    }

    class DispPropList : IEnumerable<DispProp>
    {
        internal List<DispProp> Props;

        public DispPropList()
        {
            Props = new List<DispProp>();
        }

        /// <summary>
        /// Keeps Props sorted by RawOffset with at most one entry per offset. A matching offset is
        /// merged into the existing entry; otherwise a new entry goes before the first larger
        /// offset, or at the end. A null source is ignored.
        /// </summary>
        public void Add(RawProp src)
        {
            if (src == null)
                return;

            for (int i = 0; i < Props.Count; i++)
            {
                DispProp dest = Props[i];

                if (dest.RawOffset == src.RawOffset)
                {
                    dest.Merge(src);
                    return;
                }
                if (dest.RawOffset > src.RawOffset)
                {
                    DispProp nd = new DispProp();
                    nd.Merge(src);
                    Props.Insert(i, nd);
                    return;
                }
            }

            DispProp nd2 = new DispProp();
            nd2.Merge(src);
            Props.Add(nd2);
        }

        /// <summary>
        /// Walks the text once and gives each prop the display length of all characters before its
        /// raw offset. Example: if Raw2Disp makes the first two characters 1 and 3 characters long,
        /// a prop at raw offset 2 gets DispOffset 4.
        /// </summary>
        public void ApplyRowOffsets(ZFifoRow row)
        {
            int dispOffset = 0;
            int propIndex = 0;

            for (int i = 0; i < row.Text.Length; i++)
            {
                while ( (propIndex < Props.Count) && (Props[propIndex].RawOffset <= i) )
                {
                    Props[propIndex].DispOffset = dispOffset;
                    propIndex++;
                }

                dispOffset += row.Raw2Disp(row.Text[i]).Length;
            }
            // A prop exactly at the end of the text gets the full display length; props beyond the
            // end keep their previous DispOffset.
            if ((propIndex < Props.Count) && (Props[propIndex].RawOffset == row.Text.Length))
            {
                Props[propIndex].DispOffset = dispOffset;
            }
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return Props.GetEnumerator();
        }

        IEnumerator<DispProp> IEnumerable<DispProp>.GetEnumerator()
        {
            return Props.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return Props.GetEnumerator();
        }

        public DispProp this[int i]
        {
            get { return Props[i]; }
            set { Props[i] = value; }
        }

        public int Count
        {
            get { return Props.Count; }
        }
    }

    public struct Position
    {
        /// <summary>
        /// Both coordinates are −1, so IsValid is false for it.
        /// </summary>
        public static Position Invalid = new Position() { Row = -1, Column = -1 };

        public int Row { get; set; }
        public int Column { get; set; }

        public bool IsValid
        {
            get { return ((Row >= 0) && (Column >= 0)); }
        }
    }
}
