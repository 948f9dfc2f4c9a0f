/*
 * Stores settings in HKEY_CURRENT_USER under Base plus a relative path. The Nacti overloads read a
 * value and fall back to the given default when the key or value is missing, and the Uloz
 * overloads write it. Only strings, ints and byte arrays touch the registry directly; bool,
 * FormWindowState, decimal, Rectangle, Color and Font are converted to int or string and back
 * through those overloads. The control overloads use the owning form's Name as the path and the
 * control's Name as the value name. A control must therefore sit on a form, and both names must
 * stay stable for saved values to be found again.
 */
using System;
using System.IO;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.Win32;
using BrivaNor.Prvky;
using System.Globalization;

namespace BrivaNor.Knihovny
{
	public class ZReg
	{
		public static string Base;

		static ZReg()
		{
			string path = Misc.GetArgv0();
			// The executable's name is taken without its extension, and ".vshost" is removed so
			// that the host process and the plain executable map to the same key.
			ZReg.Base = Path.Combine("Software\\ELRATEC", Path.GetFileNameWithoutExtension(path).Replace(".vshost", ""));
		}

		public static string Nacti(string path, string key, string def)
		{
			path = Path.Combine(ZReg.Base, path);
			using (var readKey = Registry.CurrentUser.OpenSubKey(path))
			{
				if (readKey == null)
					return def;
				
				object value = readKey.GetValue(key);
				if (value == null)
					return def;

				// The cast throws if the value was stored as another kind, for example by the int
				// overload under the same name.
				return (string)value;
            }
		}

		public static void Uloz(string path, string key, string value)
		{
			path = Path.Combine(ZReg.Base, path);
			using (var writeKey = Registry.CurrentUser.CreateSubKey(path))
			{
				// CreateSubKey opens the key, or creates it together with any missing parent keys.
				writeKey.SetValue(key, value, RegistryValueKind.String);
			}
		}

		public static int Nacti(string path, string key, int def)
		{
			path = Path.Combine(ZReg.Base, path);
			using (var readKey = Registry.CurrentUser.OpenSubKey(path))
			{
				if (readKey == null)
					return def;
				
				object value = readKey.GetValue(key);
				if (value == null)
					return def;

				// The cast expects a DWORD value; a string stored under the same name makes it
				// throw.
				return (int)value;
            }
		}

		public static void Uloz(string path, string key, int value)
		{
			path = Path.Combine(ZReg.Base, path);
			using (var writeKey = Registry.CurrentUser.CreateSubKey(path))
			{
				writeKey.SetValue(key, value, RegistryValueKind.DWord);
			}
		}

		public static bool Nacti(string path, string key, bool def)
		{
			// Booleans are kept as DWORD 0 or 1, and any nonzero stored value reads back as true.
			int val = Nacti(path, key, def ? 1 : 0);

			return val != 0;
		}

		public static void Uloz(string path, string key, bool value)
		{
			Uloz(path, key, value ? 1 : 0);
		}

		public static decimal Nacti(string path, string key, decimal def)
		{
			// The decimal travels as an invariant string, so 1.5 is stored as "1.5" whatever the
			// user's decimal separator; a stored text that is not a number makes Parse throw.
			string val = def.ToString(CultureInfo.InvariantCulture);

			val = Nacti(path, key, val);

			return decimal.Parse(val, CultureInfo.InvariantCulture);
		}

		public static void Uloz(string path, string key, decimal value)
		{
			Uloz(path, key, value.ToString(CultureInfo.InvariantCulture));
		}

		public static byte[] Nacti(string path, string key, byte[] def)
		{
			path = Path.Combine(ZReg.Base, path);
			using (var readKey = Registry.CurrentUser.OpenSubKey(path))
			{
				if (readKey == null)
					return def;

				object value = readKey.GetValue(key);
				if (value == null)
					return def;

				return (byte[])value;
			}
		}

		public static void Uloz(string path, string key, byte[] value)
		{
			path = Path.Combine(ZReg.Base, path);
			using (var writeKey = Registry.CurrentUser.CreateSubKey(path))
			{
				writeKey.SetValue(key, value, RegistryValueKind.Binary);
			}
		}

		public static Rectangle Nacti(string path, string key, Rectangle def)
		{
			// The rectangle is stored as four space-separated integers: X=10, Y=20 and a size of
			// 300x200 become "10 20 300 200", which splits back into the same four fields.
			string val = string.Format("{0} {1} {2} {3}", def.X, def.Y, def.Width, def.Height);

			val = Nacti(path, key, val);

			char[] sep = new char[] {' '};
			string[] parts = val.Split(sep);

			return new Rectangle(
				int.Parse(parts[0]) ,
				int.Parse(parts[1]) ,
				int.Parse(parts[2]) ,
				int.Parse(parts[3]) );
		}

		public static void Uloz(string path, string key, Rectangle value)
		{
			Uloz(path, key, string.Format("{0} {1} {2} {3}", value.X, value.Y, value.Width, value.Height));
		}

		public static FormWindowState Nacti(string path, string key, FormWindowState def)
		{
			int val = Nacti(path, key, (int)def);

			return (FormWindowState)val;
		}

		public static void Uloz(string path, string key, FormWindowState value)
		{
			Uloz(path, key, (int)value);
		}

		public static Color Nacti(string path, string key, Color def)
		{
			// Colours round-trip through ColorTranslator's HTML form, which is either a colour
			// name or a #RRGGBB string.
			string val = ColorTranslator.ToHtml(def);

			val = Nacti(path, key, val);

			return ColorTranslator.FromHtml(val);
		}

		public static void Uloz(string path, string key, Color value)
		{
			Uloz(path, key, ColorTranslator.ToHtml(value));
		}

		public static void Nacti(TextBox tb, string def)
		{
			// FindForm must return a form, because its Name becomes the subkey.
			tb.Text = Nacti(tb.FindForm().Name, tb.Name, def);
		}

		public static void Uloz(TextBox tb)
		{
			Uloz(tb.FindForm().Name, tb.Name, tb.Text);
		}

		public static void Nacti(CheckBox cb, bool def)
		{
			cb.Checked = Nacti(cb.FindForm().Name, cb.Name, def);
		}

		public static void Uloz(CheckBox cb)
		{
			Uloz(cb.FindForm().Name, cb.Name, cb.Checked);
		}

		public static void Nacti(RadioButton rb, bool def)
		{
			rb.Checked = Nacti(rb.FindForm().Name, rb.Name, def);
		}

		public static void Uloz(RadioButton rb)
		{
			Uloz(rb.FindForm().Name, rb.Name, rb.Checked);
		}

		public static void NactiText(ComboBox cb, string def)
		{
			cb.Text = Nacti(cb.FindForm().Name, cb.Name, def);
		}

		public static void UlozText(ComboBox cb)
		{
			Uloz(cb.FindForm().Name, cb.Name, cb.Text);
		}

		public static void NactiIndex(ComboBox cb, int def)
		{
			// Assigning an index outside the current item list throws, for example after items
			// were removed.
			cb.SelectedIndex = Nacti(cb.FindForm().Name, cb.Name, def);
		}

		public static void UlozIndex(ComboBox cb)
		{
			Uloz(cb.FindForm().Name, cb.Name, cb.SelectedIndex);
		}

		public static void Nacti<T>(ZComboBox cb, T def)
		{
			// A null default tells a missing value apart from a stored empty string; only a
			// missing value falls back to def.ToString().
			string valToCompare = Nacti(cb.FindForm().Name, cb.Name, (string)null);
			if (valToCompare == null)
				valToCompare = def.ToString();

			// The match is made on the items' Value text, not on their position, so reordering
			// items keeps the selection; with no match the current selection stays unchanged.
			for(int ind = 0; ind < cb.Items.Count; ind++)
			{
				ZComboItem item = cb.Items[ind] as ZComboItem;
				if(item.Value.ToString() == valToCompare)
				{
					cb.SelectedIndex = ind;
					return;
				}
			}
		}

		public static void Uloz<T>(ZComboBox cb)
		{
			// The saved ZValue text is what the generic Nacti later compares against each item's
			// Value.
			Uloz(cb.FindForm().Name, cb.Name, cb.ZValue.ToString());
		}

		public static void Nacti(NumericUpDown spin, decimal def)
		{
			// Setting Value outside the control's Minimum to Maximum range throws.
			spin.Value = Nacti(spin.FindForm().Name, spin.Name, def);
		}

		public static void Uloz(NumericUpDown spin)
		{
			Uloz(spin.FindForm().Name, spin.Name, spin.Value);
		}

		public static void Nacti(SplitContainer split, int? def = null)
		{
			// Without a default, the current distance is kept when nothing has been stored.
			if(def == null)
				def = split.SplitterDistance;
			split.SplitterDistance = Nacti(split.FindForm().Name, split.Name, (int)def);
		}

		public static void Uloz(SplitContainer split)
		{
			Uloz(split.FindForm().Name, split.Name, split.SplitterDistance);
		}

		public static void Nacti(TrackBar track, int? def = null)
		{
			if(def == null)
				def = track.Value;
			int v = Nacti(track.FindForm().Name, track.Name, (int)def);
			// The value is clamped because assigning an out-of-range Value throws; a stored 150
			// with Maximum 100 gives 100.
			if(v < track.Minimum) v = track.Minimum;
			if(v > track.Maximum) v = track.Maximum;
			track.Value = v;
		}

		public static void Uloz(TrackBar track)
		{
			Uloz(track.FindForm().Name, track.Name, track.Value);
		}

		public static void NactiColumnWidths(DataGridView grid)
		{
			string name;
			int width;

			foreach (DataGridViewColumn column in grid.Columns)
			{
				// Each column gets its own value name: grid "grid" with column "Price" gives
				// "grid.ColumnWidth.Price".
				name = string.Format("{0}.ColumnWidth.{1}", grid.Name, column.Name);

				width = Nacti(grid.FindForm().Name, name, column.Width);
				// The width is assigned only when it differs, which avoids a needless resize.
				if (column.Width != width)
					column.Width = width;
			}
		}

		public static void UlozColumnWidths(DataGridView grid)
		{
			string name;

			foreach (DataGridViewColumn column in grid.Columns)
			{
				name = string.Format("{0}.ColumnWidth.{1}", grid.Name, column.Name);
				Uloz(grid.FindForm().Name, name, column.Width);
			}
		}

		public static void NactiSort(DataGridView grid)
		{
			string name = string.Format("{0}.SortColumn", grid.Name);

			string colName = Nacti(grid.FindForm().Name, name, "");
			// An empty stored name, which is also the default, means no sort was saved.
			if(colName == "")
				return;

			DataGridViewColumn col = grid.Columns[colName];
			if(col == null)
				return;

			name = string.Format("{0}.SortDir", grid.Name);
			// SortDir holds the SortOrder integer; None, or any value other than Ascending or
			// Descending, leaves the grid unsorted.
			int ord = Nacti(grid.FindForm().Name, name, (int)SortOrder.None);

			switch((SortOrder)ord)
			{
			case SortOrder.Ascending:
				grid.Sort(col, System.ComponentModel.ListSortDirection.Ascending);
				break;
			case SortOrder.Descending:
				grid.Sort(col, System.ComponentModel.ListSortDirection.Descending);
				break;
			}
		}

		public static void UlozSort(DataGridView grid)
		{
			string name;

			foreach (DataGridViewColumn column in grid.Columns)
			{
				// Only the first column that shows a sort glyph is saved; if no column shows one,
				// the previously saved column and direction stay in the registry.
				if (column.HeaderCell.SortGlyphDirection != SortOrder.None)
				{
					name = string.Format("{0}.SortColumn", grid.Name);
					Uloz(grid.FindForm().Name, name, column.Name);
					name = string.Format("{0}.SortDir", grid.Name);
					Uloz(grid.FindForm().Name, name, (int)column.HeaderCell.SortGlyphDirection);
					break;
				}
			}
		}

		public static Font Nacti(string path, string key, Font def)
		{
			var converter = new FontConverter();
			// Fonts round-trip through FontConverter's culture-independent string, and a result
			// that is not a Font comes back as null.
			string val = converter.ConvertToInvariantString(def);
			val = Nacti(path, key, val);
			return converter.ConvertFromInvariantString(val) as Font;
		}

		public static void Uloz(string path, string key, Font value)
		{
			var converter = new FontConverter();
			string val = converter.ConvertToInvariantString(value);
			Uloz(path, key, val);
		}
	}
}
