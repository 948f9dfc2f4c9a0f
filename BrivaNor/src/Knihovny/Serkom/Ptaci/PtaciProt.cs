/*
 * Implements the bird-monitor application commands on a Device, each sending a Paket with a
 * function code from 0x40 to 0x44 through ProtPlus. Log reading first fetches the configuration
 * for the log's EEPROM bounds, then reads records with ReadEE and decodes them with Pruchod.Parse.
 */
using System;

namespace BrivaNor.Knihovny.Serkom.Ptaci
{
	public class PtaciProt : AppProt
	{
		public PtaciProt(Device dev)
			: base(dev)
		{
		}

		public override TestkomApp TestkomApp
		{ get { return new PtaciTestkomApp(); } }

		public void Format()
		{
			int timeout = Dev.Timeout;
			try
			{
				// Formatting gets an 80 s timeout, and finally restores the old value even on
				// failure.
				Dev.Timeout = 80000;
				var pkt = new Paket(Dev, 0x40);
				pkt.ProtPlus();
			}
			finally
			{
				Dev.Timeout = timeout;
			}
		}

		public Konfigurace CteniKonfigurace()
		{
			var pkt = new Paket(Dev, 0x41);
			pkt.ProtPlus();

			var konf = new Konfigurace();
			konf.AppH = Dev.AppH;
			konf.AppL = Dev.AppL;
			int ser = pkt.Get2(0);
			// The high bits give a letter and the low 10 bits a number: 3077 gives 'A'+3 and 5,
			// i.e. "D005".
			konf.Seriove = string.Format("{0}{1:D3}", (char)('A' + (ser >> 10)), ser & 0x3FF);
			konf.BaseYear = pkt.Get2(2);
			konf.Rate = pkt.Get(4) & 0x07;
			konf.Current = pkt.Get(5) & 0x3F;
			// Current is capped at 20.
			if (konf.Current > 20) konf.Current = 20;
			konf.Interrupt = pkt.Get(6);
			konf.LowThr = pkt.Get2BE(7);
			konf.HighThr = pkt.Get2BE(9);
			konf.TimeoutCteni = pkt.Get2(11);
			konf.TimeoutDruha = pkt.Get2(13);
			konf.TimeoutKlid = pkt.Get2(15);
			konf.VnitrniCidlo = pkt.Get(17) != 0;
			konf.BtWake = pkt.Get4(18);
			konf.Ctecka = (ECtecka)pkt.Get(22);
			konf.IntervalCteni = pkt.Get2(23);
			konf.Addr = pkt.Get3(48);
			konf.Prot = pkt.Get3(51);
			return konf;
		}

		public void ZapisKonfigurace(Konfigurace konf)
		{
			var pkt = new Paket(Dev, 0x42);
			// Inverse of the read encoding: "D005" gives (3<<10)+5=3077; a non-numeric tail
			// throws.
			int ser = (konf.Seriove[0] - 'A') << 10;
			ser += int.Parse(konf.Seriove.Substring(1));
			pkt.Add2(ser);
			// The current year is written, not konf.BaseYear; Addr and Prot are not written.
			pkt.Add2(DateTime.Now.Year);
			pkt.Add(konf.Rate);
			pkt.Add(konf.Current);
			pkt.Add(konf.Interrupt);
			pkt.Add2BE(konf.LowThr);
			pkt.Add2BE(konf.HighThr);
			pkt.Add2(konf.TimeoutCteni);
			pkt.Add2(konf.TimeoutDruha);
			pkt.Add2(konf.TimeoutKlid);
			pkt.Add(konf.VnitrniCidlo ? 1 : 0);
			pkt.Add4(konf.BtWake);
			pkt.Add((int)konf.Ctecka);
			pkt.Add2(konf.IntervalCteni);
			pkt.ProtPlus();
		}

		public Pruchod[] CteniProtokolu()
		{
			var konf = CteniKonfigurace();
			// Equal bounds mean an empty log.
			if (konf.Addr == konf.Prot) return new Pruchod[0];

			var data = Dev.ReadEE(konf.Addr, konf.Prot - konf.Addr);
			var res = new Pruchod[konf.ObsazeniProtokolu];
			int n = 0;
			for (int addr = konf.Addr; addr < konf.Prot; addr += 8)
			{
				int ofs = addr - konf.Addr;
				var pruchod = new Pruchod(konf);
				pruchod.Parse(data, ofs);
				res[n++] = pruchod;
			}
			return res;
		}

		public Pruchod PosledniPruchod(Konfigurace konf)
		{
			// Walks backward one record per ReadEE and returns the newest passage or type-13
			// record, or null if none.
			for (int addr = konf.Prot - 8; addr >= konf.Addr; addr -= 8)
			{
				var data = Dev.ReadEE(addr, 8);
				var pruchod = new Pruchod(konf);
				pruchod.Parse(data, 0);
				if (pruchod.JePruchod || pruchod.ProtID == 13) return pruchod;
			}
			return null;
		}

		public Pruchod PrvniDnesniPruchod(Konfigurace konf)
		{
			PosledniPruchod(konf);
			Pruchod res = null;
			// Walks backward from the newest record and stops at the first passage or type-13
			// record whose date differs, so it returns the earliest such record on the newest
			// record's day.
			for (int addr = konf.Prot - 8; addr >= konf.Addr; addr -= 8)
			{
				var data = Dev.ReadEE(addr, 8);
				var pruchod = new Pruchod(konf);
				pruchod.Parse(data, 0);
				if (!pruchod.JePruchod && pruchod.ProtID != 13) continue;

				if (res != null && pruchod.DatumCas.Date != res.DatumCas.Date) break;
				res = pruchod;
			}
			return res;
		}

		public byte[] CteniVCNL(int mux, int adr, int len)
		{
			var pkt = new Paket(Dev, 0x43);
			// Bit 0x04 is set in mux and bit 0x80 in adr before sending.
			pkt.Add2(mux | 0x04);
			pkt.Add2(adr | 0x80);
			pkt.Add(len);
			pkt.ProtPlus();

			// The result is a copy sized to the actual reply length.
			var res = new byte[pkt.Len];
			Array.Copy(pkt.Data, res, pkt.Len);
			return res;
		}

		public void ZapisVCNL(int mux, int adr, byte[] data)
		{
			var pkt = new Paket(Dev, 0x44);
			pkt.Add2(mux | 0x04);
			pkt.Add2(adr | 0x80);
			pkt.AddN(data, 0, data.Length);
			pkt.ProtPlus();
		}
	}
}
