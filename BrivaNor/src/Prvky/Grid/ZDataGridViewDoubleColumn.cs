using System;
using System.Windows.Forms;

using BrivaNor.Knihovny;

namespace BrivaNor.Prvky.Grid
{
	/// <summary>
	/// Vlastní datový sloupec pro zformátování a validaci double
	/// </summary>
	public class ZDataGridViewDoubleColumn : DataGridViewTextBoxColumn, IDataGridViewColumn
	{
		/// <summary>
		/// Lookup name used by the column collection; it is separate from Name and stays null until
		/// set.
		/// </summary>
		private string _columnName;

		/// <summary>
		/// Konstruktor
		/// </summary>
		public ZDataGridViewDoubleColumn()
		{
			this.InitializeComponent();
		}

		#region IDataGridViewColumn implementation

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
			// This copies the lookup name, which base.Clone does not carry, so the copy can still
			// be found by it.
			IDataGridViewColumn copy = base.Clone() as IDataGridViewColumn;
			if (copy != null)
			{
				copy.ColumnName = this.ColumnName;
			}
			return copy;
		}

		/// <summary>
		/// Inicializuje vlastnosti
		/// </summary>
		private void InitializeComponent()
		{
			this.DefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleRight;
		}

		/// <summary>
		/// Kontrola datových typů při vstupu z DataGridView typu buňky
		/// <see cref="ZDataGridViewDoubleColumn"/>.
		/// </summary>
		/// <param name="row">Řádek s aktuální buňkou</param>
		/// <param name="e"></param>
		public void CellValidating(ZDataGridViewRow row, DataGridViewCellValidatingEventArgs e)
		{
			// vymažeme chybu, nová se vyvolá při chybné validaci
			row.ErrorText = null;

			if (String.IsNullOrEmpty((string)e.FormattedValue)) return;		// prázdná hodnota je vždy validní

			Double dummy;
			// This uses the same parser as CellParsing, so accepted text also converts there.
			// Parsing follows the current culture: with a comma as decimal separator, "1,5" gives
			// 1.5.
			if (!Double.TryParse((string)e.FormattedValue, out dummy))
			{
				row.ErrorText = "Chybný formát čísla";
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Vlastni převod na Double u <see cref="ZDataGridViewDoubleColumn"/>.
		/// </summary>
		/// <param name="row">aktuální řádek</param>
		/// <param name="e"></param>
		public void CellParsing(ZDataGridViewRow row, DataGridViewCellParsingEventArgs e)
		{
			if (String.IsNullOrEmpty((string)e.Value))
			{
				// Empty text becomes null, not an empty string, so the cell holds no number.
				e.Value = null;
				e.ParsingApplied = true;
				return;
			}

			Double num;
			if (Double.TryParse((string)e.Value, out num))
			{
				e.Value = num;
				e.ParsingApplied = true;
			}
			else
			{
				// systém provádí vlastní konverzi, pokud ji my
				// nejsme schopni provést. Chceme převést na
				// double, takže nechám systém pokusit se o to.
				e.ParsingApplied = false;
			}
		}

		#endregion

		#region IDataGridViewColumn Members


		string IDataGridViewColumn.Name
		{
			get { return this.Name; }
			set { this.Name = value; }
		}

		DataGridViewColumnHeaderCell IDataGridViewColumn.HeaderCell
		{
			get { return this.HeaderCell; }
			set { this.HeaderCell = value; }
		}

		#endregion
	}
}
