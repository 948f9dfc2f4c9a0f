/*
 * Runs Resistomat2316 against meter.py and checks measuring, error replies and the choice of
 * range. Ready[1] of meter.py is the path opened as the meter's port, and it is deleted
 * afterwards.
 */
using System;
using System.IO;
using BrivaNor.Knihovny.HW.Resistomat;
using Xunit;

namespace BrivaNor.Tests
{
	public class ResistomatTests
	{
		/// <summary>
		/// Starts meter.py with the given resistance, sets the range and returns the measured
		/// value. Ready[1] is deleted in finally, even when a measurement throws.
		/// </summary>
		static decimal Zmer(string ohms, decimal rozsah)
		{
			decimal res = 0;
			using (var m = new StandIn("resistomat/meter.py", "--ohms " + ohms))
				try
				{
					Ui.Run(() =>
					{
						using (Resistomat2316 r = new Resistomat2316(m.Ready[1]))
						{
							r.Open();
							r.SetRange(rozsah);
							res = r.GetResistance();
						}
					});
				}
				finally
				{
					File.Delete(m.Ready[1]);
				}
			return res;
		}

		[Fact]
		public void MeriOhmyIMiliohmy()
		{
			Assert.Equal(1500m, Zmer("1500", 1500));
			Assert.Equal(0.0125m, Zmer("0.0125", 0.0125m));
		}

		[Fact]
		public void NeznamyPrikazOdmitnutSChybouMeridla()
		{
			using (var m = new StandIn("resistomat/meter.py", ""))
			using (Resistomat2316 r = new Resistomat2316(m.Ready[1]))
				try
				{
					r.Open();
					// A query the meter knows is answered plainly, here with "0".
					Assert.Equal("0", r.Protocol("STAT:OPER:COND?"));
					// An unknown command fails with BadAnswerException, whose message names both
					// the command and the meter's code -113.
					BadAnswerException ex = Assert.Throws<BadAnswerException>(() => r.Protocol("MEAS:VOLT"));
					Assert.Contains("MEAS:VOLT", ex.Message);
					Assert.Contains("-113", ex.Message);
				}
				finally
				{
					File.Delete(m.Ready[1]);
				}
		}

		[Fact]
		public void RozsahNejmensiKteryPojmeHodnotu()
		{
			Assert.Equal(Range.ERange.Range2k, Range.GetRange(1500));
			// The bound is inclusive: 2000 still fits Range2k, while 2000.5 needs Range20k.
			Assert.Equal(Range.ERange.Range2k, Range.GetRange(2000));
			Assert.Equal(Range.ERange.Range20k, Range.GetRange(2000.5m));
			Assert.Equal(Range.ERange.Range20m, Range.GetRange(0.0125m));
			// Zero and 0.0125 both go to milliohm ranges, and 200001 fits no range and throws.
			Assert.Equal(Range.ERange.Range2m, Range.GetRange(0));
			Assert.Equal("20MOHM", Range.GetRangeStr(Range.ERange.Range20m));
			Assert.Throws<Exception>(() => Range.GetRange(200001));
		}
	}
}
