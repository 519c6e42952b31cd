// Stand-in for the native SQLite C++ wrapper (CppSQLite3DB) that the original engine was linked
// with. It stays an unmanaged struct, as CppSQL holds a CppSQLite3DB*; the database work is handed
// on to Microsoft.Data.Sqlite, whose connection it keeps through a GCHandle.
namespace MELVANIA
{
    using System;
    using System.Runtime.InteropServices;
    using Microsoft.Data.Sqlite;

    internal struct CppSQLite3DB
    {
        private IntPtr connection;

        /// <summary>
        /// The open connection, or null when closed
        /// </summary>
        public SqliteConnection Connection
        {
            get { return connection == IntPtr.Zero ? null : (SqliteConnection) GCHandle.FromIntPtr(connection).Target; }
        }

        public void open(string file)
        {
            close();
            SqliteConnection sqlite = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Pooling = false }.ToString());
            sqlite.Open();
            connection = GCHandle.ToIntPtr(GCHandle.Alloc(sqlite));
        }

        public void close()
        {
            if (connection != IntPtr.Zero)
            {
                GCHandle handle = GCHandle.FromIntPtr(connection);
                ((SqliteConnection) handle.Target).Dispose();
                handle.Free();
                connection = IntPtr.Zero;
            }
        }
    }
}
