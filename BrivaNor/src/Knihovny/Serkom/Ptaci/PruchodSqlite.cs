/*
 * Maps a raw 8-byte log record and its device serial to the "Pruchod" table; the constructor
 * copies 8 bytes from ofs and leaves Stamp unset.
 */
using System;
using BrivaNor.Data.SQLite;

namespace BrivaNor.Knihovny.Serkom.Ptaci
{
	[Table("Pruchod")]
	public class PruchodSqlite
	{
		public string Seriove { get; set; }
		public byte[] Data { get; set; }
		public DateTime Stamp { get; set; }

		public PruchodSqlite()
		{
		}

		public PruchodSqlite(string seriove, byte[] b, int ofs)
		{
			Seriove = seriove;
			Data = new byte[8];
			Array.Copy(b, ofs, Data, 0, 8);
		}
	}
}
