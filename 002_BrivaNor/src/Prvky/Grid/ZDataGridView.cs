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
