namespace SQLite
{
	/// <summary>
	/// The shared pool of the async connections; sqlite-net keeps its own pool internal and resets
	/// it through SQLiteAsyncConnection.
	/// </summary>
	public class SQLiteConnectionPool
	{
		public static readonly SQLiteConnectionPool Shared = new SQLiteConnectionPool ();

		/// <summary>
		/// Closes every pooled connection; the next use opens the file again.
		/// </summary>
		public void Reset ()
		{
			SQLiteAsyncConnection.ResetPool ();
		}

		public void ApplicationSuspended ()
		{
			Reset ();
		}
	}
}
