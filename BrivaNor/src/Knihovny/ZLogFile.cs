/*
 * Appends timestamped log lines to a text file and, when a TextBox is set, echoes them into it.
 * Print and NewLine write to both targets, while Begin writes its separator line only to the file.
 * File writes go through SafeAppendText, which retries with growing pauses. TextBox writes go
 * through SafeAppendTextBox, which moves the call to the UI thread when needed and ignores any
 * failure.
 */
using System;
using System.Windows.Forms;
using System.Threading;
using System.IO;
using System.Runtime.InteropServices;

namespace BrivaNor.Knihovny
{
	public class ZLogFile : ITextOutput
	{
		public string FileName;
		public TextBox TextBox;

		public ZLogFile()
		{
			// The default log sits next to the program and has the program's name with a .txt
			// extension.
			this.FileName = Path.ChangeExtension(Misc.GetArgv0(), ".txt");
		}

		public ZLogFile(string fileName)
		{
			this.FileName = fileName;
		}

		// Vypíše zprávu do souboru a do TextBoxu
		public void Print(string format, params object[] args)
		{
			// Each line starts with the local time as day.month.year hour:minute:second plus three
			// spaces, and ends with CRLF.
			string text = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss   ") + string.Format(format, args) + "\r\n";
			this.SafeAppendText(this.FileName, text);
			this.SafeAppendTextBox(text);
		}

		// Vypíše čáru jen do souboru
		public void Begin()
		{
			this.SafeAppendText(this.FileName, "\r\n-------------------------------------\r\n");
		}

		// Vypíše prázdný řádek do souboru a do TextBoxu
		public void NewLine()
		{
			this.SafeAppendText(this.FileName, "\r\n");
			this.SafeAppendTextBox("\r\n");
		}

		private void SafeAppendText(string fileName, string text)
		{
			// There are four attempts in all. An IOException whose HRESULT has 32 in its low word
			// waits 100, 200 and then 400 ms before the next try; the fourth failure, or any other
			// IOException, is rethrown.
			int count = 4;
			for (int i = 0; i < count; ++i)
			{
				try
				{
					File.AppendAllText(this.FileName, text);
				}
				catch (IOException x)
				{
					if (i + 1 == count)
						throw;

					int hr = Marshal.GetHRForException(x);
					if ((hr & 0xFFFF) == 32)
					{
						Thread.Sleep(100 * (1 << i));
						continue;
					}
					throw;
				}
				break;
			}
		}

		private void SafeAppendTextBox(string text)
		{
			if (this.TextBox == null)
				return;

			if (this.TextBox.IsDisposed)
				return;

			try
			{
				if (this.TextBox.InvokeRequired)
				{
					// Invoke goes through the parent control; a missing parent, like any other
					// error here, ends in the empty catch.
					this.TextBox.Parent.Invoke(new MethodInvoker(
						delegate() { this.TextBox.AppendText(text); }));
				}
				else
				{
					this.TextBox.AppendText(text);
				}
			}
			catch
			{
			}
		}
	}
}
