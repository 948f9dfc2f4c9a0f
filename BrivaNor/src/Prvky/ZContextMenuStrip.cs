using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace BrivaNor.Prvky
{
	/// <summary>
	/// Menu whose chosen item runs on the stack of the one who showed it (ShowModal), so that an
	/// exception of the handler reaches the caller.
	/// </summary>
	public class ZContextMenuStrip : ContextMenuStrip
	{
		Action Chosen;

		public ToolStripMenuItem AddItem(string text, Image image, EventHandler onClick, object tag)
		{
			ToolStripMenuItem item = new ToolStripMenuItem(text, image) { Tag = tag };
			item.Click += (s, e) => Choose(() => onClick(item, e));
			Items.Add(item);
			return item;
		}

		public ToolStripMenuItem AddItem(string text, Image image, Action<object> onClick, object tag)
		{
			return AddItem(text, image, (s, e) => onClick(((ToolStripItem)s).Tag), tag);
		}

		void Choose(Action action)
		{
			Chosen = action;
			Close();
		}

		/// <summary>
		/// Shows the menu at the mouse pointer, waits until it closes and then runs the chosen
		/// item's handler.
		/// </summary>
		public void ShowModal()
		{
			Chosen = null;
			Show(Cursor.Position);
			while (Visible)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
			Application.DoEvents();
			if (Chosen != null) Chosen();
		}
	}
}
