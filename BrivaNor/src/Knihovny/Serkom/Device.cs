/*
 * Holds one connection to a device over a serial port, TCP or Bluetooth, and moves framed packets
 * over it. GetDevice opens serial or Bluetooth and reads the version, which also picks the
 * application protocol object Prot. Protokol sends one frame and waits for its checked reply, and
 * ProtPlus wraps it with retries. The SendToSniffer flag is shared under lock(this) with the
 * serial DataReceived handler, so unsolicited bytes are logged while exchanges read their own
 * bytes undisturbed. A frame is 0xC5, function, address, length, data and an XOR checksum, with
 * 0xFF padding on RS485.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO.Ports;
using System.Drawing;
using System.Net.Sockets;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;

namespace BrivaNor.Knihovny.Serkom
{
	[System.Diagnostics.DebuggerDisplay("{Id}")]
	public partial class Device : IDisposable
	{
		/// <summary>
		/// The shown init methods set only one of these transports per instance; Send, ReceiveByte
		/// and Flush test each in turn.
		/// </summary>
		ZSerialPort SerialPort;
		Socket Socket;
		BluetoothClient BtClient;
		NetworkStream NetStream;
		public byte Addr;
		private int _timeout;
		bool SendToSniffer = true;

		public byte BiosH, BiosL;
		public byte HW;
		public byte AppH, AppL;
		public byte Varianta;
		public byte Stav;
		public ESerkomApp Aplikace;

		public IProgress Progress;

		/// <summary>
		/// Static, so the RS485 0xFF preamble and trailer apply to every device at once.
		/// </summary>
		public static bool RS485 = true;
		public static int StaticSpeed = 9600;

		public int SerCis;

		public AppProt Prot;

		/// <summary>
		/// Page sizes that ReadEE and WriteEE must not cross within one packet.
		/// </summary>
		public static int EEWriteBlock = 128;
		public static int EEReadBlock = 65536;

		public delegate bool EmulatorHandler(Paket paket);
		public delegate void IdleHandler();

		public Device()
		{
		}

		void InitCom(string comPort, int speed, byte addr)
		{
			if (string.IsNullOrEmpty(comPort)) throw new ArgumentException("COM port nesmí být prázdný.");

			// 8 data bits, even parity, one stop bit; Timeout is set before Open so the port
			// starts with 1000 ms read and write timeouts.
			SerialPort = new ZSerialPort(comPort, speed, Parity.Even, 8, StopBits.One);
			Timeout = 1000;
			SerialPort.Handshake = Handshake.None;
			SerialPort.PinChanged += new SerialPinChangedEventHandler(SerialPort_PinChanged);
			SerialPort.ErrorReceived += new SerialErrorReceivedEventHandler(SerialPort_ErrorReceived);
			SerialPort.DataReceived += new SerialDataReceivedEventHandler(SerialPort_DataReceived);
			SerialPort.Open();
			SerialPort.RtsEnable = true;
			Thread.Sleep(500);
			SerialPort.DtrEnable = false;

			Addr = addr;
		}

		void InitTcp(string host, int tcpPort, byte addr)
		{
			Socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			Timeout = 1000;
			Socket.Connect(host, tcpPort);
			// After connecting the socket is non-blocking; ReceiveByte polls before each
			// single-byte Receive.
			Socket.Blocking = false;

			Addr = addr;
		}

		void InitBluetooth(BluetoothEndPoint ep, byte addr)
		{
			if (ep == null) throw new ArgumentException("Adresa Bluetooth zařízení nesmí být prázdná.");
			// Pairing with a fixed PIN happens before the connection is opened.
			BluetoothSecurity.PairRequest(ep.Address, "1234");
			BtClient = new BluetoothClient();
			Timeout = 1000;
			BtClient.Connect(ep);
			NetStream = BtClient.GetStream();

			Addr = addr;
		}

		public static Device GetDevice(IComPortSettings comPortCombo, IBtSettings bbt, int speed, byte addr, bool readVer = true)
		{
			Device dev = null;
			try
			{
				dev = new Device();
				// Serial is used when a port name is given or the Bluetooth control is hidden or
				// disabled; otherwise a selected Bluetooth device is required. TCP is never chosen
				// here.
				if (comPortCombo.PortName != "" || !bbt.Visible || !bbt.Enabled)
				{
					dev.InitCom(comPortCombo.PortName, speed, addr);
				}
				else
				{
					if (bbt.DeviceInfo == null)
					{
						throw new ZException("Není vybráno žádné zařízení Bluetooth");
					}
					BluetoothEndPoint ep = new BluetoothEndPoint(bbt.DeviceInfo.DeviceAddress, BluetoothService.SerialPort);
					dev.InitBluetooth(ep, addr);
				}
                // Verze also sets Prot, so with readVer false Prot stays unset.
                if (readVer) dev.Verze();
				return dev;
			}
			catch
			{
				// Any failure disposes the partly opened device before rethrowing.
				if (dev != null) dev.Dispose();
				throw;
			}
		}

		public void Dispose()
		{
			if (SerialPort != null) SerialPort.Dispose();
			if (Socket != null) Socket.Dispose();
			if (BtClient != null) BtClient.Dispose();
		}

		void SerialPort_DataReceived(object sender, SerialDataReceivedEventArgs e)
		{
			// Only unsolicited traffic is logged here; this handler reads the bytes, so it must
			// stay off while a protocol exchange is receiving. It holds the device's lock, which
			// switching it off takes, so a read already under way ends before the exchange.
			lock (this)
			{
				if (SendToSniffer && e.EventType == SerialData.Chars)
				{
					//sniffer:
					try
					{
						// Reads whatever is pending; all exceptions are swallowed so the event
						// never throws.
						var buf = new byte[SerialPort.BytesToRead];
						SerialPort.Read(buf, 0, buf.Length);
						Sniffer.SafeWriteHex(Color.DarkCyan, buf, 0, buf.Length);
						for (int i = 0; i < buf.Length; i++)
						{
							Sniffer.SafeWrite(Color.DarkBlue, "{0}", (char)buf[i]);
						}
					}
					catch { }
				}
			}
		}

		void SerialPort_ErrorReceived(object sender, SerialErrorReceivedEventArgs e)
		{
			Sniffer.SafeWrite(Color.Magenta, " !{0} ", e.EventType.ToString());
		}

		void SerialPort_PinChanged(object sender, SerialPinChangedEventArgs e)
		{
			switch (e.EventType)
			{
				case SerialPinChange.Break:
					Sniffer.SafeWrite(Color.DarkCyan, " (Break) ");
					break;
				case SerialPinChange.CDChanged:
					Sniffer.SafeWrite(Color.DarkCyan, " (CD={0}) ", SerialPort.CDHolding);
					break;
				case SerialPinChange.CtsChanged:
					Sniffer.SafeWrite(Color.DarkCyan, " (CTS={0}) ", SerialPort.CtsHolding);
					break;
				case SerialPinChange.DsrChanged:
					Sniffer.SafeWrite(Color.DarkCyan, " (DSR={0}) ", SerialPort.DsrHolding);
					break;
				case SerialPinChange.Ring:
					Sniffer.SafeWrite(Color.DarkCyan, " (Ring) ");
					break;
			}
		}

		public void Flush()
		{
			if (SerialPort != null)
			{
				SerialPort.DiscardInBuffer();
				SerialPort.DiscardOutBuffer();
			}
			if (Socket != null)
			{
				// Drains the socket for about 100 ms; on the non-blocking socket winsock errors
				// 10035 (would block) and 10060 (timed out) mean nothing more arrived, and the
				// original timeout is restored in finally.
				if (Socket.Poll(1, SelectMode.SelectRead))
				{
					int timeout = Socket.ReceiveTimeout;
					try
					{
						byte[] res = new byte[1024 * 4];
						Socket.ReceiveTimeout = 0;
						DateTime start = DateTime.Now;
						while ((DateTime.Now - start).TotalMilliseconds < 100)
						{
							Socket.Receive(res);
						}
					}
					catch (SocketException ex)
					{
						if (ex.ErrorCode != 10035 && ex.ErrorCode != 10060) throw;
					}
					finally
					{
						Socket.ReceiveTimeout = timeout;
					}
				}
			}
			if (BtClient != null)
			{
			}
		}

		public void Send(byte[] raw, int len)
		{
			if (SerialPort != null)
			{
				SerialPort.Write(raw, 0, len);
				Sniffer.SafeWriteHex(Color.Red, raw, 0, len);
			}
			if (Socket != null)
			{
				Socket.Send(raw, len, SocketFlags.None);
				Sniffer.SafeWriteHex(Color.Red, raw, 0, len);
			}
			if (BtClient != null)
			{
				NetStream.Write(raw, 0, len);
				Sniffer.SafeWriteHex(Color.Red, raw, 0, len);
			}
		}

		void SendPaket(Paket paket)
		{
			// 300 bytes covers the largest frame: at most 255 data bytes plus 9 framing bytes.
			var raw = new byte[300];
			int i = 0;
			if (RS485)
			{
				raw[i++] = 0xFF;
				raw[i++] = 0xFF;
				raw[i++] = 0xFF;
			}
			raw[i++] = 0xC5;
			raw[i++] = paket.Fce;
			raw[i++] = paket.Addr;
			raw[i++] = paket.Len;
			Array.Copy(paket.Data, 0, raw, i, paket.Len);
			i += paket.Len;

			// Example: function 0x11, address 1, no data gives 0xC5^0x11^0x01^0x00 = 0xD5.
			byte chk = (byte)(0xC5 ^ paket.Fce ^ paket.Addr ^ paket.Len);
			for (int j = 0; j < paket.Len; j++) chk ^= paket.Data[j];
			raw[i++] = chk;

			if (RS485) raw[i++] = 0xFF;
			
			Send(raw, i);
		}

		public byte ReceiveByte(int timeout)
		{
			var res = new byte[1];
			// Serial relies on ReadTimeout, the socket polls for Timeout in microseconds, and
			// Bluetooth checks DataAvailable every millisecond until Timeout ms pass.
			if (SerialPort != null)
			{
				try
				{
					res[0] = (byte)SerialPort.ReadByte();
				}
				catch (TimeoutException)
				{
					throw new SerkomException(13, "Timeout při čtení ze sériového portu");
				}
			}
			if (Socket != null)
			{
				if (Socket.Poll(Timeout * 1000, SelectMode.SelectRead))
				{
					Socket.Receive(res, 0, 1, SocketFlags.None);
				}
				else
				{
					throw new SerkomException(13, "Timeout při čtení ze sítě.");
				}
			}
			if (BtClient != null)
			{
				var start = DateTime.Now;
				while (true)
				{
					if ((DateTime.Now - start).TotalMilliseconds > Timeout) throw new SerkomException(13, "Timeout při čtení z Bluetooth.");
					if (NetStream.DataAvailable)
					{
						NetStream.Read(res, 0, 1);
						break;
					}
					Thread.Sleep(1);
				}
			}
			return res[0];
		}

		/// <summary>
		/// Skips bytes until 0xC5, then collects the 4-byte header and waits for Len+5 bytes in
		/// all; with Len 3 that is 8 bytes.
		/// </summary>
		void ReceivePaket(Paket paket, bool waitForever, bool check)
		{
			var raw = new byte[300];

			int rxlen = 0;
			byte chk = 0;
			while (true)
			{
				try
				{
					raw[rxlen] = ReceiveByte(Timeout);
				}
				catch (TimeoutException)
				{
					// The timeout does not reset rxlen, so with waitForever a partial frame keeps
					// growing.
					if (waitForever) continue;
					throw;
				}

				Sniffer.SafeWriteHex(Color.Green, raw, rxlen, 1);

				if (rxlen == 0 && raw[rxlen] != 0xC5) continue;

				rxlen++;
				if (rxlen < 5) continue;
				if (rxlen < raw[3] + 5) continue; //paket dokompletovan

				// chk is computed once per complete frame, over every byte except the trailing
				// checksum.
				for (int i = 0; i < rxlen - 1; i++) chk ^= raw[i];
				// While checking, a valid frame whose function is 1–127, without the 0x80 reply
				// bit, is dropped and reception starts over.
				if (check && chk == raw[rxlen - 1] && raw[1] > 0 && raw[1] < 128)
				{
					rxlen = 0;
					chk = 0;
					continue;
				}
				break;
			}

			if (check)
			{
				if (chk != raw[rxlen - 1]) throw new SerkomException(11, "Chybný kontrolní součet paketu.");
				if (raw[1] == 0x80) throw new SerkomException(14, "Komunikační funkce skončila chybou.");
				if (raw[1] == 0) throw new SerkomException(15, "Neznámá komunikační funkce.");
				if (paket.Addr != raw[2]) throw new SerkomException(16, "Odpověď s jinou adresou.");
				// A reply's function must be the request's with bit 0x80 set, e.g. 0x11 expects
				// 0x91.
				if ((paket.Fce | 0x80) != raw[1]) throw new SerkomException(17, "Chybné číslo odpovědi.");
			}
			// The reply overwrites the request in place, which is how callers read results.
			paket.Fce = raw[1];
			paket.Addr = raw[2];
			paket.Len = raw[3];
			Array.Copy(raw, 4, paket.Data, 0, paket.Len);
		}

		public void Protokol(Paket paket)
		{
			try
			{
				lock (this) SendToSniffer = false;
				SendPaket(paket);
				ReceivePaket(paket, false, true);
			}
			finally
			{
				SendToSniffer = true;
			}
		}

		public void ProtPlus(Paket paket)
		{
			// Example: Retry 5 and Timeout 1000 give up to five attempts with 333 ms pauses.
			// IOException and error 15 are rethrown at once, the last failure is rethrown, and
			// Retry of 0 or less returns without sending.
			int retries = Retry;
			while (retries > 0)
			{
				try
				{
					Protokol(paket);
					return;
				}
				catch (Exception ex)
				{
					if (ex is System.IO.IOException) throw;
					if (ex is SerkomException)
					{
                        if ((ex as SerkomException).Error == 15) throw; //neznama komunikacni funkce
                    }
					if (retries > 1)
					{
						Thread.Sleep(Timeout / 3);
					}
					else throw;
				}
				retries--;
			}
		}

		/// <summary>
		/// Sends to address 0xFF and waits for no reply.
		/// </summary>
		public void Broadcast(Paket paket)
		{
			try
			{
				lock (this) SendToSniffer = false;
				paket.Addr = 0xFF;
				SendPaket(paket);
			}
			finally
			{
				SendToSniffer = true;
			}
		}

		public void Verze()
		{
			var pkt = new Paket(this);
			pkt.Fce = 0x11;
			pkt.ProtPlus();
			// Reply layout: BIOS major and minor, hardware, application major and minor,
			// application type, variant and state, then an optional little-endian serial number,
			// e.g. 0x34,0x12 gives 4660.
			if (pkt.Len < 8) throw new SerkomException(9, "Vráceno příliš málo dat.");

			BiosH = pkt.Data[0];
			BiosL = pkt.Data[1];
			HW = pkt.Data[2];
			AppH = pkt.Data[3];
			AppL = pkt.Data[4];
			Aplikace = (ESerkomApp)pkt.Data[5];
			Varianta = pkt.Data[6];
			Stav = pkt.Data[7];
			if (pkt.Len >= 10) SerCis = pkt.Data[8] + 256 * pkt.Data[9];

			switch (Aplikace)
			{
				case ESerkomApp.Ptaci:
					Prot = new Ptaci.PtaciProt(this);
					break;
				case ESerkomApp.Ptaci2:
					Prot = new Ptaci2.Ptaci2Prot(this);
					break;
				// The fields above are already set when an unsupported application throws.
				default: throw new ZException("Nepodporovaná aplikace {0} ({1})", Aplikace, (int)Aplikace);
			}
		}

		public string VerzeStr()
		{
			Verze();
			// D2 pads minor versions, so 1 and 5 print as "1.05".
			return string.Format("BIOS={0}.{1:D2}-{2}|{5}={3}.{4:D2}|Varianta={6}|Stav={7}", BiosH, BiosL, HW, AppH, AppL, Aplikace, Varianta, Stav);
		}

		public void Reset(int type)
		{
			var pkt = new Paket(this);
			pkt.Fce = 0x14;
			pkt.Add(type);
			pkt.ProtPlus();
		}
	}

}
