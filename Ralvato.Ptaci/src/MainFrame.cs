using System;
using System.ComponentModel;
using System.Windows.Forms;
using BrivaNor.Formulare;
using BrivaNor.Formulare.Background;
using BrivaNor.Knihovny;
using BrivaNor.Knihovny.Serkom;
using BrivaNor.Knihovny.Serkom.Ptaci;
using BrivaNor.Prvky.Grid;

namespace Ralvato.Ptaci
{
	/// <summary>
	/// Hlavní okno: čtení protokolu průchodů, nastavení, formátování a terminál.
	/// </summary>
	public class MainFrame : ZForm
	{
		/// <summary>
		/// Rychlost linky (Device.StaticSpeed).
		/// </summary>
		public static int BaudRate = 9600;

		/// <summary>
		/// Public so the same port and Bluetooth controls can be handed to UploadForm150.
		/// </summary>
		public ComPortToolStripComboBox ComPortCombo;
		public BtButton BtTsBt;

		private ToolStrip toolStrip1;
		private ToolStripControlHost BtHost;
		private ToolStripButton BCist;
		private ToolStripButton BNastaveni;
		private ToolStripButton BFormat;
		private ToolStripButton BTerminal;
		private ZDataGridView Grid;
		private DataGridViewTextBoxColumn ColDatum;
		private DataGridViewTextBoxColumn ColTyp;
		private DataGridViewTextBoxColumn ColCip;
		private DataGridViewTextBoxColumn ColNapeti;
		private IContainer components = null;

		public MainFrame()
		{
			InitializeComponent();
		}

		private void BCist_Click(object sender, EventArgs e)
		{
			// A null result leaves the grid untouched; rows are cleared only once a read has
			// returned.
			Pruchod[] pruchody = BackgroundWorkerForm<string, Pruchod[]>.DoWork("Čtu protokol", null, CteniWorker);
			if (pruchody == null)
				return;
			Grid.Rows.Clear();
			foreach (Pruchod p in pruchody)
				Grid.Rows.Add(p.BadDatum ?? p.DatumCas.DT2S(), p.Typ, p.Cip, p.NapetiStr);
		}

		private Pruchod[] CteniWorker(IBackgroundApi api, string arg)
		{
			// Every worker opens its own Device and disposes it, so the port is held only for one
			// operation.
			using (Device dev = Device.GetDevice(ComPortCombo, BtTsBt, BaudRate, 240, true))
			{
				return (dev.Prot as PtaciProt).CteniProtokolu();
			}
		}

		private void BNastaveni_Click(object sender, EventArgs e)
		{
			Konfigurace konf = BackgroundWorkerForm<string, Konfigurace>.DoWork("Čtu konfiguraci", null, KonfiguraceWorker);
			// The dialog opens only when the read configuration carries a serial number.
			if (konf.Seriove == null)
				return;
			using (UploadForm150 f = new UploadForm150() { ComPortCombo = ComPortCombo, BtTsBt = BtTsBt, Konf = konf })
			{
				f.ShowDialog(this);
			}
		}

		private Konfigurace KonfiguraceWorker(IBackgroundApi api, string arg)
		{
			using (Device dev = Device.GetDevice(ComPortCombo, BtTsBt, BaudRate, 240, true))
			{
				return (dev.Prot as PtaciProt).CteniKonfigurace();
			}
		}

		private void BFormat_Click(object sender, EventArgs e)
		{
			// Erasing the terminal's log needs an explicit Yes.
			if (ZMsgBox.YesNo("Opravdu smazat protokol v terminálu?") != DialogResult.Yes)
				return;
			BackgroundWorkerForm<string, int>.DoWork("Formátuji", null, FormatWorker);
		}

		private int FormatWorker(IBackgroundApi api, string arg)
		{
			using (Device dev = Device.GetDevice(ComPortCombo, BtTsBt, BaudRate, 240, true))
			{
				(dev.Prot as PtaciProt).Format();
			}
			return 0;
		}

		private void BTerminal_Click(object sender, EventArgs e)
		{
			Terminal.Start();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.ComPortCombo = new BrivaNor.Knihovny.Serkom.ComPortToolStripComboBox();
			this.BtTsBt = new BrivaNor.Knihovny.Serkom.BtButton();
			this.BtHost = new System.Windows.Forms.ToolStripControlHost(this.BtTsBt);
			this.BCist = new System.Windows.Forms.ToolStripButton();
			this.BNastaveni = new System.Windows.Forms.ToolStripButton();
			this.BFormat = new System.Windows.Forms.ToolStripButton();
			this.BTerminal = new System.Windows.Forms.ToolStripButton();
			this.Grid = new BrivaNor.Prvky.Grid.ZDataGridView();
			this.ColDatum = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColTyp = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColCip = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.ColNapeti = new System.Windows.Forms.DataGridViewTextBoxColumn();
			this.toolStrip1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.Grid)).BeginInit();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.ComPortCombo,
			this.BtHost,
			this.BCist,
			this.BNastaveni,
			this.BFormat,
			this.BTerminal});
			this.toolStrip1.Location = new System.Drawing.Point(0, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(684, 25);
			this.toolStrip1.TabIndex = 0;
			// 
			// ComPortCombo
			// 
			this.ComPortCombo.Name = "ComPortCombo";
			this.ComPortCombo.Size = new System.Drawing.Size(100, 25);
			// 
			// BtTsBt
			// 
			this.BtTsBt.Name = "BtTsBt";
			this.BtTsBt.Size = new System.Drawing.Size(120, 22);
			this.BtTsBt.Text = "Bluetooth";
			this.BtTsBt.UseVisualStyleBackColor = true;
			// 
			// BtHost
			// 
			this.BtHost.Name = "BtHost";
			// 
			// BCist
			// 
			this.BCist.Name = "BCist";
			this.BCist.Text = "Číst protokol";
			this.BCist.Click += new System.EventHandler(this.BCist_Click);
			// 
			// BNastaveni
			// 
			this.BNastaveni.Name = "BNastaveni";
			this.BNastaveni.Text = "Nastavení";
			this.BNastaveni.Click += new System.EventHandler(this.BNastaveni_Click);
			// 
			// BFormat
			// 
			this.BFormat.Name = "BFormat";
			this.BFormat.Text = "Formátovat";
			this.BFormat.Click += new System.EventHandler(this.BFormat_Click);
			// 
			// BTerminal
			// 
			this.BTerminal.Name = "BTerminal";
			this.BTerminal.Text = "Terminál";
			this.BTerminal.Click += new System.EventHandler(this.BTerminal_Click);
			// 
			// Grid
			// 
			this.Grid.AllowUserToAddRows = false;
			this.Grid.AllowUserToDeleteRows = false;
			this.Grid.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
			this.ColDatum,
			this.ColTyp,
			this.ColCip,
			this.ColNapeti});
			this.Grid.Dock = System.Windows.Forms.DockStyle.Fill;
			this.Grid.Location = new System.Drawing.Point(0, 25);
			this.Grid.Name = "Grid";
			this.Grid.ReadOnly = true;
			this.Grid.Size = new System.Drawing.Size(684, 436);
			this.Grid.TabIndex = 1;
			// 
			// ColDatum
			// 
			this.ColDatum.HeaderText = "Datum a čas";
			this.ColDatum.Name = "ColDatum";
			this.ColDatum.Width = 140;
			// 
			// ColTyp
			// 
			this.ColTyp.HeaderText = "Typ";
			this.ColTyp.Name = "ColTyp";
			this.ColTyp.Width = 140;
			// 
			// ColCip
			// 
			this.ColCip.HeaderText = "Čip";
			this.ColCip.Name = "ColCip";
			this.ColCip.Width = 120;
			// 
			// ColNapeti
			// 
			this.ColNapeti.HeaderText = "Baterie";
			this.ColNapeti.Name = "ColNapeti";
			// 
			// MainFrame
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(684, 461);
			this.Controls.Add(this.Grid);
			this.Controls.Add(this.toolStrip1);
			this.Name = "MainFrame";
			this.Text = "Ptáci";
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.Grid)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
