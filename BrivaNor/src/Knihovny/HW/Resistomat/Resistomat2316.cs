/*
 * Drives a resistance meter over a 9600 baud, 8N1 serial line with framed text commands. Protocol
 * wraps each command in a frame and requires ACK. For queries it then polls for the answer frame
 * and acknowledges it. GetResistance chains Protocol calls to reset the meter, set the range held
 * in ManualRange, start a measurement, wait for it to finish, and fetch and scale the result.
 * ManualRange must be set through SetRange before measuring. Each status getter parses one integer
 * query answer.
 */
using System;
using System.IO.Ports;
using System.Text;
using BrivaNor.Formulare;
using System.Diagnostics;
using System.Globalization;

namespace BrivaNor.Knihovny.HW.Resistomat
{
	public class Resistomat2316 : SerialPort
	{
		// Command frame for computer-to-resistance meter communication
		// <EOT><Address><Group><Fnc.code><STX><DATA><LF><ETX>

		// Answer frame for resistance meter-to-computer communication
		// ACK if command ok
		// NAK error has been generated (use SYSTem:ERRor[:NEXT]? to get more informations)
		// BCC character (serial poll mode)
		// If a query format was sent, the resistance meter sends back an answer frame
		// <ENQ><Address><Group>pr<STX><Data><LF><ETX>

		const char STX  = (char) 0x02;
		const char ETX  = (char) 0x03;
		const char EOT  = (char) 0x04;
		const char ENQ  = (char) 0x05;
		const char ACK  = (char) 0x06;
		const char LF   = '\n';
		const char NAK  = (char) 0x15;

		/// <summary>
		/// Until SetRange is called this holds Range2m (enum value 0), and GetResistance sends that
		/// range.
		/// </summary>
		public Range.ERange ManualRange;

		public string Address = "00";
		public string Group = "00";

		/// <summary>
		/// Multiplied by 20 into ReadTimeout, which is in milliseconds, so 2000 gives 40000 ms per
		/// read.
		/// </summary>
		public int Timeout = 2000;

		
		public Resistomat2316(string portName)
			: base(portName, 9600, Parity.None, 8, StopBits.One)
		{
		}
		/// <summary>
		/// This method hides the base Open rather than overriding it, so buffers are discarded only
		/// when it is called through a Resistomat2316 reference.
		/// </summary>
		new public void Open()
		{
			base.Open();
			this.DiscardInBuffer();
			this.DiscardOutBuffer();
		}

		/// <summary>
		/// The terminator is consumed but not returned. Each ReadChar is bounded by ReadTimeout, so
		/// a silent line ends in a timeout exception.
		/// </summary>
		public string ReadUntil(char end)
		{
			StringBuilder sb = new StringBuilder();
			while (true) 
			{
				int data = ReadChar();
				if (data == end) break;
				sb.Append((char) data);
			}

			return sb.ToString(); 
		}

		public string Protocol(string fmt, params object[] args)
		{
			// Drops stale bytes so that the first character read below belongs to this command's
			// reply.
			DiscardInBuffer();
			DiscardOutBuffer();

			string cmd = string.Format(fmt, args);

			// <EOT><Address><Group>sr<STX><DATA><LF><ETX>
			string wrstr = "" + EOT + Address + Group + "sr" + STX + cmd + LF + ETX;
			Write(wrstr);
			ReadTimeout = Timeout * 20;

			int ans = this.ReadChar();
			if (ans == NAK) 
			{
				// The error query's answer text goes into the exception. If that query fails too,
				// its own exception propagates instead.
				string error = Protocol("SYST:ERR?");
				throw new BadAnswerException("Příkaz '{0}' odmítnut\r\nChyba {1}", cmd, error);
			} 
			else if (ans != ACK) 
			{
				throw new BadAnswerException("Neočekávaný znak 0x{0:X2}, očekáván ACK", ans);
			}

			// Only commands ending in '?' go through the answer poll. Others are closed with a
			// single EOT.
			if ((cmd.Length > 0) && (cmd[cmd.Length - 1] == '?'))
			{
				// Read resistance meter answer
				// <ENQ><Address><Group>pr<STX><Data><LF><ETX>
				wrstr = "" + EOT + Address + Group + "po" + ENQ;
				// The poll frame asks the meter to send its answer. The expected exchange is STX,
				// data up to LF, ETX, then ACK from here and EOT back.
				Write(wrstr);
				ans = this.ReadChar();
				if (ans != STX)
				{
					throw new BadAnswerException("Neočekávaný znak 0x{0:X2}, očekáván STX", ans);
				}
				string data = ReadUntil(LF);
				ans = this.ReadChar();
				if (ans != ETX)
				{
					throw new BadAnswerException("Neočekávaný znak 0x{0:X2}, očekáván ETX", ans);
				}

				wrstr = "" + ACK;
				Write(wrstr);
				ans = this.ReadChar();
				if (ans != EOT)
				{
					throw new BadAnswerException("Neočekávaný znak 0x{0:X2}, očekáván EOT", ans);
				}

				// ReadUntil already stopped at LF, so this mainly removes carriage returns inside
				// the data.
				data = data.Replace("\r", "").Replace("\n", "");
				return data;
			}
			else
			{
				wrstr = "" + EOT;
				Write(wrstr);
				// Callers must not parse the result of a command that is not a query.
				return null;
			}
		}

		public void SetRange(decimal value)
		{
			ManualRange = Range.GetRange(value);
		}

		public decimal GetResistance()
		{
			Protocol("*IDN?");
			Protocol("*RST");  // Reset resistance meter
			Protocol("STAT:PRES");	// Preset status subsystem
			int operStatus = GetOperationStatusCondition();
			// Bit 4 is the value 16.
			if ((operStatus & (1 << 4)) != 0)
			{ 
				// Measurement running
				Protocol("ABORT"); // abort currnet measurement
			}

			// Take a measurement
			operStatus = GetOperationStatusCondition();

			// For example, Range20 produces "SENS:FRES:RANG:MAN 20OHM".
			string range = "SENS:FRES:RANG:MAN " + Range.GetRangeStr(ManualRange);
			Protocol(range);
			Protocol("SENS:FRES:TIME:CONS T2");
			Protocol("INIT");
			string answers;
			int operCond;
			// This loop ends only when bit 8 (value 256) is set or a Protocol call throws. It
			// polls every 100 ms.
			while (true)
			{
				answers = Protocol("S:O:C?");
				operCond = int.Parse(answers);
				if ((operCond & (1 << 8)) != 0)
					break;
				Misc.Sleep(100);
				Debug.Print("Není naměřeno");
			}
			answers = Protocol("FETC?");
			Protocol("ABOR");
			// The number is split at the first unit letter and scaled by it. For example, "12.5K"
			// becomes 12.5 × 1000 = 12500 and "350m" becomes 0.35. 'O' falls to the default branch
			// and leaves the number unscaled. Parsing uses the invariant culture, so '.' is the
			// decimal point.
			int enp = answers.IndexOfAny(new char[]{'m', 'O', 'K', 'M', 'G'});
			if (enp < 0) return decimal.Parse(answers, CultureInfo.InvariantCulture);
			char mults = answers[enp];
			answers = answers.Substring(0, enp);
			switch (mults)
			{
				case 'm':
					return decimal.Parse(answers, CultureInfo.InvariantCulture) / 1000m;
				case 'K':
					return decimal.Parse(answers, CultureInfo.InvariantCulture) * 1000;
				case 'M':
					return decimal.Parse(answers, CultureInfo.InvariantCulture) * 1000000;
				case 'G':
					return decimal.Parse(answers, CultureInfo.InvariantCulture) * 1000000000;
				default:
					return decimal.Parse(answers, CultureInfo.InvariantCulture);
			}
		}

		/// <summary>
		/// A null or non-numeric reply makes int.Parse throw.
		/// </summary>
		public int GetOperationalStatusEnable()
		{
			return int.Parse(Protocol("STAT:OPER:ENAB?"));
		}
		public int GetQuestionableStatusEnable()
		{
			return int.Parse(Protocol("STAT:QUES:ENAB?"));
		}

		public int GetOperationStatusCondition()
		{
			return int.Parse(Protocol("STAT:OPER:COND?"));
		}
		public int GetQuestionableStatusCondition()
		{
			return int.Parse(Protocol("STAT:QUES:COND?"));
		}
		public int GetOperationStatusEvent()
		{
			return int.Parse(Protocol("STAT:OPER:EVEN?"));
		}
		public int GetQuestionableStatusEvent()
		{
			return int.Parse(Protocol("STAT:QUES:EVEN?"));
		}

		/// <summary>
		/// Sends six queries in argument order and shows each result in hex.
		/// </summary>
		public void DumpStatuses()
		{
			ZMsgBox.Info(
					"Operational Enable: 0x{0:X}\r\n" + 
					"Operational Condition: 0x{1:X}\r\n" + 
					"Operational Event: 0x{2:X}\r\n" +
					"Questionable Enable: 0x{3:X}\r\n" + 
					"Questionable Condition: 0x{4:X}\r\n" + 
					"Questionable Event: 0x{5:X}", 
				GetOperationalStatusEnable(),
				GetOperationStatusCondition(), 
				GetOperationStatusEvent(),
				GetQuestionableStatusEnable(), 
				GetQuestionableStatusCondition(), 
				GetQuestionableStatusEvent());
		}
	}
}
