// sqlite-net matches its attributes by exact type, so the files use its own ones.
global using TableAttribute = SQLite.TableAttribute;
global using PrimaryKeyAttribute = SQLite.PrimaryKeyAttribute;
global using AutoIncrementAttribute = SQLite.AutoIncrementAttribute;
global using IgnoreAttribute = SQLite.IgnoreAttribute;

using System.Collections.Generic;

namespace BrivaNor.Data.SQLite
{
	/// <summary>
	/// sqlite-net connection under the name the library uses.
	/// </summary>
	public class SQLiteConnection : global::SQLite.SQLiteConnection
	{
		public SQLiteConnection(string databasePath, bool storeDateTimeAsTicks = true)
			: base(databasePath, storeDateTimeAsTicks)
		{
		}

		public List<T> ExecuteRows<T>(string query, params object[] args) where T : new()
		{
			return Query<T>(query, args);
		}
	}
}
