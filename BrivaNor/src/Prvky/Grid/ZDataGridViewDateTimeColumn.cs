using System;
using System.Windows.Forms;

using BrivaNor.Knihovny;

namespace BrivaNor.Prvky.Grid
{
	/// <summary>
	/// Vlastní datový sloupec pro zformátování a validaci datumů/času
	/// </summary>
	public class ZDataGridViewDateTimeColumn : DataGridViewTextBoxColumn, IDataGridViewColumn
	{
		/// <summary>
		/// Lookup name used by the column collection; it is separate from Name and stays null until
		/// set.
		/// </summary>
		private string _columnName;

		/// <summary>
		/// Konstruktor
		/// </summary>
		public ZDataGridViewDateTimeColumn()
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
			// base.Clone builds the copy but does not know the lookup name, so it is carried over
			// here; without this the copy would lose it.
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
			this.Width = 130;
			this.DefaultCellStyle.Format = "dd.MM.yyyy HH:mm:ss";
		}

		/// <summary>
		/// Kontrola datových typů při vstupu z <c>DataGridView</c> typu buňky
		/// <see cref="ZDataGridViewDateTimeColumn"/>.
		/// </summary>
		/// <param name="row">Řádek s aktuální buňkou</param>
		/// <param name="e"></param>
		public void CellValidating(ZDataGridViewRow row, DataGridViewCellValidatingEventArgs e)
		{
			// vymažeme chybu, nová se vyvolá při chybné validaci
			row.ErrorText = null;

			// FormattedValue must be a string or the cast throws. Empty text always passes, and
			// CellParsing then stores it as null.
			if (String.IsNullOrEmpty((string)e.FormattedValue)) return;		// prázdná hodnota je vždy validní

			DateTime dummy;
			// This uses the same parser as CellParsing, so text accepted here also converts there.
			// Cancel keeps the user in the cell until the text is fixed.
			if (!ZDateTime.ZTryParse((string)e.FormattedValue, out dummy))
			{
				row.ErrorText = "Chybný formát datumu/času";
				e.Cancel = true;
			}
		}

		/// <summary>
		/// Vlastní převod datumového řetězce na <see cref="DateTime"/> pro <c>DataGridView</c>.
		/// </summary>
		/// <param name="row">aktuální řádek</param>
		/// <param name="e"></param>
		public void CellParsing(ZDataGridViewRow row, DataGridViewCellParsingEventArgs e)
		{
			if (String.IsNullOrEmpty((string) e.Value))
			{
				e.Value = null;
				e.ParsingApplied = true;
				return;
			}

			DateTime date;
			if (ZDateTime.ZTryParse((string) e.Value, out date))
			{
				e.Value = date;
				e.ParsingApplied = true;
			}
			else
			{
				// systém provádí vlastní konverzi, pokud ji my
				// nejsme schopni provést. Chceme převést na
				// datum, takže nechám systém pokusit se o to.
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
