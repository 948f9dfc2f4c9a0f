using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace BrivaNor.Knihovny.Serkom
{
	/// <summary>
	/// Hlídá připojení a odpojení sériových portů (SerialPort.GetPortNames, na pozadí).
	/// </summary>
	public class UsbDetector : IDisposable
	{
		public delegate void DeviceChangedDelegate();
		public event DeviceChangedDelegate DeviceInserted;
		public event DeviceChangedDelegate DeviceRemoved;

		string[] Ports;
		Timer Timer;

		public UsbDetector(int intervalMs = 1000)
		{
			Ports = SerialPort.GetPortNames();
			Timer = new Timer(Check, null, intervalMs, intervalMs);
		}

		void Check(object state)
		{
			string[] ports = SerialPort.GetPortNames();
			string[] old = Ports;
			Ports = ports;
			if (ports.Except(old).Any() && DeviceInserted != null) DeviceInserted();
			if (old.Except(ports).Any() && DeviceRemoved != null) DeviceRemoved();
		}

		public void Dispose()
		{
			Timer.Dispose();
		}
	}
}
