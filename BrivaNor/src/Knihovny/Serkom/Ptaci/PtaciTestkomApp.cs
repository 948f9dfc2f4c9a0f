using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BrivaNor.Knihovny.Serkom.Ptaci
{
	/// <summary>
	/// Panel Testkomu pro terminál Ptáci: volání PtaciProt, na která se jinak nedostane.
	/// </summary>
	public class PtaciTestkomApp : TestkomApp
	{
		TestkomButton CteniVCNL;
		TestkomButton ZapisVCNL;
		TestkomButton PosledniPruchod;
		TestkomButton PrvniDnesniPruchod;
		TextBox Mux;
		TextBox Adresa;
		TextBox Delka;
		TextBox Data;
		Label label1;
		Label label2;
		Label label3;
		Label label4;

		public PtaciTestkomApp()
		{
			InitializeComponent();
		}

		/// <summary>
		/// The as cast yields null when the device runs another application, so the button handlers
		/// would then throw NullReferenceException.
		/// </summary>
		PtaciProt Prot { get { return Testkom.Dev.Prot as PtaciProt; } }

		void CteniVCNL_Click(object sender, EventArgs e)
		{
			// The address is parsed once and also passed to DumpHex, so the dump is labelled from
			// that address.
			int adr = Misc.ParseInt(Adresa.Text);
			byte[] b = Prot.CteniVCNL(Misc.ParseInt(Mux.Text), adr, Misc.ParseInt(Delka.Text));
			Testkom.DumpHex(adr, b);
		}

		void ZapisVCNL_Click(object sender, EventArgs e)
		{
			// The input is space-separated hex bytes, e.g. "0A FF 3" gives 0x0A, 0xFF, 0x03. A
			// non-hex token throws FormatException.
			byte[] b = Data.Text.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => Convert.ToByte(s, 16)).ToArray();
			Prot.ZapisVCNL(Misc.ParseInt(Mux.Text), Misc.ParseInt(Adresa.Text), b);
			Testkom.Print("Zapsáno {0} bytů", b.Length);
		}

		void PosledniPruchod_Click(object sender, EventArgs e)
		{
			// The configuration is read from the device first and then passed in.
			Vypis(Prot.PosledniPruchod(Prot.CteniKonfigurace()));
		}

		void PrvniDnesniPruchod_Click(object sender, EventArgs e)
		{
			Vypis(Prot.PrvniDnesniPruchod(Prot.CteniKonfigurace()));
		}

		void Vypis(Pruchod p)
		{
			// A null result means no passage was found. Otherwise BadDatum, when set, is printed
			// in place of the formatted date.
			if (p == null)
				Testkom.Print("Žádný průchod");
			else
				Testkom.Print("{0}  {1}  čip={2}  baterie={3}", p.BadDatum ?? ZDateTime.DT2S(p.DatumCas), p.Typ, p.Cip, p.NapetiStr);
		}

		void InitializeComponent()
		{
			this.CteniVCNL = new BrivaNor.Knihovny.Serkom.TestkomButton();
			this.ZapisVCNL = new BrivaNor.Knihovny.Serkom.TestkomButton();
			this.PosledniPruchod = new BrivaNor.Knihovny.Serkom.TestkomButton();
			this.PrvniDnesniPruchod = new BrivaNor.Knihovny.Serkom.TestkomButton();
			this.Mux = new System.Windows.Forms.TextBox();
			this.Adresa = new System.Windows.Forms.TextBox();
			this.Delka = new System.Windows.Forms.TextBox();
			this.Data = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.label4 = new System.Windows.Forms.Label();
			this.SuspendLayout();
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(10, 10);
			this.label1.Name = "label1";
			this.label1.Text = "Mux:";
			// 
			// Mux
			// 
			this.Mux.Location = new System.Drawing.Point(60, 7);
			this.Mux.Name = "Mux";
			this.Mux.Size = new System.Drawing.Size(50, 22);
			this.Mux.TabIndex = 0;
			this.Mux.Text = "0";
			// 
			// label2
			// 
			this.label2.AutoSize = true;
			this.label2.Location = new System.Drawing.Point(120, 10);
			this.label2.Name = "label2";
			this.label2.Text = "Adresa:";
			// 
			// Adresa
			// 
			this.Adresa.Location = new System.Drawing.Point(180, 7);
			this.Adresa.Name = "Adresa";
			this.Adresa.Size = new System.Drawing.Size(50, 22);
			this.Adresa.TabIndex = 1;
			this.Adresa.Text = "0";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(240, 10);
			this.label3.Name = "label3";
			this.label3.Text = "Délka:";
			// 
			// Delka
			// 
			this.Delka.Location = new System.Drawing.Point(300, 7);
			this.Delka.Name = "Delka";
			this.Delka.Size = new System.Drawing.Size(50, 22);
			this.Delka.TabIndex = 2;
			this.Delka.Text = "2";
			// 
			// CteniVCNL
			// 
			this.CteniVCNL.Location = new System.Drawing.Point(360, 6);
			this.CteniVCNL.Name = "CteniVCNL";
			this.CteniVCNL.Size = new System.Drawing.Size(110, 23);
			this.CteniVCNL.TabIndex = 3;
			this.CteniVCNL.Text = "Čtení VCNL";
			this.CteniVCNL.UseVisualStyleBackColor = true;
			this.CteniVCNL.Click += new System.EventHandler(this.CteniVCNL_Click);
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(10, 40);
			this.label4.Name = "label4";
			this.label4.Text = "Data:";
			// 
			// Data
			// 
			this.Data.Location = new System.Drawing.Point(60, 37);
			this.Data.Name = "Data";
			this.Data.Size = new System.Drawing.Size(290, 22);
			this.Data.TabIndex = 4;
			// 
			// ZapisVCNL
			// 
			this.ZapisVCNL.Location = new System.Drawing.Point(360, 36);
			this.ZapisVCNL.Name = "ZapisVCNL";
			this.ZapisVCNL.Size = new System.Drawing.Size(110, 23);
			this.ZapisVCNL.TabIndex = 5;
			this.ZapisVCNL.Text = "Zápis VCNL";
			this.ZapisVCNL.UseVisualStyleBackColor = true;
			this.ZapisVCNL.Click += new System.EventHandler(this.ZapisVCNL_Click);
			// 
			// PosledniPruchod
			// 
			this.PosledniPruchod.Location = new System.Drawing.Point(10, 70);
			this.PosledniPruchod.Name = "PosledniPruchod";
			this.PosledniPruchod.Size = new System.Drawing.Size(160, 23);
			this.PosledniPruchod.TabIndex = 6;
			this.PosledniPruchod.Text = "Poslední průchod";
			this.PosledniPruchod.UseVisualStyleBackColor = true;
			this.PosledniPruchod.Click += new System.EventHandler(this.PosledniPruchod_Click);
			// 
			// PrvniDnesniPruchod
			// 
			this.PrvniDnesniPruchod.Location = new System.Drawing.Point(180, 70);
			this.PrvniDnesniPruchod.Name = "PrvniDnesniPruchod";
			this.PrvniDnesniPruchod.Size = new System.Drawing.Size(170, 23);
			this.PrvniDnesniPruchod.TabIndex = 7;
			this.PrvniDnesniPruchod.Text = "První dnešní průchod";
			this.PrvniDnesniPruchod.UseVisualStyleBackColor = true;
			this.PrvniDnesniPruchod.Click += new System.EventHandler(this.PrvniDnesniPruchod_Click);
			// 
			// PtaciTestkomApp
			// 
			this.Controls.Add(this.label1);
			this.Controls.Add(this.Mux);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.Adresa);
			this.Controls.Add(this.label3);
			this.Controls.Add(this.Delka);
			this.Controls.Add(this.CteniVCNL);
			this.Controls.Add(this.label4);
			this.Controls.Add(this.Data);
			this.Controls.Add(this.ZapisVCNL);
			this.Controls.Add(this.PosledniPruchod);
			this.Controls.Add(this.PrvniDnesniPruchod);
			this.Name = "PtaciTestkomApp";
			this.Size = new System.Drawing.Size(725, 100);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}
