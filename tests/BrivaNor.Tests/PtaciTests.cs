/*
 * Drives the Ptaci windows against a TerminalStandIn port: MainFrame reads the pass log into its
 * grid, and UploadForm150 checks settings and writes them to the device. Konfigurace reads the
 * configuration through a Device of its own. That way the tests check what reached the device, not
 * what the form holds.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using BrivaNor.Formulare;
using BrivaNor.Knihovny;
using BrivaNor.Knihovny.Serkom;
using BrivaNor.Knihovny.Serkom.Ptaci;
using BrivaNor.Prvky.Grid;
using Ralvato.Ptaci;
using Xunit;

namespace BrivaNor.Tests
{
	public class PtaciTests
	{
		/// <summary>
		/// Opens the device at MainFrame.BaudRate, reads the configuration through PtaciProt and
		/// disposes the Device before returning.
		/// </summary>
		static Konfigurace Konfigurace(TerminalStandIn t)
		{
			ConnectionSettings cs = new ConnectionSettings(t.Port);
			using (Device dev = Device.GetDevice(cs, cs, MainFrame.BaudRate, 240, true))
				return ((PtaciProt)dev.Prot).CteniKonfigurace();
		}

		[Fact]
		public void HlavniOknoNactePruchodyDoTabulky()
		{
			// Each --pass gives a chip number and a type; type 1 is shown as "Vnitrni" and type 2
			// as "Vnejsi".
			using (var t = new TerminalStandIn("--pass 123456:1 --pass 654321:2"))
				Ui.Run(() =>
				{
					MainFrame mf = new MainFrame();
					mf.Show();
					mf.ComPortCombo.PortName = t.Port;
					Ui.Click(mf, "BCist");
					ZDataGridView grid = Ui.Field<ZDataGridView>(mf, "Grid");
					Assert.Equal(new[] { "123456", "654321" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[2].Value.ToString()));
					Assert.Equal(new[] { "Vnitrni", "Vnejsi" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[1].Value.ToString()));
					// Only the first ten characters of the formatted time are compared, so the
					// time taken by the test does not matter.
					Assert.Equal(DateTime.Now.DT2S().Substring(0, 10), grid.Rows[0].Cells[0].Value.ToString().Substring(0, 10));
				});
		}

		static UploadForm150 Dialog(TerminalStandIn t)
		{
			ConnectionSettings cs = new ConnectionSettings(t.Port);
			// The same ConnectionSettings serves as both ComPortCombo and BtTsBt, and Konf is a
			// fresh read from the device.
			UploadForm150 f = new UploadForm150() { ComPortCombo = cs, BtTsBt = cs, Konf = Konfigurace(t) };
			f.Show();
			return f;
		}

		[Fact]
		public void NastaveniZapiseCoDrziPole()
		{
			using (var t = new TerminalStandIn())
				Ui.Run(() =>
				{
					UploadForm150 f = Dialog(t);
					Ui.Field<CheckBox>(f, "Zmenit").Checked = true;
					Ui.Field<TextBox>(f, "Seriove").Text = "A07";
					// Combo index 3 comes back from the device as Interrupt 98, and "3000 dále"
					// comes back as HighThr 3000.
					Ui.Field<ComboBox>(f, "Count").SelectedIndex = 3;
					Ui.Field<ComboBox>(f, "HighThr").Text = "3000 dále";
					Ui.Field<NumericUpDown>(f, "IntervalCteni").Value = 9;
					Ui.Click(f, "BOk");
					Assert.Equal(DialogResult.OK, f.DialogResult);

					Konfigurace k = Konfigurace(t);
					// "A07" is written with its number padded to three digits, "A007".
					Assert.Equal("A007", k.Seriove);
					Assert.Equal(98, k.Interrupt);
					Assert.Equal(3000, k.HighThr);
					Assert.Equal(9, k.IntervalCteni);
				});
		}

		[Fact]
		public void NastaveniOdmitneChybneHodnoty()
		{
			using (var t = new TerminalStandIn())
				Ui.Run(() =>
				{
					UploadForm150 f = Dialog(t);
					Ui.Field<CheckBox>(f, "Zmenit").Checked = true;
					// In the first three cases only the serial number is wrong; in the last, a
					// valid "B12" goes with a HighThr of 2499.
					foreach (string[] chyba in new[] { new[] { "A7", "5000" }, new[] { "7A7", "5000" }, new[] { "B1000", "5000" }, new[] { "B12", "2499" } })
					{
						Ui.Field<TextBox>(f, "Seriove").Text = chyba[0];
						Ui.Field<ComboBox>(f, "HighThr").Text = chyba[1];
						string zprava = null;
						Ui.WhenShown<ZMsgBox>(m => { zprava = m.Controls.OfType<Panel>().First().Controls.OfType<TextBox>().First().Text; m.Close(); });
						Ui.Click(f, "BOk");
						Assert.StartsWith(chyba[1] == "2499" ? "Horní práh" : "Chybně vyplněné sériové číslo.", zprava);
						// DialogResult stays None, so the dialog remains open for the next case.
						Assert.Equal(DialogResult.None, f.DialogResult);
					}
					// Seriove still reads A001, so none of the rejected values reached the device.
					Assert.Equal("A001", Konfigurace(t).Seriove);
				});
		}

		[Fact]
		public void TriTeckyVezmouCipPoslednihoPruchodu()
		{
			using (var t = new TerminalStandIn("--pass 111:1 --pass 222:2"))
				Ui.Run(() =>
				{
					UploadForm150 f = Dialog(t);
					Ui.Click(f, "BtWakePrenos");
					// The button copies the chip of the last pass, 222, the second of the two
					// given.
					Assert.Equal("222", Ui.Field<TextBox>(f, "BtWake").Text);
				});
		}
	}
}
