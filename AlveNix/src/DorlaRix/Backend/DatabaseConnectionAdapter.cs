/*
 * Wraps an SQLite async connection so it can be passed around as IDatabaseConnection and read back
 * through NativeHandle.
 */
using DorlaRixBackend.Portable;
using SQLite;

namespace DorlaRix.Backend
{
	public class DatabaseConnectionAdapter : IDatabaseConnection
	{
		private SQLiteAsyncConnection connection;

		public DatabaseConnectionAdapter (SQLiteAsyncConnection connection)
		{
			this.connection = connection;
		}

		public object NativeHandle { get { return connection; } }
	}
}
