// Stand-in for 32feet.NET (InTheHand.Net), which no registry here serves: a Bluetooth address.
// The stand-in radio reaches the devices listed in the setting PTACI_BT_DEVICES
// ("name=host:port;name=host:port"), each one a TCP port on this machine; the address of the
// n-th device (from 1) is n.
using System;
using System.Collections.Generic;

namespace InTheHand.Net
{
	public class BluetoothAddress
	{
		public readonly long Value;

		public BluetoothAddress(long value)
		{
			Value = value;
		}

		public override string ToString()
		{
			return Value.ToString("X12");
		}

		public override bool Equals(object obj)
		{
			return obj is BluetoothAddress && ((BluetoothAddress)obj).Value == Value;
		}

		public override int GetHashCode()
		{
			return Value.GetHashCode();
		}

		/// <summary>
		/// The devices of the setting: name, host and port.
		/// </summary>
		internal static List<Tuple<string, string, int>> Devices()
		{
			var res = new List<Tuple<string, string, int>>();
			string setting = Environment.GetEnvironmentVariable("PTACI_BT_DEVICES") ?? "";
			foreach (string entry in setting.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				string[] nameAddr = entry.Split('=');
				int colon = nameAddr[1].LastIndexOf(':');
				res.Add(Tuple.Create(nameAddr[0], nameAddr[1].Substring(0, colon), int.Parse(nameAddr[1].Substring(colon + 1))));
			}
			return res;
		}
	}

	public class BluetoothEndPoint
	{
		public BluetoothAddress Address { get; private set; }
		public Guid Service { get; private set; }

		public BluetoothEndPoint(BluetoothAddress address, Guid service)
		{
			Address = address;
			Service = service;
		}
	}
}
