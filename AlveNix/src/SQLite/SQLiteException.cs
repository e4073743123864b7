/*
 * Exception that keeps the SQLite result code beside its message; instances are created through
 * the static New method.
 */
using System;

namespace SQLite
{
    public class SQLiteException : Exception
    {
        public SQLite3.Result Result { get; private set; }

        protected SQLiteException(SQLite3.Result r,string message) : base(message)
        {
            Result = r;
        }

        public static SQLiteException New(SQLite3.Result r, String message)
        {
            return new SQLiteException(r, message);
        }
    }
}
