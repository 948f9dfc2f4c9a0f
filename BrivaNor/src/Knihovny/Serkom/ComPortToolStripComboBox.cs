/*
 * A ToolStrip combo box that lists the machine's serial ports as "name description" entries and
 * exposes the chosen port through PortName. The list is filled when the control is built and
 * refilled each time it drops down, when the drop-down is also widened to fit the longest entry.
 * After a selection, Text is set to the PortName value, then set again once on a timer tick.
 */
namespace BrivaNor.Knihovny.Serkom
{
    #region using

    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    #endregion

    #region class Serkom.ComPortToolStripComboBox

    /// <summary>
    /// COM port selector with ToolStrip look
    /// </summary>
    public class ComPortToolStripComboBox : ToolStripComboBox, IComPortSettings
    {
        public ComPortToolStripComboBox()
        {
            foreach (ZSerialPortInfo ComPortInfo in ZSerialPortInfo.GetInfo())
            {
                this.Items.Add(ComPortInfo.PortName + " " + ComPortInfo.Description);
            }
        }

        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        [Browsable(false)]
        public string PortName
        {
            get
            {
                // Off the UI thread, Text is read inside Parent.Invoke, which blocks until the
                // lambda has stored its result in text.
                if (!DesignMode && Parent.InvokeRequired)
                {
                    String text = null;
                    Parent.Invoke(new MethodInvoker(() => text = Misc.StripFrom(this.Text, ' ')));
                    return text;
                }
                else
                {
                    return Misc.StripFrom(this.Text, ' ');
                }
            }
            set { this.Text = value; }
        }

        protected override void OnDropDown(EventArgs e)
        {
            if (!DesignMode)
            {
                // Clearing first drops ports that have gone since the last opening and keeps
                // entries from being added twice.
                Items.Clear();


                foreach (ZSerialPortInfo ComPortInfo in ZSerialPortInfo.GetInfo())
                {
                    Items.Add(ComPortInfo.PortName + " " + ComPortInfo.Description);
                }


                // compute width of combo box
                int maxWidth = 0;
                int temp = 0;
                foreach (object obj in Items)
                {
                    temp = TextRenderer.MeasureText(obj.ToString(), Font).Width;
                    if (temp > maxWidth)
                    {
                        maxWidth = temp;
                    }
                }
                // With a longest entry 180 px wide and a 17 px scroll bar, the drop-down becomes
                // 197 px wide.
                this.DropDownWidth = maxWidth + SystemInformation.VerticalScrollBarWidth;
            }
            base.OnDropDown(e);
        }

        protected override void OnSelectedIndexChanged(EventArgs e)
        {
            this.Text = this.PortName;
            base.OnSelectedIndexChanged(e);
            // The timer stops on its first tick, so Text is set once more after this handler has
            // returned.
            var timer = new Timer() { Interval = 1 };
            timer.Tick += (o, args) =>
            {
                timer.Stop();
                this.Text = PortName;
            };
            timer.Start();
        }
    }

    #endregion
}
