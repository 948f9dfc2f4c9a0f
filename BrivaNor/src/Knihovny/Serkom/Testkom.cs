/*
 * A Windows Forms diagnostic window that runs commands against one serial device held in Dev. It
 * reads and writes EEPROM, RAM, IRAM and the clock, runs endless communication and rate loops, and
 * hosts an emulator. Every result goes to the rich text box through Print or Write. After each
 * write these call Misc.DoEvents and then rethrow any exception stored in Ex. Pressing Escape or
 * closing the window during an operation stores a BreakException, so a running loop ends at its
 * next Print or Write. The splitter positions, memory range and RS485 choice are kept through ZReg
 * between sessions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

using BrivaNor.Formulare;
using BrivaNor.Prvky;


namespace BrivaNor.Knihovny.Serkom
{
	public class Testkom : ZForm
	{
		/// <summary>
		/// The device that every button acts on. The constructor also hands it this form's progress
		/// bar.
		/// </summary>
		public Device Dev;

		/// <summary>
		/// An exception waiting to be raised, set by OnClosing or OnKeyDown while Misc.DoingEvents
		/// is true. The next Print or Write clears it and throws it. The emulator's check callback
		/// throws it without clearing it.
		/// </summary>
		System.Exception Ex;
		/// <summary>
		/// Set by Zacatek or ResetStart. Konec prints the elapsed time only when this is not
		/// DateTime.MinValue.
		/// </summary>
		DateTime _start;

		ZSplitContainer zSplitContainer1;
		ZRichTextBox richTextBox1;
		TestkomButton Verze;
		TestkomButton Reset;
		TestkomButton CteniEE;
		TestkomButton ZapisEE;
		Button BSniffer;
		GroupBox Pamet;
		TextBox MemTo;
		Label label2;
		TextBox MemFrom;
		Label label1;
		TestkomButton ZapisRam;
		TestkomButton CteniRam;
		TestkomButton TestKomunikace;
		TestkomButton TestEE;
		TestkomButton TestCasu;
		Button Emulator;
		CheckBox RS485;
		TestkomButton CteniRTC;
		TestkomButton ZapisRTC;
		ZSplitContainer zSplitContainer2;
		TestkomButton TestLed;

		/// <summary>
		/// Starting date for the calendar in Do_ZapisRTC_Click. It is updated to each date the user
		/// picks, so the dialog reopens on the last one.
		/// </summary>
		DateTime LastRTC = DateTime.Now;

		public ZProgressBar progressBar1;
		Button BStorno;
		ComboBox Speed;
		Button BTerminal;
		TestkomButton CteniIRam;
		TestkomButton TestRate;
		TextBox Addr;
		Label ComPort;
		/// <summary>
		/// The application whose panel TestkomApp last built. It starts as None, so the first Verze
		/// click builds a panel unless the device also reports None.
		/// </summary>
		ESerkomApp OldApp = ESerkomApp.None;

		System.ComponentModel.IContainer components = null;

		public Testkom(Device dev)
		{
			InitializeComponent();
			Dev = dev;
			Dev.Progress = progressBar1;
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// Each stored value falls back to the designer's current distance when nothing is
			// saved yet.
			zSplitContainer1.SplitterDistance = ZReg.Nacti(this.Name, "Splitter1", zSplitContainer1.SplitterDistance);
			zSplitContainer2.SplitterDistance = ZReg.Nacti(this.Name, "Splitter2", zSplitContainer2.SplitterDistance);
			Addr.Text  = Dev.Addr.ToString();
			MemFrom.Text = ZReg.Nacti(this.Name, "MemFrom", "");
			MemTo.Text =	 ZReg.Nacti(this.Name, "MemTo", "");
			RS485.Checked = ZReg.Nacti(this.Name, "RS485", true);
			// The handler is called directly because CheckedChanged does not fire when the loaded
			// value equals the current one. Without this call Device.RS485 could keep a stale
			// value.
			RS485_CheckedChanged(null, null);
            Speed.SelectedItem = Device.StaticSpeed.ToString();
			// This applies the baud rate even if SelectedItem did not change. If StaticSpeed is
			// not one of the four list items, SelectedItem stays null and the handler leaves
			// Dev.BaudRate unchanged.
			Speed_SelectedValueChanged(null, null);
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			ComPort.Text = Dev.Id;
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			ZReg.Uloz(this.Name, "Splitter1", zSplitContainer1.SplitterDistance);
			ZReg.Uloz(this.Name, "Splitter2", zSplitContainer2.SplitterDistance);
			ZReg.Uloz(this.Name, "MemFrom", MemFrom.Text);
			ZReg.Uloz(this.Name, "MemTo", MemTo.Text);
		}

		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			// While an operation is pumping events, closing is refused. Instead the operation is
			// aborted at its next Print or Write.
			if (Misc.DoingEvents)
			{
				Ex =  new BreakException("Akce přerušena");
				e.Cancel = true;
			}
			else
				base.OnClosing(e);
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);
			// Escape during an operation aborts it the same way. Otherwise Escape closes the
			// dialog with Cancel.
			if (Misc.DoingEvents && e.KeyCode == Keys.Escape)
			{
				Ex = new BreakException("Akce přerušena");
				
			}
			else 	if (e.KeyCode == Keys.Escape)
				DialogResult = DialogResult.Cancel;
		}

		/// <summary>
		/// Returns whatever richTextBox1.Print returns. It throws the pending Ex after pumping
		/// events, which is how long loops get interrupted.
		/// </summary>
		public int Print(Color color, string fmt, params object[] arg)
		{
			int val = richTextBox1.Print(color, fmt, arg);
			Misc.DoEvents();
			if (Ex != null)
			{
				Exception e = Ex;
				Ex = null;
				throw e;
			}
			return val;
		}

		public int Print(string fmt, params object[] arg)
		{
			int val = richTextBox1.Print(Color.Black, fmt, arg);
			Misc.DoEvents();
			if (Ex != null)
			{
				Exception e = Ex;
				Ex = null;
				throw e;
			}
			return val;
		}

		/// <summary>
		/// Same as Print but through richTextBox1.Write. The loops add its return value to their
		/// column or error counters.
		/// </summary>
		public int Write(Color color, string fmt, params object[] arg)
		{
			int val = richTextBox1.Write(color, fmt, arg);
			Misc.DoEvents();
			if (Ex != null)
			{
				Exception e = Ex;
				Ex = null;
				throw e;
			}
			return val;
		}

		public int Write(string fmt, params object[] arg)
		{
			int val = richTextBox1.Write(Color.Black, fmt, arg);
			Misc.DoEvents();
			if (Ex != null)
			{
				Exception e = Ex;
				Ex = null;
				throw e;
			}
			return val;
		}

		/// <summary>
		/// The rule is four characters longer than the text, matching the "| " and " |" frame. For
		/// example, "Emulátor" (8 characters) gets 12 dashes. Both control panels stay disabled
		/// until Konec or the caller re-enables them.
		/// </summary>
		public void Zacatek(string fmt, params object[] arg)
		{
			string t = string.Format(fmt, arg);
			Print("");
			Print(Color.DarkCyan, new string('-', t.Length + 4));
			Print(Color.DarkCyan, "| {0} |", t);
			Print(Color.DarkCyan, new string('-', t.Length + 4));

			zSplitContainer1.Panel1.Enabled = false;
			zSplitContainer2.Panel1.Enabled = false;
			ResetStart();
		}

		public void ResetStart()
		{
			_start = DateTime.Now;
		}

		public void Konec()
		{
			if (_start != DateTime.MinValue)
			{
				Print(Color.Gray, "-- {0,7:0.000}s", (DateTime.Now - _start).TotalSeconds);
			}
			zSplitContainer1.Panel1.Enabled = true;
			zSplitContainer2.Panel1.Enabled = true;
		}

		void Verze_Click(object sender, EventArgs e)
		{
			Print("{0}", Dev.VerzeStr().Replace("|", "\r\n"));
			TestkomApp();
		}

		void Reset_Click(object sender, EventArgs e)
		{
			ZContextMenuStrip menu = new ZContextMenuStrip();
			menu.AddItem("&Studený", null, Do_Reset, 0);
			menu.AddItem("&Teplý", null, Do_Reset, 1);
			menu.ShowModal();
		}

		void Do_Reset(object sender, EventArgs ea)
		{
			ToolStripMenuItem item = sender as ToolStripMenuItem;
			Print("{0}", item.Text.Replace("&", ""));
			Dev.Reset((int)item.Tag);
		}

		void CteniEE_Click(object sender, EventArgs e)
		{
			int from = Misc.ParseInt(MemFrom.Text);
			int to = Misc.ParseInt(MemTo.Text);
			// The range is inclusive: from 0x100 to 0x1FF gives 256 bytes.
			int len = to - from + 1;

			Print("Čtu EEPROM 0x{0:X4} - 0x{1:X4} ({2} bytů)", from, to, len);
			DateTime t = DateTime.Now;
			byte[] bb = Dev.ReadEE(from, len);
			// The elapsed time is read twice, once for the seconds and once for the rate. The rate
			// is a double division of len by seconds.
			Print("Přečteno za {0:F0} s, rychlost {1:F0} B/s", (DateTime.Now - t).TotalSeconds, len / (DateTime.Now - t).TotalSeconds);
			// At most the first 256 bytes are shown; the saved file holds all of them.
			DumpHex(from, bb, 256);

			Thread.Sleep(1000);
			string fn = ZFileDlg.SaveStdPrenos("bin", string.Format("EEPROM_{0}.bin", Dev.Id.Replace(' ', '_')));
			if (string.IsNullOrEmpty(fn))
				return;
			File.WriteAllBytes(fn, bb);
			Print("Zapsán soubor {0}", fn);
		}

		void ZapisEE_Click(object sender, EventArgs e)
		{
			// Clears the start time so that a Konec call does not print a stale duration.
			_start = DateTime.MinValue;
			var menu = new ZContextMenuStrip();
			menu.AddItem("Soubor", null, (o, ea) => ZapisEE_Click(-1), null);
			menu.AddItem("Náhodná data", null, (o, ea) => ZapisEE_Click(-2), null);
			menu.AddItem("Hodnota 0xFF", null, (o, ea) => ZapisEE_Click(0xFF), null);
			menu.AddItem("Hodnota 0x00", null, (o, ea) => ZapisEE_Click(0x00), null);
			menu.ShowModal();

		}

		/// <summary>
		/// type -1 loads a file, -2 fills with random bytes, and 0xFF or 0x00 fills with that
		/// value. Any other type leaves the zero-filled buffer from the allocation.
		/// </summary>
		void ZapisEE_Click(int type)
		{
			int from = Misc.ParseInt(MemFrom.Text);
			int to = Misc.ParseInt(MemTo.Text);
			int len = to - from + 1;
			byte[] bb = new byte[len];
			switch (type)
			{
				case -1:		// soubor
					string fn = ZFileDlg.OpenStdPrenos("bin", string.Format("", Dev.Id.Replace(' ', '_')));
					if (string.IsNullOrEmpty(fn))
						return;
					bb = File.ReadAllBytes(fn);
					break;
				case -2:		// nahodna data
					// The seed is built from the clock. At 12:34:56.789 it is 789 + 56·1000 +
					// 34·60000 = 2096789.
					Random ran = new Random(DateTime.Now.Millisecond + DateTime.Now.Second * 1000 + DateTime.Now.Minute * 60000);
					ran.NextBytes(bb);
					break;
				case 0xFF:		// 0xFF
					bb = new byte[len];
					for (int i = 0; i < len; i++)
						bb[i] = 0xFF;
					break;
				case 0x00:		// 0x00
					bb = new byte[len];
					Array.Clear(bb, 0, len);
					break;
			}
			Print("Celkem {0} bytů", bb.Length);
			_start = DateTime.Now;

			// A shorter file shrinks the write and moves the end address. For example, range
			// 0x100–0x1FF with a 100-byte file gives len 100 and to 0x163. A longer file is cut to
			// the range.
			len = Math.Min(len, bb.Length);
			to = len + from - 1;

			Print("Zapisuji EEPROM 0x{0:X4} - 0x{1:X4} ({2} bytů)", from, to, len);
			DateTime t = DateTime.Now;
			Dev.WriteEE(from, bb, len);
			Print("Zapsáno za {0:F0} s, rychlost {1:F0} B/s", (DateTime.Now - t).TotalSeconds, len / (DateTime.Now - t).TotalSeconds);
		}

		void Sniffer_Click(object sender, EventArgs e)
		{
			Sniffer.Start();
		}

		void CteniRam_Click(object sender, EventArgs e)
		{

			int from = Misc.ParseInt(MemFrom.Text);
			int to = Misc.ParseInt(MemTo.Text);
			int len = to - from + 1;

			Print("Čtu RAM 0x{0:X4} - 0x{1:X4} ({2} bytů)", from, to, len);
			DateTime t = DateTime.Now;
			byte[] bb = Dev.ReadRam(from, len);
			Print("Přečteno za {0:F0} s, rychlost {1:F0} B/s", (DateTime.Now - t).TotalSeconds, len / (DateTime.Now - t).TotalSeconds);
			string fn = ZFileDlg.SaveStdPrenos("bin", string.Format("RAM_{0}.bin", Dev.Id.Replace(' ', '_')));
			if (string.IsNullOrEmpty(fn))
				return;
			File.WriteAllBytes(fn, bb);
			Print("Zapsán soubor {0}", fn);
		}

		void ZapisRam_Click(object sender, EventArgs e)
		{
			int from = Misc.ParseInt(MemFrom.Text);
			int to = Misc.ParseInt(MemTo.Text);
			int len = to - from + 1;
			string fn = ZFileDlg.OpenStdPrenos("bin", string.Format("", Dev.Id.Replace(' ', '_')));
			if (string.IsNullOrEmpty(fn))
				return;
			byte[] bb = File.ReadAllBytes(fn);
			Print("Načteno {0} bytů", bb.Length);

			len = Math.Min(len, bb.Length);
			to = len + from - 1;

			Print("Zapisuji RAM 0x{0:X4} - 0x{1:X4} ({2} bytů)", from, to, len);
			DateTime t = DateTime.Now;
			Dev.WriteRam(from, bb, len);
			Print("Zapsáno za {0:F0} s, rychlost {1:F0} B/s", (DateTime.Now - t).TotalSeconds, len / (DateTime.Now - t).TotalSeconds);
		}

		void CteniIRam_Click(object sender, EventArgs e)
		{
			int len = 256;

			Print("Čtu IRAM");
			DateTime t = DateTime.Now;
			byte[] bb = Dev.ReadIRam(0, len);
			Print("Přečteno za {0:F0} s, rychlost {1:F0} B/s", (DateTime.Now - t).TotalSeconds, len / (DateTime.Now - t).TotalSeconds);
			DumpHex(0, bb, 256);
			string fn = ZFileDlg.SaveStdPrenos("bin", string.Format("IRAM_{0}.bin", Dev.Id.Replace(' ', '_')));
			if (string.IsNullOrEmpty(fn))
				return;
			File.WriteAllBytes(fn, bb);
			Print("Zapsán soubor {0}", fn);
		}

		void TestKomunikace_Click(object sender, EventArgs e)
		{
			// Runs until a BreakException from Print or Write. A SerkomException prints its error
			// code in red and the loop retries. After 80 counted characters a new line is started.
			int size = Dev.DetectBufSize() - 2;
			int pocet = 0;
			while (true)
			{
				if (pocet >= 80)
				{
					Print("");
					pocet = 0;
				}

				// protokol
				Paket p0 = new Paket(Dev, 2);
				p0.Add2(0);
				p0.Add(size);
				try
				{
					p0.ProtPlus();
					// + cteni z neblokujici fce
					Paket p1 = new Paket(Dev, 1);
					p1.Add2(0);
					// The second packet carries its own two-byte header followed by a full copy of
					// the first packet's data.
					Array.Copy(p0.Data, 0, p1.Data, p1.Len, p0.Len);
					p1.Len += p0.Len;
					p1.ProtPlus();
				}
				catch (SerkomException ex)
				{
					pocet += Write(Color.Red, "[{0}]", ex.Error);
					continue;
				}
				catch (BreakException ex)
				{
					Print(Color.Red, "\r\n{0}", ex.Message);
					return;
				}
				pocet += Write(".");
			}

		}

		void TestEE_Click(object sender, EventArgs e)
		{
			if (ZMsgBox.YesNo("Pozor, test EEPROM přepíše paměť v terminálu!\r\nOpravdu si přejete pokračovat?") != DialogResult.Yes)
				return;
			int from = Misc.ParseInt(MemFrom.Text);
			int to = Misc.ParseInt(MemTo.Text);
			int len = to - from + 1;
			byte[] bb = new byte[len];
			// The seed comes from the clock, as in ZapisEE_Click. The same bytes are then written,
			// read back and compared.
			Random ran = new Random(DateTime.Now.Millisecond + DateTime.Now.Second * 1000 + DateTime.Now.Minute * 60000);
			ran.NextBytes(bb);
			Print("Vygenerováno {0} bytů", bb.Length);

			Print("Zapisuji EEPROM 0x{0:X4} - 0x{1:X4} ({2} bytů)", from, to, len);
			DateTime t = DateTime.Now;
			Dev.WriteEE(from, bb, len);
			Print("Zapsáno za {0:F0} s, rychlost {1:F0} B/s", (DateTime.Now - t).TotalSeconds, len / (DateTime.Now - t).TotalSeconds);

			Print("Čtu EEPROM 0x{0:X4} - 0x{1:X4} ({2} bytů)", from, to, len);
			t = DateTime.Now;
			var ii = Dev.ReadEE(from, len);
			Print("Přečteno za {0:F0} s, rychlost {1:F0} B/s", (DateTime.Now - t).TotalSeconds, len / (DateTime.Now - t).TotalSeconds);

			int pocet = 0;
			StringBuilder s = new StringBuilder();
			// Each differing byte is listed with its address, the written value (w) and the read
			// value (r).
			for (int i = 0; i < len; i++)
			{
				if (bb[i] != ii[i])
				{
					s.AppendFormat("{0:X4}: w={1:X2} r={2:X2}\r\n", from + i, bb[i], ii[i]);
					pocet++;
				}
			}
			Print("{0}", s.ToString());
			Print("Celkem {0} chyb", pocet);
		}

		void Emulator_Click(object sender, EventArgs e)
		{
			try
			{
				Zacatek("Emulátor");
				// The second callback lets the emulator loop be stopped through Ex. The finally
				// block re-enables both panels however the loop ends.
				Dev.Emulator(EmulatorHandler, () => { if (Ex != null) throw Ex; });
			}
			finally
			{
				zSplitContainer1.Panel1.Enabled = true;
				zSplitContainer2.Panel1.Enabled = true;
				Print("Přerušeno");
			}
		}

		/// <summary>
		/// Answers only EmulatorTest and returns true when it has rewritten the packet. For
		/// received first byte 0x10 the reply data is 0x11, 2, 3, 4, 5, 6, 7, 8, and Fce gets its
		/// top bit set.
		/// </summary>
		bool EmulatorHandler(Paket p)
		{
			switch (p.Fce)
			{
				case (byte)EHerniSluzby.EmulatorTest:
					byte b = p.Data[0];
					p.Len = 0;
					p.Add(b + 1);
					p.Add(2);
					p.Add(3);
					p.Add(4);
					p.Add(5);
					p.Add(6);
					p.Add(7);
					p.Add(8);
					p.Fce |= 0x80;
					return true;
			}
			return false;
		}

		void TestCasu_Click(object sender, EventArgs e)
		{
			_start = DateTime.MinValue;
			var menu = new ZContextMenuStrip();
			menu.AddItem("S nastavením času", null, (o, ea) => TestCasu_Click(true), null);
			menu.AddItem("Bez nastavení času", null, (o, ea) => TestCasu_Click(false), null);
			menu.ShowModal();
		}

		/// <summary>
		/// Loops once per second with no exit of its own; only a pending Ex thrown from Print ends
		/// it. δ is the device time minus the PC time, shown as seconds and tenths.
		/// </summary>
		void TestCasu_Click(bool nastavit)
		{
			if (nastavit)
				Dev.SetDate(DateTime.Now);
			while (true)
			{
				DateTime now = DateTime.Now;
				DateTime dt = Dev.Now();
				Print("{0}  device={1}  δ={2:s\\.f}", ZDateTime.T2S(now), ZDateTime.T2S(dt), dt - now);
				Thread.Sleep(1000);
			}
		}

		void MemFrom_Validated(object sender, EventArgs e)
		{
			ZReg.Uloz(this.Name, "MemFrom", MemFrom.Text);
		}

		void MemTo_Validated(object sender, EventArgs e)
		{
			ZReg.Uloz(this.Name, "MemTo", MemTo.Text);
		}

		void RS485_CheckedChanged(object sender, EventArgs e)
		{
			// Device.RS485 is static, so the choice applies to the Device class, not just to Dev.
			Device.RS485 = RS485.Checked;
			ZReg.Uloz(this.Name, "RS485", RS485.Checked);
		}

		void CteniRTC_Click(object sender, EventArgs e)
		{
			DateTime dt = Dev.Now();
			Print("Čas v zařízení: {0}", dt);
		}

		void ZapisRTC_Click(object sender, EventArgs e)
		{
			ZContextMenuStrip menu = new ZContextMenuStrip();
			// The "Aktuální" tag holds the time when the menu was built, not when the item is
			// clicked. A null tag opens the calendar instead.
			menu.AddItem("Aktuální", null, Do_ZapisRTC_Click, DateTime.Now);
			menu.AddItem("Výběr", null, Do_ZapisRTC_Click, null);
			menu.ShowModal();
        }

        void Do_ZapisRTC_Click(object tag)
		{
			if (tag == null)
			{
				ZMonthCalendarForm f = new ZMonthCalendarForm();
				f.Value = LastRTC;
				if (f.ShowDialog() != DialogResult.OK)
					return;
				tag = f.Value;
                LastRTC = f.Value;
			}
			DateTime time = (DateTime)tag;
			Print("Zapisuji čas: {0}", time);
			Dev.SetDate(time);
		}

		public void DumpHex(int baseAddr, byte[] b, int maxBytes = 256)		// dump do formu
		{
			// The address width is the number of hex digits in the last possible address. For
			// example, base 0x100 with 256 bytes gives 0x1FF, which is 3 digits, so the format is
			// "{0:X3}: ". The width is computed before maxBytes is reduced to the array length.
			string fmt = "{0:X" + string.Format("{0:X}", baseAddr + maxBytes - 1).Length + "}: ";
			StringBuilder s = new StringBuilder();
			if (b.Length < maxBytes)
				maxBytes = b.Length;
			for (int i = 0; i < maxBytes; i++)
			{
				// Sixteen bytes per line, with each line prefixed by its starting address.
				if (i % 16 == 0 && i > 0)
					s.AppendLine();
				if (i % 16 == 0)
					s.AppendFormat(fmt, baseAddr + i);
				s.AppendFormat("{0:X2} ", b[i]);
			}
			Print("{0}", s.ToString());
		}

		/// <summary>
		/// The application-specific panel is added only when the device application differs from
		/// the last one seen. It takes the place of the earlier panel, which is released.
		/// </summary>
		void TestkomApp()
		{
			if (Dev.Aplikace != OldApp)
			{
				// Disposing a control removes it from Panel1.Controls, so the loop always disposes
				// the first remaining child until the panel is empty.
				OldApp = Dev.Aplikace;
				while (zSplitContainer2.Panel1.Controls.Count > 0) zSplitContainer2.Panel1.Controls[0].Dispose();
				var testApp = Dev.Prot.TestkomApp;
				testApp.Dock = DockStyle.Fill;
				// The back-reference lets the panel print into this window.
				testApp.Testkom = this;
				zSplitContainer2.Panel1.Controls.Add(testApp);
			}
        }

        void TestLed_Click(object sender, EventArgs e)
		{
			// Sends function-10 packets with values 1, 2 and 3, each followed by a message box
			// that blocks until it is acknowledged. A final packet then carries 255.
			for (int k = 1; k < 4; k++)
			{
				Paket p = new Paket(Dev, 10);
				p.Add(k);
				p.ProtPlus();
				ZMsgBox.Info("{0}", k);
			}
			Paket p2 = new Paket(Dev, 10);
			p2.Add(255);
			p2.ProtPlus();
		}

		private void Speed_SelectedValueChanged(object sender, EventArgs e)
		{
			if (Speed.SelectedItem != null)
			{
				// The list holds only numeric strings, so int.Parse gets one of 9600, 19200,
				// 115200 or 230400.
				Dev.BaudRate = int.Parse((string)Speed.SelectedItem);
			}
		}

		private void BTerminal_Click(object sender, EventArgs e)
		{
			Terminal.Start();
		}

		private void Pokus_Click(object sender, EventArgs e)
		{
			Paket p = new Paket(Dev, 64);
			Dev.Protokol(p);
		}

		/// <summary>
		/// Counts successful exchanges and prints the rate about once per second. For example, 47
		/// replies in 1.02 s prints Rate=46.1. Errors go to the log but do not reset the timing.
		/// </summary>
		private void TestRate_Click(object sender, EventArgs e)
		{
			DateTime start = DateTime.Now;
			int pocet = 0;
			int size = 2;
			int errors = 0;
			while (true)
			{
				// protokol
				Paket p0 = new Paket(Dev, 2);
				p0.Add2(0);
				p0.Add(size);
				try
				{
					p0.ProtPlus();
				}
				catch (SerkomException ex)
				{
					errors += Write(Color.Red, "[{0}]", ex.Error);
					continue;
				}
				catch (BreakException ex)
				{
					Print(Color.Red, "\r\n{0}", ex.Message);
					return;
				}
				pocet ++;
				DateTime now = DateTime.Now;
				if ((now - start).TotalSeconds >= 1.0)
				{
					Print("Rate={0:0.0}", pocet / (now - start).TotalSeconds);
					start = now;
					pocet = 0;
				}
			}
		}

		private void Addr_Validated(object sender, EventArgs e)
		{
			// int.Parse throws on non-numeric text, and the byte cast keeps only the low eight
			// bits, so 300 becomes 44. The label is refreshed because Dev.Id is read again after
			// the address changes.
			Dev.Addr = (byte)int.Parse(Addr.Text);
			ComPort.Text = Dev.Id;
		}

		#region Windows Form Designer generated code

		// InitializeComponent
		//
		void InitializeComponent()
		{
			this.zSplitContainer1 = new BrivaNor.Prvky.ZSplitContainer();
			this.ComPort = new System.Windows.Forms.Label();
			this.Addr = new System.Windows.Forms.TextBox();
			this.TestRate = new BrivaNor.Knihovny.Serkom.TestkomButton();
			this.BTerminal = new System.Windows.Forms.Button();
			this.Speed = new System.Windows.Forms.ComboBox();
			this.BStorno = new System.Windows.Forms.Button();
			this.TestLed = new BrivaNor.Knihovny.Serkom.TestkomButton();
			this.progressBar1 = new BrivaNor.Prvky.ZProgressBar();
			this.RS485 = new System.Windows.Forms.CheckBox();
			this.TestCasu = new BrivaNor.Knihovny.Serkom.TestkomButton();
			this.Emulator = new System.Windows.Forms.Button();
			this.TestKomunikace = new BrivaNor.Knihovny.Serkom.TestkomButton();
			this.Pamet = new System.Windows.Forms.GroupBox();
			this.CteniIRam = new BrivaNor.Knihovny.Serkom.TestkomButton();
			this.ZapisRTC = new BrivaNor.Knihovny.Serkom.TestkomButton();
			this.CteniRTC = new BrivaNor.Knihovny.Serkom.TestkomButton();
			this.TestEE = new BrivaNor.Knihovny.Serkom.TestkomButton();
			this.MemTo = new System.Windows.Forms.TextBox();
			this.label2 = new System.Windows.Forms.Label();
			this.MemFrom = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.ZapisRam = new BrivaNor.Knihovny.Serkom.TestkomButton();
			this.CteniRam = new BrivaNor.Knihovny.Serkom.TestkomButton();
			this.CteniEE = new BrivaNor.Knihovny.Serkom.TestkomButton();
			this.ZapisEE = new BrivaNor.Knihovny.Serkom.TestkomButton();
			this.BSniffer = new System.Windows.Forms.Button();
			this.Reset = new BrivaNor.Knihovny.Serkom.TestkomButton();
			this.Verze = new BrivaNor.Knihovny.Serkom.TestkomButton();
			this.zSplitContainer2 = new BrivaNor.Prvky.ZSplitContainer();
			this.richTextBox1 = new BrivaNor.Prvky.ZRichTextBox();
			((System.ComponentModel.ISupportInitialize)(this.zSplitContainer1)).BeginInit();
			this.zSplitContainer1.Panel1.SuspendLayout();
			this.zSplitContainer1.Panel2.SuspendLayout();
			this.zSplitContainer1.SuspendLayout();
			this.Pamet.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.zSplitContainer2)).BeginInit();
			this.zSplitContainer2.Panel2.SuspendLayout();
			this.zSplitContainer2.SuspendLayout();
			this.SuspendLayout();
			// 
			// zSplitContainer1
			// 
			this.zSplitContainer1.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.zSplitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.zSplitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.zSplitContainer1.Location = new System.Drawing.Point(0, 0);
			this.zSplitContainer1.Name = "zSplitContainer1";
			this.zSplitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// zSplitContainer1.Panel1
			// 
			this.zSplitContainer1.Panel1.Controls.Add(this.ComPort);
			this.zSplitContainer1.Panel1.Controls.Add(this.Addr);
			this.zSplitContainer1.Panel1.Controls.Add(this.TestRate);
			this.zSplitContainer1.Panel1.Controls.Add(this.BTerminal);
			this.zSplitContainer1.Panel1.Controls.Add(this.Speed);
			this.zSplitContainer1.Panel1.Controls.Add(this.BStorno);
			this.zSplitContainer1.Panel1.Controls.Add(this.TestLed);
			this.zSplitContainer1.Panel1.Controls.Add(this.progressBar1);
			this.zSplitContainer1.Panel1.Controls.Add(this.RS485);
			this.zSplitContainer1.Panel1.Controls.Add(this.TestCasu);
			this.zSplitContainer1.Panel1.Controls.Add(this.Emulator);
			this.zSplitContainer1.Panel1.Controls.Add(this.TestKomunikace);
			this.zSplitContainer1.Panel1.Controls.Add(this.Pamet);
			this.zSplitContainer1.Panel1.Controls.Add(this.BSniffer);
			this.zSplitContainer1.Panel1.Controls.Add(this.Reset);
			this.zSplitContainer1.Panel1.Controls.Add(this.Verze);
			// 
			// zSplitContainer1.Panel2
			// 
			this.zSplitContainer1.Panel2.Controls.Add(this.zSplitContainer2);
			this.zSplitContainer1.Size = new System.Drawing.Size(729, 518);
			this.zSplitContainer1.SplitterDistance = 216;
			this.zSplitContainer1.SplitterWidth = 6;
			this.zSplitContainer1.TabIndex = 0;
			// 
			// ComPort
			// 
			this.ComPort.AutoSize = true;
			this.ComPort.Location = new System.Drawing.Point(10, 3);
			this.ComPort.Name = "ComPort";
			this.ComPort.Size = new System.Drawing.Size(38, 16);
			this.ComPort.TabIndex = 21;
			this.ComPort.Text = "COM";
			// 
			// Addr
			// 
			this.Addr.Location = new System.Drawing.Point(13, 22);
			this.Addr.Name = "Addr";
			this.Addr.Size = new System.Drawing.Size(75, 22);
			this.Addr.TabIndex = 20;
			this.Addr.Validated += new System.EventHandler(this.Addr_Validated);
			// 
			// TestRate
			// 
			this.TestRate.Location = new System.Drawing.Point(13, 109);
			this.TestRate.Name = "TestRate";
			this.TestRate.Size = new System.Drawing.Size(156, 23);
			this.TestRate.TabIndex = 19;
			this.TestRate.Text = "Test &rate";
			this.TestRate.UseVisualStyleBackColor = true;
			this.TestRate.Click += new System.EventHandler(this.TestRate_Click);
			// 
			// BTerminal
			// 
			this.BTerminal.Location = new System.Drawing.Point(536, 41);
			this.BTerminal.Name = "BTerminal";
			this.BTerminal.Size = new System.Drawing.Size(75, 23);
			this.BTerminal.TabIndex = 17;
			this.BTerminal.Text = "Terminá&l";
			this.BTerminal.UseVisualStyleBackColor = true;
			this.BTerminal.Click += new System.EventHandler(this.BTerminal_Click);
			// 
			// Speed
			// 
			this.Speed.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.Speed.FormattingEnabled = true;
			this.Speed.Items.AddRange(new object[] {
            "9600",
            "19200",
            "115200",
			"230400"});
			this.Speed.Location = new System.Drawing.Point(94, 22);
			this.Speed.Name = "Speed";
			this.Speed.Size = new System.Drawing.Size(75, 24);
			this.Speed.TabIndex = 16;
			this.Speed.SelectedValueChanged += new System.EventHandler(this.Speed_SelectedValueChanged);
			// 
			// BStorno
			// 
			this.BStorno.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.BStorno.Location = new System.Drawing.Point(640, 12);
			this.BStorno.Name = "BStorno";
			this.BStorno.Size = new System.Drawing.Size(75, 23);
			this.BStorno.TabIndex = 15;
			this.BStorno.Text = "&Storno";
			this.BStorno.UseVisualStyleBackColor = true;
			// 
			// TestLed
			// 
			this.TestLed.Location = new System.Drawing.Point(536, 153);
			this.TestLed.Name = "TestLed";
			this.TestLed.Size = new System.Drawing.Size(157, 23);
			this.TestLed.TabIndex = 14;
			this.TestLed.Text = "Test LED";
			this.TestLed.UseVisualStyleBackColor = true;
			this.TestLed.Click += new System.EventHandler(this.TestLed_Click);
			// 
			// progressBar1
			// 
			this.progressBar1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar1.Location = new System.Drawing.Point(0, 187);
			this.progressBar1.Name = "progressBar1";
			this.progressBar1.Size = new System.Drawing.Size(719, 23);
			this.progressBar1.TabIndex = 6;
			// 
			// RS485
			// 
			this.RS485.AutoSize = true;
			this.RS485.Location = new System.Drawing.Point(640, 72);
			this.RS485.Name = "RS485";
			this.RS485.Size = new System.Drawing.Size(66, 20);
			this.RS485.TabIndex = 13;
			this.RS485.Text = "RS485";
			this.RS485.UseVisualStyleBackColor = true;
			this.RS485.CheckedChanged += new System.EventHandler(this.RS485_CheckedChanged);
			// 
			// TestCasu
			// 
			this.TestCasu.Location = new System.Drawing.Point(536, 129);
			this.TestCasu.Name = "TestCasu";
			this.TestCasu.Size = new System.Drawing.Size(157, 23);
			this.TestCasu.TabIndex = 12;
			this.TestCasu.Text = "Test času";
			this.TestCasu.UseVisualStyleBackColor = true;
			this.TestCasu.Click += new System.EventHandler(this.TestCasu_Click);
			// 
			// Emulator
			// 
			this.Emulator.Location = new System.Drawing.Point(536, 70);
			this.Emulator.Name = "Emulator";
			this.Emulator.Size = new System.Drawing.Size(75, 23);
			this.Emulator.TabIndex = 11;
			this.Emulator.Text = "E&mulátor";
			this.Emulator.UseVisualStyleBackColor = true;
			this.Emulator.Click += new System.EventHandler(this.Emulator_Click);
			// 
			// TestKomunikace
			// 
			this.TestKomunikace.Location = new System.Drawing.Point(13, 82);
			this.TestKomunikace.Name = "TestKomunikace";
			this.TestKomunikace.Size = new System.Drawing.Size(156, 23);
			this.TestKomunikace.TabIndex = 10;
			this.TestKomunikace.Text = "Test &komunikace";
			this.TestKomunikace.UseVisualStyleBackColor = true;
			this.TestKomunikace.Click += new System.EventHandler(this.TestKomunikace_Click);
			// 
			// Pamet
			// 
			this.Pamet.Controls.Add(this.CteniIRam);
			this.Pamet.Controls.Add(this.ZapisRTC);
			this.Pamet.Controls.Add(this.CteniRTC);
			this.Pamet.Controls.Add(this.TestEE);
			this.Pamet.Controls.Add(this.MemTo);
			this.Pamet.Controls.Add(this.label2);
			this.Pamet.Controls.Add(this.MemFrom);
			this.Pamet.Controls.Add(this.label1);
			this.Pamet.Controls.Add(this.ZapisRam);
			this.Pamet.Controls.Add(this.CteniRam);
			this.Pamet.Controls.Add(this.CteniEE);
			this.Pamet.Controls.Add(this.ZapisEE);
			this.Pamet.Location = new System.Drawing.Point(228, 12);
			this.Pamet.Name = "Pamet";
			this.Pamet.Size = new System.Drawing.Size(275, 175);
			this.Pamet.TabIndex = 5;
			this.Pamet.TabStop = false;
			this.Pamet.Text = "Paměť";
			// 
			// CteniIRam
			// 
			this.CteniIRam.Location = new System.Drawing.Point(23, 112);
			this.CteniIRam.Name = "CteniIRam";
			this.CteniIRam.Size = new System.Drawing.Size(110, 23);
			this.CteniIRam.TabIndex = 13;
			this.CteniIRam.Text = "Čtení &IRAM";
			this.CteniIRam.UseVisualStyleBackColor = true;
			this.CteniIRam.Click += new System.EventHandler(this.CteniIRam_Click);
			// 
			// ZapisRTC
			// 
			this.ZapisRTC.Location = new System.Drawing.Point(145, 141);
			this.ZapisRTC.Name = "ZapisRTC";
			this.ZapisRTC.Size = new System.Drawing.Size(110, 23);
			this.ZapisRTC.TabIndex = 12;
			this.ZapisRTC.Text = "Zápis RTC";
			this.ZapisRTC.UseVisualStyleBackColor = true;
			this.ZapisRTC.Click += new System.EventHandler(this.ZapisRTC_Click);
			// 
			// CteniRTC
			// 
			this.CteniRTC.Location = new System.Drawing.Point(23, 141);
			this.CteniRTC.Name = "CteniRTC";
			this.CteniRTC.Size = new System.Drawing.Size(110, 23);
			this.CteniRTC.TabIndex = 11;
			this.CteniRTC.Text = "Čtení RTC";
			this.CteniRTC.UseVisualStyleBackColor = true;
			this.CteniRTC.Click += new System.EventHandler(this.CteniRTC_Click);
			// 
			// TestEE
			// 
			this.TestEE.Location = new System.Drawing.Point(145, 112);
			this.TestEE.Name = "TestEE";
			this.TestEE.Size = new System.Drawing.Size(110, 23);
			this.TestEE.TabIndex = 10;
			this.TestEE.Text = "Test EEPROM";
			this.TestEE.UseVisualStyleBackColor = true;
			this.TestEE.Click += new System.EventHandler(this.TestEE_Click);
			// 
			// MemTo
			// 
			this.MemTo.Location = new System.Drawing.Point(175, 23);
			this.MemTo.Name = "MemTo";
			this.MemTo.Size = new System.Drawing.Size(80, 22);
			this.MemTo.TabIndex = 9;
			this.MemTo.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.MemTo.Validated += new System.EventHandler(this.MemTo_Validated);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(142, 26);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(28, 16);
			this.label2.TabIndex = 8;
			this.label2.Text = "Do:";
			// 
			// MemFrom
			// 
			this.MemFrom.Location = new System.Drawing.Point(53, 23);
			this.MemFrom.Name = "MemFrom";
			this.MemFrom.Size = new System.Drawing.Size(80, 22);
			this.MemFrom.TabIndex = 7;
			this.MemFrom.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.MemFrom.Validated += new System.EventHandler(this.MemFrom_Validated);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(20, 26);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(29, 16);
			this.label1.TabIndex = 6;
			this.label1.Text = "Od:";
			// 
			// ZapisRam
			// 
			this.ZapisRam.Location = new System.Drawing.Point(145, 83);
			this.ZapisRam.Name = "ZapisRam";
			this.ZapisRam.Size = new System.Drawing.Size(110, 23);
			this.ZapisRam.TabIndex = 5;
			this.ZapisRam.Text = "Zá&pis RAM";
			this.ZapisRam.UseVisualStyleBackColor = true;
			this.ZapisRam.Click += new System.EventHandler(this.ZapisRam_Click);
			// 
			// CteniRam
			// 
			this.CteniRam.Location = new System.Drawing.Point(23, 83);
			this.CteniRam.Name = "CteniRam";
			this.CteniRam.Size = new System.Drawing.Size(110, 23);
			this.CteniRam.TabIndex = 4;
			this.CteniRam.Text = "Čtení R&AM";
			this.CteniRam.UseVisualStyleBackColor = true;
			this.CteniRam.Click += new System.EventHandler(this.CteniRam_Click);
			// 
			// CteniEE
			// 
			this.CteniEE.Location = new System.Drawing.Point(23, 54);
			this.CteniEE.Name = "CteniEE";
			this.CteniEE.Size = new System.Drawing.Size(110, 23);
			this.CteniEE.TabIndex = 2;
			this.CteniEE.Text = "Č&tení &EEPROM";
			this.CteniEE.UseVisualStyleBackColor = true;
			this.CteniEE.Click += new System.EventHandler(this.CteniEE_Click);
			// 
			// ZapisEE
			// 
			this.ZapisEE.Location = new System.Drawing.Point(145, 54);
			this.ZapisEE.Name = "ZapisEE";
			this.ZapisEE.Size = new System.Drawing.Size(110, 23);
			this.ZapisEE.TabIndex = 3;
			this.ZapisEE.Text = "&Zápis EEPROM";
			this.ZapisEE.UseVisualStyleBackColor = true;
			this.ZapisEE.Click += new System.EventHandler(this.ZapisEE_Click);
			// 
			// BSniffer
			// 
			this.BSniffer.DialogResult = System.Windows.Forms.DialogResult.None;
			this.BSniffer.Location = new System.Drawing.Point(536, 12);
			this.BSniffer.Name = "BSniffer";
			this.BSniffer.Size = new System.Drawing.Size(75, 23);
			this.BSniffer.TabIndex = 4;
			this.BSniffer.Text = "&Sniffer";
			this.BSniffer.UseVisualStyleBackColor = true;
			this.BSniffer.Click += new System.EventHandler(this.Sniffer_Click);
			// 
			// Reset
			// 
			this.Reset.Location = new System.Drawing.Point(94, 50);
			this.Reset.Name = "Reset";
			this.Reset.Size = new System.Drawing.Size(75, 23);
			this.Reset.TabIndex = 1;
			this.Reset.Text = "&Reset";
			this.Reset.UseVisualStyleBackColor = true;
			this.Reset.Click += new System.EventHandler(this.Reset_Click);
			// 
			// Verze
			// 
			this.Verze.Location = new System.Drawing.Point(13, 50);
			this.Verze.Name = "Verze";
			this.Verze.Size = new System.Drawing.Size(75, 23);
			this.Verze.TabIndex = 0;
			this.Verze.Text = "&Verze";
			this.Verze.UseVisualStyleBackColor = true;
			this.Verze.Click += new System.EventHandler(this.Verze_Click);
			// 
			// zSplitContainer2
			// 
			this.zSplitContainer2.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			this.zSplitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.zSplitContainer2.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
			this.zSplitContainer2.Location = new System.Drawing.Point(0, 0);
			this.zSplitContainer2.Name = "zSplitContainer2";
			this.zSplitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// zSplitContainer2.Panel2
			// 
			this.zSplitContainer2.Panel2.Controls.Add(this.richTextBox1);
			this.zSplitContainer2.Size = new System.Drawing.Size(729, 296);
			this.zSplitContainer2.SplitterDistance = 127;
			this.zSplitContainer2.SplitterWidth = 6;
			this.zSplitContainer2.TabIndex = 0;
			// 
			// richTextBox1
			// 
			this.richTextBox1.BackColor = System.Drawing.Color.White;
			this.richTextBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.richTextBox1.Font = new System.Drawing.Font("Lucida Console", 11.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.richTextBox1.Location = new System.Drawing.Point(0, 0);
			this.richTextBox1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.richTextBox1.Name = "richTextBox1";
			this.richTextBox1.ReadOnly = true;
			this.richTextBox1.Size = new System.Drawing.Size(725, 159);
			this.richTextBox1.TabIndex = 0;
			this.richTextBox1.Text = "";
			// 
			// Testkom
			// 
			this.AutoSaveBounds = true;
			this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(729, 518);
			this.Controls.Add(this.zSplitContainer1);
			this.Font = new System.Drawing.Font("Arial", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.KeyPreview = true;
			this.Name = "Testkom";
			this.Text = "Testkom";
			this.zSplitContainer1.Panel1.ResumeLayout(false);
			this.zSplitContainer1.Panel1.PerformLayout();
			this.zSplitContainer1.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.zSplitContainer1)).EndInit();
			this.zSplitContainer1.ResumeLayout(false);
			this.Pamet.ResumeLayout(false);
			this.Pamet.PerformLayout();
			this.zSplitContainer2.Panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.zSplitContainer2)).EndInit();
			this.zSplitContainer2.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion


		//
		// Dispose
		//
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
	}
}
