// Stand-in for 32feet.NET (InTheHand.Net.Sockets): a connection to a device, which the stand-in
// opens as a TCP connection to the host and port of the setting.
using System;
using System.Net.Sockets;

namespace InTheHand.Net.Sockets
{
	public class BluetoothDeviceInfo
	{
		public BluetoothAddress DeviceAddress { get; private set; }
		public string DeviceName { get; private set; }

		public BluetoothDeviceInfo(BluetoothAddress address)
		{
			DeviceAddress = address;
			var devices = BluetoothAddress.Devices();
			int i = (int)address.Value - 1;
			DeviceName = i >= 0 && i < devices.Count ? devices[i].Item1 : address.ToString();
		}
	}

	public class BluetoothClient : IDisposable
	{
		TcpClient Client;

		public BluetoothEndPoint RemoteEndPoint { get; private set; }

		public void Connect(BluetoothEndPoint ep)
		{
			var devices = BluetoothAddress.Devices();
			int i = (int)ep.Address.Value - 1;
			if (i < 0 || i >= devices.Count) throw new SocketException((int)SocketError.HostNotFound);
			Client = new TcpClient(devices[i].Item2, devices[i].Item3);
			RemoteEndPoint = ep;
		}

		public NetworkStream GetStream()
		{
			return Client.GetStream();
		}

		public void Dispose()
		{
			if (Client != null) Client.Close();
		}
	}
}
