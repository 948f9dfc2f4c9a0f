using System;
using System.Windows.Forms;

namespace BrivaNor.Prvky.Grid
{
	/// <summary>
	/// Doplňující informace o sloupci pro potomky <see cref="DataGridViewTextBoxColumn"/>
	/// </summary>
	public class ZDataGridViewTextBoxColumn: DataGridViewTextBoxColumn, IDataGridViewColumn
	{
		#region IDataGridViewColumn Members

		/// <summary>
		/// Lookup name, separate from the grid's Name; it stays null until set.
		/// </summary>
		private string _columnName;

		/// <summary>
		/// Identifikátor pro vyhledávání v kolekci <see cref="ZDataGridViewColumnCollection"/>.
		/// </summary>
		public string ColumnName
		{
			get { return _columnName; }
			set { _columnName = value; }
		}

		/// <summary>
		/// Operace Clone pro kopie kolekcí a tabulek
		/// </summary>
		/// <returns></returns>
		public override object Clone()
		{
			// base.Clone does not carry the lookup name, so it is copied here.
			IDataGridViewColumn copy = base.Clone() as IDataGridViewColumn;
			if (copy != null)
			{
				copy.ColumnName = this.ColumnName;
			}
			return copy;
		}

		/// <summary>
		/// Mezi stavy buňky <see cref="DataGridView.EditMode"/> je potřeba provádět
		/// validace pro potomky.
		/// </summary>
		/// <param name="row"></param>
		/// <param name="e"></param>
		public void CellValidating(ZDataGridViewRow row, DataGridViewCellValidatingEventArgs e)
		{
			
		}


		/// <summary>
		/// Převod formátované buňky na datový typ. Např. datumový sloupec formát DD.MM.YYYY HH:mm:ss
		/// na <see cref="DateTime"/>
		/// </summary>
		/// <param name="row"></param>
		/// <param name="e"></param>
		public void CellParsing(ZDataGridViewRow row, DataGridViewCellParsingEventArgs e)
		{
		}
		#endregion

		#region IDataGridViewColumn Members


		/// <summary>
		/// This explicit implementation forwards to the column's own Name, which is distinct from
		/// ColumnName.
		/// </summary>
		string IDataGridViewColumn.Name
		{
			get { return this.Name; }
			set { this.Name = value; }
		}

		/// <summary>
		/// This forwards to the inherited header cell, so both views share one object.
		/// </summary>
		DataGridViewColumnHeaderCell IDataGridViewColumn.HeaderCell
		{
			get { return this.HeaderCell; }
			set { this.HeaderCell = value; }
		}

		#endregion
	}
}
