/*
 * Exercises the custom WinForms controls: the ZFifoControl text log, the progress column and
 * re-sorting of ZDataGridView, and the NumericUpDownUI property editor. Each test builds its form
 * inside Ui.Run. Private members are reached through the Ui helpers. The tests assert on rows,
 * drawn pixels, sort state or the edited object.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using BrivaNor.Formulare.Designer;
using BrivaNor.Prvky.Grid;
using BrivaNor.Prvky.ZFifo;
using Xunit;

namespace BrivaNor.Tests
{
	public class PrvkyTests
	{
		[Fact]
		public void FifoRadkyTextHledaniASpecialniZnaky()
		{
			Ui.Run(() =>
			{
				Form f = new Form();
				// NewLine is "\n", so a row closes at the "\n" of "\r\n" and keeps the "\r" in its
				// text.
				ZFifoControl fifo = new ZFifoControl { NewLine = "\n", Dock = DockStyle.Fill };
				f.Controls.Add(fifo);
				f.Show();
				fifo.AppendText("prvni\r\ndru");
				// "dru" and "hy" land in one row: the last row stays open until a NewLine arrives,
				// so the unfinished tail of one call is continued by the next.
				fifo.AppendText("hy\r\ntreti\t");
				Assert.Equal("prvni\r\ndruhy\r\ntreti\t", fifo.Text);
				IList rows = Ui.Field<IList>(fifo, "Rows");
				Assert.Equal(new[] { "prvni\r\n", "druhy\r\n", "treti\t" }, rows.Cast<ZFifoRow>().Select(r => r.Text));
				// The search ignores case: "DRUHY" marks only the second row, whose FoundProps
				// becomes non-null.
				fifo.Find("DRUHY");
				Assert.Equal(new[] { false, true, false }, rows.Cast<ZFifoRow>().Select(r => Ui.Field<object>(r, "FoundProps") != null));

				// Control characters and spaces become visible marks in their own colour.
				fifo.AppendText("x\u001B y\n");
				ZFifoRow row = (ZFifoRow)rows[2];
				Assert.Equal(13, (int)Ui.Call(row, "GetDispLength"));
				fifo.ShowSpecial = true;
				// ShowSpecial widens this row from 13 to 15 display columns, and the horizontal
				// scrollbar's Maximum follows that width.
				Assert.Equal(15, (int)Ui.Call(row, "GetDispLength"));
				Assert.Equal(15, Ui.Field<HScrollBar>(fifo, "hScrollBar1").Maximum);
				Assert.Equal(new[] { 5, 6, 7, 9, 10 }, Ui.Field<IEnumerable>(row, "SpecialProps").Cast<object>()
					.Select(p => (int)p.GetType().GetProperty("RawOffset").GetValue(p)));
				// A ColorStack with nothing pushed blends to Color.Empty.
				Assert.Equal(Color.Empty, new ColorStack().Blend());

				// A press, then a drag to the left: the characters from the pointer to the pressed
				// one, each found in the text by its own place behind the four columns of the tab.
				fifo.ShowSpecial = false;
				fifo.Font = new Font("Courier New", 10);
				fifo.Text = "\tabcdef\n";
				// The mouse coordinates below are built from FontWidth and FontHeight, so the test
				// waits until the new font has been measured.
				Assert.True(Ui.Until(() => Ui.Field<int>(fifo, "FontHeight") > 0));
				float w = Ui.Field<float>(fifo, "FontWidth");
				int y = Ui.Field<int>(fifo, "FontHeight") / 2;
				// The tab is four columns wide, so 'a' is at column 4. Then 7.5 * w falls inside
				// column 7, the 'd' at raw index 4, and 5.5 * w falls inside column 5, the 'b' at
				// raw index 2.
				Ui.Call(fifo, "OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, (int)(7.5 * w), y, 0));
				Ui.Call(fifo, "OnMouseMove", new MouseEventArgs(MouseButtons.Left, 0, (int)(5.5 * w), y, 0));
				Ui.Call(fifo, "OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, (int)(5.5 * w), y, 0));
				row = (ZFifoRow)rows[0];
				// Dragging back from 'd' to 'b' selects raw indices 2 to 4: start 2, length 3.
				Assert.Equal(new[] { 2, 3 }, new[] { row.SelectionStart, row.SelectionLength });

				// A row ends in the control's NewLine, also in one of a single character.
				ZFifoControl cr = new ZFifoControl { NewLine = "\r" };
				cr.AppendText("a\r");
				cr.AppendText("b\r");
				Assert.Equal(2, Ui.Field<IList>(cr, "Rows").Count);
			});
		}

		[Fact]
		public void PruhVBunceOdpovidaHodnote()
		{
			Ui.Run(() =>
			{
				Form f = new Form { Width = 400, Height = 200 };
				ZDataGridView grid = new ZDataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false, RowHeadersVisible = false };
				// A width of 204 leaves a bar 200 pixels long at the value 100, as the green
				// counts below show.
				grid.Columns.Add(new ZDataGridViewProgressColumn { Width = 204 });
				grid.Rows.Add(new object[] { 50 });
				// A double value is drawn the same way as an int one.
				grid.Rows.Add(100.0);
				grid.Rows.Add(new object[] { 0 });
				f.Controls.Add(grid);
				f.Show();
				Bitmap bmp = new Bitmap(grid.Width, grid.Height);
				grid.DrawToBitmap(bmp, new Rectangle(Point.Empty, grid.Size));
				Func<int, int> zelena = row =>
				{
					Rectangle r = grid.GetCellDisplayRectangle(0, row, false);
					int y = r.Top + r.Height / 2;
					// Counts the clearly green pixels along the middle line of the cell: G above
					// 150 and more than 40 above R.
					return Enumerable.Range(r.Left, r.Width).Count(x => { Color c = bmp.GetPixel(x, y); return c.G > 150 && c.G > c.R + 40; });
				};
				// 50 gives half of 200, 100 gives the full 200, and 0 still gives one pixel.
				Assert.Equal(new[] { 100, 200, 1 }, new[] { zelena(0), zelena(1), zelena(2) });
			});
		}

		[Fact]
		public void ReSortDrziSloupecASmer()
		{
			Ui.Run(() =>
			{
				Form f = new Form();
				ZDataGridView grid = new ZDataGridView { Dock = DockStyle.Fill, AllowUserToAddRows = false };
				grid.Columns.Add("Jmeno", "Jméno");
				foreach (string s in new[] { "b", "a", "c" }) grid.Rows.Add(s);
				f.Controls.Add(grid);
				f.Show();
				grid.ReSort();
				// ReSort with no sorted column leaves SortedColumn null.
				Assert.Null(grid.SortedColumn);
				grid.Sort(grid.Columns[0], ListSortDirection.Descending);
				// After the descending sort the rows are c, b, a. These edits make them a, b, d,
				// which ReSort must turn back into d, b, a in the same column and direction.
				grid[0, 0].Value = "a";
				grid[0, 2].Value = "d";
				grid.ReSort();
				Assert.Equal(new[] { "d", "b", "a" }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells[0].Value));
				Assert.Same(grid.Columns[0], grid.SortedColumn);
				Assert.Equal(SortOrder.Descending, grid.SortOrder);
			});
		}

		public class Nastaveni
		{
			[Editor(typeof(NumericUpDownUI), typeof(UITypeEditor))]
			public decimal Hodnota { get; set; } = 10;
		}

		[Fact]
		public void NumericUpDownUpraviVlastnostVMrizce()
		{
			Ui.Run(() =>
			{
				Form f = new Form();
				Nastaveni n = new Nastaveni();
				PropertyGrid pg = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = n };
				f.Controls.Add(pg);
				f.Show();
				// Mono closes the drop-down on the grid's own pending frame paint, so that is let through first.
				Ui.Until(() => false, 300);
				// Searches the grid's children and their children for the control that implements
				// IWindowsFormsEditorService and hosts the drop-down.
				Control view = pg.Controls.Cast<Control>().SelectMany(c => c.Controls.Cast<Control>().Prepend(c)).First(c => c is IWindowsFormsEditorService);
				// The drop-down is any newly shown form other than f; the handler edits its single
				// NumericUpDown and closes it.
				Ui.WhenShown<Form>(d =>
				{
					NumericUpDown ud = d.Controls.OfType<NumericUpDown>().Single();
					Assert.Equal(10m, ud.Value);
					ud.Value = 42.5m;
					((IWindowsFormsEditorService)view).CloseDropDown();
				}, d => d != f);
				// DropDownButtonClicked is not public, so it is invoked through reflection. By the
				// time it returns, 42.5 has been written back into Hodnota.
				view.GetType().GetMethod("DropDownButtonClicked", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(view, new object[] { null, EventArgs.Empty });
				Assert.Equal(42.5m, n.Hodnota);
			});
		}
	}
}
