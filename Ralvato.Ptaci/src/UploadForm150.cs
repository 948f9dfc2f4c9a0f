/*
 * Dialog that edits a terminal's configuration and uploads it over a serial or Bluetooth
 * connection. OnLoad copies the caller's Konf into the controls. BOk_Click validates the inputs,
 * writes them back into that same Konf object, and runs ZapisKonfiguraceWorker to send it to the
 * device. BtWakePrenos_Click reads the last passage from the device to fill in the wake-up chip
 * number. Konf, ComPortCombo and BtTsBt must be set before the form loads.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrivaNor.Formulare;
using BrivaNor.Formulare.Background;
using BrivaNor.Knihovny.Serkom.Ptaci;
using BrivaNor.Knihovny.Serkom;
using BrivaNor.Knihovny;

namespace Ralvato.Ptaci
{
	public class UploadForm150 : Form
	{
		/// <summary>
		/// Set by the caller. Both workers pass ComPortCombo and BtTsBt to Device.GetDevice, and
		/// OnLoad reads Konf without a null check.
		/// </summary>
		public IComPortSettings ComPortCombo;
		public IBtSettings BtTsBt;
		public Konfigurace Konf;

		private Label label1;
		private TextBox Seriove;
		private Button BOk;
		private Button BStorno;
		private CheckBox Zmenit;
		private Label label2;
		private TextBox ObsazeniProtokolu;
		private ComboBox Rate;
		private Label label3;
		private Label label4;
		private ComboBox IRCurrent;
		private Label label5;
		private ComboBox Count;
		private Label label6;
		private NumericUpDown LowThr;
		private Label label7;
		private Label label8;
		private NumericUpDown TimeoutCteni;
		private NumericUpDown TimeoutKlid;
		private Label label9;
		private Button BVychozi;
		private Label label10;
		private CheckBox VnitrniCidlo;
		private NumericUpDown TimeoutDruha;
		private Label TimeoutDruhaLabel;
		private ComboBox HighThr;
		private TextBox BtWake;
		private Label BtWakeLabel;
		private Button BtWakePrenos;
		private ComboBox Ctecka;
		private Label CteckaLabel;
		private Label label11;
		private NumericUpDown IntervalCteni;
		private IContainer components = null;

		public UploadForm150()
		{
			InitializeComponent();
		}

		/// <summary>
		/// A stored serial is shown read-only only if it is exactly four characters and starts with
		/// an ASCII letter. Otherwise Zmenit is checked and the box is left empty for the user to
		/// fill in.
		/// </summary>
		override protected void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

			// Nastavim formular
			if (Konf.Seriove.Length != 4 || ((Konf.Seriove[0] < 'A' || Konf.Seriove[0] > 'Z') && (Konf.Seriove[0] < 'a' || Konf.Seriove[0] > 'z')))
			{ 
				// Pokud je mozne, necha se soucasne serioe.
				Zmenit.Checked = true; 
			}
			else
			{
				Zmenit.Checked = false;
				Seriove.Text = Konf.Seriove;
			}
			// Setting Checked to its current value raises no event, so the handler is called
			// directly to sync Seriove.ReadOnly.
			Zmenit_CheckedChanged(null, null);

			Rate.SelectedIndex = Konf.Rate;
			IRCurrent.SelectedIndex = Konf.Current;
			LowThr.Value = Konf.LowThr;
			HighThr.Text = Konf.HighThr.ToString();
			// Bits 5–7 of Interrupt hold the Count index, mirroring BOk_Click. For example,
			// Interrupt 34 gives (34>>5)&7 = 1.
			Count.SelectedIndex = (Konf.Interrupt >> 5) & 7;
			TimeoutCteni.Value = Konf.TimeoutCteni;
			TimeoutDruha.Value = Konf.TimeoutDruha;
			TimeoutKlid.Value = Konf.TimeoutKlid;
			VnitrniCidlo.Checked = Konf.VnitrniCidlo;
			BtWake.Text = Konf.BtWake.ToString();
			// Zajistim odvaznou hodnotu Ctecka
			if ((int)Konf.Ctecka >= Ctecka.Items.Count || (int)Konf.Ctecka < 0)
				Ctecka.SelectedIndex = 1;
			else
				Ctecka.SelectedIndex = (int)Konf.Ctecka;
			// Poletka v Mini neexistuji
			if (Konf.AppH == 1 && Konf.AppL > 1)
			{
				BtWakeLabel.Enabled = false;
				BtWake.Enabled = false;
				BtWakePrenos.Enabled = false;
			}
			// With AppH 1, an AppL below 10 narrows the list to EM4102 and an AppL above 10
			// narrows it to Trovan. An AppL of exactly 10 keeps both entries and the index chosen
			// above.
			if (Konf.AppH == 1 && Konf.AppL < 10)
			{
				CteckaLabel.Enabled = false;
				Ctecka.Items.Clear();
				Ctecka.Items.AddRange(new object[] { "EM4102" });
				Ctecka.SelectedIndex = 0;
				Ctecka.Enabled = false;
			}
			if (Konf.AppH == 1 && Konf.AppL > 10)
			{
				CteckaLabel.Enabled = false;
				Ctecka.Items.Clear();
				Ctecka.Items.AddRange(new object[] { "Trovan" });
				Ctecka.SelectedIndex = 0;
				Ctecka.Enabled = false;
			}

			IntervalCteni.Value = Konf.IntervalCteni;	//KONFIGURACE
			ObsazeniProtokolu.Text = Konf.ObsazeniProtokolu.ToString();
			// Called directly for the same reason as Zmenit_CheckedChanged.
			VnitrniCidlo_CheckedChanged(null, null);
		}

		private void BOk_Click(object sender, EventArgs e)
		{
			int seriove;
			// Accepts a letter followed by a number from 1 to 999. MaxLength 4 limits this to
			// three digits. For example, "A12" passes and is saved as "A012".
			if (Seriove.Text.Length < 3 || Seriove.Text[0] < 'A' || (Seriove.Text[0] > 'Z' && Seriove.Text[0] < 'a') || Seriove.Text[0] > 'z' ||
				!int.TryParse(Seriove.Text.Substring(1), out seriove) || seriove < 1 || seriove > 999)
			{
				ZMsgBox.Error("Chybně vyplněné sériové číslo.");
				Seriove.Focus();
				return;
			}

			int imax;
			// The text goes through StripFrom(' ') before parsing, as the error message describes,
			// so trailing words after the number are allowed.
			if (!int.TryParse(HighThr.Text.StripFrom(' '), out imax) || imax < 2500 || imax > 65535)
			{
				ZMsgBox.Error("Horní práh měření musí být číslo v rozsahu 2500-65535\r\nZa číslem může být mezera a další libovolný text.");
				HighThr.Focus();
				return;
			}

			decimal wake;
			// Blank means no wake-up chip and is stored as 0.
			if (string.IsNullOrWhiteSpace(BtWake.Text))
				wake = 0;
			else if (!decimal.TryParse(BtWake.Text, out wake))
			{
				ZMsgBox.Error("Chybně zadané číslo čipu.");
				return;
			}

			Konf.Seriove = string.Format("{0}{1:D3}",Seriove.Text[0], seriove);
			Konf.Rate = Rate.SelectedIndex;
			Konf.Current = IRCurrent.SelectedIndex;
			Konf.LowThr = (int)LowThr.Value;
			Konf.HighThr = imax;
			// Inverse of the decode in OnLoad, with bit 1 always set. For example, index 3 gives
			// 96 | 2 = 98.
			Konf.Interrupt = Count.SelectedIndex << 5;
			Konf.Interrupt |= 2;
			Konf.TimeoutCteni = (int)TimeoutCteni.Value;
			Konf.TimeoutDruha = (int)TimeoutDruha.Value;
			Konf.TimeoutKlid = (int)TimeoutKlid.Value;
			Konf.VnitrniCidlo = VnitrniCidlo.Checked;
			Konf.BtWake = wake;
			Konf.Ctecka = (ECtecka)Ctecka.SelectedIndex;
			Konf.IntervalCteni = (int)IntervalCteni.Value;	//KONFIGURACE

			// Konf has already been changed in place at this point. DialogResult is set to OK only
			// after DoWork returns.
			BackgroundWorkerForm<string, int>.DoWork("Zapisuji konfiguraci", null, ZapisKonfiguraceWorker);

			DialogResult = DialogResult.OK;
		}

		/// <summary>
		/// Sets the device clock to the PC's current time, then writes Konf through the PtaciProt
		/// protocol. The returned 0 is not used by BOk_Click.
		/// </summary>
		private int ZapisKonfiguraceWorker(IBackgroundApi api, string arg)
		{
			using (Device dev = Device.GetDevice(ComPortCombo, BtTsBt, MainFrame.BaudRate, 240, true))
			{
				dev.SetDate(DateTime.Now);
				PtaciProt ptaci = dev.Prot as PtaciProt;
				ptaci.ZapisKonfigurace(Konf);
			}

			return 0;
		}
	
		private void BStorno_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
		}
	
		private void Zmenit_CheckedChanged(object sender, EventArgs e)
		{
			Seriove.ReadOnly = !Zmenit.Checked;
		}

		/// <summary>
		/// Restores default values. The chip type is kept unless nothing is selected.
		/// </summary>
		private void BVychozi_Click(object sender, EventArgs e)
		{
			Rate.SelectedIndex = 2;
			IRCurrent.SelectedIndex = 19;
			LowThr.Value = 0;
			HighThr.Text = "5000";
			Count.SelectedIndex = 1;
			TimeoutCteni.Value = 1000;
			TimeoutDruha.Value = 1000;
			TimeoutKlid.Value = 1000;
			VnitrniCidlo.Checked = true;
			BtWake.Text = "";
			IntervalCteni.Value = 5;	//KONFIGURACE
			if (Ctecka.SelectedIndex < 0)
				Ctecka.SelectedIndex = 0;
		}

		private void VnitrniCidlo_CheckedChanged(object sender, EventArgs e)
		{
			TimeoutDruha.Enabled = VnitrniCidlo.Checked;
			TimeoutDruhaLabel.Enabled = VnitrniCidlo.Checked;
		}

		private void HighThr_SelectedIndexChanged(object sender, EventArgs e)					//KONFIGURACE
		{
		}

		/// <summary>
		/// A result of 0 means a reset entry, so an error is shown and the box is left unchanged.
		/// </summary>
		private void BtWakePrenos_Click(object sender, EventArgs e)
		{
			decimal chip = BackgroundWorkerForm<string,decimal>.DoWork("Načítám informace", null, InfoWorker);
			if (chip == 0)
				ZMsgBox.Error("Poslední průchod má nulové číslo čipu.");
			else
				BtWake.Text = chip.ToString();
		}

		/// <summary>
		/// The device's own configuration is read here, rather than Konf, to locate the last
		/// passage. An empty protocol raises ZException.
		/// </summary>
		private decimal InfoWorker(IBackgroundApi api, string arg)
		{
			using (Device dev = Device.GetDevice(ComPortCombo, BtTsBt, MainFrame.BaudRate, 240, true))
			{
				dev.Verze();
				PtaciProt ptaci = dev.Prot as PtaciProt;
				Konfigurace konf = ptaci.CteniKonfigurace();
				Pruchod pr = ptaci.PosledniPruchod(konf);
				if (pr == null)
					throw new ZException("Číslo posledního čipu nelze zjistit, protokol je prázdný.");
				if (pr.JeReset)
					return 0;
				else
					return pr.Cip;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Most controls are created hidden and lie below the 177-pixel client height, yet OnLoad
		/// and BOk_Click still read and write them. The NumericUpDown controls accept 0–65535, and
		/// IntervalCteni accepts 1–65535, so the Konf values assigned in OnLoad must fall within
		/// these ranges.
		/// </summary>
		private void InitializeComponent()
		{
			this.label1 = new System.Windows.Forms.Label();
			this.Seriove = new System.Windows.Forms.TextBox();
			this.BOk = new System.Windows.Forms.Button();
			this.BStorno = new System.Windows.Forms.Button();
			this.Zmenit = new System.Windows.Forms.CheckBox();
			this.label2 = new System.Windows.Forms.Label();
			this.ObsazeniProtokolu = new System.Windows.Forms.TextBox();
			this.Rate = new System.Windows.Forms.ComboBox();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.IRCurrent = new System.Windows.Forms.ComboBox();
			this.label5 = new System.Windows.Forms.Label();
			this.Count = new System.Windows.Forms.ComboBox();
			this.label6 = new System.Windows.Forms.Label();
			this.LowThr = new System.Windows.Forms.NumericUpDown();
			this.label7 = new System.Windows.Forms.Label();
			this.label8 = new System.Windows.Forms.Label();
			this.TimeoutCteni = new System.Windows.Forms.NumericUpDown();
			this.TimeoutKlid = new System.Windows.Forms.NumericUpDown();
			this.label9 = new System.Windows.Forms.Label();
			this.BVychozi = new System.Windows.Forms.Button();
			this.label10 = new System.Windows.Forms.Label();
			this.VnitrniCidlo = new System.Windows.Forms.CheckBox();
			this.TimeoutDruha = new System.Windows.Forms.NumericUpDown();
			this.TimeoutDruhaLabel = new System.Windows.Forms.Label();
			this.HighThr = new System.Windows.Forms.ComboBox();
			this.BtWake = new System.Windows.Forms.TextBox();
			this.BtWakeLabel = new System.Windows.Forms.Label();
			this.BtWakePrenos = new System.Windows.Forms.Button();
			this.Ctecka = new System.Windows.Forms.ComboBox();
			this.CteckaLabel = new System.Windows.Forms.Label();
			this.label11 = new System.Windows.Forms.Label();
			this.IntervalCteni = new System.Windows.Forms.NumericUpDown();
			((System.ComponentModel.ISupportInitialize)(this.LowThr)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.TimeoutCteni)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.TimeoutKlid)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.TimeoutDruha)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.IntervalCteni)).BeginInit();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(120, 19);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(72, 13);
			this.label1.TabIndex = 0;
			this.label1.Text = "Sériové číslo:";
			// 
			// Seriove
			// 
			this.Seriove.Location = new System.Drawing.Point(198, 16);
			this.Seriove.MaxLength = 4;
			this.Seriove.Name = "Seriove";
			this.Seriove.Size = new System.Drawing.Size(100, 20);
			this.Seriove.TabIndex = 0;
			// 
			// BOk
			// 
			this.BOk.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.BOk.Location = new System.Drawing.Point(12, 142);
			this.BOk.Name = "BOk";
			this.BOk.Size = new System.Drawing.Size(75, 23);
			this.BOk.TabIndex = 12;
			this.BOk.Text = "&Nahrát";
			this.BOk.UseVisualStyleBackColor = true;
			this.BOk.Click += new System.EventHandler(this.BOk_Click);
			// 
			// BStorno
			// 
			this.BStorno.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.BStorno.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.BStorno.Location = new System.Drawing.Point(93, 142);
			this.BStorno.Name = "BStorno";
			this.BStorno.Size = new System.Drawing.Size(75, 23);
			this.BStorno.TabIndex = 13;
			this.BStorno.Text = "&Storno";
			this.BStorno.UseVisualStyleBackColor = true;
			this.BStorno.Click += new System.EventHandler(this.BStorno_Click);
			// 
			// Zmenit
			// 
			this.Zmenit.AutoSize = true;
			this.Zmenit.Location = new System.Drawing.Point(304, 18);
			this.Zmenit.Name = "Zmenit";
			this.Zmenit.Size = new System.Drawing.Size(58, 17);
			this.Zmenit.TabIndex = 1;
			this.Zmenit.Text = "Změnit";
			this.Zmenit.UseVisualStyleBackColor = true;
			this.Zmenit.CheckedChanged += new System.EventHandler(this.Zmenit_CheckedChanged);
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(89, 45);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(103, 13);
			this.label2.TabIndex = 5;
			this.label2.Text = "Obsazení protokolu:";
			// 
			// ObsazeniProtokolu
			// 
			this.ObsazeniProtokolu.Location = new System.Drawing.Point(198, 42);
			this.ObsazeniProtokolu.Name = "ObsazeniProtokolu";
			this.ObsazeniProtokolu.ReadOnly = true;
			this.ObsazeniProtokolu.Size = new System.Drawing.Size(100, 20);
			this.ObsazeniProtokolu.TabIndex = 2;
			this.ObsazeniProtokolu.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// Rate
			// 
			this.Rate.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.Rate.FormattingEnabled = true;
			this.Rate.Items.AddRange(new object[] {
			"2",
			"4",
			"8",
			"17",
			"31",
			"63",
			"125",
			"250"});
			this.Rate.Location = new System.Drawing.Point(198, 187);
			this.Rate.Name = "Rate";
			this.Rate.Size = new System.Drawing.Size(100, 21);
			this.Rate.TabIndex = 3;
			this.Rate.Visible = false;
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(84, 190);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(109, 13);
			this.label3.TabIndex = 8;
			this.label3.Text = "Rychlost měření [s⁻¹]:";
			this.label3.Visible = false;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(106, 217);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(86, 13);
			this.label4.TabIndex = 9;
			this.label4.Text = "Proud LED [mA]:";
			this.label4.Visible = false;
			// 
			// IRCurrent
			// 
			this.IRCurrent.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.IRCurrent.FormattingEnabled = true;
			this.IRCurrent.Items.AddRange(new object[] {
			"0",
			"10",
			"20",
			"30",
			"40",
			"50",
			"60",
			"70",
			"80",
			"90",
			"100",
			"110",
			"120",
			"130",
			"140",
			"150",
			"160",
			"170",
			"180",
			"190",
			"200"});
			this.IRCurrent.Location = new System.Drawing.Point(198, 214);
			this.IRCurrent.Name = "IRCurrent";
			this.IRCurrent.Size = new System.Drawing.Size(100, 21);
			this.IRCurrent.TabIndex = 4;
			this.IRCurrent.Visible = false;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(60, 296);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(132, 13);
			this.label5.TabIndex = 11;
			this.label5.Text = "Počet následných měření:";
			this.label5.Visible = false;
			// 
			// Count
			// 
			this.Count.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.Count.FormattingEnabled = true;
			this.Count.Items.AddRange(new object[] {
			"1",
			"2",
			"4",
			"8",
			"16",
			"32",
			"64",
			"128"});
			this.Count.Location = new System.Drawing.Point(198, 293);
			this.Count.Name = "Count";
			this.Count.Size = new System.Drawing.Size(100, 21);
			this.Count.TabIndex = 7;
			this.Count.Visible = false;
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(86, 243);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(106, 13);
			this.label6.TabIndex = 13;
			this.label6.Text = "Spodní práh měření:";
			this.label6.Visible = false;
			// 
			// LowThr
			// 
			this.LowThr.Location = new System.Drawing.Point(198, 241);
			this.LowThr.Maximum = new decimal(new int[] {
			65535,
			0,
			0,
			0});
			this.LowThr.Name = "LowThr";
			this.LowThr.Size = new System.Drawing.Size(100, 20);
			this.LowThr.TabIndex = 5;
			this.LowThr.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.LowThr.Visible = false;
			// 
			// label7
			// 
			this.label7.AutoSize = true;
			this.label7.Location = new System.Drawing.Point(94, 269);
			this.label7.Name = "label7";
			this.label7.Size = new System.Drawing.Size(98, 13);
			this.label7.TabIndex = 15;
			this.label7.Text = "Horní práh měření:";
			this.label7.Visible = false;
			// 
			// label8
			// 
			this.label8.AutoSize = true;
			this.label8.Location = new System.Drawing.Point(71, 70);
			this.label8.Name = "label8";
			this.label8.Size = new System.Drawing.Size(121, 13);
			this.label8.TabIndex = 17;
			this.label8.Text = "Timeout čtení čipu [ms]:";
			// 
			// TimeoutCteni
			// 
			this.TimeoutCteni.Location = new System.Drawing.Point(198, 68);
			this.TimeoutCteni.Maximum = new decimal(new int[] {
			65535,
			0,
			0,
			0});
			this.TimeoutCteni.Name = "TimeoutCteni";
			this.TimeoutCteni.Size = new System.Drawing.Size(100, 20);
			this.TimeoutCteni.TabIndex = 8;
			this.TimeoutCteni.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			// 
			// TimeoutKlid
			// 
			this.TimeoutKlid.Location = new System.Drawing.Point(198, 349);
			this.TimeoutKlid.Maximum = new decimal(new int[] {
			65535,
			0,
			0,
			0});
			this.TimeoutKlid.Name = "TimeoutKlid";
			this.TimeoutKlid.Size = new System.Drawing.Size(100, 20);
			this.TimeoutKlid.TabIndex = 10;
			this.TimeoutKlid.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.TimeoutKlid.Visible = false;
			// 
			// label9
			// 
			this.label9.AutoSize = true;
			this.label9.Location = new System.Drawing.Point(91, 351);
			this.label9.Name = "label9";
			this.label9.Size = new System.Drawing.Size(101, 13);
			this.label9.TabIndex = 19;
			this.label9.Text = "Čekání na klid [ms]:";
			this.label9.Visible = false;
			// 
			// BVychozi
			// 
			this.BVychozi.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this.BVychozi.Location = new System.Drawing.Point(304, 142);
			this.BVychozi.Name = "BVychozi";
			this.BVychozi.Size = new System.Drawing.Size(75, 23);
			this.BVychozi.TabIndex = 14;
			this.BVychozi.Text = "Výchozí";
			this.BVychozi.UseVisualStyleBackColor = true;
			this.BVychozi.Click += new System.EventHandler(this.BVychozi_Click);
			// 
			// label10
			// 
			this.label10.AutoSize = true;
			this.label10.Location = new System.Drawing.Point(115, 378);
			this.label10.Name = "label10";
			this.label10.Size = new System.Drawing.Size(77, 13);
			this.label10.TabIndex = 22;
			this.label10.Text = "Vnitřní závora:";
			this.label10.Visible = false;
			// 
			// VnitrniCidlo
			// 
			this.VnitrniCidlo.AutoSize = true;
			this.VnitrniCidlo.Location = new System.Drawing.Point(198, 378);
			this.VnitrniCidlo.Name = "VnitrniCidlo";
			this.VnitrniCidlo.Size = new System.Drawing.Size(15, 14);
			this.VnitrniCidlo.TabIndex = 10;
			this.VnitrniCidlo.UseVisualStyleBackColor = true;
			this.VnitrniCidlo.Visible = false;
			this.VnitrniCidlo.CheckedChanged += new System.EventHandler(this.VnitrniCidlo_CheckedChanged);
			// 
			// TimeoutDruha
			// 
			this.TimeoutDruha.Location = new System.Drawing.Point(198, 323);
			this.TimeoutDruha.Maximum = new decimal(new int[] {
			65535,
			0,
			0,
			0});
			this.TimeoutDruha.Name = "TimeoutDruha";
			this.TimeoutDruha.Size = new System.Drawing.Size(100, 20);
			this.TimeoutDruha.TabIndex = 9;
			this.TimeoutDruha.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.TimeoutDruha.Visible = false;
			// 
			// TimeoutDruhaLabel
			// 
			this.TimeoutDruhaLabel.AutoSize = true;
			this.TimeoutDruhaLabel.Location = new System.Drawing.Point(39, 325);
			this.TimeoutDruhaLabel.Name = "TimeoutDruhaLabel";
			this.TimeoutDruhaLabel.Size = new System.Drawing.Size(153, 13);
			this.TimeoutDruhaLabel.TabIndex = 25;
			this.TimeoutDruhaLabel.Text = "Čekání na druhou závoru [ms]:";
			this.TimeoutDruhaLabel.Visible = false;
			// 
			// HighThr
			// 
			this.HighThr.DropDownHeight = 200;
			this.HighThr.DropDownWidth = 190;
			this.HighThr.FormattingEnabled = true;
			this.HighThr.IntegralHeight = false;
			this.HighThr.Items.AddRange(new object[] {
			"2500 nejdále",
			"3000 dále",
			"3500 blíže",
			"4000 nejblíže"});
			this.HighThr.Location = new System.Drawing.Point(198, 266);
			this.HighThr.Name = "HighThr";
			this.HighThr.Size = new System.Drawing.Size(100, 21);
			this.HighThr.TabIndex = 6;
			this.HighThr.Visible = false;
			this.HighThr.SelectedIndexChanged += new System.EventHandler(this.HighThr_SelectedIndexChanged);
			// 
			// BtWake
			// 
			this.BtWake.Location = new System.Drawing.Point(198, 398);
			this.BtWake.Name = "BtWake";
			this.BtWake.Size = new System.Drawing.Size(100, 20);
			this.BtWake.TabIndex = 28;
			this.BtWake.Visible = false;
			// 
			// BtWakeLabel
			// 
			this.BtWakeLabel.AutoSize = true;
			this.BtWakeLabel.Location = new System.Drawing.Point(81, 401);
			this.BtWakeLabel.Name = "BtWakeLabel";
			this.BtWakeLabel.Size = new System.Drawing.Size(111, 13);
			this.BtWakeLabel.TabIndex = 29;
			this.BtWakeLabel.Text = "Čip pro probuzení BT:";
			this.BtWakeLabel.Visible = false;
			// 
			// BtWakePrenos
			// 
			this.BtWakePrenos.Location = new System.Drawing.Point(304, 398);
			this.BtWakePrenos.Name = "BtWakePrenos";
			this.BtWakePrenos.Size = new System.Drawing.Size(28, 20);
			this.BtWakePrenos.TabIndex = 30;
			this.BtWakePrenos.Text = "...";
			this.BtWakePrenos.UseVisualStyleBackColor = true;
			this.BtWakePrenos.Visible = false;
			this.BtWakePrenos.Click += new System.EventHandler(this.BtWakePrenos_Click);
			// 
			// Ctecka
			// 
			this.Ctecka.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.Ctecka.FormattingEnabled = true;
			this.Ctecka.Items.AddRange(new object[] {
			"EM4102",
			"EM4305"});
			this.Ctecka.Location = new System.Drawing.Point(198, 424);
			this.Ctecka.Name = "Ctecka";
			this.Ctecka.Size = new System.Drawing.Size(100, 21);
			this.Ctecka.TabIndex = 31;
			this.Ctecka.Visible = false;
			// 
			// CteckaLabel
			// 
			this.CteckaLabel.AutoSize = true;
			this.CteckaLabel.Location = new System.Drawing.Point(141, 427);
			this.CteckaLabel.Name = "CteckaLabel";
			this.CteckaLabel.Size = new System.Drawing.Size(51, 13);
			this.CteckaLabel.TabIndex = 32;
			this.CteckaLabel.Text = "Typ čipu:";
			this.CteckaLabel.Visible = false;
			// 
			// label11
			// 
			this.label11.AutoSize = true;
			this.label11.Location = new System.Drawing.Point(82, 96);
			this.label11.Name = "label11";
			this.label11.Size = new System.Drawing.Size(110, 13);
			this.label11.TabIndex = 33;
			this.label11.Text = "Interval čtení čipu [s]:";
			// 
			// IntervalCteni
			// 
			this.IntervalCteni.Location = new System.Drawing.Point(198, 94);
			this.IntervalCteni.Maximum = new decimal(new int[] {
			65535,
			0,
			0,
			0});
			this.IntervalCteni.Minimum = new decimal(new int[] {
			1,
			0,
			0,
			0});
			this.IntervalCteni.Name = "IntervalCteni";
			this.IntervalCteni.Size = new System.Drawing.Size(100, 20);
			this.IntervalCteni.TabIndex = 34;
			this.IntervalCteni.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
			this.IntervalCteni.Value = new decimal(new int[] {
			1,
			0,
			0,
			0});
			// 
			// UploadForm150
			// 
			this.AcceptButton = this.BOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.BStorno;
			this.ClientSize = new System.Drawing.Size(393, 177);
			this.Controls.Add(this.IntervalCteni);
			this.Controls.Add(this.label11);
			this.Controls.Add(this.CteckaLabel);
			this.Controls.Add(this.Ctecka);
			this.Controls.Add(this.BtWakePrenos);
			this.Controls.Add(this.BtWakeLabel);
			this.Controls.Add(this.BtWake);
			this.Controls.Add(this.HighThr);
			this.Controls.Add(this.TimeoutDruhaLabel);
			this.Controls.Add(this.TimeoutDruha);
			this.Controls.Add(this.VnitrniCidlo);
			this.Controls.Add(this.label10);
			this.Controls.Add(this.BVychozi);
			this.Controls.Add(this.TimeoutKlid);
			this.Controls.Add(this.label9);
			this.Controls.Add(this.TimeoutCteni);
			this.Controls.Add(this.label8);
			this.Controls.Add(this.label7);
			this.Controls.Add(this.LowThr);
			this.Controls.Add(this.label6);
			this.Controls.Add(this.Count);
			this.Controls.Add(this.label5);
			this.Controls.Add(this.IRCurrent);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.Rate);
			this.Controls.Add(this.ObsazeniProtokolu);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.Zmenit);
			this.Controls.Add(this.BStorno);
			this.Controls.Add(this.BOk);
			this.Controls.Add(this.Seriove);
			this.Controls.Add(this.label1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Name = "UploadForm150";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "Nahrát data do terminálu";
			((System.ComponentModel.ISupportInitialize)(this.LowThr)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.TimeoutCteni)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.TimeoutKlid)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.TimeoutDruha)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.IntervalCteni)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
