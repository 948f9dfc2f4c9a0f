using System.Windows.Forms;

namespace BrivaNor.Prvky.Grid
{
	/// <summary>
	/// Sloupec ZDataGridView, který sám kontroluje a převádí text svých buněk.
	/// </summary>
	public interface IDataGridViewColumn
	{
		string ColumnName { get; set; }
		string Name { get; set; }
		DataGridViewColumnHeaderCell HeaderCell { get; set; }
		void CellValidating(ZDataGridViewRow row, DataGridViewCellValidatingEventArgs e);
		void CellParsing(ZDataGridViewRow row, DataGridViewCellParsingEventArgs e);
	}

	public class ZDataGridViewRow : DataGridViewRow
	{
	}
}
