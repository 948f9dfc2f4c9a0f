// Stand-in for 32feet.NET (InTheHand.Net.Bluetooth): the radio, its services and pairing.
using System;

namespace InTheHand.Net.Bluetooth
{
	public static class BluetoothService
	{
		public static readonly Guid SerialPort = new Guid("00001101-0000-1000-8000-00805F9B34FB");
	}

	public static class BluetoothSecurity
	{
		/// <summary>
		/// The stand-in devices need no pairing: true for a device of the setting.
		/// </summary>
		public static bool PairRequest(BluetoothAddress device, string pin)
		{
			return device.Value >= 1 && device.Value <= BluetoothAddress.Devices().Count;
		}
	}

	public class BluetoothRadio
	{
		/// <summary>
		/// One radio while the setting lists any device, else none.
		/// </summary>
		public static BluetoothRadio[] AllRadios
		{
			get { return BluetoothAddress.Devices().Count > 0 ? new[] { new BluetoothRadio() } : new BluetoothRadio[0]; }
		}
	}
}
