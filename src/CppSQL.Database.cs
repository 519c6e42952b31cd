/*
 * Wraps one static SQLite connection used for statements, queries and the result-table inserts of
 * the simulation. Connect opens a file and Disconnect releases it; every other member goes through
 * Connection, which is null while no file is open, so calls made then do nothing and give zero or
 * empty results. Statements share one optional transaction: BeginTransaction opens it, Command
 * attaches it to each command, and Commit or Disconnect ends it. InsertRow creates a result table
 * the first time it meets the name on the current connection, and the Write methods turn
 * comma-separated text or typed arguments into rows of those tables.
 */
namespace MELVANIA
{
    using System;
    using System.Collections.Generic;
    using Microsoft.Data.Sqlite;

    /// <summary>
    /// The database work of CppSQL: statements, transactions and the result-table writers. Every
    /// member returns quietly while no database is open.
    /// </summary>
    internal partial class CppSQL
    {
        /// <summary>
        /// Names of tables InsertRow has already issued CREATE TABLE IF NOT EXISTS for on this
        /// connection; Disconnect clears it and DropTable removes an entry, so that table is
        /// created again on the next insert.
        /// </summary>
        private static readonly HashSet<string> createdTables = new HashSet<string>();
        /// <summary>
        /// Set from BeginTransaction until Commit or Disconnect, and handed to every command built
        /// meanwhile; blInsideTransaction mirrors whether it is open.
        /// </summary>
        private static SqliteTransaction transaction;

        private static unsafe SqliteConnection Connection
        {
            // Null unless dbOpen is set and db points somewhere; each public method tests this
            // before touching the database.
            get { return (dbOpen && db != null) ? db->Connection : null; }
        }

        /// <summary>
        /// Closes any open database and opens the file, creating it when absent
        /// </summary>
        public static unsafe void Connect(string file)
        {
            // Close and Disconnect run first, so no transaction, table cache or handle of a
            // previous file carries over to the new one.
            Close();
            Disconnect();
            db->open(file);
            DataSource = file;
            // Reached only when open returns; if it throws, dbOpen stays false from Disconnect and
            // later calls remain no-ops.
            dbOpen = true;
        }

        /// <summary>
        /// Releases the connection
        /// </summary>
        public static unsafe void Disconnect()
        {
            if (transaction != null)
            {
                // Disposing a Microsoft.Data.Sqlite transaction that was not committed rolls back
                // its statements, so inserts made since BeginTransaction are lost here.
                transaction.Dispose();
                transaction = null;
            }
            blInsideTransaction = false;
            // A newly opened file may lack the tables the cache lists, so the cache is emptied
            // with every connection.
            createdTables.Clear();
            dbOpen = false;
            if (db != null)
            {
                db->close();
            }
        }

        private static SqliteCommand Command(string szSQL, object[] values)
        {
            SqliteCommand command = new SqliteCommand(CheckForSemiColon(szSQL), Connection, transaction);
            for (int i = 0; i < values.Length; i++)
            {
                // Parameters are named $p0, $p1 and so on by position, matching the placeholders
                // InsertRow and Exists write; a null value is bound as DBNull.Value, which SQLite
                // stores as NULL.
                command.Parameters.AddWithValue("$p" + i, values[i] ?? DBNull.Value);
            }
            return command;
        }

        /// <summary>
        /// Runs one statement and returns the rows it changed
        /// </summary>
        public static int execDML(string szSQL)
        {
            if (Connection == null)
            {
                return 0;
            }
            using (SqliteCommand command = Command(szSQL, new object[0]))
            {
                // The count of changed rows is what ExecuteNonQuery reports for the statement.
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// The rows of a query, each as its column values (DBNull for NULL)
        /// </summary>
        public static List<object[]> Query(string szSQL, params object[] values)
        {
            List<object[]> rows = new List<object[]>();
            if (Connection == null)
            {
                return rows;
            }
            using (SqliteCommand command = Command(szSQL, values))
            using (SqliteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    object[] row = new object[reader.FieldCount];
                    // GetValues fills the array in column order; SQLite integers come back as long
                    // and reals as double, so callers convert or unbox accordingly.
                    reader.GetValues(row);
                    rows.Add(row);
                }
            }
            return rows;
        }

        private static bool Exists(string type, string name)
        {
            // Type and name go in as parameters; any matching row in sqlite_master means the table
            // or index is present in the open file.
            return Query("SELECT name FROM sqlite_master WHERE type = $p0 AND name = $p1", type, name).Count > 0;
        }

        public static bool TableExists(string szTable)
        {
            return Exists("table", szTable);
        }

        public static bool IndexExists(string szIndex)
        {
            return Exists("index", szIndex);
        }

        public static void DropTable(string szTable)
        {
            execDML("DROP TABLE IF EXISTS " + szTable);
            // Forgetting the name makes the next InsertRow into this table issue its CREATE TABLE
            // again.
            createdTables.Remove(szTable);
        }

        /// <summary>
        /// Empties the table when it exists
        /// </summary>
        public static void ClearTable(string szTable)
        {
            // DELETE on a missing table would fail, so existence is checked first; the table
            // itself and its columns remain.
            if (TableExists(szTable))
            {
                execDML("DELETE FROM " + szTable);
            }
        }

        public static void BeginTransaction()
        {
            // There is no nesting: while one transaction is open a further call does nothing, and
            // the first Commit that follows ends the outer transaction.
            if (Connection != null && !blInsideTransaction)
            {
                transaction = Connection.BeginTransaction();
                blInsideTransaction = true;
            }
        }

        public static void Commit()
        {
            // Without an open transaction this does nothing, so a Commit after a BeginTransaction
            // that found no connection has no effect.
            if (blInsideTransaction)
            {
                transaction.Commit();
                transaction.Dispose();
                transaction = null;
                blInsideTransaction = false;
            }
        }

        /// <summary>
        /// Inserts one row, creating the table with the given columns on first use
        /// </summary>
        public static void InsertRow(string szTable, string szColumns, params object[] values)
        {
            if (Connection == null)
            {
                return;
            }
            // szColumns matters only on the first insert into a table per connection; IF NOT
            // EXISTS leaves a table already in the file with its own columns.
            if (!createdTables.Contains(szTable))
            {
                execDML("CREATE TABLE IF NOT EXISTS " + szTable + " (" + szColumns + ")");
                createdTables.Add(szTable);
            }
            string[] names = new string[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                names[i] = "$p" + i;
            }
            // One placeholder per value, e.g. three values give "INSERT INTO T VALUES ($p0, $p1,
            // $p2)", so the value count must equal the table's column count.
            using (SqliteCommand command = Command("INSERT INTO " + szTable + " VALUES (" + string.Join(", ", names) + ")", values))
            {
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Inserts a comma-separated list of values; an empty field is NULL and quotes around
        /// text are dropped
        /// </summary>
        private static void WriteFields(string szTable, string szColumns, string FieldValues)
        {
            string[] fields = FixFieldValues(FieldValues).Split(',');
            object[] values = new object[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                // Each field is trimmed of spaces and then of single quotes: " 'IN' " becomes "IN"
                // and " 3.5" becomes "3.5"; an empty field becomes null. Values stay text, and
                // SQLite's column affinity stores numeric text in REAL and INTEGER columns as
                // numbers.
                string field = fields[i].Trim().Trim('\'');
                values[i] = (field.Length == 0) ? null : field;
            }
            InsertRow(szTable, szColumns, values);
        }

        public static void WriteFANCALCS(string FieldValues)
        {
            WriteFields("FANCALCS", "TimeAfterEvent REAL, Airway INTEGER, Airflow REAL, Pressure REAL, Temperature REAL, Iteration INTEGER, Method INTEGER, Barometric INTEGER", FieldValues);
        }

        public static void WriteTEMPANDCONCENTRAAIRWAY(string FieldValues)
        {
            WriteFields("TEMPANDCONCENTRAAIRWAY", "TimeAfterEvent REAL, Phase TEXT, Airway INTEGER, FromJunction INTEGER, ToJunction INTEGER, DeltaQ REAL, Airflow REAL, AveTemperature REAL, EndTemperature REAL, Fumes REAL, CH4 REAL, Headloss REAL", FieldValues);
        }

        public static void WriteFUMEFRONT(string FieldValues)
        {
            WriteFields("FUMEFRONT", "TimeAfterEvent REAL, Airway INTEGER, Position REAL, FromJunction INTEGER, Temperature REAL, Fume REAL, Methane REAL", FieldValues);
        }

        public static void WriteHEATSOURCE(string FieldValues)
        {
            // The rows go to the table named HEATSOURCES.
            WriteFields("HEATSOURCES", "TimeAfterEvent REAL, Airway INTEGER, Phase TEXT, Airflow REAL, Temperature REAL, Fume REAL, O2Left REAL, HeatInput REAL", FieldValues);
        }

        public static void WriteToAIRINJUNCTIONS(string FieldValues)
        {
            WriteFields("AIRINJUNCTIONS", "TimeAfterEvent REAL, Junction INTEGER, Temperature REAL, Fumes REAL, Methane REAL", FieldValues);
            // The flag ends up true only when a database was open for this write.
            blAIRINJUNCTIONS = dbOpen;
        }

        public static void WriteAIRREVERSALS(double TimeAfterEvent, int Airway, int FromJunction, int ToJunction)
        {
            // Typed arguments are bound directly, without the text splitting of WriteFields.
            InsertRow("AIRREVERSALS", "TimeAfterEvent REAL, Airway INTEGER, FromJunction INTEGER, ToJunction INTEGER", TimeAfterEvent, Airway, FromJunction, ToJunction);
        }

        public static void WriteCRITICALAIRWAYS(string FieldValues)
        {
            WriteFields("CRITICALAIRWAYS", "TimeAfterEvent REAL, AirwayIndex INTEGER, Phase TEXT, FromJunction INTEGER, ToJunction INTEGER, CH4 REAL, Fumes REAL, Temperature REAL, Headloss REAL", FieldValues);
        }

        public static void WriteCRITICALJUNCTIONS(string FieldValues)
        {
            WriteFields("CRITICALJUNCTIONS", "TimeAfterEvent REAL, Junction INTEGER, Phase TEXT, CH4 REAL, Fumes REAL, Temperature REAL", FieldValues);
        }

        public static void WriteOMITTED(string FieldValues)
        {
            WriteFields("OMITTED", "Airway INTEGER, JS INTEGER, Temperature REAL, Fume REAL, CH4 REAL", FieldValues);
        }

        public static void WriteTimingTable(string Phase, string Function, int Ticks)
        {
            if (Connection == null)
            {
                return;
            }
            // While blTIMING is false, CreateTimingTable is called before the insert.
            if (!blTIMING)
            {
                CreateTimingTable();
            }
            InsertRow("TIMING", "Phase TEXT, Function TEXT, Ticks INTEGER", Phase, Function, Ticks);
        }
    }
}
