/*
 * Holds the settings for one connection: either a serial port name or a Bluetooth device, plus
 * Enabled and Visible flags, through the IComPortSettings and IBtSettings members. The constructor
 * used decides the mix. The port-name one leaves both flags false and DeviceInfo null. The
 * endpoint one sets an empty port name, both flags true and a device built from the endpoint's
 * address.
 */
namespace BrivaNor.Knihovny.Serkom
{
    using InTheHand.Net;
    using InTheHand.Net.Sockets;

    public class ConnectionSettings : IComPortSettings, IBtSettings
    {
        string portName;
        bool enabled;
        bool visible;
        BluetoothDeviceInfo device;

        #region IComPortSettings Members

        public string PortName
        {
            get { return portName; }
            set { portName = value; }
        }

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public bool Visible
        {
            get { return visible; }
            set { visible = value; }
        }

        #endregion

        #region IBtSettings Members

        public BluetoothDeviceInfo DeviceInfo
        {
            get { return device; }
            set { device = value; }
        }

        #endregion

        public ConnectionSettings(string comPort)
        {
            PortName = comPort;
            Visible = false;
            Enabled = false;
        }

        /// <summary>
        /// A Bluetooth connection has no port name and the Bluetooth side visible and enabled.
        /// </summary>
        public ConnectionSettings(BluetoothEndPoint ep)
        {
            PortName = "";
            Visible = true;
            Enabled = true;
            // Only the endpoint's address is carried into DeviceInfo.
            DeviceInfo = new BluetoothDeviceInfo(ep.Address);
        }
    }
}
