/*
 * Displays an append-only stream of text as rows in a scrollable, owner-drawn control, with mouse
 * selection, clipboard copy, case-insensitive highlighting and optional visible control
 * characters. Appended text is split at NewLine into ZFifoRow objects, and each row remembers its
 * character offset in the joined Text, so one whole-text start and length can be mapped onto every
 * row. Each row keeps colour markers at raw character offsets for special characters, search hits
 * and its selection. At paint time a row expands its raw text for display and draws the runs
 * between markers with blended colours. The same paint routine also turns a mouse x into a column.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using BrivaNor.Knihovny;

namespace BrivaNor.Prvky.ZFifo
{
    /// <summary>
    /// A colour marker at a raw character offset within a row; Find and UpdateProps build them in
    /// pairs, one setting a Start colour at the first character of a span and one setting the
    /// matching End colour at the offset just past it, and either colour may be null to leave that
    /// channel alone.
    /// </summary>
    class RawProp
    {
        /// <summary>
        /// Index into the row's raw Text, before tabs and special characters are expanded for
        /// display.
        /// </summary>
        public int RawOffset { get; set; }
        public Color? StartForeColor { get; set; }
        public Color? EndForeColor { get; set; }
        public Color? StartBackColor { get; set; }
        public Color? EndBackColor { get; set; }

        /// <summary>
        /// Debug text listing only the colours that are set, each as R.G.B, e.g. a search-hit start
        /// at 4 prints "RO=4 SB=246.185.77".
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("RO={0}", RawOffset);
            if (EndForeColor.HasValue) sb.AppendFormat(" EF={0}.{1}.{2}", EndForeColor.Value.R, EndForeColor.Value.G, EndForeColor.Value.B);
            if (StartForeColor.HasValue) sb.AppendFormat(" SF={0}.{1}.{2}", StartForeColor.Value.R, StartForeColor.Value.G, StartForeColor.Value.B);
            if (EndBackColor.HasValue) sb.AppendFormat(" EB={0}.{1}.{2}", EndBackColor.Value.R, EndBackColor.Value.G, EndBackColor.Value.B);
            if (StartBackColor.HasValue) sb.AppendFormat(" SB={0}.{1}.{2}", StartBackColor.Value.R, StartBackColor.Value.G, StartBackColor.Value.B);
            return sb.ToString();
        }
    }

    /// <summary>
    /// Owns the rows and the whole-text selection; the vertical scroll value is the index of the
    /// top visible row, and the horizontal scroll value is counted in character widths.
    /// </summary>
    public class ZFifoControl : Control
    {
        private VScrollBar vScrollBar1;
        private HScrollBar hScrollBar1;

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string NewLine { get; set; }

        /// <summary>
        /// Background for selected characters; each row copies it into its selection markers when
        /// the row is created.
        /// </summary>
        internal Color SelectionColor = Color.FromArgb(173, 214, 255);
        /// <summary>
        /// Background for Find hits, read each time a row is searched.
        /// </summary>
        internal Color FoundColor = Color.FromArgb(246, 185, 077);
        /// <summary>
        /// Foreground for control characters and spaces while ShowSpecial is on.
        /// </summary>
        internal Color SpecialColor = Color.Red;
        /// <summary>
        /// Row height in pixels; -1 means not measured, and the next paint measures it after any
        /// font change.
        /// </summary>
        int FontHeight = -1;
        /// <summary>
        /// Rows in display order; each row's Offset is the summed length of all rows before it,
        /// which the selection mapping depends on.
        /// </summary>
        List<ZFifoRow> Rows = new List<ZFifoRow>();
        /// <summary>
        /// Selection over the whole Text, -1 meaning none; rows hold their own slices, refreshed by
        /// UpdateSelection.
        /// </summary>
        int _selectionStart = -1;
        int _selectionLength = -1;
        /// <summary>
        /// True from a left press on a valid character until mouse up; mouse moves extend the
        /// selection only while it is set.
        /// </summary>
        bool selecting = false;
        /// <summary>
        /// Offset of the character clicked to start a drag; the drag selection is built around it.
        /// </summary>
        private int SelectionOrigin = -1;
        public bool _showSpecial = false;

        /// <summary>
        /// The default marker gives every row black text on the control's back colour from offset
        /// 0, and is the first entry of each row's marker list at paint time.
        /// </summary>
        public ZFifoControl()
        {
            InitializeComponent();
            NewLine = "\n";
            DefaultProp = new RawProp() { RawOffset = 0, StartForeColor = Color.Black, StartBackColor = this.BackColor };
            Brushes = new Dictionary<Color,Brush>();
        }

        internal RawProp DefaultProp;

        /// <summary>
        /// Drawing area; stays empty until the first resize, so MaxLines is 0 before then.
        /// </summary>
        Rectangle ContentsRect;

        /// <summary>
        /// Width subtracts the vertical scrollbar, one pixel and the 2-pixel left offset; height
        /// subtracts the horizontal scrollbar and one pixel.
        /// </summary>
        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            this.ContentsRect = new Rectangle(2, 0, ClientRectangle.Width - vScrollBar1.Width - 1-2, ClientRectangle.Height - hScrollBar1.Height - 1);
            this.Invalidate();
        }

        /// <summary>
        /// Width of "0" in the current font, the character cell for horizontal scrolling; it stays
        /// 0 until the font changes, and code that divides by it checks for that first.
        /// </summary>
        internal float FontWidth;

        /// <summary>
        /// Resets FontHeight so the next paint remeasures it, and measures the digit width at once
        /// because AppendText and OnSizeChanged need it outside painting.
        /// </summary>
        protected override void OnFontChanged(EventArgs e)
        {
            base.OnFontChanged(e);
            this.FontHeight = -1;
            using (Graphics gr = CreateGraphics())
            {
                FontWidth = Misc.TextSizePrecise(gr, "0", this.Font, Misc.PreciseStringFormat).Width;
            }
        }

        /// <summary>
        /// Whole rows that fit in ContentsRect, using 20 pixels per row until a paint has measured
        /// the font; e.g. 150 pixels gives 7 rows.
        /// </summary>
        private int MaxLines
        {
            get 
            { 
                int fontHeight = this.FontHeight;
                if (fontHeight < 1) fontHeight = 20;
                return ContentsRect.Height / fontHeight; 
            }
        }

        bool _rowNumbers;
        /// <summary>
        /// Gutter width and format, recomputed from the row count at each paint; e.g. 250 rows give
        /// the format "{0,3:D}: ", so row 7 prints as "  7: ".
        /// </summary>
        internal int RowNumbersWidth;
        internal string RowNumbersFormat;

        /// <summary>
        /// Draws from the top visible row down until y passes the bottom, so a partly visible last
        /// row is still drawn, then rules a line under the last drawn row.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            if (FontHeight < 0)
                FontHeight = (int)Math.Ceiling(e.Graphics.MeasureString("MjÁ", this.Font).Height);
            if (RowNumbers)
            {
                // Measured on the row count's text, which has the most digits of any row number,
                // so every row's text starts at the same x.
                RowNumbersWidth = (int)(Misc.TextSizePrecise(e.Graphics, (Rows.Count).ToString() + ": ", this.Font)).Width;
                RowNumbersFormat = string.Format("{{0,{0}:D}}: ", Rows.Count.ToString().Length);
            }
            int x0 = ContentsRect.X;
            int y = ContentsRect.Y;
            for (int i = vScrollBar1.Value; i < Rows.Count; i++)
            {
                ZFifoRow row = Rows[i];
                int dummy;
                // A measureX of -1 selects drawing mode; the column output is not needed here.
                row.Paint(e.Graphics, this.Font, x0, y, i, -1, out dummy, hScrollBar1.Value);
                y += FontHeight;
                if (y > ContentsRect.Bottom)
                {
                    break;
                }
            }
            e.Graphics.DrawLine(Pens.Black, x0, y, Width, y);
        }

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public override string Text
        {
            // Rows keep their NewLine terminators, so joining them gives back the appended text;
            // each read rebuilds the whole string.
            get
            {
                StringBuilder sb = new StringBuilder();
                foreach (ZFifoRow row in Rows)
                {
                    sb.Append(row.Text);
                }
                return sb.ToString();
            }
            set
            {
                // Resetting the widest-row width before re-appending lets the horizontal range
                // shrink to fit the new text.
                _maxRowLength = 0;
                Rows.Clear();
                this.AppendText(value);
            }
        }

        /// <summary>
        /// Splits value at each NewLine, keeping the terminator in its row: appending "ab\ncd" when
        /// the last row is "x" gives rows "xab\n" and "cd" at offsets 0 and 4. Then it resizes both
        /// scrollbars, and if the view already showed the end, it stays pinned to the bottom.
        /// </summary>
        public void AppendText(string value)
        {
            if (value == null) return;
            // Decided before any row is added, so the view follows new text only if it was already
            // showing the end.
            bool scrollDown = vScrollBar1.Value >= vScrollBar1.Maximum - vScrollBar1.LargeChange;
            ZFifoRow row = null;
            int offset = 0;
            // A last row without a terminator takes the next snippet first, so text arriving in
            // pieces joins one row.
            if (Rows.Count > 0 && !Rows[Rows.Count - 1].EOL)
            {
                row = Rows[Rows.Count - 1];
                offset = row.Offset + row.Length;
            }
            int i = 0;
            while (i < value.Length)
            {
                string snippet;
                int eol = value.IndexOf(NewLine, i);
                if (eol < 0)
                {
                    snippet = value.Substring(i);
                }
                else
                {
                    // The snippet keeps its terminator, which makes that row's EOL true and sends
                    // the next snippet to a new row.
                    snippet = value.Substring(i, eol + NewLine.Length - i);
                }
                i += snippet.Length;
                if (row == null)
                {
                    row = new ZFifoRow(this);
                    row.Offset = offset;
                    Rows.Add(row);
                }
                row.AppendText(snippet);
                // The next row starts where this one ends, keeping offsets contiguous.
                offset = row.Offset + row.Length;
                // Widest row is counted in display characters, where a tab is four characters, or
                // two with ShowSpecial, so the horizontal range matches what is drawn.
                int rowLen = row.GetDispLength();
                if (rowLen > _maxRowLength) _maxRowLength = rowLen;
                row = null;
            }
            // Maximum is the row count and LargeChange the visible row count; DoScroll clamps the
            // top row to Maximum − LargeChange, e.g. 100 rows with 20 visible allow row 80 at the
            // top.
            vScrollBar1.Maximum = this.Rows.Count;
            // Keeps the page size at 0 when the client area is shorter than the horizontal
            // scrollbar and MaxLines comes out negative.
            vScrollBar1.LargeChange = MaxLines >= 0 ? MaxLines : 0;
            hScrollBar1.Maximum = this._maxRowLength;
            if (FontWidth != 0f && Width > 0)
            {
                // Page width in characters, e.g. 400 pixels with 8-pixel characters gives 50.
                hScrollBar1.LargeChange = (int)(WorkingAreaWidth / this.FontWidth);
            }
            if (scrollDown)
            {
                // Shows the last page, or stays at 0 when all rows fit.
                vScrollBar1.Value = Math.Max(vScrollBar1.Maximum - vScrollBar1.LargeChange, 0);
            }
            this.Invalidate();
        }

        /// <summary>
        /// Control width less the visible vertical scrollbar; unlike ContentsRect it leaves no
        /// margin.
        /// </summary>
        int WorkingAreaWidth
        {
            get { int r = Width; if (vScrollBar1.Visible) r -= vScrollBar1.Width; return r; }
        }


        private void vScrollBar1_Scroll(object sender, ScrollEventArgs e)
        {
            UpdateSelection();
            this.Invalidate();
            System.Diagnostics.Debug.Print("vScrollBar1_Scroll Value={0}  max={1}  count={2}", e.NewValue, this.vScrollBar1.Maximum, this.Rows.Count);
        }

        private void hScrollBar1_Scroll(object sender, ScrollEventArgs e)
        {
            this.Invalidate();
        }

        /// <summary>
        /// Claims the arrow keys so they reach OnKeyDown instead of moving focus to another
        /// control.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData)
            {
                case Keys.Left:
                case Keys.Up:
                case Keys.Right:
                case Keys.Down:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        /// <summary>
        /// Clamps the requested top row to Minimum..Maximum − LargeChange before setting it, so
        /// callers may pass any value: with 100 rows and 20 visible, 95 becomes 80 and -3 becomes
        /// 0. With fewer rows than fit, the upper bound is negative and the later lower clamp gives
        /// 0.
        /// </summary>
        private void DoScroll(int? vert = null, int? horiz = null)
        {
            if (vert.HasValue)
            {
                int v = vert.Value;
                if (v > vScrollBar1.Maximum - vScrollBar1.LargeChange) v = vScrollBar1.Maximum - vScrollBar1.LargeChange;
                if (v < vScrollBar1.Minimum) v = vScrollBar1.Minimum;
                vScrollBar1.Value = v;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Unmodified arrows move one row, and Page Up/Down move one row less than a page, e.g. 19
        /// rows when 20 fit, so one row of the old view stays visible; with Ctrl, Home and PgUp go
        /// to the top, End and PgDn to the bottom, A selects all and C copies.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if ((e.KeyData & Keys.Modifiers) == 0)
            {
                switch (e.KeyCode)
                {
                    case Keys.Up:
                        e.Handled = true;
                        DoScroll(vScrollBar1.Value - 1, null);
                        break;
                    case Keys.Down: 
                        e.Handled = true;
                        DoScroll(vScrollBar1.Value + 1, null);
                        break;
                    case Keys.Prior:
                        e.Handled = true;
                        DoScroll(vScrollBar1.Value - (MaxLines - 1), null);
                        break;
                    case Keys.Next:
                        e.Handled = true;
                        DoScroll(vScrollBar1.Value + (MaxLines - 1), null);
                        break;
                    case Keys.Right:
                        break;
                    default:
                        break;
                }
            }
            if ((e.KeyData & Keys.Modifiers) == Keys.Control)
            {
                switch (e.KeyCode)
                {
                    case Keys.Prior:
            		case Keys.Home:
                        e.Handled = true;
                        DoScroll(0, null);
						break;
            		case Keys.Next:
                    case Keys.End:
                        e.Handled = true;
                        // Passing Maximum lets DoScroll clamp it to the last page.
                        DoScroll(vScrollBar1.Maximum, null);
                        break;
                    case Keys.A:
                        e.Handled = true;
                        this.SelectionStart = 0;
                        this.SelectionLength = Text.Length;
                        break;
                    case Keys.C:
                        e.Handled = true;
                        string text = Text;
                        // Copies only when the selection lies wholly inside the current text; a
                        // selection left from before a Text reset may fall outside it and then
                        // copies nothing.
                        if (SelectionStart >= 0 && SelectionLength > 0 && SelectionStart + SelectionLength <= text.Length)
                        {
                            string data = text.Substring(SelectionStart, SelectionLength);
                            Clipboard.SetData(DataFormats.Text, data);
                        }
                        break;
                    default:
                        break;
                }
            }
            base.OnKeyDown(e);
        }

        /// <summary>
        /// One notch (Delta 120) scrolls by the system wheel setting, e.g. 3 rows; a positive delta
        /// moves toward the top.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            int lines = e.Delta * SystemInformation.MouseWheelScrollLines / 120;
            this.DoScroll(vScrollBar1.Value - lines, null);
        }

        /// <summary>
        /// Projects the whole-text selection onto each row's start and length. Rows ending before
        /// the start or beginning after the end get nothing; the row holding the start is selected
        /// from there to its end, capped at the selection length; rows inside are selected whole;
        /// the row holding the end is selected from 0. E.g. rows at offsets 0 and 5, each 5 long,
        /// with start 3 and length 5 give the first row start 3, length 2, and the second start 0,
        /// length 3. With no selection (-1, -1) every row takes the empty branch.
        /// </summary>
        private void UpdateSelection()
        {
            for (int i = 0; i < Rows.Count; i++)
            {
                ZFifoRow row = Rows[i];
                if (row.Offset + row.Length < this._selectionStart)
                {
                    row.SelectionStart = -1;
                    row.SelectionLength = 0;
                }
                else if (row.Offset < this._selectionStart)
                {
                    row.SelectionStart = this._selectionStart - row.Offset;
                    row.SelectionLength = row.Length - row.SelectionStart;
                    if (row.SelectionLength > _selectionLength) row.SelectionLength = _selectionLength;
                }
                else if (SelectionStart + SelectionLength < row.Offset)
                {
                    row.SelectionStart = -1;
                    row.SelectionLength = 0;
                }
                else if (SelectionStart + SelectionLength > row.Offset + row.Length)
                {
                    row.SelectionStart = 0;
                    row.SelectionLength = row.Length;
                }
                else
                {
                    row.SelectionStart = 0;
                    row.SelectionLength = SelectionStart + SelectionLength - row.Offset;
                }
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public int SelectionStart
        {
            get
            {
                return _selectionStart;
            }
            set
            {
                _selectionStart = value;
                this.Invalidate();
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public int SelectionLength
        {
            get
            {
                return _selectionLength;
            }
            set
            {
                _selectionLength = value;
                UpdateSelection();
                this.Invalidate();
            }
        }

        /// <summary>
        /// Maps a client point to a row and raw column: the row is y divided by row height plus the
        /// top visible row, and the column comes from running that row's Paint in measuring mode at
        /// the pointer's x. Points above the first row or below the last give Position.Invalid.
        /// FontHeight must already have been measured by a paint.
        /// </summary>
        public Position GetPos(Point pt)
        {
            int screenY = pt.Y - ClientRectangle.Top;
            int dispY = screenY / FontHeight + vScrollBar1.Value;
            if (dispY < 0 || dispY >= Rows.Count)
            {
                return Position.Invalid;
            }
            using (Graphics gr = CreateGraphics())
            {
                if (RowNumbers)
                {
                    RowNumbersWidth = (int)gr.MeasureString((Rows.Count).ToString() + ": ", this.Font).Width;
                }
                int charIndex;
                // A measureX of zero or more makes Paint measure its text runs instead of drawing
                // them and return the column in charIndex.
                Rows[dispY].Paint(gr, this.Font, ClientRectangle.Left, ClientRectangle.Top, dispY - vScrollBar1.Value, pt.X - ClientRectangle.Left, out charIndex, this.hScrollBar1.Value);
                return new Position() { Row = dispY, Column = charIndex };
            }
        }

        /// <summary>
        /// A left click on a character selects just that character and anchors a drag there;
        /// capturing the mouse keeps move and up events arriving after the pointer leaves the
        /// control.
        /// </summary>
        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                Position pos = GetPos(e.Location);
                if (pos.IsValid)
                {
                    SelectionStart = Rows[pos.Row].Offset + pos.Column;
                    SelectionLength = 1;
                    SelectionOrigin = SelectionStart;
                    selecting = true;
                    System.Diagnostics.Debug.Print("SelectionOrigin={0}", SelectionOrigin);
                    Capture = true;
                }
            }
            else base.OnMouseDown(e);
        }

        /// <summary>
        /// Selects from the anchor to the character under the pointer, both included: with the
        /// anchor at 10, dragging to 14 gives start 10, length 5, and dragging to 7 gives start 7,
        /// length 4. Points off every row leave the selection as it was.
        /// </summary>
        private void UpdateSelection(Point pt)
        {
            Position pos = GetPos(pt);
            if (pos.IsValid)
            {
                int mouseOffset = Rows[pos.Row].Offset + pos.Column;
                if (mouseOffset < SelectionOrigin)
                {
                    // Dragging before the anchor keeps the anchor character as the last selected
                    // one; start is set first because only the length setter updates rows.
                    SelectionStart = mouseOffset;
                    SelectionLength = SelectionOrigin - mouseOffset + 1;
                }
                else if (mouseOffset >= SelectionStart)
                {
                    this.SelectionStart = SelectionOrigin;
                    this.SelectionLength = mouseOffset - _selectionStart + 1;
                }
                System.Diagnostics.Debug.Print("SelectionStart={0} Len={1}", this.SelectionStart, this.SelectionLength);
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (selecting)
            {
                UpdateSelection(e.Location);
            }
            else base.OnMouseMove(e);
        }

        /// <summary>
        /// Any button release ends the drag and releases the mouse.
        /// </summary>
        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            selecting = false;
            Capture = false;
        }

        /// <summary>
        /// Switching changes how characters expand, so every row rebuilds its special-character
        /// markers, and the widest display row is recomputed for the horizontal range.
        /// </summary>
        public bool ShowSpecial
        {
            get
            {
                return _showSpecial;
            }
            set
            {
                _showSpecial = value;
                _maxRowLength = 0;
                foreach(ZFifoRow row in Rows)
                {
                    row.UpdateProps();
                    int rowLen = row.GetDispLength();
                    if (rowLen > _maxRowLength) _maxRowLength = rowLen;
                }
                hScrollBar1.Maximum = _maxRowLength;
                Invalidate();
            }
        }

        /// <summary>
        /// Widest row in display characters; it becomes hScrollBar1.Maximum.
        /// </summary>
        int _maxRowLength = 0;

        /// <summary>
        /// Do a case insensitive search and scroll the view to show the first occurence.
        /// </summary>
        public void Find(string toFind)
        {
            // Every row's Find is called even after the first hit, because it also replaces that
            // row's highlight markers; a null or empty toFind clears every highlight.
            bool first = true;
            int i = 0;
            foreach (ZFifoRow row in this.Rows)
            {
                if (row.Find(toFind) && first)
                {
                    // Puts the matching row at the top, or as near as the last-page clamp in
                    // DoScroll allows.
                    this.DoScroll(i, -1);
                    first = false;
                }
                i++;
            }
            this.Invalidate();
        }

        public bool RowNumbers
        {
            get { return this._rowNumbers; }
            set { this._rowNumbers = value; Invalidate(); }
        }

        /// <summary>
        /// Keeps the horizontal page size, in characters, in step with the width.
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            if (FontWidth != 0f && Width > 0)
            {
                this.hScrollBar1.LargeChange = (int)(this.WorkingAreaWidth / FontWidth);
            }
        }

        #region * Cache kističek

        /// <summary>
        /// One SolidBrush per colour, made on first request during row painting and kept until the
        /// control is disposed, so repeated runs of one colour reuse a brush.
        /// </summary>
        Dictionary<Color, Brush> Brushes;
        internal Brush GetBrush(Color color)
        {
            Brush r;
            if (!Brushes.TryGetValue(color, out r))
            {
                r = new SolidBrush(color);
                Brushes.Add(color, r);
            }
            return r;
        }

        private void DisposeBrushes()
        {
            foreach (Brush b in Brushes.Values)
            {
                b.Dispose();
            }
            Brushes.Clear();
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Cached brushes are freed only on explicit disposal, not from a finalizer.
                DisposeBrushes();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates both scrollbars, docks them right and bottom, and wires their Scroll handlers;
        /// the vertical range starts empty at 0.
        /// </summary>
        private void InitializeComponent()
        {
            this.vScrollBar1 = new VScrollBar();
            this.hScrollBar1 = new HScrollBar();
            this.SuspendLayout();
            // 
            // vScrollBar1
            // 
            this.vScrollBar1.Dock = DockStyle.Right;
            this.vScrollBar1.Location = new Point(129, 0);
            this.vScrollBar1.Minimum = 0;
            this.vScrollBar1.Value = 0;
            this.vScrollBar1.Maximum = 0;
            this.vScrollBar1.Name = "vScrollBar1";
            this.vScrollBar1.Size = new Size(17, 146);
            this.vScrollBar1.TabIndex = 0;
            this.vScrollBar1.Scroll += new ScrollEventHandler(this.vScrollBar1_Scroll);
            // 
            // hScrollBar1
            // 
            this.hScrollBar1.Dock = DockStyle.Bottom;
            this.hScrollBar1.Location = new Point(0, 129);
            this.hScrollBar1.Name = "hScrollBar1";
            this.hScrollBar1.Size = new Size(129, 17);
            this.hScrollBar1.TabIndex = 1;
            this.hScrollBar1.Scroll += new ScrollEventHandler(this.hScrollBar1_Scroll);
            // 
            // ZFifoControl
            // 
            this.Controls.Add(this.hScrollBar1);
            this.Controls.Add(this.vScrollBar1);
            this.Name = "ZFifoControl";
            this.Size = new Size(146, 146);
            this.ResumeLayout(false);
        }
    }

    /// <summary>
    /// One row of the control's text, normally ending in NewLine: raw Text plus colour markers at
    /// raw offsets for special characters, search hits and a single selection pair that is moved
    /// rather than recreated.
    /// </summary>
    public class ZFifoRow
    {
        /// <summary>
        /// Rebuilt from scratch by UpdateProps.
        /// </summary>
        List<RawProp> SpecialProps = new List<RawProp>();
        RawProp SelectionStartProp;
        RawProp SelectionEndProp;
        /// <summary>
        /// Null when the last Find on this row matched nothing.
        /// </summary>
        List<RawProp> FoundProps;

        public string Text;

        internal ZFifoControl Fifo { get; set;}

        int _selectionStart = -1;
        int _selectionLength = -1;

        /// <summary>
        /// Offset of this row within its ZFifoControl text
        /// </summary>
        internal int Offset;

        /// <summary>
        /// The selection markers are made once with the control's SelectionColor; the selection
        /// setters only move their offsets.
        /// </summary>
        public ZFifoRow(ZFifoControl parent)
        {
            Text = "";
            Fifo = parent;
            SelectionStartProp = new RawProp() { StartBackColor = parent.SelectionColor };
            SelectionEndProp = new RawProp() { EndBackColor = parent.SelectionColor };
        }

        public int Length
        {
            get { return Text.Length; }
        }

        /// <summary>
        /// Moves both selection markers, the end one by the stored length: start 3 with length 2
        /// puts them at 3 and 5.
        /// </summary>
        public int SelectionStart
        {
            get
            {
                return _selectionStart;
            }
            set
            {
                _selectionStart = value;
                SelectionStartProp.RawOffset = value;
                SelectionEndProp.RawOffset = value + _selectionLength;
            }
        }

        /// <summary>
        /// Moves only the end marker, relative to the current start; UpdateSelection sets start
        /// before length on every row so both end up right.
        /// </summary>
        public int SelectionLength
        {
            get
            {
                return _selectionLength;
            }
            set
            {
                _selectionLength = value;
                SelectionEndProp.RawOffset = _selectionStart + value;
            }
        }

        /// <summary>
        /// The control's AppendText reads it to decide whether the last row still takes more text.
        /// Setting true appends NewLine, setting false strips it, and setting the current value
        /// does nothing.
        /// </summary>
        public bool EOL
        {
            get
            {
                if (Text == null || Text.Length == 0) return false;
                // Appended rows end in the control's NewLine.
                return Text.EndsWith(Fifo.NewLine);
            }
            set
            {
                if (value == EOL) return;
                if (value)
                {
                    Text += Fifo.NewLine;
                }
                else
                {
                    Text = Text.Substring(0, Text.Length - Fifo.NewLine.Length);
                }
            }
        }

        /// <summary>
        /// Markers are rebuilt over the whole row, because a run of special characters may cross
        /// the join.
        /// </summary>
        internal void AppendText(string value)
        {
            Text += value;
            UpdateProps();
        }

        #region Paint

        /// <summary>
        /// Has two modes: with measureX negative it draws the row at (x0, y); otherwise it measures
        /// the text runs without drawing them and sets charIndex to the raw column under measureX,
        /// 0 left of the text and the last column right of it. It collects the default, special,
        /// search and selection markers, converts their raw offsets to display offsets and walks
        /// the display text run by run between markers.
        /// </summary>
        public void Paint(Graphics gr, Font font, int x0, int y, int rowI, int measureX, out int charIndex, int hScroll)
        {
            charIndex = 0;

            DispPropList proplist = new DispPropList();
            proplist.Add(Fifo.DefaultProp);

            foreach (RawProp prop in SpecialProps)
            {
                proplist.Add(prop);
            }

            if (FoundProps != null)
            {
                foreach (RawProp prop in FoundProps)
                {
                    proplist.Add(prop);
                }
            }

            if (SelectionStart >= 0 && SelectionLength > 0)
            {
                proplist.Add(SelectionStartProp);
                proplist.Add(SelectionEndProp);
            }

            proplist.ApplyRowOffsets(this);

            // Shifts the row left by the horizontal scroll in character widths, e.g. scroll 5 with
            // 8-pixel characters moves it 40 pixels; the row-number gutter moves with it.
            x0 -= (int)(hScroll * Fifo.FontWidth);

            if (Fifo.RowNumbers)
            {
                gr.DrawString(string.Format(Fifo.RowNumbersFormat, rowI + 1), font, Brushes.Black, x0, y, Misc.PreciseStringFormat);
                x0 += Fifo.RowNumbersWidth;
            }

            // DISPLAY PART

            ColorStack sb = new ColorStack();
            ColorStack sf = new ColorStack();

            string s = Raw2Disp(Text);

            int propIndex = 0;
            int offset = 0;
            float x = x0;

            // Each run goes from the current marker's display offset to the next marker's, cut at
            // the end of the text; the last marker's run takes the rest.
            while (offset < s.Length)
            {
                int length;
                DispProp prop = proplist[propIndex];
                if (propIndex + 1 < proplist.Count)
                {
                    length = proplist[propIndex + 1].DispOffset - offset;
                    if (length > s.Length - offset) length = s.Length - offset;
                }
                else
                {
                    length = s.Length - offset;
                }
                string snippet = s.Substring(offset, length);
                // Colours a marker closes are dropped before those it opens are pushed, and the
                // drawn colours are blends of what remains on each stack.
                sf.Remove(prop.EndForeColors);
                sb.Remove(prop.EndBackColors);
                sf.Add(prop.StartForeColors);
                sb.Add(prop.StartBackColors);
                SizeF size = Misc.TextSizePrecise(gr, snippet, font);
                if (measureX < 0) // If we're measuring, don't draw
                {
                    Brush fg = Fifo.GetBrush(sf.Blend());
                    Brush bg = Fifo.GetBrush(sb.Blend());
                    gr.FillRectangle(bg, x, y, size.Width, size.Height + 1);
                    gr.DrawString(snippet, font, fg, x, y, Misc.PreciseStringFormat);
                }
                else if (measureX >= x && measureX <= x + size.Width)
                {
                    // Picks the character by linear interpolation across the run, e.g. 10
                    // characters over 80 pixels with the pointer 25 pixels in gives offset + 3.
                    // That display index is then turned into the raw index of its character, as a
                    // tab or a shown special character takes more than one display character.
                    int dispIndex = (int)(offset + (measureX - x) * (snippet.Length / size.Width));
                    // E.g. raw "a\tb" shows as "a", four spaces and "b"; for display index 3 the
                    // loop adds 1 for "a", then 4 for the tab, reaching 5 > 3, so charIndex stops
                    // at 1, the tab. The loop never goes past the last character.
                    int disp = 0;
                    for (charIndex = 0; charIndex < Length - 1 && (disp += Raw2Disp(Text[charIndex]).Length) <= dispIndex; charIndex++) { }
                }
                else if (measureX > x + size.Width)
                {
                    // Right of this run: the last character for now; a later run that contains
                    // measureX overwrites it.
                    charIndex = Length - 1;
                }
                x += size.Width;
                offset += snippet.Length;
                propIndex++;
            }
        }

        /// <summary>
        /// Transform raw text to its display form
        /// </summary>
        private string Raw2Disp(string s)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in s)
            {
                sb.Append(Raw2Disp(c));
            }
            return sb.ToString();
        }

        /// <summary>
        /// Transform a raw character to its display form
        /// </summary>
        internal string Raw2Disp(char c)
        {
            // With ShowSpecial, tab, CR and LF become two-character escapes, a space becomes a
            // visible mark, and other control characters become a backslash and two hex digits,
            // e.g. char 27 gives \1B; without it a tab becomes four spaces and CR and LF
            // disappear. Display length therefore differs from raw length, which is why marker
            // offsets and mouse columns are converted between the two.
            if (Fifo.ShowSpecial)
            {
                switch (c)
                {
                    case '\t':
                        return @"\t";
                    case '\r':
                        return @"\r";
                    case '\n':
                        return @"\n";
                    case ' ':
                        return "˽";
                }
                if (c < ' ')
                {
                    return string.Format(@"\{0:X2}", (int)c);
                }
                else return c.ToString();
            }
            else // !!! ShowSpecial
            {
                switch (c)
                {
                    case '\t':
                        return "    ";
                    case '\r':
                        return "";
                    case '\n':
                        return "";
                    default:
                        return c.ToString();
                }
            }
        }

        /// <summary>
        /// With ShowSpecial, marks every character whose code is at most that of space, which
        /// includes tab, CR, LF and space; without it nothing is special.
        /// </summary>
        private bool IsSpecial(char c)
        {
            if (!Fifo.ShowSpecial) return false;
            if (c <= ' ') return true;
            switch (c)
            {
                case '\t':
                case '\n':
                case '\r':
                case ' ':
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Scans the row once and brackets each run of special characters with a start marker at
        /// its first character and an end marker just past it, both in SpecialColor: "a\t\tb\n"
        /// gives a start at 1, an end at 3 and a start at 4 with no end, because that run reaches
        /// the end of the row. With ShowSpecial off the list ends up empty.
        /// </summary>
        internal void UpdateProps()
        {
            this.SpecialProps = new List<RawProp>();
            bool intoSpecial = false;
            for (int i = 0; i < Text.Length; i++)
            {
                RawProp prop;
                if (IsSpecial(Text[i]))
                {
                    if (!intoSpecial)
                    {
                        intoSpecial = true;
                        prop = new RawProp();
                        prop.RawOffset = i;
                        prop.StartForeColor = Fifo.SpecialColor;
                        SpecialProps.Add(prop);
                    }
                }
                else
                {
                    if (intoSpecial)
                    {
                        intoSpecial = false;
                        prop = new RawProp();
                        prop.RawOffset = i;
                        prop.EndForeColor = Fifo.SpecialColor;
                        SpecialProps.Add(prop);
                    }
                }
            }
        }

        /// <summary>
        /// Replaces this row's hit markers with a start and end pair for each non-overlapping
        /// match, ignoring case under the current culture: "ab" in "xabab" gives hits at 1 and 3.
        /// Returns whether anything matched.
        /// </summary>
        public bool Find(string toFind)
        {
            FoundProps = null;
            if (string.IsNullOrEmpty(toFind)) return false;
            bool found = false;
            int i = 0;
            while (i < Text.Length)
            {
                i = Text.IndexOf(toFind, i, StringComparison.CurrentCultureIgnoreCase);
                if (i < 0)
                {
                    break;
                }
                if (FoundProps == null) FoundProps = new List<RawProp>();
                FoundProps.Add(new RawProp() { RawOffset = i, StartBackColor = Fifo.FoundColor });
                FoundProps.Add(new RawProp() { RawOffset = i + toFind.Length, EndBackColor = Fifo.FoundColor });
                i += toFind.Length;
                found = true;
            }
            return found;
        }

        #endregion

        /// <summary>
        /// Length as drawn, which sets the horizontal scroll range.
        /// </summary>
        internal int GetDispLength()
        {
            return Raw2Disp(this.Text).Length;
        }
    }
}
