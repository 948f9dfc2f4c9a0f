/*
 * Lists serial ports in a combo box as "port description" entries and exposes the selected port's
 * name, the text before the first space, through PortName. The list is filled when the control is
 * created. When DetectDeviceChanges is turned on outside the designer, a UsbDetector's insert and
 * remove events update the list on the UI thread: entries whose port is gone are dropped, and new
 * ports are added. The detector is disposed when the setting changes and when the control is
 * disposed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

namespace BrivaNor.Knihovny.Serkom
{
    public class ComPortComboBox : ComboBox, IComPortSettings
    {
        public ComPortComboBox() : base() { }
        protected override void OnCreateControl()
        {
            base.OnCreateControl();
            Items.Clear();
            foreach (ZSerialPortInfo info in ZSerialPortInfo.GetInfo())
            {
                Items.Add(info.PortName + " " + info.Description);
            }
        }
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public String PortName
        {
            get
            {
                // PortName may be read from another thread, so Text is then read through the
                // parent's Invoke. An item "COM3 USB Serial" yields "COM3".
                if (!DesignMode && Parent.InvokeRequired) { String text = null; Parent.Invoke((MethodInvoker)(() => { text = Text.StripFrom(' '); })); return text; }
                return Text.StripFrom(' ');
            }
            set { Text = value; }
        }
        protected override void OnDropDown(EventArgs e)
        {
            if (!DesignMode)
            {
                int width = 0;
                int temp = 0;
                foreach (var obj in Items)
                {
                    temp = TextRenderer.MeasureText(obj.ToString(), this.Font).Width;
                    if (temp > width)
                    {
                        width = temp;
                    }
                }
                // The drop-down is made as wide as the widest item text plus a scroll bar, so no
                // entry is cut off.
                this.DropDownWidth = width + SystemInformation.VerticalScrollBarWidth;
            }
            base.OnDropDown(e);
        }
        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            // Only the port name is kept as the text. The one-millisecond timer repeats this once,
            // after pending messages are handled, and then stops, so the text finally shown is the
            // port name rather than the full item.
            this.Text = PortName;
            base.OnSelectedIndexChanged(e);
            var timer = new Timer { Interval = 1 };
            timer.Tick += (s, a) => { timer.Stop(); Text = PortName; };
            timer.Start();
        }
        private UsbDetector Detector;
        private Boolean _detectDeviceChanges = false;
        public Boolean DetectDeviceChanges
        {
            get { return _detectDeviceChanges; }
            set
            {
                // An unchanged value returns early, so no new detector is created.
                if (_detectDeviceChanges == value) return;
                _detectDeviceChanges = value;
                if (DesignMode) return;
                if (Detector != null)
                {
                    Detector.Dispose();
                }
                if (_detectDeviceChanges)
                {
                    Detector = new UsbDetector();
                    Detector.DeviceInserted += new UsbDetector.DeviceChangedDelegate(Detector_DeviceInserted);
                    Detector.DeviceRemoved += new UsbDetector.DeviceChangedDelegate(Detector_DeviceRemoved);
                }
            }
        }
        protected override void Dispose(bool disposing)
        {
            // The detector's thread must not reach a combo box whose window is gone.
            if (disposing && Detector != null) Detector.Dispose();
            base.Dispose(disposing);
        }
        void Detector_DeviceRemoved()
        {
            // Each item's port name is compared case-insensitively with the current ports. The
            // loop walks backwards, so RemoveAt does not shift entries not yet visited. The text
            // is cleared when no item is left.
            Invoke((MethodInvoker)(() =>
            {
                var infos = ZSerialPortInfo.GetInfo();
                for (int i = Items.Count - 1; i >= 0; i--)
                {
                    var item = Items[i].ToString().StripFrom(' ').ToUpper();
                    bool exist = false;
                    foreach (var info in infos)
                    {
                        if (info.PortName.ToUpper() == item) exist = true;
                    }
                    if (!exist) Items.RemoveAt(i);
                }
                if (Items.Count == 0) Text = "";
            }));
        }
        void Detector_DeviceInserted()
        {
            Invoke((MethodInvoker)(() =>
            {
                var infos = ZSerialPortInfo.GetInfo();
                // Ports already listed are matched by name, ignoring case, so an inserted device
                // adds only the missing ports.
                foreach (var info in infos)
                {
                    string text = info.PortName.ToUpper();
                    bool exist = false;
                    for (int i = 0; i < Items.Count; i++)
                    {
                        var item = Items[i].ToString().StripFrom(' ').ToUpper();
                        if (text == item) exist = true;
                    }
                    if (!exist) Items.Add(info.PortName + " " + info.Description);
                    // If the text is empty, it becomes the port name of the first item, so a port
                    // is selected after the first insertion.
                    if (String.IsNullOrEmpty(Text) && Items.Count > 0) Text = Items[0].ToString().StripFrom(' ');
                }
            }));
        }
    }
}
