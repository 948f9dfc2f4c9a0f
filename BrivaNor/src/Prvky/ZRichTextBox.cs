using System.Drawing;
using System.Windows.Forms;

namespace BrivaNor.Prvky
{
	public class ZRichTextBox : RichTextBox
	{
		/// <summary>
		/// Appends the formatted text in the colour; returns how many characters it wrote.
		/// </summary>
		public int Write(Color color, string fmt, params object[] args)
		{
			string text = string.Format(fmt, args);
			SelectionStart = TextLength;
			SelectionLength = 0;
			SelectionColor = color;
			AppendText(text);
			SelectionColor = ForeColor;
			return text.Length;
		}

		/// <summary>
		/// Write that ends the line.
		/// </summary>
		public int Print(Color color, string fmt, params object[] args)
		{
			return Write(color, "{0}\r\n", string.Format(fmt, args));
		}

		/// <summary>
		/// When more than maxLines lines are held, removes the oldest lines, removeLines at a time;
		/// returns the number of lines held.
		/// </summary>
		public int LimitLines(int maxLines, int removeLines)
		{
			string text = Text;
			int lines = text.Split('\n').Length;
			if (lines <= maxLines) return lines;

			int remove = (lines - maxLines + removeLines - 1) / removeLines * removeLines;
			int end = 0;
			for (int i = 0; i < remove && end >= 0; i++) end = text.IndexOf('\n', end) + 1;
			bool readOnly = ReadOnly;
			ReadOnly = false;
			Select(0, end > 0 ? end : text.Length);
			SelectedText = "";
			ReadOnly = readOnly;
			return lines - remove;
		}

		public void ScrollToBottom()
		{
			SelectionStart = TextLength;
			SelectionLength = 0;
			ScrollToCaret();
		}
	}
}
