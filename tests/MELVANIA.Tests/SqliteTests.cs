/*
 * Checks that an MFire network saved to an SQLite input database loads back field for field and
 * converts between unit systems. It also checks that a full run fills a result database with rows,
 * timing and indexes, and that databases lacking usable input are refused. Each test instance gets
 * its own temp directory. The constructor sets invariant culture and collects ERROR_MF log
 * messages into errors, which assertions print or search, and Dispose undoes all of that. Network
 * builds a reference configuration through an XML round trip, Same and SameNetwork compare
 * configurations by reflection, and Rows reads a database through Microsoft.Data.Sqlite apart from
 * CppSQL.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using MELVANIA.Events;
using MELVANIA.Events.AirwayEvents;
using MELVANIA.Events.SettingEvents;
using Microsoft.Data.Sqlite;
using Xunit;

namespace MELVANIA.Tests
{
    /// <summary>
    /// The input database (save, load, convert), the result tables and the timing table
    /// </summary>
    public class SqliteTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own directory; the "N"
        /// format gives 32 hex digits with no hyphens.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "melvania-sql-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Filled only while the handler is subscribed; joined into assertion messages, and
        /// searched for specific texts by the refusal test.
        /// </summary>
        private readonly List<string> errors = new List<string>();
        /// <summary>
        /// Kept in a field because removing the handler in Dispose needs the same delegate
        /// instance; a new lambda would not unsubscribe.
        /// </summary>
        private readonly LogEventHandler logHandler;

        public SqliteTests()
        {
            // Number formatting and parsing in reports and files then use '.' whatever the
            // machine's culture; the phase 1B row check compares ToString("0.000000E+00") text
            // with printed lines.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            Directory.CreateDirectory(dir);
            logHandler = (severity, message) => { if (severity == LogSeverityLevel.ERROR_MF) errors.Add(message); };
            CLogger.Instance().OnLogReceived += logHandler;
        }

        public void Dispose()
        {
            // CLogger is a shared instance, so the handler must come off or it would keep adding
            // to this disposed test's list.
            CLogger.Instance().OnLogReceived -= logHandler;
            // Closes any connection CppSQL still holds before the directory with its database
            // files is deleted recursively.
            CppSQL.Close();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Shadows System.IO.File inside this class, which is why the junk-file step spells out
        /// System.IO.File.WriteAllText.
        /// </summary>
        private string File(string name)
        {
            return Path.Combine(dir, name);
        }

        /// <summary>
        /// A small mine in imperial units with a fan, a fixed-flow airway, a fire, atmosphere
        /// junctions, averages and one event of each time table, as LoadMFire gives it back
        /// </summary>
        private MFireConfig Network()
        {
            MFireConfig c = new MFireConfig();
            c.ReferenceTemperature = 60; c.MaxTemperatureIterations = 10; c.MaxDynamicIterations = 10;
            c.TimeIncrement = 15; c.TimeSpan = 10; c.TimeIntervalForReport = 1; c.TimeIntervalForVerboseReport = 2;
            c.TimeIntervalForModelQuery = 5; c.OutputDetail = 0; c.FanCurveBoundry = 1; c.AvgValueDataPresent = 1;
            c.StartJunction = 1; c.StartJunctionTemperature = 55; c.TimeEquillibrium = 1000; c.FumeCriteria = 0.001;
            c.CH4Criteria = 0.001; c.TemperatureCriteria = 0.5; c.PressureDropWarningLimit = 0.2; c.FumeWarningLimit = 0.01;
            c.CH4WarningLimit = 0.01; c.TemperatureLimit = 120; c.AverageDiffusivity = 0.04; c.AverageConductivity = 1.5;
            c.AverageFrictionFactor = 50; c.AverageLength = 500; c.AverageCrossSection = 100; c.AveragePerimiter = 40;
            // Row i is airway 10 + i: airways 11 and 12 both run from 2 to 3, airway 12 has Type
            // -1 (the fixed-flow airway) and airway 14 has Type 1, matching the fan's AirwayNo.
            int[,] ends = { { 1, 2 }, { 2, 3 }, { 2, 3 }, { 3, 4 }, { 4, 1 } };
            int[] types = { 0, 0, -1, 0, 1 };
            for (int i = 0; i < 5; i++)
            {
                // Resistance, flow, length, CH4 rate and rock temperature all vary with i, so a
                // row stored under the wrong airway fails the comparison instead of matching by
                // chance.
                c.Airways.Add(new Airway { Number = 10 + i, StartJunction = ends[i, 0], EndJunction = ends[i, 1], Type = types[i], Resistance = 5 + i,
                    FlowRate = 20000 + i, FrictionFactor = 50, Length = 500 + i, CrossSectionalArea = 100, Perimeter = 40, ThermalDefusivity = 0.04,
                    ThermalConductivity = 1.5, CH4EmissionRateAirway = 0.1 * i, CH4EmissionRateSurfArea = 0.01, RockTemperature = 70 + i });
            }
            for (int j = 1; j <= 4; j++)
            {
                // Elevations 0, -100, -200 and -300; junctions 1 and 4 are in the atmosphere, and
                // only 4 has AtmosphereJuncType 2.
                c.Junctions.Add(new Junction { Number = j, Temperature = 55 + j, Elevation = -100 * (j - 1), CH4InitialConc = 0.001 * j, IsInAtmosphere = j == 1 || j == 4, AtmosphereJuncType = j == 4 ? 2 : 0 });
            }
            Fan fan = new Fan { AirwayNo = 14, CurveFittingMethod = 0 };
            fan.AddData(10000, 6); fan.AddData(30000, 5); fan.AddData(50000, 3); fan.AddData(70000, 1);
            // Set by hand to the four points; the round-trip test asserts it is still 4 after
            // loading from the database.
            fan.DataCount = 4;
            c.Fans.Add(fan);
            c.Fires.Add(new Fire { AirwayNo = 11, ContamFlowRate = 10, ContamConcentration = 0.5, HeatInput = 40000, O2ConcLeavingFire = 0.1,
                ContamPerCuFtO2 = 0.2, HeatPerCuFtO2 = 90, StandardAirFlow = 15000, TransitionTime = 2 });
            // EventType runs 1 to 7, one per event list; the loaded Events are expected in that
            // order even though the clear-fire event (TS 6) comes before the time-increment change
            // (TS 5).
            c.AirwayNormalEvents.Add(new AirwayNormalEvent { EventType = 1, TS = 2, AirwayNo = 12, StandardResistance = 9 });
            FanEvent fe = new FanEvent { EventType = 2, TS = 3, AirwayNo = 14 };
            fe.AddData(20000, 7); fe.AddData(60000, 2); fe.Count = 2;
            c.FanEvents.Add(fe);
            c.FireSourceEvents.Add(new FireSourceEvent { EventType = 3, TS = 4, AirwayNo = 13, ContamFlowRate = 5, ContamConcentration = 0.4, HeatInput = 30000,
                O2ConcLeavingFire = 0.12, ContamPerCuFtO2 = 0.3, HeatPerCuFtO2 = 80, StandardAirFlow = 12000, TransitionTime = 1 });
            c.ClearFireEvents.Add(new ClearFireEvent { EventType = 4, TS = 6, AirwayNo = 11 });
            c.ChangeTimeIncrementEvents.Add(new ChangeTimeIncrementEvent { EventType = 5, TS = 5, TimeIncrement = 30 });
            c.ChangeOutputTimeIntervalEvents.Add(new ChangeOutputTimeIntervalEvent { EventType = 6, TS = 5, TimeIntervalForReport = 2 });
            c.ShowDetailedJunctionOutputEvents.Add(new ShowDetailedJunctionOutputEvent { EventType = 7, TS = 7, JunctionNo = 3 });
            // Saved and read back so the returned configuration holds whatever LoadMFire fills in
            // or adjusts, making later comparisons with database loads like for like.
            Assert.True(c.Save(File("network.xml"), true));
            EngineeringUnits units = EngineeringUnits.Imperial;
            MFireConfig loaded = MFireConfig.LoadMFire(File("network.xml"), EngineeringUnits.Imperial, ref units);
            Assert.True(loaded.ValidationSuccessful, string.Join("", errors));
            return loaded;
        }

        private static void Near(double expected, double actual)
        {
            // Relative tolerance with a floor of 1: expected 20000 allows 2e-5, while expected
            // 0.001 allows an absolute 1e-9.
            Assert.True(Math.Abs(expected - actual) <= 1e-9 * Math.Max(1, Math.Abs(expected)), "expected " + expected + ", got " + actual);
        }

        /// <summary>
        /// Every public field of the two objects, recursing into lists and records
        /// </summary>
        private static void Same(object expected, object actual, string path)
        {
            if (expected is double)
            {
                // The cast of actual throws if it is not a boxed double, which also fails the
                // test.
                Near((double)expected, (double)actual);
            }
            else if (expected is System.Collections.IList)
            {
                System.Collections.IList e = (System.Collections.IList)expected, a = (System.Collections.IList)actual;
                // The path grows with indexes and field names, e.g. "Airways[2].FlowRate", so a
                // failure names the exact value.
                Assert.True(e.Count == a.Count, path + ": count " + e.Count + " vs " + a.Count);
                for (int i = 0; i < e.Count; i++)
                {
                    Same(e[i], a[i], path + "[" + i + "]");
                }
            }
            else if (expected != null && expected.GetType().Namespace.StartsWith("MELVANIA") && !expected.GetType().IsEnum)
            {
                foreach (FieldInfo f in expected.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    Same(f.GetValue(expected), f.GetValue(actual), path + "." + f.Name);
                }
            }
            else
            {
                // The static object.Equals treats two nulls as equal and compares enums and
                // strings by value.
                Assert.True(Equals(expected, actual), path + ": " + expected + " vs " + actual);
            }
        }

        private static void SameNetwork(MFireConfig expected, MFireConfig actual)
        {
            // Each name must be a public field of MFireConfig, otherwise GetField returns null and
            // the test throws.
            foreach (string list in new[] { "Airways", "Junctions", "Fans", "Fires", "AirwayNormalEvents", "FanEvents", "FireSourceEvents", "ClearFireEvents",
                "ChangeTimeIncrementEvents", "ChangeOutputTimeIntervalEvents", "ShowDetailedJunctionOutputEvents" })
            {
                FieldInfo f = typeof(MFireConfig).GetField(list);
                Same(f.GetValue(expected), f.GetValue(actual), list);
            }
            // The card settings come from two non-public const strings of space-separated field
            // names; joined with one space, a single Split gives every setting name to compare.
            foreach (string setting in (typeof(MFireConfig).GetField("ControlCardIColumns", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue() + " "
                + typeof(MFireConfig).GetField("ControlCardIIColumns", BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue()).Split(' '))
            {
                FieldInfo f = typeof(MFireConfig).GetField(setting);
                Same(f.GetValue(expected), f.GetValue(actual), setting);
            }
        }

        [Fact]
        public void SavedConfigurationLoadsAndConvertsBackToTheSameNetwork()
        {
            MFireConfig original = Network();
            // Set to the two atmosphere junctions (1 and 4) so the expected card value matches the
            // count the load takes from the rows.
            original.NumOfAtmosphereJunctions = 2;
            original.CreateDB(File("input.db"));
            original.SaveInputValuesToSQLiteFile(File("input.db"), EngineeringUnits.Metric);
            // Saving must not leave the CppSQL connection open.
            Assert.False(CppSQL.isOpenDB());

            MFireConfig loaded = new MFireConfig();
            loaded.LoadValuesFromVDSFile(File("input.db"));
            Assert.True(loaded.SQLiteLoadSuccessful && loaded.ValidationSuccessful, string.Join("", errors));
            SameNetwork(original, loaded);
            // One event of each of the seven tables, in type order.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, loaded.Events.Select(e => e.EventType));
            Assert.Equal(4, loaded.Fans[0].DataCount);
            // The database-loaded configuration must also be accepted by the engine.
            Assert.True(new MFireEngine().LoadConfig(loaded, new MFireConfig()));

            // Converted to metric from the database, saved as XML and loaded back in imperial units.
            MFireConfig metric = MFireConfig.ConvertMFire(File("input.db"), EngineeringUnits.Imperial, EngineeringUnits.Metric);
            Assert.Equal(EngineeringUnits.Metric, metric.InputUnits);
            // The metric flow is the imperial one divided by the factor, e.g. 20000 cfm over
            // CUBIC_METER_PER_SECOND_TO_CUBIC_FEET_PER_MINUTE.
            Near(original.Airways[0].FlowRate / MFireConvert.CUBIC_METER_PER_SECOND_TO_CUBIC_FEET_PER_MINUTE, metric.Airways[0].FlowRate);
            Assert.True(metric.Save(File("metric.xml"), true));
            EngineeringUnits units = EngineeringUnits.Imperial;
            // Matching the original within 1e-9 relative shows the conversion to metric and back
            // loses nothing.
            SameNetwork(original, MFireConfig.LoadMFire(File("metric.xml"), EngineeringUnits.Imperial, ref units));
        }

        /// <summary>
        /// Pooling=False makes the connection really close when disposed, so Dispose can delete the
        /// file; each row comes back as an object[] in column order.
        /// </summary>
        private List<object[]> Rows(string db, string sql)
        {
            List<object[]> rows = new List<object[]>();
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + db + ";Pooling=False"))
            {
                connection.Open();
                using (SqliteCommand command = new SqliteCommand(sql, connection))
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row);
                    }
                }
            }
            return rows;
        }

        [Fact]
        public void RunWithAResultDatabaseLeavesTheReportedRowsTimingAndIndexes()
        {
            string db = File("result.db");
            string report = null;
            // Each call overwrites report, so after the run it holds only the last data report.
            OutputEventHandler handler = message => report = message;
            MFireEngine engine = new MFireEngine();
            engine.RegisterDataReportCallback(handler);
            try
            {
                Assert.True(engine.LoadConfig(Examples.Mine));
                engine.GetConfig().setOutputDatabase(db, EngineeringUnits.Imperial, EngineeringUnits.Imperial, EngineeringUnits.Imperial);
                // Turns on the timing output that fills the TIMING table checked below.
                engine.GetConfig().setTimingFlag(true);
                Assert.Equal(EngineState.STOPPED, Examples.RunToEnd(engine));
                // Disposed before the rows are read through a separate connection.
                engine.GetConfig().Dispose();
            }
            finally
            {
                // Runs even when an assertion in the try fails, so the flag and the callback never
                // outlive the test.
                engine.GetConfig().setTimingFlag(false);
                engine.UnregisterDataReportCallback(handler);
            }

            // The last data report ends with phase 1B's: its airway lines are the MFire1B rows.
            string[] lines = report.Substring(report.LastIndexOf("STEADY STATE SIMULATION OUTPUT")).Split(new[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            // Ordered by rowid, which is insertion order.
            List<object[]> rows = Rows(db, "SELECT Airway, FromJunction, ToJunction, DeltaQ, Airflow, AveTemperature, EndTemperature, Fumes, CH4, Headloss FROM TEMPANDCONCENTRAAIRWAY WHERE Phase = 'MFire1B' ORDER BY rowid");
            // Twelve MFire1B rows are expected for Examples.Mine.
            Assert.Equal(12, rows.Count);
            foreach (object[] row in rows)
            {
                // Each row's airway number must start one printed line, followed by ", ".
                string printed = lines.First(l => l.StartsWith(row[0] + ", "));
                // The three integer columns print as they are and the rest use a six-decimal
                // mantissa, e.g. 1234.5 gives "1.234500E+03"; the joined row must equal the whole
                // line.
                Assert.Equal(printed, string.Join(", ", row.Select((v, i) => i < 3 ? v.ToString() : ((double)v).ToString("0.000000E+00"))));
            }
            foreach (string phase in new[] { "MFire1A", "MFire2" })
            {
                Assert.NotEmpty(Rows(db, "SELECT * FROM TEMPANDCONCENTRAAIRWAY WHERE Phase = '" + phase + "'"));
            }
            // The fire burns in airway 12 from 1 to 6 minutes.
            Assert.NotEmpty(Rows(db, "SELECT * FROM HEATSOURCES WHERE Airway = 12 AND Phase = 'MFire2'"));
            Assert.NotEmpty(Rows(db, "SELECT * FROM FUMEFRONT WHERE Fume > 0"));
            Assert.NotEmpty(Rows(db, "SELECT * FROM FANCALCS WHERE Airway = 10"));
            // At 2 min junction 4 is the one critical junction, alone on its line.
            Assert.NotEmpty(Rows(db, "SELECT * FROM CRITICALJUNCTIONS WHERE TimeAfterEvent = 120 AND Junction = 4"));
            // DISTINCT phases sorted as text give "1a", "1b", "2".
            Assert.Equal(new[] { "1a", "1b", "2" }, Rows(db, "SELECT DISTINCT Phase FROM TIMING ORDER BY Phase").Select(r => (string)r[0]));
            // Index names are compared exactly, including the mixed "_Index" and "_INDEX" endings,
            // in the order ORDER BY name gives.
            Assert.Equal(new[] { "CRITICALAIRWAYS_Index", "CRITICALJUNCTIONS_Index", "FUMEFRONT_INDEX", "HEATSOURCES_INDEX", "TEMPANDCONCENTRAAIRWAY_INDEX" },
                Rows(db, "SELECT name FROM sqlite_master WHERE type = 'index' ORDER BY name").Select(r => (string)r[0]));
        }

        [Fact]
        public void SavingAgainReplacesTheStoredConfiguration()
        {
            MFireConfig first = Network();
            first.CreateDB(File("input.db"));
            // The first save fills the schema made by CreateDB; the second save below writes into
            // the same file without a new CreateDB.
            first.SaveInputValuesToSQLiteFile(File("input.db"), EngineeringUnits.Metric);
            MFireConfig second = Network();
            // Removes airway 12, the fixed-flow one; with junction 4 out of the atmosphere and the
            // fan events gone, any row left from the first save would break the comparison.
            second.Airways.RemoveAt(2);
            second.Junctions[3].IsInAtmosphere = false;
            second.Junctions[3].AtmosphereJuncType = 0;
            second.FanEvents.Clear();
            second.SaveInputValuesToSQLiteFile(File("input.db"), EngineeringUnits.Metric);
            MFireConfig loaded = new MFireConfig();
            loaded.LoadValuesFromVDSFile(File("input.db"));
            Assert.True(loaded.SQLiteLoadSuccessful);
            // Card I still says 5 airways and no atmosphere junction: the counts come from the rows.
            second.NumOfAirways = 4;
            // Only junction 1 remains an atmosphere junction.
            second.NumOfAtmosphereJunctions = 1;
            SameNetwork(second, loaded);
        }

        [Fact]
        public void DatabaseWithoutInputTablesIsRefused()
        {
            MFireConfig c = new MFireConfig();
            // The tables exist but hold no input rows.
            c.CreateDB(File("empty.db"));
            c.LoadValuesFromVDSFile(File("empty.db"));
            Assert.False(c.SQLiteLoadSuccessful);
            // A failed load must still leave no CppSQL connection open.
            Assert.False(CppSQL.isOpenDB());
            Assert.Contains(errors, e => e.Contains("Error occurred while loading database configuration"));
            // The engine refuses a configuration whose load failed, and ConvertMFire returns null
            // instead of a configuration.
            Assert.False(new MFireEngine().LoadConfig(c, new MFireConfig()));
            Assert.Null(MFireConfig.ConvertMFire(File("empty.db"), EngineeringUnits.Imperial, EngineeringUnits.Metric));

            // A file that is not a database is refused, and leaves no connection behind.
            errors.Clear();
            System.IO.File.WriteAllText(File("junk.db"), "not a database");
            Assert.Null(MFireConfig.ConvertMFire(File("junk.db"), EngineeringUnits.Metric, EngineeringUnits.Imperial));
            Assert.False(CppSQL.isOpenDB());
            Assert.Contains(errors, e => e.Contains("Error occurred while loading database configuration"));

            // An atmosphere junction that is not among the junctions.
            MFireConfig network = Network();
            network.CreateDB(File("input.db"));
            network.SaveInputValuesToSQLiteFile(File("input.db"), EngineeringUnits.Metric);
            // A valid conversion first, so the refusal below comes from the edited row alone.
            Assert.NotNull(MFireConfig.ConvertMFire(File("input.db"), EngineeringUnits.Imperial, EngineeringUnits.Metric));
            using (SqliteConnection connection = new SqliteConnection("Data Source=" + File("input.db") + ";Pooling=False"))
            {
                connection.Open();
                // Renumbers the JUNCTIONII row of junction 4 to 99; the connection is closed at
                // the end of the using, before CppSQL opens the file.
                new SqliteCommand("UPDATE JUNCTIONII SET JNO = 99 WHERE JNO = 4", connection).ExecuteNonQuery();
            }
            MFireConfig loaded = new MFireConfig();
            loaded.LoadValuesFromVDSFile(File("input.db"));
            Assert.False(loaded.SQLiteLoadSuccessful);
            // The error names the junction number 99 that was written into the table.
            Assert.Contains(errors, e => e.Contains("ATMOSPHERE JUNCTION 99"));
        }
    }
}
