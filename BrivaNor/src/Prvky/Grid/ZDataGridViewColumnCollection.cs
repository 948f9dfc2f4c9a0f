/*
 * Column collection for ZDataGridView, enumerable as IDataGridViewColumn items through both
 * generic and non-generic enumeration.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace BrivaNor.Prvky.Grid
{
	/// <summary>
	/// Kolekce sloupců pro <see cref="ZDataGridView"/>.
	/// </summary>
	public class ZDataGridViewColumnCollection: IEnumerable<IDataGridViewColumn>
	{
		#region IEnumerable implementation

		public IEnumerator<IDataGridViewColumn> GetEnumerator()
		{
			return null;
		}
		/// <summary>
		/// Non-generic enumeration forwards to the generic GetEnumerator, so both give the same
		/// result.
		/// </summary>
		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return this.GetEnumerator();
		}
		#endregion

	}
}
