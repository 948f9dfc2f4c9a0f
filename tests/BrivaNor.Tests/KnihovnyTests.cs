/*
 * Checks the helper library, mostly without the UI thread: HTML entities, string helpers and CSV
 * splitting, byte sizes, text encoding detection, files and child processes, dates, the settings
 * store, the log, palettes, rates and colour blending, a Goertzel filter, port ordering, a sorted
 * list's range search and grid cell parsing. Several library types also carry their own Test
 * methods, which are called alongside the asserts. Tests that set CurrentCulture do so for the
 * thread they run on.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using BrivaNor.Knihovny;
using BrivaNor.Prvky.Grid;
using BrivaNor.Prvky.ZFifo;
using BrivaNor.ZMath.Goertz;
using Ralvato.ZMath.Spline;
using Xunit;

namespace BrivaNor.Tests
{
	public class KnihovnyTests
	{
		[Fact]
		public void HtmlZnaky()
		{
			// ToHtmlChar escapes '<' but returns other characters as they are.
			Assert.Equal("&lt;", ZHtmlChars.ToHtmlChar('<'));
			Assert.Equal("x", ZHtmlChars.ToHtmlChar('x'));
			// FromHtmlChar takes named, decimal and hex forms, and gives '\0' for a name it does
			// not know.
			Assert.Equal('©', ZHtmlChars.FromHtmlChar("&copy;"));
			Assert.Equal('A', ZHtmlChars.FromHtmlChar("&#65;"));
			Assert.Equal('A', ZHtmlChars.FromHtmlChar("&#x41;"));
			Assert.Equal('\0', ZHtmlChars.FromHtmlChar("&nic;"));
			// FromHtml drops the unknown entity "&nic;" altogether instead of keeping its text.
			Assert.Equal("a<b> & \"c\"", ZHtmlChars.FromHtml("a&lt;b&gt; &amp; &quot;c&quot;&nic;"));
			// An entity cut off without its ';' at the end of the text is dropped as well.
			Assert.Equal("a", ZHtmlChars.FromHtml("a&lt"));
		}

		[Fact]
		public void RetezceARozdeleni()
		{
			// SafeSubstring clamps: a start past the length gives "", a length past the end gives
			// what remains; Right with more than the length gives the whole string.
			Assert.Equal("", "abc".SafeSubstring(5, 2));
			Assert.Equal("bc", "abc".SafeSubstring(1, 9));
			Assert.Equal("ab", "abc".Left(2));
			Assert.Equal("abc", "abc".Right(5));
			string k, v;
			// Split2 splits at the first separator only and returns false when there is none.
			Assert.True("a=b=c".Split2('=', out k, out v));
			Assert.Equal(new[] { "a", "b=c" }, new[] { k, v });
			Assert.False("abc".Split2('=', out k, out v));
			// Rows end at line breaks, but a newline inside quotes stays in its row; the blank
			// line gives "" and the final line break adds no row.
			Assert.Equal(new[] { "a;\"x\ny\"", "", "b" }, "a;\"x\ny\"\r\n\r\nb\r\n".SplitCSVFile());
			// The quotes and the ';' inside them are kept in the field, and the trailing separator
			// gives a last empty field.
			Assert.Equal(new[] { "1", "\"a;b\"", "" }, "1;\"a;b\";".SplitCSVRow(';'));
			// kitten to sitting: two substitutions and one insertion, so 3.
			Assert.Equal(3, ZString.Levenshtein("kitten", "sitting"));
			// Null and empty parts are skipped; two or more parts are each put in parentheses and
			// joined with "and", a single one stays bare.
			Assert.Equal("(a=1) and (b=2)", ZString.ConcatWhere("a=1", null, "b=2"));
			Assert.Equal("a=1", ZString.ConcatWhere("", "a=1"));
			// IncStr increments the trailing digits and keeps their width: "09" to "10", "0000" to
			// "0001"; a string not ending in a digit comes back unchanged.
			Assert.Equal("a10", "a09".IncStr());
			Assert.Equal("aaaa0001", "aaaa0000".IncStr());
			Assert.Equal("ab12c", "ab12c".IncStr());
			// StripFrom cuts at the first of any of the characters: the '.' at index 1 comes
			// before the ',', so "a" is left.
			Assert.Equal("a", "a.b,c".StripFrom(',', '.'));
			Assert.Equal("v=w", "k=v=w".StripTo("="));
			// Spaces are trimmed and "0x" reads hex: 0x1F is 31.
			Assert.Equal(31, Misc.ParseInt(" 0x1F "));
			Assert.Equal(-5, Misc.ParseInt("-5"));
			Assert.Equal("Prilis zlutoucky kun", "Příliš žluťoučký kůň".OdstranDiakritiku());
		}

		[Fact]
		public void BajtyFormatAParsovani()
		{
			// The invariant culture makes the decimal separator a point in the expected strings.
			Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
			// 1536 / 1024 is 1.5 shown with two decimals; 150000 / 1024 is about 146.48, shown
			// with none once the number has three digits.
			Assert.Equal("1.50 KB", Misc.FormatBytes(1536));
			Assert.Equal("146 KB", Misc.FormatBytes(150000));
			Assert.Equal("2.00 GB", Misc.FormatBytes(2L * 1024 * 1024 * 1024));
			// 36 × 1024³ is 38654705664, so units count in powers of 1024.
			Assert.Equal(38654705664m, "36GB".ParseBytes());
			Assert.Equal(1024m, "1kB".ParseBytes());
			// "45,1" with a comma and a space before the unit still reads as 45.1 under the
			// invariant culture.
			Assert.Equal(45.1m * 1024 * 1024, "45,1 MB".ParseBytes());
			// A number without a unit gives 0, not 500 bytes.
			Assert.Equal(0m, "500".ParseBytes());
		}

		[Fact]
		public void KodovaniTextu()
		{
			Assert.Equal(Encoding.UTF8.WebName, Misc.DetectTextEncoding(new byte[] { 0xEF, 0xBB, 0xBF, 0x41 }).WebName);
			Assert.Equal(Encoding.Unicode.WebName, Misc.DetectTextEncoding(new byte[] { 0xFF, 0xFE, 0x41, 0 }).WebName);
			// FF FE 00 00 is taken as UTF-32 rather than as the UTF-16 mark FF FE it begins with.
			Assert.Equal(Encoding.UTF32.WebName, Misc.DetectTextEncoding(new byte[] { 0xFF, 0xFE, 0, 0, 0x41, 0, 0, 0 }).WebName);
			// Without a byte order mark, valid multibyte UTF-8 text is detected as UTF-8.
			Assert.Equal(Encoding.UTF8.WebName, Misc.DetectTextEncoding(Encoding.UTF8.GetBytes("Žluťoučký kůň")).WebName);
			// A declared charset loses to UTF-8 when the bytes hold UTF-8 multibyte sequences, and
			// is used when the text is plain ASCII.
			Assert.Equal(Encoding.UTF8.WebName, Misc.DetectTextEncoding(Encoding.UTF8.GetBytes("<meta charset=\"windows-1250\"> Sýkora \U0001F426 koňadra")).WebName);
			Assert.Equal("windows-1250", Misc.DetectTextEncoding(Encoding.ASCII.GetBytes("<meta charset=\"windows-1250\"> abc")).WebName);
		}

		[Fact]
		public void SouboryAdresareAProcesy()
		{
			// A fresh folder two levels below a new one, so MkdirP has to create the missing
			// parents.
			string dir = Path.Combine(Path.GetTempPath(), "ptaci-test-" + Guid.NewGuid().ToString("N"), "a", "b");
			Misc.MkdirP(dir);
			Assert.True(Directory.Exists(dir));
			string fn = Path.Combine(dir, "x.txt");
			Assert.Equal(fn, Misc.UniqueFilename(fn));
			File.WriteAllText(fn, "");
			// Once x.txt exists, a number goes before the extension: x1.txt.
			Assert.Equal(Path.Combine(dir, "x1.txt"), Misc.UniqueFilename(fn));
			Assert.Equal("ahoj", Misc.POpen("echo", "ahoj").Trim());
			// The third argument is written to the process's standard input; echo, cat and sh must
			// be on the path.
			Assert.Equal("vstup", Misc.POpen("cat", "", "vstup").Trim());
			// A second call while the first one's process still runs gets its own output only.
			string prvni = null;
			Thread t = new Thread(() => prvni = Misc.POpen("sh", "-c \"echo a; sleep 0.5; echo b\""));
			t.Start();
			Thread.Sleep(200);
			Assert.Equal("c", Misc.POpen("echo", "c").Trim());
			t.Join();
			// Splitting on "\r\n" shows that POpen separates output lines with CRLF.
			Assert.Equal(new[] { "a", "b" }, prvni.Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries));
		}

		[Fact]
		public void DatumACas()
		{
			ZDateTime.Test();
			DateTime dt;
			// An invalid month gives false instead of throwing.
			Assert.False(ZDateTime.ZTryParse(2015, 13, 1, 0, 0, 0, out dt));
			Assert.True(ZDateTime.ZTryParse(2015, 8, 5, 1, 2, 3, out dt));
			Assert.Equal(new DateTime(2015, 8, 5, 1, 2, 3), dt);
			Assert.False(ZDateTime.ZTryParse("32.13.2015", out dt));
		}

		[Fact]
		public void RegistrHodnotyAPrvky()
		{
			ZReg.Uloz("Test", "Int", 42);
			ZReg.Uloz("Test", "Text", "ahoj");
			ZReg.Uloz("Test", "Bool", true);
			ZReg.Uloz("Test", "Rect", new Rectangle(1, 2, 3, 4));
			ZReg.Uloz("Test", "Color", Color.FromArgb(10, 20, 30));
			// The third argument of Nacti is the default, returned for the key "Chybi" that was
			// never stored, and its type picks the type read back.
			Assert.Equal(42, ZReg.Nacti("Test", "Int", 0));
			Assert.Equal("ahoj", ZReg.Nacti("Test", "Text", ""));
			Assert.True(ZReg.Nacti("Test", "Bool", false));
			Assert.Equal(new Rectangle(1, 2, 3, 4), ZReg.Nacti("Test", "Rect", Rectangle.Empty));
			// Colours are compared by ToArgb, as Color equality also compares more than the
			// channel values.
			Assert.Equal(Color.FromArgb(10, 20, 30).ToArgb(), ZReg.Nacti("Test", "Color", Color.Black).ToArgb());
			Assert.Equal("nic", ZReg.Nacti("Test", "Chybi", "nic"));
			Ui.Run(() =>
			{
				Form f = new Form { Name = "TestReg" };
				TextBox tb = new TextBox { Name = "Pole", Text = "hodnota" };
				CheckBox cb = new CheckBox { Name = "Volba", Checked = true };
				f.Controls.Add(tb);
				f.Controls.Add(cb);
				ZReg.Uloz(tb);
				ZReg.Uloz(cb);
				// The values are cleared before Nacti so that the restored ones can only come from
				// the store; the second argument is the default.
				tb.Text = "";
				cb.Checked = false;
				ZReg.Nacti(tb, "x");
				ZReg.Nacti(cb, false);
				Assert.Equal("hodnota", tb.Text);
				Assert.True(cb.Checked);
			});
		}

		[Fact]
		public void LogZapiseDoSouboruIDoPole()
		{
			string fn = Path.GetTempFileName();
			ZLogFile log = new ZLogFile(fn) { TextBox = new TextBox() };
			log.Print("hodnota {0}", 7);
			string radek = File.ReadAllText(fn);
			// The line is the date, the time, three spaces and the text, ending in CRLF.
			Assert.Matches(@"^\d\d\.\d\d\.\d{4} \d\d:\d\d:\d\d   hodnota 7\r\n$", radek);
			// The box may get its text after Print returns, so Until pumps messages while it
			// waits; a failure shows the box's text.
			Assert.True(Ui.Until(() => log.TextBox.Text == radek), log.TextBox.Text);
		}

		[Fact]
		public void PaletaRychlostBarvyAPole()
		{
			using (ZPalette p = new ZPalette(ZPaletteType.Gray))
			{
				// The gray palette clamps -1 to black, maps 0.5 to 128 and 1 to white.
				Assert.Equal(Color.FromArgb(0, 0, 0).ToArgb(), p.GetColor(-1).ToArgb());
				Assert.Equal(Color.FromArgb(128, 128, 128).ToArgb(), p.GetColor(0.5).ToArgb());
				Assert.Equal(Color.FromArgb(255, 255, 255).ToArgb(), p.GetColor(1).ToArgb());
			}
			using (ZPalette p = new ZPalette(ZPaletteType.SDR))
			{
				Assert.Equal(Color.FromArgb(0, 0, 0).ToArgb(), p.GetColor(0).ToArgb());
				Assert.Equal(255, p.GetColor(1).R);
			}
			ZRate r = new ZRate();
			Assert.Equal(0.0, r.RatePerHour());
			r.Tick();
			Thread.Sleep(100);
			r.Tick();
			// Two ticks 100 ms apart are 36000 per hour; the range allows 0.09 to 0.3 s between
			// them for timing jitter.
			Assert.InRange(r.RatePerHour(), 3600 / 0.3, 3600 / 0.09);

			ColorStack cs = new ColorStack();
			cs.Add(new[] { Color.FromArgb(0, 100, 200), Color.FromArgb(100, 0, 51) });
			// Blend averages each channel: (0+100)/2 = 50, (100+0)/2 = 50, (200+51)/2 = 125.5,
			// which gives 125.
			Assert.Equal(Color.FromArgb(50, 50, 125).ToArgb(), cs.Blend().ToArgb());

			// The Replace calls turn a decimal comma into a point and restore the ", " separator,
			// so the assert holds in either culture.
			Assert.Equal("1.50, 2.00", ArrayUtil.ToString(new[] { 1.5, 2.0 }, ":F2").Replace(',', '.').Replace(". ", ", "));
			Assert.Equal("", ArrayUtil.ToString(new int[0]));
		}

		[Fact]
		public void GoertzelRozlisiTon()
		{
			Goertzel g = new Goertzel(205, 8000, 941);
			Func<float, float> magnituda = f =>
			{
				g.ResetGoertzel();
				// ResetGoertzel clears the state left by the previous run; 205 samples of a sine
				// sampled at 8000 Hz.
				for (int i = 0; i < 205; i++) g.ProcessSample((float)Math.Sin(2 * Math.PI * f * i / 8000));
				return g.GetMagnitude();
			};
			// A tone at the tuned 941 Hz gives more than ten times the magnitude of one at 1209
			// Hz.
			Assert.True(magnituda(941) > 10 * magnituda(1209));
			TestGoertzel.Test();
		}

		[Fact]
		public void PortyRazenePrirozene()
		{
			// COM9 sorts before COM10, the reverse of plain string order.
			Assert.True(new ZSerialPortInfo().Compare("COM9", "COM10") < 0);
			Assert.True(new ZSerialPortInfo().Compare("COM10", "COM9") > 0);
		}

		[Fact]
		public void SerazenySeznamHledaRozsahy()
		{
			ZSortedList<C>.Test();

			ZSortedList<C> sl = new ZSortedList<C>();
			foreach (int ms in new[] { 30, 10, 20, 20, 40, 20 }) sl.ZAdd(new C(ms));
			Assert.Equal(new[] { 10, 20, 20, 20, 30, 40 }, sl.Select(c => c.Ms));
			C prvni = sl[1];
			sl.ZAdd(new C(20));
			// Another 20 is not put ahead of the first 20 at index 1.
			Assert.Same(prvni, sl[1]);

			int index, count;
			// The list is now 10, 20, 20, 20, 20, 30, 40: [20, 30) starts at index 1 and holds the
			// four 20s, [20, 40) adds the 30 for 5.
			sl.ZSearchRange(new C(20), new C(30), out index, out count);
			Assert.Equal(1, index);
			Assert.Equal(4, count);
			sl.ZSearchRange(new C(20), new C(40), out index, out count);
			Assert.Equal(5, count);

			// [from, to) whose from is not an element, lies below the first or above the last.
			sl = new ZSortedList<C>();
			foreach (int ms in new[] { 10, 10, 20, 20, 30, 40, 50 }) sl.ZAdd(new C(ms));
			Func<int, int, int[]> rozsah = (od, po) =>
			{
				sl.ZSearchRange(new C(od), new C(po), out index, out count);
				// Returns the values in [od, po) taken from the found index and count.
				return sl.Skip(index).Take(count).Select(c => c.Ms).ToArray();
			};
			// From 15, not in the list, the range starts at the first 20; up to 35 it stops before
			// 40.
			Assert.Equal(new[] { 20, 20, 30 }, rozsah(15, 35));
			Assert.Equal(new[] { 40 }, rozsah(35, 45));
			Assert.Empty(rozsah(21, 29));
			Assert.Equal(new[] { 10, 10 }, rozsah(0, 15));
			Assert.Equal(new[] { 50 }, rozsah(50, 60));
			// A range wholly above the last element is empty.
			Assert.Empty(rozsah(60, 70));
		}

		[Fact]
		public void TabulkaKontrolujeAPrevadiBunky()
		{
			Ui.Run(() =>
			{
				// Czech culture, so "1,5" reads as 1.5 and dates as day.month.year.
				Thread.CurrentThread.CurrentCulture = new CultureInfo("cs-CZ");
				Form f = new Form();
				ZDataGridView grid = new ZDataGridView { Dock = DockStyle.Fill };
				grid.Columns.Add(new ZDataGridViewDateTimeColumn { Name = "Datum" });
				grid.Columns.Add(new ZDataGridViewDoubleColumn { Name = "Cislo" });
				f.Controls.Add(grid);
				f.Show();
				Func<int, string, bool> zapis = (col, text) =>
				{
					grid.CurrentCell = grid[col, 0];
					grid.BeginEdit(true);
					grid.EditingControl.Text = text;
					// EndEdit returns whether the column accepted the text.
					bool ok = grid.EndEdit();
					Application.DoEvents();
					return ok;
				};
				Assert.False(zapis(0, "32.13.2015"));
				// A rejected date leaves its message as the row's error text.
				Assert.Equal("Chybný formát datumu/času", grid.Rows[0].ErrorText);
				// "1:2" gives hours and minutes, seconds 0.
				Assert.True(zapis(0, "5.8.2015 1:2"));
				Assert.Equal(new DateTime(2015, 8, 5, 1, 2, 0), grid[0, 0].Value);
				Assert.True(zapis(1, "1,5"));
				Assert.Equal(1.5, grid[1, 0].Value);
				Assert.True(zapis(1, ""));
				// Empty text stores null, not 0.
				Assert.Null(grid[1, 0].Value);
			});
		}
	}
}
