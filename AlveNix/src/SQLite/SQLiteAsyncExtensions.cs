using System.Collections;
using System.Threading.Tasks;

namespace SQLite
{
	public static class SQLiteAsyncExtensions
	{
		/// <summary>
		/// Inserts each row, replacing a stored row with the same primary key, in one transaction.
		/// </summary>
		public static Task InsertOrReplaceAllWithChildrenAsync (this SQLiteAsyncConnection connection, IEnumerable rows)
		{
			return connection.RunInTransactionAsync (c => {
				foreach (var row in rows) {
					c.InsertOrReplace (row);
				}
			});
		}
	}
}
