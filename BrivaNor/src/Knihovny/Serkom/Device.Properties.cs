/*
 * Exposes device settings that are forwarded to the open transport or to the optional Progress
 * sink. Timeout is kept in _timeout and pushed into serial or socket timeouts, while Bluetooth
 * reads compare against it directly.
 */
using System;
using System.IO.Ports;
using System.Net.Sockets;

namespace BrivaNor.Knihovny.Serkom
{
	partial class Device
	{
		/// <summary>
		/// Number of attempts ProtPlus makes before it rethrows.
		/// </summary>
		public int Retry = 5;

		public int ProgressMaximum
		{
			get => Progress != null ? Progress.Maximum : 0;
			set
			{
				if (Progress != null)
				{
					Progress.Minimum = 0;
					Progress.Maximum = value;
					// Pumping UI events here lets the progress bar repaint inside the blocking
					// transfer loops.
					Misc.DoEvents();
				}
			}
		}

		public int ProgressValue
		{
			set
			{
				if (Progress != null)
				{
					Progress.Value = value;
					Misc.DoEvents();
				}
			}
		}

		/// <summary>
		/// Milliseconds; the init methods set it right after creating the port, socket or client.
		/// </summary>
		public int Timeout
		{
			get { return _timeout; }
			set
			{
				_timeout = value;
				if (SerialPort != null)
				{
					SerialPort.ReadTimeout = _timeout;
					SerialPort.WriteTimeout = _timeout;
				}
				if (Socket != null)
				{
					Socket.ReceiveTimeout = _timeout;
					Socket.SendTimeout = _timeout;
				}
			}
		}

		/// <summary>
		/// Shown by DebuggerDisplay; falls back to "???" plus the address when no transport is
		/// open.
		/// </summary>
		public string Id
		{
			get
			{
				if (SerialPort != null) return string.Format("{0} {1}", SerialPort.PortName, Addr);
				if (Socket != null) return string.Format("{0} {1}", Socket.RemoteEndPoint, Addr);
				if (BtClient != null) return string.Format("{0} {1}", BtClient.RemoteEndPoint.Address.ToString(), Addr);
				return "??? " + Addr.ToString();
			}
		}

		public int BaudRate
		{
			get
			{
				if (SerialPort != null) return SerialPort.ZBaudRate;
				return 0;
			}
			set
			{
				if (SerialPort != null) SerialPort.ZBaudRate = value;
			}
		}
	}
}
