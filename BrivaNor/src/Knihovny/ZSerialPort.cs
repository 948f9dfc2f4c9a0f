/*
 * Extends SerialPort so that it can change the baud rate of an open port on Windows by writing the
 * Win32 device control block directly, and so that it re-applies the requested rate after opening.
 * ZBaudRate reaches SerialPort's private stream, its handle and its DCB through reflection. It
 * patches the rate, calls SetCommState, and lets the managed BaudRate follow only after that
 * succeeds. Open calls the base Open, corrects the rate if it differs, and under Mono starts a
 * polling thread that raises DataReceived.
 */
using System;
using System.Runtime.InteropServices;
using System.IO.Ports;
using System.Reflection;
using Microsoft.Win32.SafeHandles;
using System.IO;
using System.Threading;

namespace BrivaNor.Knihovny
{
	/// <summary>
	/// Služi k nastavení rychlosti sériového portu.
	/// Vylepšuje ho kontrolou výsledku a znovunastavením po otevření.
	/// </summary>
	public class ZSerialPort : SerialPort
	{
		/// <summary>
		/// The struct mirrors the Win32 DCB field by field so it can be passed by reference to
		/// SetCommState and GetCommState; Flags holds the DCB's bit fields in one uint, and with
		/// this field order the 28 bytes need no padding.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto, Pack=1)]
		internal struct DCB
		{
		    public uint DCBlength;
		    public uint BaudRate;
			public uint Flags;
			public ushort wReserved;
			public ushort XonLim;
			public ushort XoffLim;
			public byte ByteSize;
			public byte Parity;
			public byte StopBits;
			public byte XonChar;
			public byte XoffChar;
			public byte ErrorChar;
			public byte EofChar;
			public byte EvtChar;
			public ushort wReserved1;
		}

		[DllImport("kernel32.dll", SetLastError=true, CharSet=CharSet.Auto)]
		internal static extern  bool SetCommState(SafeFileHandle hFile, ref DCB lpDCB);

		[DllImport("kernel32.dll", SetLastError=true, CharSet=CharSet.Auto)]
		internal static extern  bool GetCommState(SafeFileHandle hFile, ref DCB lpDCB);

		/// <summary>
		/// This is the rate requested at construction; Open re-applies it whenever the opened port
		/// reports a different rate.
		/// </summary>
		private int _baudRate = 0;

		public ZSerialPort(string comPort, int baudRate,
			Parity parity = Parity.None, int dataBits = 8, StopBits stopBits = StopBits.One) :
			base(comPort, baudRate, parity, dataBits, stopBits)
		{
			_baudRate = baudRate;
		}

		/// <summary>
		/// Nastaví rychlost portu. Dále lze používat svoje SerialPort.BaudRate.
		/// Rychlost se nastavuje i po otevření portu.
		/// </summary>
		public int ZBaudRate
		{
			get
			{
				return this.BaudRate;
			}
			set
			{
				// On Unix the managed setter is used as it is.
				if(Environment.OSVersion.Platform == PlatformID.Unix)
				{
					this.BaudRate = value;
				}
				else
				{
					int oldBaudRate = this.BaudRate;

					FieldInfo fi = typeof(SerialPort).
						GetField("internalSerialStream", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField);
					// These field names belong to SerialPort's private implementation, so with
					// different internals GetField returns null and the setter throws.
					object _serialState = fi.GetValue(this);

					FieldInfo handleInfo = _serialState.GetType().
						GetField("_handle", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField);
					SafeFileHandle _handleValue = (SafeFileHandle)handleInfo.GetValue(_serialState);

					FieldInfo dcbInfo = _serialState.GetType().
						GetField("dcb", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetField);
					object dcb = dcbInfo.GetValue(_serialState);
					var t = dcb.GetType();

					FieldInfo brInfo = t.GetField("BaudRate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField);
					// dcb is a boxed copy of the stream's struct; SetValue changes only that box,
					// which goes back into the stream only after SetCommState succeeds.
					brInfo.SetValue(dcb, (uint)value);

					// Each field is copied by name out of the box into the local struct, which has
					// the layout SetCommState expects.
					DCB dcbStruct = new DCB()
					{
						DCBlength = (uint)t.GetField("DCBlength", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField).GetValue(dcb),
						BaudRate = (uint)t.GetField("BaudRate", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField).GetValue(dcb),
						Flags = (uint)t.GetField("Flags", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField).GetValue(dcb),
						wReserved = (ushort)t.GetField("wReserved", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField).GetValue(dcb),
						XonLim = (ushort)t.GetField("XonLim", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField).GetValue(dcb),
						XoffLim = (ushort)t.GetField("XoffLim", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField).GetValue(dcb),
						ByteSize = (byte)t.GetField("ByteSize", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField).GetValue(dcb),
						Parity = (byte)t.GetField("Parity", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField).GetValue(dcb),
						StopBits = (byte)t.GetField("StopBits", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField).GetValue(dcb),
						XonChar = (byte)t.GetField("XonChar", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField).GetValue(dcb),
						XoffChar = (byte)t.GetField("XoffChar", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField).GetValue(dcb),
						ErrorChar = (byte)t.GetField("ErrorChar", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField).GetValue(dcb),
						EofChar = (byte)t.GetField("EofChar", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField).GetValue(dcb),
						EvtChar = (byte)t.GetField("EvtChar", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField).GetValue(dcb),
						wReserved1 = (ushort)t.GetField("wReserved1", BindingFlags.Public | BindingFlags.Instance | BindingFlags.GetField).GetValue(dcb)
					};

					bool res = SetCommState(_handleValue, ref dcbStruct);
					if(!res)
					{
						// On failure the managed rate is set back to its earlier value before the
						// exception is thrown, and the patched box is dropped.
						this.BaudRate = oldBaudRate;
						throw new IOException("Nelze nastavit rychlost sériového portu.");
					}
					// The stream keeps the new DCB, and the managed rate follows it (the stream then
					// sees no change and does not set the state again).
					dcbInfo.SetValue(_serialState, dcb);
					this.BaudRate = value;

					DCB dcbTmp = new DCB();
					res = GetCommState(_handleValue, ref dcbTmp);
				}
			}
		}

		public new void Open()
		{
			base.Open();

			// If the base Open left a rate other than the one from the constructor, that rate is
			// pushed through ZBaudRate.
			if(this.BaudRate != _baudRate)
				this.ZBaudRate = _baudRate;

			// Mono's SerialPort never raises DataReceived, so it is raised here while the port is
			// open and bytes wait unread.
			if(Misc.IsRunningOnMono())
			{
				// A background thread does not keep the process alive, and this one ends once
				// IsOpen turns false.
				Thread t = new Thread(MonoDataReceived) { IsBackground = true, Name = "ZSerialPort DataReceived" };
				t.Start();
			}
		}

		void MonoDataReceived()
		{
			// OnDataReceived and the event-args constructor are non-public, so both are reached by
			// reflection; one args object carrying SerialData.Chars is reused for every raise.
			MethodInfo raise = typeof(SerialPort).GetMethod("OnDataReceived", BindingFlags.NonPublic | BindingFlags.Instance,
				null, new Type[] { typeof(SerialDataReceivedEventArgs) }, null);
			object args = Activator.CreateInstance(typeof(SerialDataReceivedEventArgs), BindingFlags.NonPublic | BindingFlags.Instance,
				null, new object[] { SerialData.Chars }, null);
			try
			{
				// Bytes that a reader of the port takes within one poll are its own; only bytes
				// that still wait at the next poll are reported.
				int waiting = 0;
				while(IsOpen)
				{
					int n = BytesToRead;
					// For example, a poll sees 5 bytes and stores waiting=5; if any bytes remain
					// 10 ms later the event fires, but if a reader has emptied the buffer it does
					// not.
					if(n > 0 && waiting > 0) raise.Invoke(this, new object[] { args });
					waiting = n;
					Thread.Sleep(10);
				}
			}
			catch(Exception)
			{
				// The port was closed while it was being read.
			}
		}
	}
}
