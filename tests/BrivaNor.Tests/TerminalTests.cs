using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using BrivaNor.Knihovny;
using BrivaNor.Knihovny.Serkom;
using BrivaNor.Prvky;
using Xunit;

namespace BrivaNor.Tests
{
	public class TerminalTests
	{
		/// <summary>
		/// The open Terminal window and its output, read on the window's own thread.
		/// </summary>
		static Terminal Okno()
		{
			Terminal term = null;
			Assert.True(Ui.Until(() => (term = Application.OpenForms.OfType<Terminal>().FirstOrDefault()) != null && Ui.Field<object>(term, "Port") != null));
			return term;
		}

		static string Vystup(Terminal term)
		{
			return (string)term.Invoke((Func<string>)(() => Ui.Field<ZRichTextBox>(term, "Output").Text));
		}

		static void Zavri(Terminal term)
		{
			term.Invoke((MethodInvoker)(() => term.Close()));
			Assert.True(Ui.Until(() => !Application.OpenForms.OfType<Terminal>().Any()));
		}

		[Fact]
		public void TerminalUkazeCoPrijme()
		{
			using (var t = new TerminalStandIn())
			{
				ZReg.Uloz("Terminal", "ComPort", t.Port);
				ZReg.Uloz("Terminal", "BSniffer", false);
				Terminal.Start();
				Terminal term = Okno();
				term.Invoke((MethodInvoker)(() => Ui.Click(term, "BOpen")));
				t.Say("send ahoj ptáci");
				Assert.True(Ui.Until(() => Vystup(term).Contains("ahoj pt")), Vystup(term));
				Zavri(term);
			}
		}

		[Fact]
		public void SnifferPosilaProvozDoTerminalu()
		{
			using (var t = new TerminalStandIn())
			{
				ZReg.Uloz("Terminal", "BSniffer", false);
				ConnectionSettings cs = new ConnectionSettings(t.Port);
				Sniffer.Start();
				Terminal term = Okno();
				using (Device dev = Device.GetDevice(cs, cs, 9600, 240, false))
				{
					dev.Verze();
					// The request and the reply, each a frame of its own line.
					Assert.True(Ui.Until(() => Vystup(term).Contains("C5 11 F0 00 [] 24") && Vystup(term).Contains("C5 91 F0 0A [01 05 02")), Vystup(term));
					Sniffer.Stop();
					int delka = Vystup(term).Length;
					dev.Verze();
					System.Threading.Thread.Sleep(500);
					Assert.Equal(delka, Vystup(term).Length);
				}
				Zavri(term);
			}
		}
	}
}
