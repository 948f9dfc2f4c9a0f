using System.Data;

namespace BrivaNor.Data
{
	/// <summary>
	/// DataTable, která se čte ze souboru XmlFileName a zapisuje do něj.
	/// </summary>
	public class ZDataTable : DataTable
	{
		public string XmlFileName { get; set; }

		public ZDataTable()
		{
		}

		public ZDataTable(string tableName, string xmlFileName)
			: base(tableName)
		{
			XmlFileName = xmlFileName;
		}
	}
}
