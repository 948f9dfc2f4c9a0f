/*
 * Decodes one 8-byte log record: Parse splits the first byte into event type and flags, unpacks a
 * bit-packed timestamp and reads a 4-byte chip number. Typ, Napeti and CipPruchodu interpret those
 * fields, and the year comes from the configuration's BaseYear adjusted by one parity bit.
 */
using System;

namespace BrivaNor.Knihovny.Serkom.Ptaci
{
	public class Pruchod
	{
		public bool JePruchod;
		public bool JeReset;
		public DateTime DatumCas;
		public decimal Cip;
		public byte ID;
		public int EEAddr;
		public string BadDatum;
		Konfigurace Konf;

		public Pruchod(Konfigurace konf)
		{
			Konf = konf;
		}

		public string Typ
		{
			get
			{
				switch (ProtID)
				{
					case 0: return "Komunikace";
					case 1: return "Vnitrni";
					case 2: return "Vnejsi";
					case 5: return "Vnitrni+vnejsi";
					case 6: return "Vnejsi+vnitrni";
					case 7: return "Oba zaroven";
					case 11: return "Cas pred nastavenim";
					case 12: return "Cas po nastaveni";
					case 13: return "Zapnuti Bluetooth";
					case 14:
						if (Cip == 0) return "Teply start";
						if (Cip == 2) return "Watchdog";
						if (Cip == 16) return "Power On";
						return "Reset";
					default: return string.Format("?{0:X}?", ProtID);
				}
			}
		}

		public int ProtID { get { return ID >> 4; } }

		/// <summary>
		/// Battery flag: bit 3 clear means "Dobit" in NapetiStr.
		/// </summary>
		public bool Napeti { get { return (ID & 0x08) == 0; } }

		public string NapetiStr { get { return Napeti ? "Dobit" : "OK"; } }

		public void Parse(byte[] b, int idx)
		{
			ID = b[idx];
			switch (ID & 0xF0)
			{
				case 0x10:
				case 0x20:
				case 0x50:
				case 0x60:
				case 0x70:
					JePruchod = true;
					break;
				case 0xE0:
					JeReset = true;
					break;
			}

			// Seconds take bits 0–2 of byte 0 and bits 0–2 of byte 1; minutes, hour, day and month
			// are packed across bytes 1–3 the same way.
			int sec = (b[idx] & 0x07) | ((b[idx + 1] << 3) & 0x38);
			int min = ((b[idx + 1] >> 3) & 0x1F) | ((b[idx + 2] << 5) & 0x20);
			int hour = (b[idx + 2] >> 1) & 0x1F;
			int day = ((b[idx + 2] >> 6) & 0x03) | ((b[idx + 3] << 2) & 0x1C);
			int month = (b[idx + 3] >> 3) & 0x0F;
			int year = Konf.BaseYear;
			// Bit 7 of byte 3 is the year's parity: e.g. BaseYear 2023 with the bit 0 gives 2024.
			if (((b[idx + 3] >> 7) & 1) != (Konf.BaseYear & 1)) year++;
			// Month 13 is turned into January 2000.
			if (month == 13)
			{
				month = 1;
				year = 2000;
			}

			// Little-endian 32-bit chip number, held in decimal so the full unsigned range fits.
			Cip = b[idx + 4] + (decimal)0x100 * b[idx + 5] + (decimal)0x10000 * b[idx + 6] + (decimal)0x1000000 * b[idx + 7];

			// An invalid date leaves DatumCas at its default and puts the raw values in BadDatum.
			if (!ZDateTime.ZTryParse(year, month, day, hour, min, sec, out DatumCas))
			{
				BadDatum = string.Format("{0:D2}.{1:D2}.{2:D4} {3:D2}:{4:D2}:{5:D2}", day, month, year, hour, min, sec);
			}
			// This is the record's EEPROM address only when b holds the log from Konf.Addr onward.
			EEAddr = Konf.Addr + idx;
		}

		public decimal CipPruchodu
		{
			get
			{
				// Type 13 records and passages report the chip; other records report 0.
				if (ProtID == 13) return Cip;
				return JePruchod ? Cip : 0;
			}
		}
	}
}
