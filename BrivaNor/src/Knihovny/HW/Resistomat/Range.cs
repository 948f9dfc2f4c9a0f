/*
 * Maps a resistance value to one of nine decade measuring ranges and turns a range into the text
 * token the meter accepts. GetRange picks the range, and GetRangeStr gives the token that
 * Resistomat2316 sends for it.
 */
using System;

namespace BrivaNor.Knihovny.HW.Resistomat
{
	public class Range
	{
		public enum ERange
		{
			Range2m = 0, // 2 mOhm
			Range20m = 1, // 20 mOhm
			Range200m = 2, // 200 mOhm
			Range2 = 3, // 2 Ohm
			Range20 = 4, // 20 Ohm
			Range200 = 5, // 200 Ohm
			Range2k = 6, // 2 kOhm
			Range20k = 7, // 20 kOhm
			Range200k = 8, // 200 kOhm
		}

		public static string GetRangeStr(ERange range)
		{
			switch (range)
			{
				case ERange.Range2m:
					return "2MOHM";
				case ERange.Range20m:
					return "20MOHM";
				case ERange.Range200m:
					return "200MOHM";
				case ERange.Range2:
					return "2OHM";
				case ERange.Range20:
					return "20OHM";
				case ERange.Range200:
					return "200OHM";
				case ERange.Range2k:
					return "2KOHM";
				case ERange.Range20k:
					return "20KOHM";
				case ERange.Range200k:
					return "200KOHM";
			 // Reached only by a value cast from an integer outside 0 to 8.
			 default:
				 throw new Exception("Chybný rozsah "+ range);
			}
		}

		/// <summary>
		/// Tests from the top down, so each range covers values up to and including its bound. For
		/// example, 150 passes "&gt; 20" and gets Range200, while exactly 20 falls through to
		/// Range20. Zero and negative values are not rejected and end in Range2m.
		/// </summary>
		public static ERange GetRange(decimal value)
		{
			if (value > 200000m) throw new Exception("Hodnota odporu " + value + " je mimo rozsah měřidla");
			if (value > 20000) return ERange.Range200k;
			if (value > 2000) return ERange.Range20k;
			if (value > 200) return ERange.Range2k;
			if (value > 20) return ERange.Range200;
			if (value > 2) return ERange.Range20;
			if (value > 0.2m) return ERange.Range2;
			if (value > 0.02m) return ERange.Range200m;
			if (value > 0.002m) return ERange.Range20m;
			else return ERange.Range2m;
		}
	}
}
