using System.Windows.Forms;

namespace BrivaNor.Prvky
{
	/// <summary>
	/// Položka ZComboBoxu: seznam ukazuje Text, ZValue vrací Value.
	/// </summary>
	public class ZComboItem
	{
		public string Text;
		public object Value;

		public ZComboItem(string text, object value)
		{
			Text = text;
			Value = value;
		}

		public override string ToString()
		{
			return Text;
		}
	}

	public class ZComboBox : ComboBox
	{
		public object ZValue
		{
			get
			{
				ZComboItem item = SelectedItem as ZComboItem;
				return item == null ? null : item.Value;
			}
		}
	}
}
