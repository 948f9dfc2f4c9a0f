/*
 * A button that lets the user pick a Bluetooth device and reports the pick. Whether any Bluetooth
 * radio exists is checked once, at construction; without one, the button is disabled at run time
 * and, on a ZForm, given a tooltip. A click opens the device selection dialog, and only an OK
 * result stores the device, shows its name and raises DeviceChoosen.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using InTheHand.Net.Sockets;
using InTheHand.Net.Bluetooth;
using InTheHand.Windows.Forms;


namespace BrivaNor.Knihovny.Serkom
{
    public class BtButton : Button, IBtSettings
    {
        private EventHandler deviceChoosen;
        private BluetoothDeviceInfo deviceInfo;

        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public BluetoothDeviceInfo DeviceInfo
        {
            get { return deviceInfo; }
            set { deviceInfo = value; }
        }

        [Category("Ralvato")]
        public event EventHandler DeviceChoosen
        {
            add { deviceChoosen += value; }
            remove { deviceChoosen -= value; }
        }

        private bool radio = false;

        public BtButton()
        {
            // Checked only here, so a radio that appears later is not seen; IBtSettings.Enabled
            // reports this value.
            radio = BluetoothRadio.AllRadios.Length > 0;
        }

        protected override void OnCreateControl()
        {
            base.OnCreateControl();

            // The DesignMode check keeps the designer from disabling the button.
            if (!DesignMode && !radio)
            {
                Enabled = false;
                Formulare.ZForm f = FindForm() as Formulare.ZForm;
                if (f != null) 
                    f.toolTip1.SetToolTip(this, "Bluetooth není na tomto stroji dostupný");
            }
        }

        protected override void OnClick(EventArgs e)
        {
	        base.OnClick(e);
            SelectBluetoothDeviceDialog dialog = new SelectBluetoothDeviceDialog();
            DialogResult res = dialog.ShowDialog();
            if (res != DialogResult.OK)
                return;

            DeviceInfo = dialog.SelectedDevice;
            Text = DeviceInfo.DeviceName;
            // Raised only after DeviceInfo and Text are set, so handlers see the new device.
            if (deviceChoosen != null) deviceChoosen(this, EventArgs.Empty);
        }

        // The button's own state (a radio), not Enabled: that follows the parents, which a modal
        // dialog disables under Mono while DoWork reads it.
        bool IBtSettings.Enabled { get { return radio; } }
        bool IBtSettings.Visible { get { return Visible; } }
    }
}
