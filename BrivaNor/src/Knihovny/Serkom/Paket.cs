using System;

namespace BrivaNor.Knihovny.Serkom
{
	/// <summary>
	/// Jeden rámec protokolu: funkce, adresa, délka a data.
	/// </summary>
	public class Paket
	{
		public byte Fce;
		public byte Addr;
		public byte Len;
		/// <summary>
		/// 255 bytes matches the largest one-byte Len. A 256th Add throws IndexOutOfRangeException.
		/// </summary>
		public byte[] Data = new byte[255];
		Device Dev;

		public Paket(Device dev)
		{
			Dev = dev;
			// The address is copied when the packet is created, so changing Dev.Addr later does
			// not affect it.
			Addr = dev.Addr;
		}

		public Paket(Device dev, int fce)
			: this(dev)
		{
			Fce = (byte)fce;
		}

		public void Add(int b)
		{
			Data[Len++] = (byte)b;
		}

		public void Add2(int w)
		{
			// The value is stored little-endian: 0x1234 adds 0x34, then 0x12.
			Add(w);
			Add(w >> 8);
		}

		public void Add3(int w)
		{
			Add2(w);
			Add(w >> 16);
		}

		public void Add4(decimal d)
		{
			// Casting decimal to uint drops the fraction; a negative value or one above
			// uint.MaxValue throws OverflowException.
			uint w = (uint)d;
			Add2((int)(w & 0xFFFF));
			Add2((int)(w >> 16));
		}

		public void Add2BE(int w)
		{
			Add(w >> 8);
			Add(w);
		}

		public void AddN(byte[] buf, int offset, int count)
		{
			Array.Copy(buf, offset, Data, Len, count);
			Len += (byte)count;
		}

		public int Get(int i)
		{
			return Data[i];
		}

		public int Get2(int i)
		{
			return Data[i] | Data[i + 1] << 8;
		}

		public int Get3(int i)
		{
			return Get2(i) | Data[i + 2] << 16;
		}

		public decimal Get4(int i)
		{
			// The result is returned as unsigned through decimal, so values above int.MaxValue
			// stay positive.
			return (uint)(Get3(i) | Data[i + 3] << 24);
		}

		public int Get2BE(int i)
		{
			return Data[i] << 8 | Data[i + 1];
		}

		public void ProtPlus()
		{
			Dev.ProtPlus(this);
		}
	}
}
