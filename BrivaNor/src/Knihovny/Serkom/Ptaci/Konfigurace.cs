/*
 * Holds a bird-monitor device's configuration; Addr and Prot are the EEPROM start and current end
 * of the record log, and ObsazeniProtokolu counts 8-byte records between them, e.g. 256 and 336
 * give 10.
 */
namespace BrivaNor.Knihovny.Serkom.Ptaci
{
	public struct Konfigurace
	{
		public string Seriove;
		public int BaseYear;
		public int Rate;
		public int Current;
		public int Interrupt;
		public int LowThr;
		public int HighThr;
		public int TimeoutCteni;
		public int TimeoutDruha;
		public int TimeoutKlid;
		public int Addr;
		public int Prot;
		public bool VnitrniCidlo;
		public decimal BtWake;
		public ECtecka Ctecka;
		public int IntervalCteni;
		public int AppH, AppL;

		//vypocitane:
		public int ObsazeniProtokolu { get { return (Prot - Addr) / 8; } }
	}
}
