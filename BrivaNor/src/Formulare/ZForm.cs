using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using BrivaNor.Knihovny;

namespace BrivaNor.Formulare
{
	/// <summary>
	/// Základní formulář knihovny.
	/// </summary>
	public class ZForm : Form
	{
		public ToolTip toolTip1;
		IContainer zcomponents = new Container();

		/// <summary>
		/// When true, the bounds and the window state are restored from ZReg under Name on load
		/// and saved on close.
		/// </summary>
		[DefaultValue(false)]
		public bool AutoSaveBounds { get; set; }

		public ZForm()
		{
			toolTip1 = new ToolTip(zcomponents);
		}

		protected override void OnLoad(EventArgs e)
		{
			if (AutoSaveBounds)
			{
				Rectangle r = ZReg.Nacti(Name, "Bounds", Rectangle.Empty);
				if (r.Width > 0 && r.Height > 0)
				{
					StartPosition = FormStartPosition.Manual;
					Bounds = r;
				}
				FormWindowState state = ZReg.Nacti(Name, "WindowState", FormWindowState.Normal);
				if (state != FormWindowState.Minimized) WindowState = state;
			}
			base.OnLoad(e);
		}

		protected override void OnFormClosed(FormClosedEventArgs e)
		{
			if (AutoSaveBounds)
			{
				ZReg.Uloz(Name, "Bounds", WindowState == FormWindowState.Normal ? Bounds : RestoreBounds);
				ZReg.Uloz(Name, "WindowState", WindowState);
			}
			base.OnFormClosed(e);
		}

		/// <summary>
		/// ShowDialog, also from a thread that is not the UI thread: then it runs on the UI thread
		/// of the first open form.
		/// </summary>
		public DialogResult SafeShowDialog()
		{
			Form owner = Application.OpenForms.Count > 0 ? Application.OpenForms[0] : null;
			if (owner != null && owner.InvokeRequired)
				return (DialogResult)owner.Invoke((Func<DialogResult>)(() => ShowDialog()));
			return ShowDialog();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing) zcomponents.Dispose();
			base.Dispose(disposing);
		}
	}
}
