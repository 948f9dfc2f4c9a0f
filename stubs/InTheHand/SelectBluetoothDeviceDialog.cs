// Stand-in for 32feet.NET (InTheHand.Windows.Forms): the device picker lists the devices of the
// setting.
using System.Windows.Forms;
using InTheHand.Net;
using InTheHand.Net.Sockets;

namespace InTheHand.Windows.Forms
{
	public class SelectBluetoothDeviceDialog
	{
		public BluetoothDeviceInfo SelectedDevice { get; private set; }

		public DialogResult ShowDialog()
		{
			using (Form form = new Form() { Text = "Bluetooth", Width = 300, Height = 240 })
			{
				ListBox list = new ListBox() { Dock = DockStyle.Fill };
				Button ok = new Button() { Text = "OK", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
				for (int i = 1; i <= BluetoothAddress.Devices().Count; i++)
					list.Items.Add(new BluetoothDeviceInfo(new BluetoothAddress(i)).DeviceName);
				form.Controls.Add(list);
				form.Controls.Add(ok);
				form.AcceptButton = ok;
				list.DoubleClick += (s, e) => form.DialogResult = DialogResult.OK;
				DialogResult res = form.ShowDialog();
				if (res != DialogResult.OK || list.SelectedIndex < 0) return DialogResult.Cancel;
				SelectedDevice = new BluetoothDeviceInfo(new BluetoothAddress(list.SelectedIndex + 1));
				return res;
			}
		}
	}
}
