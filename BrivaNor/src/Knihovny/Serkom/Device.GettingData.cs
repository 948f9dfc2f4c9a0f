/*
 * Implements block transfers, clock access and a packet emulator on top of the device's
 * request/reply exchange. Each request builds a Paket with a function code and an address, runs it
 * through the packet's ProtPlus, and reads the reply from the same object. Read and write loops
 * split a range into chunks no larger than DetectBufSize, which probes the device once and caches
 * the result in _bufSize. EEPROM transfers also trim each chunk so it does not cross an
 * EEReadBlock or EEWriteBlock boundary. Every loop reports its progress through ProgressMaximum
 * and ProgressValue.
 */
using System;
using System.Windows.Forms;

namespace BrivaNor.Knihovny.Serkom
{
	partial class Device
	{
		/// <summary>
		/// Loops receiving packets without checksum or reply checks, and lets the handler decide on
		/// each one; when the handler returns true, the same packet object, possibly changed by the
		/// handler, is sent back.
		/// </summary>
		public void Emulator(EmulatorHandler handler, IdleHandler idle = null)
		{
			while (true)
			{
				Misc.DoEvents();

				if (idle != null) idle();

				// Shift is checked once per pass, so the loop can only end between packets or
				// after a timeout.
				if (Control.ModifierKeys.HasFlag(Keys.Shift)) return;

				var pkt = new Paket(this);
				try
				{
					// Turning the sniffer off stops the DataReceived handler from consuming the
					// bytes this read needs; finally turns it back on even on timeout.
					lock (this) SendToSniffer = false;
					ReceivePaket(pkt, false, false);
				}
				catch (TimeoutException)
				{
					continue;
				}
				finally
				{
					SendToSniffer = true;
				}
				if (handler(pkt))
				{
					SendPaket(pkt);
				}
			}
		}

		public byte[] ReadEE(int eeAddr, int len)
		{
			int blockSize = DetectBufSize();
			var res = new byte[len];
			int i = 0;
			ProgressMaximum = len - 1;
			int addr = eeAddr;
			while (addr < eeAddr + len)
			{
				ProgressValue = i;
				// Example: with EEReadBlock 65536, reading 100 bytes from 65500 with a 64-byte
				// buffer gives l=64; blockStart=0 and blockStop=65563/65536=1 differ, so l becomes
				// 65536-65500=36.
				int l = eeAddr + len - addr;
				if (l > blockSize) l = blockSize;

				int blockStart = addr / EEReadBlock;
				int blockStop = (addr + l - 1) / EEReadBlock;
				if (blockStart != blockStop)
				{
					int nextStop = (blockStart + 1) * EEReadBlock;
					l = nextStop - addr;
				}

				var pkt = new Paket(this);
				pkt.Fce = 0x1C;
				pkt.Add3(addr);
				pkt.Add(l);
				pkt.ProtPlus();
				// The address advances by the reply length rather than the requested l, so a short
				// reply just leads to another request; a zero-length reply would never advance, so
				// it is rejected.
				if (pkt.Len == 0) throw new SerkomException(20, "Chybná délka odpovědi.");

				Array.Copy(pkt.Data, 0, res, i, pkt.Len);
				addr += pkt.Len;
				i += pkt.Len;
			}
			ProgressValue = ProgressMaximum;
			return res;
		}

		public byte[] WriteEE(int eeAddr, byte[] buf, int len)
		{
			// Three bytes of each packet hold the EEPROM address, so they are taken out of the
			// data room.
			int blockSize = DetectBufSize() - 3;
			int i = 0;
			ProgressMaximum = len - 1;
			int addr = eeAddr;
			while (addr < eeAddr + len)
			{
				ProgressValue = i;
				int l = eeAddr + len - addr;
				if (l > blockSize) l = blockSize;

				// Example: with EEWriteBlock 128, writing from 120 gives blockStart 0 and
				// blockStop at least 1, so l is cut to 128-120=8 and the next packet starts at
				// 128.
				int blockStart = addr / EEWriteBlock;
				int blockStop = (addr + l - 1) / EEWriteBlock;
				if (blockStart != blockStop)
				{
					int nextStop = (blockStart + 1) * EEWriteBlock;
					l = nextStop - addr;
				}

				var pkt = new Paket(this);
				pkt.Fce = 0x1B;
				pkt.Add3(addr);
				// Data goes after the 3-byte address at offset 3, and Len is raised by l on top of
				// what Add3 left.
				Array.Copy(buf, i, pkt.Data, 3, l);
				pkt.Len += (byte)l;
				pkt.ProtPlus();

				// Writes advance by the requested length, because the reply length is not used.
				addr += l;
				i += l;
			}
			ProgressValue = ProgressMaximum;
			return buf;
		}

		public byte[] ReadRam(int ramAddr, int len)
		{
			// RAM reads use a 2-byte address and no block-boundary trimming.
			int blockSize = DetectBufSize();
			var res = new byte[len];
			int i = 0;
			ProgressMaximum = len - 1;
			int addr = ramAddr;
			while (addr < ramAddr + len)
			{
				ProgressValue = i;
				int l = ramAddr + len - addr;
				if (l > blockSize) l = blockSize;

				var pkt = new Paket(this);
				pkt.Fce = 0x02;
				pkt.Add2(addr);
				pkt.Add(l);
				pkt.ProtPlus();
				if (pkt.Len == 0) throw new SerkomException(20, "Chybná délka odpovědi.");

				Array.Copy(pkt.Data, 0, res, i, pkt.Len);
				addr += pkt.Len;
				i += pkt.Len;
			}
			ProgressValue = ProgressMaximum;
			return res;
		}

		public byte[] WriteRam(int ramAddr, byte[] buf, int len)
		{
			// Two bytes of each packet hold the RAM address.
			int blockSize = DetectBufSize() - 2;
			int i = 0;
			ProgressMaximum = len - 1;
			int addr = ramAddr;
			while (addr < ramAddr + len)
			{
				ProgressValue = i;
				int l = ramAddr + len - addr;
				if (l > blockSize) l = blockSize;

				var pkt = new Paket(this);
				pkt.Fce = 0x01;
				pkt.Add2(addr);
				Array.Copy(buf, i, pkt.Data, 2, l);
				pkt.Len += (byte)l;
				pkt.ProtPlus();

				addr += l;
				i += l;
			}
			ProgressValue = ProgressMaximum;
			return buf;
		}

		public byte[] ReadIRam(int ramAddr, int len)
		{
			// No chunk size is requested; only the start address is sent, and the reply length
			// decides how far each step advances.
			var res = new byte[len];
			int i = 0;
			ProgressMaximum = len - 1;
			int addr = ramAddr;
			while (addr < ramAddr + len)
			{
				ProgressValue = i;

				var pkt = new Paket(this);
				pkt.Fce = 0x0C;
				pkt.Add(addr);
				pkt.ProtPlus();
				if (pkt.Len == 0) throw new SerkomException(20, "Chybná délka odpovědi.");

				Array.Copy(pkt.Data, 0, res, i, pkt.Len);
				addr += pkt.Len;
				i += pkt.Len;
			}
			ProgressValue = ProgressMaximum;
			return res;
		}

		/// <summary>
		/// Reply bytes 0–2 hold seconds, minutes and hours, and bytes 4–6 hold day, month and year
		/// minus 2000, matching the order SetDate writes; byte 3 is skipped.
		/// </summary>
		public DateTime Now()
		{
			var pkt = new Paket(this);
			pkt.Fce = 0x0E;
			pkt.ProtPlus();
			if (pkt.Len < 7) throw new SerkomException(20, "Chybná délka odpovědi.");

			return new DateTime(
				2000 + pkt.Data[6], pkt.Data[5], pkt.Data[4],
				pkt.Data[2], pkt.Data[1], pkt.Data[0]);
		}

		/// <summary>
		/// Sends the time dt to the device clock.
		/// </summary>
		public void SetDate(DateTime dt)
		{
			var pkt = new Paket(this);
			pkt.Fce = 0x07;
			pkt.Add(dt.Second);
			pkt.Add(dt.Minute);
			pkt.Add(dt.Hour);
			pkt.Add((int)dt.DayOfWeek);
			pkt.Add(dt.Day);
			pkt.Add(dt.Month);
			// Example: 2024 is sent as 24; DayOfWeek counts Sunday as 0.
			pkt.Add(dt.Year - 2000);
			pkt.ProtPlus();
		}

		/// <summary>
		/// -1 means not probed yet; only a positive result is kept, so a zero-length probe reply is
		/// probed again on the next call.
		/// </summary>
		int _bufSize = -1;

		/// <summary>
		/// Probes with a RAM read (0x02) of 0xFF bytes from address 0 and takes the length the
		/// device actually returns as the buffer size.
		/// </summary>
		public int DetectBufSize()
		{
			if (_bufSize > 0) return _bufSize;
			var pkt = new Paket(this);
			pkt.Fce = 0x02;
			pkt.Add2(0);
			pkt.Add(0xFF);
			pkt.ProtPlus();
			_bufSize = pkt.Len;
			return _bufSize;
		}
	}
}
