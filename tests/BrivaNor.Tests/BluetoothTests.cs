using System;
using System.Windows.Forms;
using BrivaNor.Knihovny;
using BrivaNor.Knihovny.Serkom;
using BrivaNor.Knihovny.Serkom.Ptaci;
using InTheHand.Net;
using InTheHand.Net.Bluetooth;
using InTheHand.Net.Sockets;
using Ralvato.Ptaci;
using Xunit;

namespace BrivaNor.Tests
{
	public class BluetoothTests
	{
		[Fact]
		public void BezPortuSeCteVerzePresBluetooth()
		{
			using (var t = new TerminalStandIn("--serial 777"))
			{
				Environment.SetEnvironmentVariable("PTACI_BT_DEVICES", "Jiny=127.0.0.1:1;Ptaci=127.0.0.1:" + t.Tcp);
				try
				{
					Ui.Run(() =>
					{
						MainFrame mf = new MainFrame();
						mf.Show();
						mf.ComPortCombo.PortName = "";
						Assert.Equal("Není vybráno žádné zařízení Bluetooth",
							Assert.Throws<ZException>(() => Device.GetDevice(mf.ComPortCombo, mf.BtTsBt, 9600, 240)).Message);

						mf.BtTsBt.DeviceInfo = new BluetoothDeviceInfo(new BluetoothAddress(2));
						using (Device dev = Device.GetDevice(mf.ComPortCombo, mf.BtTsBt, 9600, 240))
						{
							Assert.Equal(777, dev.SerCis);
							Assert.IsType<PtaciProt>(dev.Prot);
						}
					});

					ConnectionSettings cs = new ConnectionSettings(new BluetoothEndPoint(new BluetoothAddress(2), BluetoothService.SerialPort));
					using (Device dev = Device.GetDevice(cs, cs, 9600, 240))
						Assert.Equal(777, dev.SerCis);
				}
				finally
				{
					Environment.SetEnvironmentVariable("PTACI_BT_DEVICES", null);
				}
			}
		}
	}
}
