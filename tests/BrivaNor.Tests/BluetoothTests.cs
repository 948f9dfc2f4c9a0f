using System;
using System.Linq;
using System.Windows.Forms;
using BrivaNor.Knihovny;
using BrivaNor.Knihovny.Serkom;
using BrivaNor.Prvky.Grid;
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
		public void HlavniOknoCteAnastavujePresBluetooth()
		{
			using (var t = new TerminalStandIn("--serial 777 --pass 123456:1"))
			{
				Environment.SetEnvironmentVariable("PTACI_BT_DEVICES", "Jiny=127.0.0.1:1;Ptaci=127.0.0.1:" + t.Tcp);
				try
				{
					Ui.Run(() =>
					{
						MainFrame mf = new MainFrame();
						mf.Show();
						// With the port name empty, only the Bluetooth path is left, and it has no
						// device yet.
						mf.ComPortCombo.PortName = "";
						Assert.Equal("Není vybráno žádné zařízení Bluetooth",
							Assert.Throws<ZException>(() => Device.GetDevice(mf.ComPortCombo, mf.BtTsBt, 9600, 240)).Message);

						// The device as the Bluetooth button's dialog picks it; the log and the
						// configuration are read in BackgroundWorkerForm.DoWork, as the buttons run them.
						mf.BtTsBt.DeviceInfo = new BluetoothDeviceInfo(new BluetoothAddress(2));
						Ui.Click(mf, "BCist");
						ZDataGridView grid = Ui.Field<ZDataGridView>(mf, "Grid");
						Assert.Equal(new[] { "123456" }, grid.Rows.Cast<DataGridViewRow>().Select(r => r.Cells[2].Value.ToString()));

						string seriove = null;
						// The watch is set before the click because the assert right after the
						// click already needs seriove, so the click returns only once the form has
						// been handled and closed.
						Ui.WhenShown<UploadForm150>(f => { seriove = Ui.Field<TextBox>(f, "Seriove").Text; f.Close(); });
						Ui.Click(mf, "BNastaveni");
						Assert.Equal("A001", seriove);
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
