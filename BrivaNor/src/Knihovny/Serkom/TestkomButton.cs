/*
 * A button whose click runs inside the nearest Testkom ancestor: Zacatek gets the button text
 * without ampersands, then the click handlers run, any exception is printed in red, and Konec
 * always follows.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace BrivaNor.Knihovny.Serkom
{
    public class TestkomButton : Button
    {
        protected override void OnClick(EventArgs e)
        {
            Control ctl = this;
            while (!(ctl.Parent is Testkom)) ctl = ctl.Parent;

            Testkom tk = ctl.Parent as Testkom;

            try
            {
                tk.Zacatek("{0}", Text.Replace("&", ""));

                base.OnClick(e);
            }
            catch (Exception ex)
            {
                tk.Print(Color.Red, "{0} ({1})", ex.Message, ex.GetType().Name);
            }
            finally
            {
                tk.Konec();
            }
        }
    }

}
