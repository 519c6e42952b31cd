/*
 * Holds one native database object for the whole process in static fields, with an open flag and
 * flags recording whether some output tables have been set up. The static constructor builds that
 * object once. Close creates ten lookup indexes on result tables before closing the handle, and
 * DropIndexes removes the same ten. ClearOutputTables and ClearInputTables run their table drops
 * or clears inside one BeginTransaction/Commit pair and reset the matching flags, and Dispose
 * routes to Disconnect.
 */
namespace MELVANIA
{
    using System;

    internal partial class CppSQL : IDisposable
    {
        /// <summary>
        /// Shared by every instance and every static method; it is set once by the static
        /// constructor and is null if the allocation returned null.
        /// </summary>
        public static unsafe CppSQLite3DB* db;
        /// <summary>
        /// Emptied by Close at the same time dbOpen is cleared.
        /// </summary>
        public static string DataSource = "";
        public static bool dbOpen;
        /// <summary>
        /// These flags record whether a table has been set up this session; the Clear methods set
        /// the matching flag back to false when they drop that table.
        /// </summary>
        public static bool blNETWORKCALCULATIONRESULTS;
        public static bool blCONCTEMPCALC;
        public static bool blAIRINJUNCTIONS;
        public static bool blTIMING;
        public static bool blInsideTransaction;
        public static bool EncryptMe = true;

        /// <summary>
        /// Allocates 12 bytes through Module1.@new and constructs the database object in place, so
        /// the handle exists before any static method runs.
        /// </summary>
        static unsafe CppSQL()
        {
            CppSQLite3DB* memory = (CppSQLite3DB*) Module1.@new(12u);
            // Tracks whether construct returned normally, so the finally block frees the raw
            // memory only when construct throws.
            bool constructed = false;
            try
            {
                db = (memory != null) ? Module1.construct(memory) : null;
                constructed = true;
            }
            finally
            {
                if (!constructed)
                {
                    Module1.delete((void*) memory);
                }
            }
        }

        /// <summary>
        /// Because every field it touches is static, creating any instance resets the open flag and
        /// all table flags for every user of the class.
        /// </summary>
        public CppSQL()
        {
            dbOpen = false;
            blNETWORKCALCULATIONRESULTS = false;
            blCONCTEMPCALC = false;
            blAIRINJUNCTIONS = false;
            blTIMING = false;
            blInsideTransaction = false;
        }

        public static bool isOpenDB()
        {
            return dbOpen;
        }

        public static unsafe void Close()
        {
            // When no database is open, Close does nothing, and DropIndexes has the same guard.
            if (dbOpen)
            {
                CLogger.LogMsg(LogSeverityLevel.INFO, "\r\n CREATING DATABASE INDEXES. \r\n", true);
                // Each index is built only when its table exists and the index is absent, so Close
                // does not issue CREATE INDEX for a missing table or for an index that is already
                // there.
                if (TableExists("CRITICALAIRWAYS") && !IndexExists("CRITICALAIRWAYS_Index"))
                {
                    execDML("CREATE INDEX main.CRITICALAIRWAYS_Index ON CRITICALAIRWAYS (TimeAfterEvent, AirwayIndex, Phase);");
                }
                if (TableExists("CRITICALJUNCTIONS") && !IndexExists("CRITICALJUNCTIONS_Index"))
                {
                    execDML("CREATE INDEX main.CRITICALJUNCTIONS_Index ON CRITICALJUNCTIONS (TimeAfterEvent, Junction, Phase);");
                }
                if (TableExists("HEATSOURCES") && !IndexExists("HEATSOURCES_INDEX"))
                {
                    execDML("CREATE INDEX main.HEATSOURCES_INDEX ON HEATSOURCES (TimeAfterEvent, Airway, Phase);");
                }
                if (TableExists("AIRWAYS") && !IndexExists("AIRNO"))
                {
                    execDML("CREATE INDEX main.AIRNO ON AIRWAYS (NO);");
                }
                if (TableExists("JUNCTIONS") && !IndexExists("JNO"))
                {
                    execDML("CREATE INDEX main.JNO ON JUNCTIONS (JNO);");
                }
                if (TableExists("FUMEFRONT") && !IndexExists("FUMEFRONT_INDEX"))
                {
                    execDML("CREATE INDEX main.FUMEFRONT_INDEX ON FUMEFRONT (TimeAfterEvent,Airway);");
                }
                if (TableExists("CONCTEMPCALC") && !IndexExists("CONCTEMPCALC_INDEX"))
                {
                    execDML("CREATE INDEX main.CONCTEMPCALC_INDEX ON CONCTEMPCALC (AIRWAY);");
                }
                // CONCTEMPCALC gets three separate indexes; FROM and TO are SQL keywords, so those
                // column names are written in quotes.
                if (TableExists("CONCTEMPCALC") && !IndexExists("CONCTEMPCALC_FROM"))
                {
                    execDML("CREATE INDEX main.CONCTEMPCALC_FROM ON CONCTEMPCALC ('FROM');");
                }
                if (TableExists("CONCTEMPCALC") && !IndexExists("CONCTEMPCALC_TO"))
                {
                    execDML("CREATE INDEX main.CONCTEMPCALC_TO ON CONCTEMPCALC ('TO');");
                }
                if (TableExists("TEMPANDCONCENTRAAIRWAY") && !IndexExists("TEMPANDCONCENTRAAIRWAY_INDEX"))
                {
                    execDML("CREATE INDEX main.TEMPANDCONCENTRAAIRWAY_INDEX ON TEMPANDCONCENTRAAIRWAY (TimeAfterEvent,Phase,Airway);");
                }
                // The flag and DataSource are reset before close is called.
                dbOpen = false;
                DataSource = "";
                Module1.close(db);
            }
        }

        /// <summary>
        /// Replaces text anywhere in the string, not per field, so every occurrence becomes -99999.
        /// "-Infinity" must be replaced before "Infinity", or "-Infinity" would turn into
        /// "--99999". Example: "1,NaN,-Infinity,Infinity" becomes "1,-99999,-99999,-99999".
        /// </summary>
        public static string FixFieldValues(string FieldValues)
        {
            string fixedValues = FieldValues.Replace("NaN", "-99999");
            fixedValues = fixedValues.Replace("-Infinity", "-99999");
            return fixedValues.Replace("Infinity", "-99999");
        }

        /// <summary>
        /// Trimming is used only for the test, and the untrimmed text is what gets returned.
        /// Example: "SELECT 1 " becomes "SELECT 1 ;", and an empty string becomes ";".
        /// </summary>
        public static string CheckForSemiColon(string szSQL)
        {
            if (!szSQL.Trim().EndsWith(";"))
            {
                return (szSQL + ";");
            }
            return szSQL;
        }

        public static void DropIndexes()
        {
            if (dbOpen)
            {
                CLogger.LogMsg(LogSeverityLevel.INFO, "\r\n DROPPING DATABASE INDEXES. \r\n", true);
                if (IndexExists("CRITICALAIRWAYS_Index"))
                {
                    execDML("DROP INDEX main.CRITICALAIRWAYS_Index;");
                }
                if (IndexExists("CRITICALJUNCTIONS_Index"))
                {
                    execDML("DROP INDEX main.CRITICALJUNCTIONS_Index;");
                }
                if (IndexExists("HEATSOURCES_INDEX"))
                {
                    execDML("DROP INDEX main.HEATSOURCES_INDEX;");
                }
                if (IndexExists("AIRNO"))
                {
                    execDML("DROP INDEX main.AIRNO;");
                }
                if (IndexExists("JNO"))
                {
                    execDML("DROP INDEX main.JNO;");
                }
                if (IndexExists("FUMEFRONT_INDEX"))
                {
                    execDML("DROP INDEX main.FUMEFRONT_INDEX;");
                }
                if (IndexExists("CONCTEMPCALC_INDEX"))
                {
                    execDML("DROP INDEX main.CONCTEMPCALC_INDEX;");
                }
                if (IndexExists("CONCTEMPCALC_FROM"))
                {
                    execDML("DROP INDEX main.CONCTEMPCALC_FROM;");
                }
                if (IndexExists("CONCTEMPCALC_TO"))
                {
                    execDML("DROP INDEX main.CONCTEMPCALC_TO;");
                }
                if (IndexExists("TEMPANDCONCENTRAAIRWAY_INDEX"))
                {
                    execDML("DROP INDEX main.TEMPANDCONCENTRAAIRWAY_INDEX;");
                }
            }
        }

        /// <summary>
        /// blTIMING ends up true whether the table is created here or already existed. A failed
        /// CREATE is logged together with its SQL and then rethrown.
        /// </summary>
        public static void CreateTimingTable()
        {
            // Declared outside the try so the catch block can include the statement in its log
            // message.
            string szSQL = null;
            if (!TableExists("TIMING"))
            {
                try
                {
                    szSQL = "CREATE TABLE TIMING (Phase TEXT,Function TEXT,Ticks INTEGER);";
                    execDML(szSQL);
                    blTIMING = true;
                }
                catch (Exception exception)
                {
                    CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "\r\n PROBLEM CREATING TIMING. \r\n" + szSQL + "\r\n", true);
                    throw exception;
                }
            }
            else
            {
                blTIMING = true;
            }
        }

        /// <summary>
        /// Every table drop runs inside one transaction, and Commit is reached only when every drop
        /// returns normally. Each flag is cleared right after its table is dropped, and blTIMING is
        /// cleared once the whole list is done.
        /// </summary>
        public static void ClearOutputTables()
        {
            BeginTransaction();
            CLogger.LogMsg(LogSeverityLevel.INFO, "\r\nCLEARING OUTPUT TABLES " + "\r\n", true);
            DropTable("CRITICALAIRWAYS");
            DropTable("CRITICALJUNCTIONS");
            DropTable("AIRREVERSALS");
            DropTable("AIRINJUNCTIONS");
            blAIRINJUNCTIONS = false;
            DropTable("CONCTEMPCALC");
            blCONCTEMPCALC = false;
            DropTable("OMITTED");
            DropTable("TEMPANDCONCENTRAAIRWAY");
            DropTable("FUMEFRONT");
            DropTable("HEATSOURCES");
            DropTable("NETWORKCALCULATIONRESULTS");
            blNETWORKCALCULATIONRESULTS = false;
            DropTable("FANPRESSURE");
            DropTable("OMITTEDTIMES");
            DropTable("RECIRC");
            DropTable("TIMING");
            DropTable("FANCALCS");
            DropTable("MESHHEADER");
            DropTable("MESHES");
            DropTable("MESH");
            DropTable("FANCALCS");
            DropTable("FANCARDRESIDUALS");
            DropTable("INSIGNIFICANTTIMES");
            blTIMING = false;
            Commit();
        }

        /// <summary>
        /// AIRWAYS and JUNCTIONS are dropped outright, while the other input tables go through
        /// ClearTable instead. All of it happens inside one transaction.
        /// </summary>
        public static void ClearInputTables()
        {
            BeginTransaction();
            ClearTable("CONTROLCARDI");
            DropTable("AIRWAYS");
            DropTable("JUNCTIONS");
            ClearTable("JUNCTIONII");
            ClearTable("FANCARDI");
            ClearTable("FANCARDII");
            ClearTable("FANCARDIII");
            ClearTable("FANCARDRESIDUALS");
            ClearTable("CONTAMINATION");
            ClearTable("CONTROLCARDII");
            ClearTable("AVERAGEVALUE");
            ClearTable("TIMETABLE1");
            ClearTable("TIMETABLE2");
            ClearTable("TIMETABLE3");
            ClearTable("TIMETABLE4");
            ClearTable("TIMETABLE5");
            ClearTable("TIMETABLE6");
            ClearTable("TIMETABLE7");
            Commit();
        }

        /// <summary>
        /// disposing is true only from Dispose(). No finalizer path calls Disconnect.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                Disconnect();
            }
        }

        /// <summary>
        /// Calls Dispose(true) so Disconnect runs, then tells the garbage collector that no
        /// finalization is needed for this instance.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
