using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using BrivaNor.Formulare;
using BrivaNor.Knihovny;
using BrivaNor.Knihovny.Serkom;
using BrivaNor.Prvky;
using Ralvato.Ptaci;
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
				ZReg.Uloz("Terminal", "BSniffer", false);
				Terminal.Start();
				Terminal term = Okno();
				term.Invoke((MethodInvoker)(() => { Ui.Field<ComboBox>(term, "ComPort").Text = t.Port; Ui.Click(term, "BOpen"); }));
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

		/// <summary>
		/// The Terminal as the main window's button opens it, with the stand-in's port chosen and
		/// the input line focused.
		/// </summary>
		static Terminal ZHlavnihoOkna(TerminalStandIn t)
		{
			MainFrame mf = new MainFrame();
			mf.Show();
			Ui.Click(mf, "BTerminal");
			Terminal term = Okno();
			// Each Terminal after the first of the process keeps its port under a numbered name.
			Ui.Field<ComboBox>(term, "ComPort").Text = t.Port;
			Ui.Field<TextBox>(term, "Input").Focus();
			return term;
		}

		/// <summary>
		/// Ctrl+F1 in the Terminal, and the act on the Testkom dialog that it opens; the dialog is
		/// then closed.
		/// </summary>
		static void VTestkomu(Terminal term, Action<Testkom, Func<string>> act)
		{
			Exception chyba = null;
			bool hotovo = false;
			Ui.WhenShown<Testkom>(tk =>
			{
				try { act(tk, () => Ui.Field<ZRichTextBox>(tk, "richTextBox1").Text); }
				catch (Exception ex) { chyba = ex; }
				hotovo = true;
				tk.Close();
			});
			Ui.Keys(term, "ctrl+F1");
			Assert.True(Ui.Until(() => hotovo), "Testkom se neotevřel");
			if (chyba != null) throw new Exception(chyba.Message, chyba);
		}

		[Fact]
		public void EnterPosleRadekACtrlF1OtevreTestkom()
		{
			using (var t = new TerminalStandIn())
				Ui.Run(() =>
				{
					Terminal term = ZHlavnihoOkna(t);
					Ui.Field<TextBox>(term, "Input").Text = "ahoj";
					Ui.Keys(term, "Return");
					string prijato = "";
					Assert.True(Ui.Until(() => (prijato += t.Say("received").Substring(9)) == "ahoj\\r"), prijato);
					VTestkomu(term, (tk, text) => Assert.StartsWith(t.Port, Ui.Field<Label>(tk, "ComPort").Text));
					// Another port picked while the port is open: the open one is closed first.
					Ui.Field<ComboBox>(term, "ComPort").Text = "/dev/ttyS0";
					Assert.False(Ui.Field<System.IO.Ports.SerialPort>(term, "Port").IsOpen);
				});
		}

		[Fact]
		public void TerminalVypiseCelouDavku()
		{
			using (var t = new TerminalStandIn())
				Ui.Run(() =>
				{
					Terminal term = ZHlavnihoOkna(t);
					Assert.True(Ui.Until(() => { Terminal.SafeWrite(Color.Black, "."); return Vystup(term).Contains("."); }));
					// Text queued faster than one tick writes it comes out whole and in order.
					string vse = string.Concat(Enumerable.Range(0, 1000).Select(i => "<" + i + ">"));
					for (int i = 0; i < 1000; i++) Terminal.SafeWrite(i % 2 == 0 ? Color.Red : Color.Blue, "<{0}>", i);
					Assert.True(Ui.Until(() => Vystup(term).Contains(vse), 60000));
				});
		}

		[Fact]
		public void TestkomZapiseVybranyCasRtc()
		{
			using (var t = new TerminalStandIn())
				Ui.Run(() => VTestkomu(ZHlavnihoOkna(t), (tk, text) =>
				{
					// "Výběr" in the menu of "Zápis RTC": the date from the calendar, the time of day kept.
					Ui.WhenShown<ZMonthCalendarForm>(f => { f.Value = new DateTime(2025, 1, 15, 10, 30, 0); f.DialogResult = DialogResult.OK; });
					typeof(Testkom).GetMethod("Do_ZapisRTC_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tk, new object[] { null });
					Ui.Click(tk, "CteniRTC");
					Match m = Regex.Match(text(), "Čas v zařízení: (.*)");
					Assert.InRange(DateTime.Parse(m.Groups[1].Value.Trim()), new DateTime(2025, 1, 15, 10, 30, 0), new DateTime(2025, 1, 15, 10, 30, 5));
				}));
		}

		[Fact]
		public void EmulatorMeziPozadavkyObsluhujeOkno()
		{
			using (var t = new TerminalStandIn())
				Ui.Run(() => VTestkomu(ZHlavnihoOkna(t), (tk, text) =>
				{
					// After the answer no request comes: the window must still take its close, which
					// ends the emulator. A second request would wake a loop that does not poll.
					string odpoved = null;
					bool vcas = false;
					ManualResetEvent zavreno = new ManualResetEvent(false);
					Thread tt = new Thread(() =>
					{
						odpoved = t.Say("emutest 7");
						if (!(vcas = zavreno.WaitOne(5000))) t.Say("emutest 9");
					});
					System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
					timer.Tick += (s, e) =>
					{
						if (tt.ThreadState == ThreadState.Unstarted) tt.Start();
						else if (odpoved != null)
						{
							timer.Stop();
							zavreno.Set();
							tk.Close();
						}
					};
					timer.Start();
					// The break of the close comes out of the button, to the program's error handler.
					Assert.IsType<BreakException>(Assert.Throws<TargetInvocationException>(() => Ui.Click(tk, "Emulator")).InnerException);
					timer.Dispose();
					Assert.True(tt.Join(15000));
					Assert.Equal("EMUTEST 08 02 03 04 05 06 07 08", odpoved);
					Assert.True(vcas, "okno neobslouženo mezi požadavky");
					Assert.EndsWith("Přerušeno", text().TrimEnd());
				}));
		}
	}
}
