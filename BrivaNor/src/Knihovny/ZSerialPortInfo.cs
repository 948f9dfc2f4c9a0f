/*
 * Lists the machine's serial ports in natural order, each with a readable description taken from
 * WMI. GetInfo sorts the names with this class's own Compare. It then matches every working PnP
 * device whose caption contains " (NAME)" to that port and keeps the caption without that suffix.
 * If the WMI query fails, the descriptions stay empty.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Management;
using System.IO.Ports;

namespace BrivaNor.Knihovny
{
	/// <summary>
	/// Informace o sériovém portu
	/// </summary>
	[DebuggerDisplay("{PortName} {Description}")]
	public class ZSerialPortInfo : IComparer<string>
	{
		private string _portName;
		private string _description;

		public string PortName { get { return _portName; } set { _portName = value; } }
		public string Description { get { return _description; } set { _description = value; } }

		public static ZSerialPortInfo[] GetInfo()
		{
			var ret = new List<ZSerialPortInfo>();

			// Seznam všech portů
			var ports = new List<string>();
			ports.AddRange(SerialPort.GetPortNames());
			ports.Sort(new ZSerialPortInfo());

			foreach(var p in ports)
				ret.Add(new ZSerialPortInfo()
				{
					PortName = p,
					Description = "",
				});

			// Popis portů z WMI
			try
			{
				using (var searcher = new ManagementObjectSearcher(@"SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0"))
				{
					foreach (ManagementObject q in searcher.Get())
					{
						var name = (string)q["Caption"];
						if(name == null)
							continue;

						foreach(var p in ret)
						{
							var t = " (" + p.PortName + ")";
							if(name.Contains(t))
							{
								// The caption "USB Serial Port (COM3)" gives "USB Serial Port";
								// the closing parenthesis in the pattern keeps COM1 from matching
								// COM10.
								p.Description = name.Replace(t, "");
							}
						}
					}
				}
			}
			catch
			{
			}

			return ret.ToArray();
		}

		public int Compare(string a, string b)
		{
			int ia = ZString.IndexOfAny(a, "0123456789");
			string sa = ZString.SafeSubstring(a, 0, ia);
			int ib = ZString.IndexOfAny(b, "0123456789");
			string sb = ZString.SafeSubstring(b, 0, ib);
			// Names compare first by the text before the first digit, then by the numeric value of
			// the digit run that follows it, so "COM10" against "COM9" gives 10 - 9 = 1 and COM9
			// sorts first.
			int i = string.Compare(sa, sb);
			if(i != 0)
				return i;

			sa = "";
			for(int j = ia; j < a.Length; ++j)
			{
				if(a[j] < '0' || a[j] > '9')
					break;
				sa += a[j];
			}
			sb = "";
			for(int j = ib; j < b.Length; ++j)
			{
				if(b[j] < '0' || b[j] > '9')
					break;
				sb += b[j];
			}
			int na = int.Parse(sa);
			int nb = int.Parse(sb);
			return na - nb;
		}
	}
}
