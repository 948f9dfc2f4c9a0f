/*
 * A serial terminal window. Start opens it on its own STA background thread, or on Mono through
 * BeginInvoke on the first open form. Any thread can push coloured text through the static
 * Enqueue, SafeWrite and SafeWriteHex into the locked static Fifo, and timer1 drains it on the UI
 * thread through DoWrite, which also keeps the status line. Characters received on Port skip the
 * queue and are appended through BeginInvoke. OnLoad restores the settings from ZReg and only then
 * creates Port, and each change handler saves its control and applies the value to Port where it
 * can.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using System.Windows.Forms;
using System.Threading;
using System.Drawing;

using Ralvato;
using BrivaNor.Formulare;

namespace BrivaNor.Knihovny.Serkom
{
public partial class Terminal : ZForm
{
public
Terminal() {
  InitializeComponent();
  }

#region TerminalThread

/// <summary>
/// Returns STerminal as it stands when called. A new window sets it only in OnShown, after this
/// asynchronous start, so the caller can get null or an earlier terminal.
/// </summary>
public static Terminal 
Start() {
  // Mono's X11 driver hangs a window of a second UI thread once one of its text boxes scrolls
  // (mono/mono#20598), so on Mono the Terminal opens beside the program's first window, on its
  // thread.
  Form first = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
  if (Misc.IsRunningOnMono() && first != null) {
    first.BeginInvoke((MethodInvoker)(() => Create().Show()));
    return STerminal;
    }
  Thread T = new Thread(ThreadFunc);
  T.Name           = "Terminal";
  T.IsBackground   = true;
  T.TrySetApartmentState(ApartmentState.STA);
  T.Start();
  return STerminal;
}

/// <summary>
/// Counts created terminals. From the second one on, the count is appended to Name (for example
/// Terminal2), and OnLoad passes Name to ZReg.Nacti, so each window's port setting is kept apart.
/// </summary>
static int NR = 0;
public static void 
ThreadFunc() {                                            // Thread
  Application.ThreadException += ZProgram.Application_ThreadException;
  Application.Run(Create());
}

static Terminal
Create() {
  Terminal terminal = new Terminal();
  if (++NR > 1) terminal.Name += NR.ToString();
  return terminal;
}

/// <summary>
/// Set in OnShown and cleared in OnClosed. While it is null, Enqueue and SafeWriteHex drop their
/// text.
/// </summary>
static Terminal STerminal;
static bool       BringToFgnd;

protected override void
OnShown(EventArgs e) {
  base.OnShown(e);
  STerminal = this;
  timer1.Start();
  }

protected override void
OnClosed(EventArgs e) {
  STerminal = null;
  if(BSniffer.Checked) Sniffer.Stop();
  base.OnClosed(e);
  }

/// <summary>
/// Only text containing a newline trims Output, and Lines takes the count that LimitLines returns.
/// The bytes count is added before the check for a new second, so 300 and 500 bytes written in
/// second 12 plus 200 written in second 13 show a speed of 1,000. The first change of second only
/// starts the count.
/// </summary>
void
DoWrite(Color color, string s) {                 // UI Thread
  if (s.Contains("\n"))
    Lines = Output.LimitLines(20000, 100);
  bytes += Output.Write(color, "{0}", s);
  if (DateTime.Now.Second != oldSec) {
    if (oldSec != -1)
      speed = string.Format(", speed={0:n0} bytes/sec", bytes);
    oldSec = DateTime.Now.Second;
    bytes = 0;
    }
  string status = string.Format("{0:n0} bytes, {1:n0} lines, queue {2} items",
    Output.Text.Length, Lines, Fifo.Count);
  if (speed != "") status += speed;
  Status1.Text = status;
  }

/// <summary>
/// Shared by producer threads and the UI timer, and guarded by lock(Fifo).
/// </summary>
static Queue<ColoredText>   Fifo = new Queue<ColoredText>();
/// <summary>
/// CR, PaketState, DataLen and isCrLf persist across SafeWriteHex calls, so a packet or a CR LF
/// pair split between buffers carries on.
/// </summary>
static bool                 CR   = false;
static int PaketState = 0, DataLen = 0;
static bool isCrLf = true;

public static void 
Enqueue(Color color, string s) {
  if (STerminal == null) return;
  lock (Fifo) {
    Fifo.Enqueue(new ColoredText(color, s));
    }
  }

// Safe Queue write from any thread.
public static void 
SafeWrite(Color color, string fmt, params object[] arg) {
  Enqueue(color, string.Format(fmt, arg));
  }

/// <summary>
/// Writes each byte as two hex digits separated by spaces. A 0xC5 byte starts a new line and a
/// packet, and the fourth packet byte gives the data length. So C5 01 02 03 AA BB CC DD becomes "C5
/// 01 02 03 [AA BB CC] DD", and a zero length gives "C5 01 02 00 [] EE".
/// </summary>
public static void
SafeWriteHex(Color color, Byte[] buf, int ofs, int len) {
  if (STerminal == null) return;
  StringBuilder sb = new StringBuilder();
  for (int i = 0; i < len; i++) {
    byte B = buf[ofs + i];
    if (B == 0xC5) {
      sb.AppendFormat("\r\n");
      STerminal.Lines++;
      PaketState = 1;
      isCrLf = true;
      }
    else
      if (PaketState > 0) PaketState++;
    if (PaketState == 4) DataLen = B;
    if (DataLen > 0) {
      if (PaketState == 5 + DataLen) sb.Append(']');
      if (!isCrLf) sb.Append(' ');
      if (PaketState == 5) sb.Append('[');
      }
    else {
      if (!isCrLf) sb.Append(' ');
      if (PaketState == 5) sb.Append("[] ");
      }
    if (PaketState == 5 + DataLen) PaketState = 0;
    sb.AppendFormat("{0:X2}", B);
    isCrLf = false;
    // A 0x0D byte followed by 0x0A ends the line after the LF's hex.
    if (CR && B == 0x0a) {
      sb.AppendFormat("\r\n");
      STerminal.Lines++;
      isCrLf = true;
      }
    CR   = (B == 0x0d);
    }
  if (sb.Length > 0) Enqueue(color, sb.ToString());
  }

/// <summary>
/// Runs every 1 ms while enabled. Consecutive items of the same colour are merged into one DoWrite,
/// so red "a", red "b", blue "c" gives DoWrite(red, "ab") then DoWrite(blue, "c").
/// </summary>
void                // UI triggered write
timer1_Tick(object sender, EventArgs e) {
  // Setting TopMost on and then off raises the window without leaving it topmost.
  if (BringToFgnd) {
    BringToFgnd = false;
    TopMost     = true;
    TopMost     = false;
    }

  Color color;
  lock (Fifo) {
    if (Fifo.Count == 0) return;
    color = Fifo.Peek().Color;
    }

  StringBuilder sb = new StringBuilder();
  DateTime      t1 = DateTime.Now;
  while (Fifo.Count > 0) {
    ColoredText ctext;
    lock (Fifo) { ctext = Fifo.Dequeue(); }
    if (ctext.Color != color) {
      DoWrite(color, sb.ToString());
      color = ctext.Color;
      sb.Clear();
      }
    sb.Append(ctext.Text);
    // Caps one tick at about 0.4 s; the batch is written and items still queued are taken on a
    // later tick.
    if ((DateTime.Now - t1).TotalSeconds > 0.4) break;
    }

  if (sb.Length > 0) {
    DoWrite(color, sb.ToString());
    }
  }

#endregion

void
Running_Click(object sender, EventArgs e) {        // UI
  timer1.Enabled           = true;
  RunningState.Text        = (sender as ToolStripMenuItem).Text;
  RunningState.BackColor   = Color.SpringGreen;
  }

/// <summary>
/// Stops draining only. Producers keep enqueueing, and the status line's queue count grows until
/// Running restarts the timer.
/// </summary>
void
Paused_Click(object sender, EventArgs e) {         // UI
  timer1.Enabled           = false;
  RunningState.Text        = (sender as ToolStripMenuItem).Text;
  RunningState.BackColor   = Color.OrangeRed;
  }

/// <summary>
/// Lines is set by DoWrite and also incremented by SafeWriteHex for each line break it emits.
/// </summary>
int     Lines = 0;
int     oldSec       = -1;
int     bytes        = 0;
string  speed        = "";

protected override void
OnLoad(EventArgs e)	{									// UI invoked
  base.OnLoad(e);
  ComPort.Text = ZReg.Nacti(Name, "ComPort", "");
  if (ComPort.Text == "") {
    if (ComPort.Items.Count > 0) ComPort.SelectedIndex = 0;
    }
  ZReg.NactiText(BaudRate, "9600");
  ZReg.NactiText(Parita, "None");
  ZReg.NactiText(Adresa, "240");
  ZReg.Nacti(BSniffer, false);
  // Parita's items are named like the Parity enum members, so its text parses directly. The port
  // uses 8 data bits and one stop bit.
  Parity SParita = (Parity)Enum.Parse(typeof(Parity), Parita.Text);
  Port                 = new ZSerialPort(ComPort.Text,
    Int32.Parse(BaudRate.Text), SParita, 8, StopBits.One);
  Port.DataReceived   += Port_DataReceived;
  ZReg.Nacti(Input, "");
  ZReg.NactiIndex(EOL, 1);
  ZReg.Nacti(ClearInput, false);
  }

/// <summary>
/// Input is saved to ZReg only when its text differs from the last send.
/// </summary>
string lastInput = "";

void
Port_DataReceived(object sender, SerialDataReceivedEventArgs e) {
  // Only SerialData.Chars events are handled, and everything buffered is read in one pass.
  switch (e.EventType) {
    case SerialData.Chars:
      StringBuilder sb = new StringBuilder();
      while (Port.BytesToRead > 0) {
        char c = (char) Port.ReadChar();
        sb.Append(c);
        }
      // DataReceived runs on a serial port thread, so the text is marshalled to the UI thread,
      // without waiting for it, as closing the port waits for this thread. It does not pass
      // through Fifo.
      Output.BeginInvoke((MethodInvoker)delegate () {
        Output.AppendText(sb.ToString());
        Output.ScrollToBottom();
        });
      break;
    } // switch SerialData
  }

void
ComPort_TextChanged(object sender, EventArgs e) {
  // Port is created only at the end of OnLoad, and loading ComPort.Text there raises this event
  // earlier, hence the null check. An open port is closed first, as its name cannot change.
  if (Port != null && ComPort.Text != "") {
    if (Port.IsOpen) BOpen_Click(null, null);
    Port.PortName = ComPort.Text;
    }
  ZReg.UlozText(ComPort);
  }

void
BaudRate_SelectedIndexChanged(object sender, EventArgs e) {
  // Only an open port is updated, from Device.StaticSpeed; the text is saved either way.
  if (Port != null && Port.IsOpen)
    Port.ZBaudRate = Device.StaticSpeed;
  ZReg.UlozText(BaudRate);
  }

void
Parita_SelectedIndexChanged(object sender, EventArgs e) {
  if (Port != null) {
    Port.Parity = (Parity)Enum.Parse(typeof(Parity), Parita.Text);
    }
  ZReg.UlozText(Parita);
  }

void
Adresa_SelectedIndexChanged(object sender, EventArgs e) {
  ZReg.UlozText(Adresa);
  }

void
BSniffer_CheckedChanged(object sender, EventArgs e) {
  if (BSniffer.Checked) {
    Sniffer.Start();
    }
  else {
    Sniffer.Stop();
    }
  ZReg.Uloz(BSniffer);
  }

void
EOL_SelectedIndexChanged(object sender, EventArgs e) {
  ZReg.UlozIndex(EOL);
  }

void
ClearInput_CheckedChanged(object sender, EventArgs e) {
  ZReg.Uloz(ClearInput);
  }

/// <summary>
/// Toggles the port. After opening, the DTR and RTS boxes are set from the port's own states, and
/// their handlers write the same values back.
/// </summary>
void
BOpen_Click(object sender, EventArgs e) {
  if (Port.IsOpen) {
    Port.Close();
    BOpen.Text = "Otevří&t";
    BOpen.BackColor = Color.FromArgb(255, 240, 240, 240);
    Send.Enabled = false;
    }
  else {
    try {
      Port.Open();
      BOpen.Text = "Zavří&t";
      BOpen.BackColor = Color.SpringGreen;
      Send.Enabled = true;
      DTR.Checked = Port.DtrEnable;
      RTS.Checked = Port.RtsEnable;
      }
    catch (Exception) {
      BOpen.BackColor = Color.OrangeRed;
      // Rethrown to the thread's ZProgram.Application_ThreadException; the red button marks the
      // failure.
      throw;
      }
    }
  }

void
Send_Click(object sender, EventArgs e) {
  if (Input.Text != lastInput) {
    lastInput = Input.Text;
    ZReg.Uloz(Input);
    }
  string text = Input.Text;
  // Index 0 ("-") adds nothing, so "AT" with index 3 is sent as "AT\r\n".
  switch (EOL.SelectedIndex) {
    case 1: text += '\r'; break;
    case 2: text += '\n'; break;
    case 3: text += "\r\n"; break;
    }
  Port.Write(text);
  if (ClearInput.Checked) Input.Text = "";
  Input.Focus();
  }

/// <summary>
/// KeyPreview sends Enter here first. It opens a closed port and then sends the input line.
/// </summary>
void
Terminal_KeyDown(object sender, KeyEventArgs e) {
  switch (e.KeyCode) {
    case Keys.Return:
      if (!Port.IsOpen) BOpen_Click(null, null);
      Send_Click(null, null);
      break;
    }
  }

void
BVer_Click(object sender, EventArgs e) {
  // The address text is parsed and cast to a byte, and Retry is set to 1 so Verze makes a single
  // try. The using block disposes the device after the reply is printed.
  using (Device device = Device.GetDevice(
           ComPort, null, Int32.Parse(BaudRate.Text), (byte)Int32.Parse(Adresa.Text), false)) {
    device.Retry = 1;
    device.Verze();
    Output.Print(Color.Black, "Bios:{0:D}.{1:D2} HW:{2} Aplikace:{3:D}.{4:D2} ID:{5} Var:{6} Stav:{7}",
      device.BiosH, device.BiosL, device.HW, device.AppH, device.AppL, device.Aplikace,
      device.Varianta, device.Stav);
    }
  }

protected override void
OnKeyDown(KeyEventArgs e) {
  // Ctrl+F1 opens Testkom modally for a device built from the same port, speed and address.
  if (e.KeyCode == Keys.F1 &&	e.Modifiers == Keys.Control) {
    e.Handled = true;
    using (Device device = Device.GetDevice(
             ComPort, null, Int32.Parse(BaudRate.Text), (byte)Int32.Parse(Adresa.Text), false)) {
      (new Testkom(device) { Icon = Icon }).ShowDialog();
      }
    }
  base.OnKeyDown(e);
  }

void
DTR_CheckedChanged(object sender, EventArgs e) {
  // A closed port is left alone; BOpen_Click resyncs the box from the port when it opens.
  if (Port.IsOpen) Port.DtrEnable = DTR.Checked;
  }

void
RTS_CheckedChanged(object sender, EventArgs e) {
  if (Port.IsOpen) Port.RtsEnable = RTS.Checked;
  }
}
}
