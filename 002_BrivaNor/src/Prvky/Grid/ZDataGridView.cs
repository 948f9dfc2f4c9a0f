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
        /// A column that is an IDataGridViewColumn checks the typed text itself.
        /// </summary>
        protected override void OnCellValidating(DataGridViewCellValidatingEventArgs e)
        {
            IDataGridViewColumn col = Columns[e.ColumnIndex] as IDataGridViewColumn;
            if (col != null && e.RowIndex >= 0) col.CellValidating(Rows[e.RowIndex] as ZDataGridViewRow, e);
            base.OnCellValidating(e);
        }

        /// <summary>
        /// Mono's DataGridView never raises CellParsing and stores the text only after the edit
        /// has ended, so there the stored text is parsed right after that.
        /// </summary>
        protected override void OnCellEndEdit(DataGridViewCellEventArgs e)
        {
            if (Misc.IsRunningOnMono() && Columns[e.ColumnIndex] is IDataGridViewColumn)
                BeginInvoke((MethodInvoker)(() =>
                {
                    DataGridViewCell cell = this[e.ColumnIndex, e.RowIndex];
                    if (!(cell.Value is string)) return;
                    DataGridViewCellParsingEventArgs pe = new DataGridViewCellParsingEventArgs(e.RowIndex, e.ColumnIndex, cell.Value, cell.ValueType, cell.InheritedStyle);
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
