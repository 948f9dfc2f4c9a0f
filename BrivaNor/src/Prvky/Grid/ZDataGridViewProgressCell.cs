/*
 * Adds a DataGridView column whose cells draw a progress bar. The column installs a progress cell
 * as its template, and each cell paints a gradient bar scaled to its numeric value out of 100 with
 * the cell's Text centered on top. GetFormattedValue passes the raw value through, so Paint
 * receives the number itself.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;
using System.ComponentModel;

namespace BrivaNor.Prvky.Grid
{
    // http://www.codeproject.com/Articles/22209/Progress-Bar-in-Datagridview
    public class ZDataGridViewProgressColumn : DataGridViewColumn
    {
        public ZDataGridViewProgressColumn()
        {
            CellTemplate = new ZDataGridViewProgressCell( this );
        } // ZDataGridViewProgressColumn()

        public override object Clone()
        {
            return base.Clone();
        } // Clone()
    } // class ZDataGridViewProgressColumn

    public class ZDataGridViewProgressCell : DataGridViewCell
    {
        /// <summary>
        /// The value that fills the bar completely.
        /// </summary>
        private const int Maximum = 100;
        /// <summary>
        /// Set through the column's template and copied by Clone; Paint does not read it.
        /// </summary>
        protected ZDataGridViewProgressColumn Column = null;
        /// <summary>
        /// Backing field for Text. The painted label comes from here, not from the cell value.
        /// </summary>
        public string _text = null;

        public ZDataGridViewProgressCell() : base()
        {
        } // ZDataGridViewProgressCell()

        public ZDataGridViewProgressCell(ZDataGridViewProgressColumn column)
            : base()
        {
            Column = column;
        } // ZDataGridViewProgressCell()

        /// <summary>
        /// Sets Column on the copy, so cells cloned from the template point at the same column.
        /// </summary>
        public override object Clone()
        {
            ZDataGridViewProgressCell cell = (ZDataGridViewProgressCell)base.Clone();
            cell.Column = Column;
            return cell;
        } // Clone()

        protected override object GetFormattedValue(object value, int rowIndex, ref DataGridViewCellStyle cellStyle,
           TypeConverter valueTypeConverter, TypeConverter formattedValueTypeConverter, DataGridViewDataErrorContexts context)
        {
            // Returns the value unchanged, so Paint can test whether it is an int or a double.
            return value;
        } // GetFormattedValue()

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates cellState, object value, object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            var rectangle = cellBounds;

            if (ProgressBarRenderer.IsSupported)
                ProgressBarRenderer.DrawHorizontalBar(graphics, cellBounds);

            // Leaves a 2-pixel margin on every side. A value that is neither int nor double leaves
            // the fill amount at zero.
            rectangle.Inflate(new Size(-2, -2));
            double oKolik = 0;
            if (value is int)
                oKolik = (int)value;
            if (value is double)
                oKolik = (double)value;

            // Example: a 104-pixel-wide cell leaves 100 inner pixels, and a value of 45 fills 45
            // of them.
            rectangle.Width = (int)((rectangle.Width) * (oKolik / ZDataGridViewProgressCell.Maximum));
            // Kept at least 1 pixel wide, because a gradient brush cannot be built on a rectangle
            // of zero width.
            if (rectangle.Width == 0)
                rectangle.Width = 1;

            using (LinearGradientBrush grad = new LinearGradientBrush(
                rectangle,
                Color.LawnGreen,
                Color.LightSeaGreen,
                LinearGradientMode.Vertical))
            {
                graphics.FillRectangle(grad, cellBounds.Left + 2, cellBounds.Top + 2, rectangle.Width, rectangle.Height);
            }

            // The text is drawn over the bar across the whole cell, centered both ways; the cell
            // style's font is used when set, otherwise the grid's font.
            using (Brush fontBrush = new SolidBrush(Color.Black))
            {
                Font font = Style.Font;
                if (font == null)
                    font = DataGridView.Font;

                using (StringFormat sr = new StringFormat() { Alignment = StringAlignment.Center, LineAlignment = StringAlignment.Center })
                {
                    graphics.DrawString(Text, font, fontBrush, cellBounds, sr);
                }
            }
        } // Paint()

        public string Text
        {
            get { return _text; }
            // Invalidates the whole grid so the new text gets repainted.
            set
            {
                _text = value;
                if (DataGridView != null)
                    DataGridView.Invalidate();
            }
        } // Text
    } // class ZDataGridViewProgressCell
}
