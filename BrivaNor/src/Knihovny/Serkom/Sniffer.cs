using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace BrivaNor.Knihovny.Serkom
{
	/// <summary>
	/// Switch that sends the device traffic to the Terminal window while it is on.
	/// </summary>
	public static class Sniffer
	{
		static volatile bool On;

		/// <summary>
		/// Turns the sniffer on and opens a Terminal when none is open. A Terminal restoring its
		/// Sniffer box in OnLoad is already among the open forms, so it opens no other.
		/// </summary>
		public static void Start()
		{
			On = true;
			if (!Application.OpenForms.OfType<Terminal>().Any()) Terminal.Start();
		}

		public static void Stop()
		{
			On = false;
		}

		public static void SafeWrite(Color color, string fmt, params object[] args)
		{
			if (On) Terminal.SafeWrite(color, fmt, args);
		}

		public static void SafeWriteHex(Color color, byte[] buf, int offset, int count)
		{
			if (On) Terminal.SafeWriteHex(color, buf, offset, count);
		}
	}
}
