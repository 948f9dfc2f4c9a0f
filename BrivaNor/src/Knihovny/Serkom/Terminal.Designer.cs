using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using BrivaNor.Prvky;

namespace BrivaNor.Knihovny.Serkom
{
partial class Terminal
{
ZSerialPort              Port;
ZRichTextBox             Output;
StatusStrip              statusStrip1;
ToolStripStatusLabel     Status1;
Timer                    timer1;
ToolStripDropDownButton  RunningState;
ToolStripMenuItem        Running;
ToolStripMenuItem        Paused;
TextBox                  Input;
ComboBox                 EOL;
CheckBox                 ClearInput;
Button                   Send;
Button                   BOpen;
ComPortComboBox          ComPort;
ComboBox                 BaudRate;
ComboBox                 Parita;
BtButton                 btButton1;
ComboBox                 Adresa;
Button                   BVer;
CheckBox                 BSniffer;
CheckBox                 DTR;
CheckBox                 RTS;

IContainer components = null;

protected override void
Dispose(bool disposing) {
  if (disposing && components != null)
    components.Dispose();
  base.Dispose(disposing);
  }

void
InitializeComponent() {
  components = new Container();
  ComponentResourceManager resources = new ComponentResourceManager(typeof(Terminal));
  timer1       = new Timer(components);
  ClearInput   = new CheckBox();
  BOpen        = new Button();
  Send         = new Button();
  EOL          = new ComboBox();
  Input        = new TextBox();
  statusStrip1 = new StatusStrip();
  RunningState = new ToolStripDropDownButton();
  Running      = new ToolStripMenuItem();
  Paused       = new ToolStripMenuItem();
  Status1      = new ToolStripStatusLabel();
  Output       = new ZRichTextBox();
  ComPort      = new ComPortComboBox();
  BaudRate     = new ComboBox();
  btButton1    = new BtButton();
  Parita       = new ComboBox();
  Adresa       = new ComboBox();
  BVer         = new Button();
  BSniffer     = new CheckBox();
  DTR          = new CheckBox();
  RTS          = new CheckBox();
  statusStrip1.SuspendLayout();
  SuspendLayout();

  // timer1
  timer1.Interval = 1;
  timer1.Tick    += timer1_Tick;

  // ClearInput
  ClearInput.Anchor   = AnchorStyles.Bottom | AnchorStyles.Right;
  ClearInput.AutoSize = true;
  ClearInput.Location = new Point(711, 389);
  ClearInput.Name     = "ClearInput";
  ClearInput.Size     = new Size(15, 14);
  ClearInput.TabIndex = 4;
  toolTip1.SetToolTip(ClearInput, "Smazat vstupní řádku po odeslání");
  ClearInput.UseVisualStyleBackColor = true;
  ClearInput.CheckedChanged += ClearInput_CheckedChanged;

  // BOpen
  BOpen.Location = new Point(1, 3);
  BOpen.Name     = "BOpen";
  BOpen.Size     = new Size(67, 24);
  BOpen.TabIndex = 6;
  BOpen.Text     = "Otevří&t";
  BOpen.UseVisualStyleBackColor = true;
  BOpen.Click   += BOpen_Click;

  // Send
  Send.Anchor   = AnchorStyles.Bottom | AnchorStyles.Right;
  Send.Location = new Point(732, 384);
  Send.Name     = "Send";
  Send.Size     = new Size(62, 23);
  Send.TabIndex = 5;
  Send.Text     = "&Odeslat";
  Send.UseVisualStyleBackColor = true;
  Send.Click   += Send_Click;

  // EOL
  EOL.Anchor            = AnchorStyles.Bottom | AnchorStyles.Right;
  EOL.DropDownStyle     = ComboBoxStyle.DropDownList;
  EOL.FormattingEnabled = true;
  EOL.Items.AddRange(new object[] { "-", "CR", "LF", "CRLF" });
  EOL.Location = new Point(645, 384);
  EOL.Name     = "EOL";
  EOL.Size     = new Size(60, 24);
  EOL.TabIndex = 3;
  EOL.SelectedIndexChanged += EOL_SelectedIndexChanged;

  // Input
  Input.Anchor   = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
  Input.Location = new Point(0, 384);
  Input.Margin   = new Padding(3, 4, 3, 4);
  Input.Name     = "Input";
  Input.Size     = new Size(639, 22);
  Input.TabIndex = 2;

  // statusStrip1
  statusStrip1.Items.AddRange(new ToolStripItem[] { RunningState, Status1 });
  statusStrip1.Location = new Point(0, 410);
  statusStrip1.Name     = "statusStrip1";
  statusStrip1.Padding  = new Padding(1, 0, 16, 0);
  statusStrip1.Size     = new Size(794, 22);
  statusStrip1.TabIndex = 1;
  statusStrip1.Text     = "statusStrip1";

  // RunningState
  RunningState.BackColor   = Color.SpringGreen;
  RunningState.DisplayStyle = ToolStripItemDisplayStyle.Text;
  RunningState.DropDownItems.AddRange(new ToolStripItem[] { Running, Paused });
  RunningState.Image       = (Image)resources.GetObject("RunningState.Image");
  RunningState.ImageTransparentColor = Color.Magenta;
  RunningState.Name        = "RunningState";
  RunningState.Size        = new Size(65, 20);
  RunningState.Text        = "Running";

  // Running
  Running.Name   = "Running";
  Running.Size   = new Size(119, 22);
  Running.Text   = "Running";
  Running.Click += Running_Click;

  // Paused
  Paused.Name   = "Paused";
  Paused.Size   = new Size(119, 22);
  Paused.Text   = "Paused";
  Paused.Click += Paused_Click;

  // Status1
  Status1.Name = "Status1";
  Status1.Size = new Size(45, 17);
  Status1.Text = "Status1";

  // Output
  Output.Anchor   = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
  Output.Font     = new Font("Courier New", 9F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
  Output.Location = new Point(0, 30);
  Output.Margin   = new Padding(3, 4, 3, 4);
  Output.Name     = "Output";
  Output.ReadOnly = true;
  Output.Size     = new Size(794, 336);
  Output.TabIndex = 0;
  Output.Text     = "";

  // ComPort
  ComPort.DetectDeviceChanges = true;
  ComPort.FormattingEnabled   = true;
  ComPort.Items.AddRange(new object[] { "COM9 Silicon Labs CP210x USB to UART Bridge " });
  ComPort.Location = new Point(73, 3);
  ComPort.Name     = "ComPort";
  ComPort.Size     = new Size(86, 24);
  ComPort.TabIndex = 7;
  ComPort.TextChanged += ComPort_TextChanged;

  // BaudRate
  BaudRate.FormattingEnabled = true;
  BaudRate.Items.AddRange(new object[] {
    "1200", "2400", "4800", "9600", "19200", "38400",
    "57600", "115200", "230400", "460800", "921600" });
  BaudRate.Location = new Point(165, 3);
  BaudRate.Name     = "BaudRate";
  BaudRate.Size     = new Size(85, 24);
  BaudRate.TabIndex = 8;
  BaudRate.SelectedIndexChanged += BaudRate_SelectedIndexChanged;

  // btButton1
  btButton1.Image             = ZRes.Bluetooth16;
  btButton1.ImageAlign        = ContentAlignment.TopLeft;
  btButton1.Location          = new Point(643, 0);
  btButton1.Name              = "btButton1";
  btButton1.Size              = new Size(151, 24);
  btButton1.TabIndex          = 9;
  btButton1.TextImageRelation = TextImageRelation.ImageBeforeText;
  btButton1.UseVisualStyleBackColor = true;
  btButton1.Visible           = false;

  // Parita
  Parita.DropDownStyle     = ComboBoxStyle.DropDownList;
  Parita.FormattingEnabled = true;
  Parita.Items.AddRange(new object[] { "None", "Odd", "Even", "Mark", "Space" });
  Parita.Location = new Point(256, 3);
  Parita.Name     = "Parita";
  Parita.Size     = new Size(64, 24);
  Parita.TabIndex = 10;
  Parita.SelectedIndexChanged += Parita_SelectedIndexChanged;

  // Adresa
  Adresa.FormattingEnabled = true;
  Adresa.Items.AddRange(new object[] {
    "240", "241", "242", "243", "244", "245", "246", "247",
    "248", "249", "250", "251", "252", "253", "254", "255" });
  Adresa.Location = new Point(384, 3);
  Adresa.Name     = "Adresa";
  Adresa.Size     = new Size(70, 24);
  Adresa.TabIndex = 11;
  Adresa.SelectedIndexChanged += Adresa_SelectedIndexChanged;

  // BVer
  BVer.Location = new Point(460, 3);
  BVer.Name     = "BVer";
  BVer.Size     = new Size(38, 24);
  BVer.TabIndex = 12;
  BVer.Text     = "Ver";
  BVer.UseVisualStyleBackColor = true;
  BVer.Click   += BVer_Click;

  // BSniffer
  BSniffer.AutoSize = true;
  BSniffer.Location = new Point(719, 5);
  BSniffer.Name     = "BSniffer";
  BSniffer.Size     = new Size(63, 20);
  BSniffer.TabIndex = 13;
  BSniffer.Text     = "Sniffer";
  BSniffer.UseVisualStyleBackColor = true;
  BSniffer.CheckedChanged += BSniffer_CheckedChanged;

  // DTR
  DTR.AutoSize = true;
  DTR.Location = new Point(326, -3);
  DTR.Name     = "DTR";
  DTR.Size     = new Size(52, 20);
  DTR.TabIndex = 14;
  DTR.Text     = "DTR";
  DTR.UseVisualStyleBackColor = true;
  DTR.CheckedChanged += DTR_CheckedChanged;

  // RTS
  RTS.AutoSize = true;
  RTS.Location = new Point(326, 13);
  RTS.Name     = "RTS";
  RTS.Size     = new Size(52, 20);
  RTS.TabIndex = 15;
  RTS.Text     = "RTS";
  RTS.UseVisualStyleBackColor = true;
  RTS.CheckedChanged += RTS_CheckedChanged;

  // Terminal
  AutoSaveBounds      = true;
  AutoScaleDimensions = new SizeF(7F, 16F);
  AutoScaleMode       = AutoScaleMode.Font;
  ClientSize          = new Size(794, 432);
  Controls.Add(BSniffer);
  Controls.Add(BVer);
  Controls.Add(Adresa);
  Controls.Add(Parita);
  Controls.Add(btButton1);
  Controls.Add(BaudRate);
  Controls.Add(ComPort);
  Controls.Add(BOpen);
  Controls.Add(Send);
  Controls.Add(ClearInput);
  Controls.Add(EOL);
  Controls.Add(Input);
  Controls.Add(statusStrip1);
  Controls.Add(Output);
  Controls.Add(RTS);
  Controls.Add(DTR);
  Font          = new Font("Arial", 9.75F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(238)));
  Margin        = new Padding(3, 4, 3, 4);
  Name          = "Terminal";
  ShowInTaskbar = true;
  Text          = "Terminal";
  KeyPreview    = true;
  KeyDown      += Terminal_KeyDown;
  statusStrip1.ResumeLayout(false);
  statusStrip1.PerformLayout();
  ResumeLayout(false);
  PerformLayout();
  }
}
}
