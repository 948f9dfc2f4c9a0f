/*
 * Drives the Testkom window on a Device of a TerminalStandIn and reads what its actions print to
 * richTextBox1. For each test, STestkomem opens the port and device, sets the memory range and
 * closes the window afterwards. The tests click buttons, call handlers by name and answer the
 * dialogs that the actions open.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using BrivaNor.Formulare;
using BrivaNor.Knihovny;
using BrivaNor.Knihovny.Serkom;
using BrivaNor.Knihovny.Serkom.Ptaci;
using BrivaNor.Prvky;
using Xunit;

namespace BrivaNor.Tests
{
	public class TestkomTests
	{
		/// <summary>
		/// Testkom on a device of the terminal stand-in, shown, with the memory range set.
		/// </summary>
		static void STestkomem(string od, string @do, Action<Testkom, TerminalStandIn, Func<string>> test)
		{
			// The TerminalStandIn is disposed outside Ui.Run, after the Device and the window are
			// closed.
			using (var t = new TerminalStandIn())
				Ui.Run(() =>
				{
					ConnectionSettings cs = new ConnectionSettings(t.Port);
					using (Device dev = Device.GetDevice(cs, cs, 9600, 240, true))
					{
						Testkom tk = new Testkom(dev);
						tk.Show();
						Ui.Field<TextBox>(tk, "MemFrom").Text = od;
						Ui.Field<TextBox>(tk, "MemTo").Text = @do;
						test(tk, t, () => Ui.Field<ZRichTextBox>(tk, "richTextBox1").Text);
						tk.Close();
					}
				});
		}

		[Fact]
		public void VerzeVypiseVerziAPanelJednou()
		{
			STestkomem("0", "0", (tk, t, text) =>
			{
				Ui.Click(tk, "Verze");
				Ui.Click(tk, "Verze");
				Assert.Contains("BIOS=1.05-2", text());
				Assert.Contains("Ptaci=1.50", text());
				// Two clicks on Verze add only one PtaciTestkomApp panel.
				Assert.Single(Ui.Field<ZSplitContainer>(tk, "zSplitContainer2").Panel1.Controls.OfType<PtaciTestkomApp>());
			});
		}

		[Fact]
		public void ZapisACteniEeprom()
		{
			STestkomem("0x100", "0x11F", (tk, t, text) =>
			{
				// Adds a pass with chip 123456, which is logged from address 0x100.
				t.Say("123456 2");
				// The log starts at 0x100: the pass record is there.
				Ui.WhenShown<Form>(f => f.Close(), f => !(f is Testkom));
				Ui.Click(tk, "CteniEE");
				// 0x100 to 0x11F is 32 bytes, two lines of 16; 40 E2 01 00 is 123456 as four
				// bytes, low byte first.
				Assert.Matches(@"100: [0-9A-F]{2} [0-9A-F]{2} [0-9A-F]{2} [0-9A-F]{2} 40 E2 01 00 FF FF", text());

				// Fills the range with 0xFF, after which the whole 0x110 line reads FF.
				Ui.Call(tk, "ZapisEE_Click", 0xFF);
				Ui.WhenShown<Form>(f => f.Close(), f => !(f is Testkom));
				Ui.Click(tk, "CteniEE");
				Assert.EndsWith("110: " + string.Concat(Enumerable.Repeat("FF ", 16)), text().Split('\n').Last(l => l.StartsWith("110:")).TrimEnd('\r'));

				// TestEE asks for confirmation, which is answered with "&Ano".
				Ui.WhenShown<ZMsgBox>(m => m.Controls.OfType<Button>().First(b => b.Text == "&Ano").PerformClick());
				Ui.Click(tk, "TestEE");
				Assert.Contains("Celkem 0 chyb", text());
			});
		}

		[Fact]
		public void ZapisACteniHodin()
		{
			STestkomem("0", "0", (tk, t, text) =>
			{
				Ui.Call(tk, "Do_ZapisRTC_Click", new DateTime(2020, 1, 2, 3, 4, 5));
				// The second write replaces the 2020 time, so the read must come within five
				// seconds of now.
				Ui.Call(tk, "Do_ZapisRTC_Click", DateTime.Now);
				Ui.Click(tk, "CteniRTC");
				Match m = Regex.Match(text(), "Čas v zařízení: (.*)");
				Assert.InRange((DateTime.Parse(m.Groups[1].Value.Trim()) - DateTime.Now).TotalSeconds, -5, 5);
			});
		}

		[Fact]
		public void TestKomunikaceKonciPrerusenim()
		{
			STestkomem("0", "0", (tk, t, text) =>
			{
				// Click returns only after the action ends, so the timer ticks while
				// TestKomunikace runs; once "..." is printed, the timer stops and presses Escape.
				System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
				timer.Tick += (s, e) =>
				{
					if (!text().Contains("..."))
						return;
					timer.Stop();
					Ui.Keys(tk, "Escape");
				};
				timer.Start();
				Ui.Click(tk, "TestKomunikace");
				Assert.Contains("...", text());
				Assert.Contains("Akce přerušena", text());
				// After the interruption the button panel is enabled again.
				Assert.True(Ui.Field<ZSplitContainer>(tk, "zSplitContainer1").Panel1.Enabled);
			});
		}

		[Fact]
		public void ChybaAkceVypsanaAPanelyZnovuPovoleny()
		{
			// "nic" is not a number, so CteniEE fails when it parses MemFrom.
			STestkomem("nic", "0", (tk, t, text) =>
			{
				ZRichTextBox rt = Ui.Field<ZRichTextBox>(tk, "richTextBox1");
				Ui.Click(tk, "CteniEE");
				Assert.Contains("(FormatException)", text());
				rt.Select(rt.Text.IndexOf("(FormatException)"), 3);
				// The exception's type name is printed in red.
				Assert.Equal(Color.Red.ToArgb(), rt.SelectionColor.ToArgb());
				Assert.True(Ui.Field<ZSplitContainer>(tk, "zSplitContainer1").Panel1.Enabled);
				// Both panels are enabled again after the failure.
				Assert.True(Ui.Field<ZSplitContainer>(tk, "zSplitContainer2").Panel1.Enabled);
			});
		}
	}
}
