using System.IO.Ports;

namespace BrivaNor.Knihovny.Serkom
{
	partial class Device
	{
	}
}
