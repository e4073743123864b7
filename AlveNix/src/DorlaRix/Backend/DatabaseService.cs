/*
 * Shares one static SQLite async connection to a database file in the personal folder. The tables
 * are created lazily, under a lock, the first time Connection is read. If creating the tables
 * throws, the file is deleted, the connection pool is reset and creation runs again. If that
 * second attempt also fails, the exception propagates and dbCreated stays false, so the next
 * access tries again.
 */
using System;
using System.IO;

using DorlaRixBackend.Portable;
using SQLite;

namespace DorlaRix.Backend
{
	internal sealed class DatabaseService : IDatabase
	{
		private static readonly string dbPath = Path.Combine (
			Environment.GetFolderPath (Environment.SpecialFolder.Personal), "csdbv2");
		private static readonly SQLiteAsyncConnection connection = new SQLiteAsyncConnection(dbPath, true);
		private static object lockObject = new object ();
		private static bool dbCreated = false;

		public DatabaseService ()
		{
		}

		private static void CreateDB ()
		{
			connection.CreateTableAsync<Alert> ().Wait ();
			connection.CreateTableAsync<SettingsService.SettingsTable> ().Wait ();
		}

		private static void SetupDB ()
		{
			try {
				CreateDB ();
			} catch {
				// in event of problems, kill the database and rebuild
				File.Delete (dbPath);
				SQLiteConnectionPool.Shared.Reset ();
				CreateDB ();
			}

			dbCreated = true;
		}

		public IDatabaseConnection Connection {
			get {
				lock (lockObject) {
					if (!dbCreated) {
						SetupDB ();
					}
				}

				// Each read creates a new adapter, but every adapter wraps the same static
				// connection.
				return new DatabaseConnectionAdapter (connection);
			}
		}
	}
}
