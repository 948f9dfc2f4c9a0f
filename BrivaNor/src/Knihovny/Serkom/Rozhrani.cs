using System;
using InTheHand.Net.Sockets;

namespace BrivaNor.Knihovny.Serkom
{
	/// <summary>
	/// Volba sériového portu.
	/// </summary>
	public interface IComPortSettings
	{
		string PortName { get; }
		bool Enabled { get; }
		bool Visible { get; }
	}

	/// <summary>
	/// Volba zařízení Bluetooth.
	/// </summary>
	public interface IBtSettings
	{
		bool Enabled { get; }
		bool Visible { get; }
		BluetoothDeviceInfo DeviceInfo { get; }
	}

	/// <summary>
	/// Aplikace zařízení, byte 5 odpovědi na verzi.
	/// </summary>
	public enum ESerkomApp
	{
		None = 0,
		Ptaci = 1,
		Ptaci2 = 2
	}

	/// <summary>
	/// Čísla požadavků, na která odpovídá emulátor.
	/// </summary>
	public enum EHerniSluzby
	{
		EmulatorTest = 0x30
	}

	public class SerkomException : TimeoutException
	{
		public int Error;

		public SerkomException(int error, string message)
			: base(message)
		{
			Error = error;
		}
	}
}
