using System;
using System.Reflection;
using System.Windows.Forms;
using System.ComponentModel;
using BrivaNor.Knihovny;

namespace BrivaNor.Prvky.Grid
{
    public class ZDataGridView : DataGridView
    {
        public ZDataGridView()
        {
            this.DoubleBuffered = true;
            this.RowTemplate = new ZDataGridViewRow();
        }

        /// <summary>
        /// The text typed into the cell that Mono commits.
        /// </summary>
        string typed;

        /// <summary>
        /// A column that is an IDataGridViewColumn checks the typed text itself. Mono hands this
        /// the text already parsed to the cell's value type, so there the typed text is handed on.
        /// </summary>
        protected override void OnCellValidating(DataGridViewCellValidatingEventArgs e)
        {
            IDataGridViewColumn col = Columns[e.ColumnIndex] as IDataGridViewColumn;
            if (col != null && e.RowIndex >= 0)
            {
                DataGridViewCellValidatingEventArgs te = e;
                if (Misc.IsRunningOnMono())
                {
                    typed = this[e.ColumnIndex, e.RowIndex].EditedFormattedValue as string;
                    te = (DataGridViewCellValidatingEventArgs)Activator.CreateInstance(typeof(DataGridViewCellValidatingEventArgs),
                        BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { e.ColumnIndex, e.RowIndex, typed }, null);
                }
                col.CellValidating(Rows[e.RowIndex] as ZDataGridViewRow, te);
                e.Cancel = te.Cancel;
            }
            base.OnCellValidating(e);
        }

        /// <summary>
        /// Mono's DataGridView never raises CellParsing and stores its own parse after the edit
        /// has ended, so there the typed text is parsed right after that.
        /// </summary>
        protected override void OnCellEndEdit(DataGridViewCellEventArgs e)
        {
            string text = typed;
            typed = null;
            if (Misc.IsRunningOnMono() && Columns[e.ColumnIndex] is IDataGridViewColumn && text != null)
                BeginInvoke((MethodInvoker)(() =>
                {
                    DataGridViewCell cell = this[e.ColumnIndex, e.RowIndex];
                    DataGridViewCellParsingEventArgs pe = new DataGridViewCellParsingEventArgs(e.RowIndex, e.ColumnIndex, text, cell.ValueType, cell.InheritedStyle);
                    OnCellParsing(pe);
                    if (pe.ParsingApplied) cell.Value = pe.Value;
                }));
            base.OnCellEndEdit(e);
        }

        protected override void OnCellParsing(DataGridViewCellParsingEventArgs e)
        {
            IDataGridViewColumn col = Columns[e.ColumnIndex] as IDataGridViewColumn;
            if (col != null && e.RowIndex >= 0) col.CellParsing(Rows[e.RowIndex] as ZDataGridViewRow, e);
            base.OnCellParsing(e);
        }

        /// <summary>
        /// Sorts again by the current column and direction, for example after values change. It
        /// does nothing when the grid is unsorted.
        /// </summary>
        public void ReSort()
        {
            if (SortedColumn == null)
                return;
            SortOrder order = SortOrder;
            DataGridViewColumn col = SortedColumn;

            ListSortDirection direction = ListSortDirection.Ascending;
            if (order == SortOrder.Descending)
            {
                direction = ListSortDirection.Descending;
            }

            Sort(col, direction);
        }
    }
}
