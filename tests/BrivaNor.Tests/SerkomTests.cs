/*
 * Tests the Device serial protocol against TerminalStandIn: choosing the protocol by the reported
 * application, EEPROM and clock access, and the configuration and pass log of PtaciProt. It also
 * covers error codes and the emulator loop. Otevri opens each test's Device at 9600 baud. Lines
 * sent with t.Say add passes or change the answers while the Device is open.
 */
using System;
using System.Linq;
using System.Threading;
using BrivaNor.Knihovny;
using BrivaNor.Knihovny.Serkom;
using BrivaNor.Knihovny.Serkom.Ptaci;
using BrivaNor.Knihovny.Serkom.Ptaci2;
using Xunit;

namespace BrivaNor.Tests
{
	public class SerkomTests
	{
		static Device Otevri(TerminalStandIn t)
		{
			ConnectionSettings cs = new ConnectionSettings(t.Port);
			return Device.GetDevice(cs, cs, 9600, 240, true);
		}

		[Fact]
		public void VerzeVybiraProtokolPodleAplikace()
		{
			using (var t = new TerminalStandIn("--serial 4660"))
			using (Device dev = Otevri(t))
			{
				// Without --app the device gets PtaciProt, and SerCis comes back as the --serial
				// value.
				Assert.IsType<PtaciProt>(dev.Prot);
				Assert.Equal(4660, dev.SerCis);
			}
			using (var t = new TerminalStandIn("--app Ptaci2"))
			using (Device dev = Otevri(t))
				Assert.IsType<Ptaci2Prot>(dev.Prot);
		}

		[Fact]
		public void EepromZapisACteniPresHraniciBloku()
		{
			using (var t = new TerminalStandIn())
			using (Device dev = Otevri(t))
			{
				// 300 bytes of i * 7, truncated to a byte, are written from 150 bytes below 65536,
				// so half of them lie on each side of that address.
				byte[] data = Enumerable.Range(0, 300).Select(i => (byte)(i * 7)).ToArray();
				dev.WriteEE(65536 - 150, data, data.Length);
				Assert.Equal(data, dev.ReadEE(65536 - 150, data.Length));
			}
		}

		[Fact]
		public void HodinyNastaveniACteni()
		{
			using (var t = new TerminalStandIn())
			using (Device dev = Otevri(t))
			{
				// After a write and a read, the clock only needs to match to within three seconds
				// either way.
				dev.SetDate(DateTime.Now);
				Assert.InRange((dev.Now() - DateTime.Now).TotalSeconds, -3, 3);
			}
		}

		[Fact]
		public void KonfiguraceZapisACteni()
		{
			using (var t = new TerminalStandIn())
			using (Device dev = Otevri(t))
			{
				PtaciProt prot = (PtaciProt)dev.Prot;
				Konfigurace k = prot.CteniKonfigurace();
				k.Seriove = "C042";
				k.Rate = 3;
				k.Current = 19;
				k.Interrupt = 98;
				k.LowThr = 300;
				k.HighThr = 3500;
				k.TimeoutCteni = 1200;
				k.TimeoutDruha = 900;
				k.TimeoutKlid = 1000;
				k.VnitrniCidlo = true;
				// 3000000000 does not fit an int, so BtWake round-trips as a decimal.
				k.BtWake = 3000000000m;
				k.Ctecka = ECtecka.EM4305;
				k.IntervalCteni = 5;
				prot.ZapisKonfigurace(k);

				Konfigurace r = prot.CteniKonfigurace();
				// BaseYear is not set above and reads back as the current year.
				Assert.Equal(new object[] { "C042", DateTime.Now.Year, 3, 19, 98, 300, 3500, 1200, 900, 1000, true, 3000000000m, ECtecka.EM4305, 5 },
					new object[] { r.Seriove, r.BaseYear, r.Rate, r.Current, r.Interrupt, r.LowThr, r.HighThr, r.TimeoutCteni, r.TimeoutDruha, r.TimeoutKlid, r.VnitrniCidlo, r.BtWake, r.Ctecka, r.IntervalCteni });
			}
		}

		[Fact]
		public void ProtokolPruchoduAPosledniPruchod()
		{
			using (var t = new TerminalStandIn("--pass 123456:1 --pass 4000000000:2"))
			using (Device dev = Otevri(t))
			{
				// A pass given while the device is open is logged after the two from the command
				// line.
				t.Say("777 5");
				PtaciProt prot = (PtaciProt)dev.Prot;
				Pruchod[] p = prot.CteniProtokolu();
				// Chip numbers are decimal, because 4000000000 exceeds Int32.
				Assert.Equal(new[] { 123456m, 4000000000m, 777m }, p.Select(x => x.Cip));
				Assert.Equal(new[] { "Vnitrni", "Vnejsi", "Vnitrni+vnejsi" }, p.Select(x => x.Typ));
				// A pass may be dated from 3 seconds after now to 30 seconds before it.
				Assert.All(p, x => Assert.InRange((DateTime.Now - x.DatumCas).TotalSeconds, -3, 30));
				Assert.All(p, x => Assert.Equal("OK", x.NapetiStr));
				Assert.Equal(777m, prot.PosledniPruchod(prot.CteniKonfigurace()).Cip);

				// Format empties the log, after which PosledniPruchod returns null.
				prot.Format();
				Assert.Empty(prot.CteniProtokolu());
				Assert.Null(prot.PosledniPruchod(prot.CteniKonfigurace()));
			}
		}

		[Fact]
		public void ChybnySoucetANeznamaFunkce()
		{
			using (var t = new TerminalStandIn())
			using (Device dev = Otevri(t))
			{
				dev.Retry = 1;
				// With Retry 1, a single bad checksum is enough for Verze to fail with error 11.
				t.Say("badchk 1");
				Assert.Equal(11, Assert.Throws<SerkomException>(() => dev.Verze()).Error);
				// An unknown function is not tried again.
				dev.Retry = 5;
				// Function 0x55 still fails with error 15 even with Retry 5.
				Assert.Equal(15, Assert.Throws<SerkomException>(() => new Paket(dev, 0x55).ProtPlus()).Error);
			}
		}

		[Fact]
		public void EmulatorOdpovidaNaEmulatorTest()
		{
			Ui.Run(() =>
			{
				using (var t = new TerminalStandIn())
				using (Device dev = Otevri(t))
				{
					string odpoved = null;
					// Say blocks until the request is answered, so it runs on its own thread while
					// Emulator loops on this one.
					Thread tt = new Thread(() => odpoved = t.Say("emutest 7"));
					// Testkom's own handler answers. The request is sent once the loop runs, and the
					// idle handler ends the loop once it is answered.
					var testkom = new Testkom(dev);
					// EmulatorHandler is not public, so it is bound to testkom by name.
					var handler = (Device.EmulatorHandler)Delegate.CreateDelegate(typeof(Device.EmulatorHandler), testkom, "EmulatorHandler");
					bool odpovezeno = false;
					// The idle callback starts the requesting thread on its first call and throws
					// BreakException once the handler has answered. Emulator passes that exception
					// out, which ends the loop.
					Assert.Throws<BreakException>(() => dev.Emulator(p => odpovezeno = handler(p), () =>
					{
						if (tt.ThreadState == ThreadState.Unstarted) tt.Start();
						else if (odpovezeno) throw new BreakException("konec");
					}));
					// Say has ten seconds to return with the reply.
					Assert.True(tt.Join(10000));
					Assert.Equal("EMUTEST 08 02 03 04 05 06 07 08", odpoved);
				}
			});
		}
	}
}
