/*
 * Saves the simulation configuration into fixed input tables and reads it back. Each table's
 * columns come from a space-separated list of record fields, so ColumnDefinitions, SaveRecords and
 * LoadRecord use reflection over the same list and agree on column positions. Fields listed in
 * InputTableUnits are converted to VDSOutputUnits when saved and from VDSInputUnits to imperial
 * when loaded. Fan curves and fan events keep one row per point in separate tables and are grouped
 * back when loaded. Loading follows a fixed order, since atmosphere junctions need the junctions
 * already loaded.
 */
namespace MELVANIA
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Reflection;
    using MELVANIA.Events;
    using MELVANIA.Events.AirwayEvents;
    using MELVANIA.Events.SettingEvents;

    /// <summary>
    /// The input database: the configuration saved to and read from the input tables
    /// </summary>
    public partial class MFireConfig
    {
        // The columns of each input table, in record order: each names a public field of the
        // record, or reads "COLUMN:Field" where the column has another name. A field holding an
        // int is an INTEGER column, a double a REAL column.
        private const string ControlCardIColumns = "NumOfAirways NumOfFans NumOfFires NumOfJunctions OmitJunctions NetworkOnly ReferenceTemperature MaxTemperatureIterations MaxDynamicIterations TemperatureOnly TimeIncrement TimeSpan TimeAfterEvent OutputDetail TimeIntervalForReport TimeIntervalForVerboseReport TimeIntervalForModelQuery TransientState ReferenceDensity NumOfAtmosphereJunctions FanCurveBoundry AvgValueDataPresent";
        /// <summary>
        /// The column NO holds the field Number. LoadRows selects by these column names, so a file
        /// whose table lacks a column added here fails to load.
        /// </summary>
        private const string AirwayColumns = "NO:Number StartJunction EndJunction Type Resistance FlowRate FrictionFactor Length CrossSectionalArea Perimeter ThermalDefusivity ThermalConductivity CH4EmissionRateAirway CH4EmissionRateSurfArea RockTemperature";
        private const string JunctionColumns = "JNO:Number Temperature Elevation CH4InitialConc";
        private const string AtmosphereJunctionColumns = "JNO:Number AtmosphereJuncType";
        private const string FanCardIColumns = "AirwayNo DataCount CurveFittingMethod";
        private const string FireColumns = "AirwayNo ContamFlowRate ContamConcentration HeatInput O2ConcLeavingFire ContamPerCuFtO2 HeatPerCuFtO2 StandardAirFlow TransitionTime";
        private const string ControlCardIIColumns = "StartJunction StartJunctionTemperature TimeEquillibrium FumeCriteria CH4Criteria TemperatureCriteria PressureDropWarningLimit FumeWarningLimit CH4WarningLimit TemperatureLimit";
        private const string AverageValueColumns = "AverageDiffusivity AverageConductivity AverageFrictionFactor AverageLength AverageCrossSection AveragePerimiter";
        private const string TimeTable1Columns = "TS AirwayNo StandardResistance";
        /// <summary>
        /// Fire events use the contamination columns, with the event time TS in front.
        /// </summary>
        private const string TimeTable3Columns = "TS " + FireColumns;
        private const string TimeTable4Columns = "TS AirwayNo";
        private const string TimeTable5Columns = "TS TimeIncrement";
        private const string TimeTable6Columns = "TS TimeIntervalForReport";
        private const string TimeTable7Columns = "TS JunctionNo";
        /// <summary>
        /// Curve points are not fields of a record, so these three tables get fixed definitions
        /// instead of reflected ones.
        /// </summary>
        private const string FanCardIIDefinition = "AirwayNo INTEGER, PointNo INTEGER, AirFlowData REAL";
        private const string FanCardIIIDefinition = "AirwayNo INTEGER, PointNo INTEGER, PressureData REAL";
        private const string TimeTable2Definition = "EventNo INTEGER, TS REAL, AirwayNo INTEGER, PointNo INTEGER, AirFlowData REAL, PressureData REAL";

        /// <summary>
        /// The conversion of each stored field that carries units, as ApplyEngineeringUnits
        /// converts it; fields not listed are stored as they are
        /// </summary>
        private static readonly Dictionary<string, ConversionType> InputTableUnits = new Dictionary<string, ConversionType>
        {
            { "ReferenceTemperature", ConversionType.Temperature }, { "ReferenceDensity", ConversionType.Density },
            { "StartJunctionTemperature", ConversionType.Temperature }, { "PressureDropWarningLimit", ConversionType.Pressure },
            { "TemperatureLimit", ConversionType.Temperature }, { "AverageLength", ConversionType.Length },
            { "AveragePerimiter", ConversionType.Length }, { "AverageCrossSection", ConversionType.Area },
            { "AverageDiffusivity", ConversionType.ThermalDiffusivity }, { "AverageConductivity", ConversionType.ThermalConductivity },
            { "AverageFrictionFactor", ConversionType.FrictionFactor }, { "Resistance", ConversionType.Resistance },
            { "FlowRate", ConversionType.Airflow }, { "FrictionFactor", ConversionType.FrictionFactor },
            { "Length", ConversionType.Length }, { "CrossSectionalArea", ConversionType.Area },
            { "Perimeter", ConversionType.Length }, { "ThermalDefusivity", ConversionType.ThermalDiffusivity },
            { "ThermalConductivity", ConversionType.ThermalConductivity }, { "CH4EmissionRateAirway", ConversionType.CH4Production },
            { "CH4EmissionRateSurfArea", ConversionType.CH4EmissionRateSurfArea }, { "RockTemperature", ConversionType.Temperature },
            { "Temperature", ConversionType.Temperature }, { "Elevation", ConversionType.Length },
            { "ContamFlowRate", ConversionType.Airflow }, { "HeatInput", ConversionType.HeatInput },
            { "ContamPerCuFtO2", ConversionType.ContamPerCuFtO2 }, { "HeatPerCuFtO2", ConversionType.HeatPerCuFtO2 },
            { "StandardAirFlow", ConversionType.Airflow }, { "StandardResistance", ConversionType.Resistance }
        };

        /// <summary>
        /// Reads the input tables that SaveInputValuesToSQLiteFile writes. Values are read in
        /// VDSInput units and held in imperial units; the loaded configuration then goes through
        /// the post-load steps of LoadMFire. A failure is logged and leaves the load flags false.
        /// </summary>
        internal void LoadValuesFromVDSFile(string VDSiteFile, EngineeringUnits Output, EngineeringUnits VDSInput, EngineeringUnits VDSOutput)
        {
            // Set before any read, since FromVDS converts with VDSInputUnits during the load.
            OutputUnits = Output;
            VDSInputUnits = VDSInput;
            VDSOutputUnits = VDSOutput;
            try
            {
                CppSQL.Connect(VDSiteFile);
                LoadSettings("CONTROLCARDI", ControlCardIColumns);
                LoadRecords("AIRWAYS", AirwayColumns, Airways);
                LoadRecords("JUNCTIONS", JunctionColumns, Junctions);
                // Read after JUNCTIONS: each row is matched to a loaded junction by number, and a
                // number with no junction throws, which abandons the whole load in the catch
                // below.
                List<object[]> rows = LoadRows("JUNCTIONII", AtmosphereJunctionColumns);
                for (int index = 0; index < rows.Count; index++)
                {
                    // Convert.ToInt32 because SQLite integers arrive as long.
                    Junction junction = Junctions.Find(j => j.Number == Convert.ToInt32(rows[index][0], CultureInfo.InvariantCulture));
                    if (junction == null)
                    {
                        throw new InvalidOperationException("ATMOSPHERE JUNCTION " + rows[index][0] + " IS NOT IN JUNCTIONS");
                    }
                    // Sets Number again to the same value, and AtmosphereJuncType from the row.
                    LoadRecord(junction, AtmosphereJunctionColumns, rows[index]);
                    junction.IsInAtmosphere = true;
                }
                // The count comes from the stored rows and replaces the NumOfAtmosphereJunctions
                // read from CONTROLCARDI.
                NumOfAtmosphereJunctions = rows.Count;
                LoadRecords("FANCARDI", FanCardIColumns, Fans);
                for (int index = 0; index < Fans.Count; index++)
                {
                    Fan fan = Fans[index];
                    // The join pairs flow and pressure with the same airway and point number; a
                    // point present in only one of the two tables is dropped, and ORDER BY keeps
                    // the curve in point order.
                    foreach (object[] point in CppSQL.Query("SELECT II.AirFlowData, III.PressureData FROM FANCARDII II JOIN FANCARDIII III ON III.AirwayNo = II.AirwayNo AND III.PointNo = II.PointNo WHERE II.AirwayNo = $p0 ORDER BY II.PointNo", fan.AirwayNo))
                    {
                        fan.AddData(FromVDS(ConversionType.Airflow, point[0]), FromVDS(ConversionType.Pressure, point[1]));
                    }
                    // DataCount read from FANCARDI is replaced by the number of points actually
                    // found.
                    fan.DataCount = fan.Data.Count;
                }
                LoadRecords("CONTAMINATION", FireColumns, Fires);
                LoadSettings("CONTROLCARDII", ControlCardIIColumns);
                LoadSettings("AVERAGEVALUE", AverageValueColumns);
                // Each table read here must exist even when empty, since querying a missing table
                // throws and fails the load; SaveRecords creates its table before inserting any
                // record.
                LoadEvents("TIMETABLE1", TimeTable1Columns, AirwayNormalEvents, EventType.ChangeAirwayResistance);
                FanEvent fanEvent = null;
                long eventNo = 0;
                // Rows come sorted by EventNo and then PointNo, so the points of one event are
                // adjacent; a change of EventNo starts a new FanEvent, which takes TS and AirwayNo
                // from its first row. Example: EventNo 1, 1, 2 gives two events, with two points
                // and one point.
                foreach (object[] row in CppSQL.Query("SELECT EventNo, TS, AirwayNo, AirFlowData, PressureData FROM TIMETABLE2 ORDER BY EventNo, PointNo"))
                {
                    // EventNo is unboxed straight to long, the type SQLite returns for an INTEGER
                    // value.
                    if (fanEvent == null || (long)row[0] != eventNo)
                    {
                        eventNo = (long)row[0];
                        fanEvent = new FanEvent();
                        fanEvent.EventType = (int)EventType.EditFan;
                        fanEvent.TS = Convert.ToDouble(row[1], CultureInfo.InvariantCulture);
                        fanEvent.AirwayNo = Convert.ToInt32(row[2], CultureInfo.InvariantCulture);
                        FanEvents.Add(fanEvent);
                    }
                    fanEvent.AddData(FromVDS(ConversionType.Airflow, row[3]), FromVDS(ConversionType.Pressure, row[4]));
                    fanEvent.Count = fanEvent.Data.Count;
                }
                LoadEvents("TIMETABLE3", TimeTable3Columns, FireSourceEvents, EventType.AddFire);
                LoadEvents("TIMETABLE4", TimeTable4Columns, ClearFireEvents, EventType.RemoveFire);
                LoadEvents("TIMETABLE5", TimeTable5Columns, ChangeTimeIncrementEvents, EventType.ChangeTimeIncrement);
                LoadEvents("TIMETABLE6", TimeTable6Columns, ChangeOutputTimeIntervalEvents, EventType.ChangeOutputTimeInterval);
                LoadEvents("TIMETABLE7", TimeTable7Columns, ShowDetailedJunctionOutputEvents, EventType.ShowDetailedJunctionOutput);
                // The values are now held in imperial units, whatever units the file was in.
                InputUnits = EngineeringUnits.Imperial;
                // Both flags are set only when every table was read; an exception skips them.
                SQLiteLoadSuccessful = true;
                LegacyFormatLoadSuccessful = true;
            }
            catch (Exception ex)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Error occurred while loading database configuration " + VDSiteFile);
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, ex);
                // Released without Close's index building, which a file that is no database refuses too.
                CppSQL.Disconnect();
            }
            finally
            {
                // Runs after both success and failure.
                DisconnectDB();
            }
            // Post-load steps as in LoadMFire, only when the load succeeded; the values are
            // imperial already, so ApplyEngineeringUnits has nothing to do.
            if (SQLiteLoadSuccessful)
            {
                CombineEvents();
                PerformLegacyInit();
                Validate();
            }
        }

        private void SaveControlLine1ValuesDB()
        {
            // The configuration itself is the one record, giving CONTROLCARDI a single row of its
            // own fields.
            SaveRecords("CONTROLCARDI", ControlCardIColumns, new List<MFireConfig> { this });
        }

        private void SaveAirwayLineDB()
        {
            SaveRecords("AIRWAYS", AirwayColumns, Airways);
        }

        private void SaveJunctionLineDB()
        {
            SaveRecords("JUNCTIONS", JunctionColumns, Junctions);
        }

        private void SaveAtmosphereJunctionDB()
        {
            // Only the junctions FindInAtmosphere selects get a row; LoadValuesFromVDSFile sets
            // IsInAtmosphere again on each junction it reads from this table.
            SaveRecords("JUNCTIONII", AtmosphereJunctionColumns, Junctions.FindAll(FindInAtmosphere));
        }

        /// <summary>
        /// FANCARDI holds one row per fan, FANCARDII and FANCARDIII one row per curve point
        /// </summary>
        private void savefansdb()
        {
            // The definition doubles as InsertRow's column list; CreateInputTable has already made
            // the table, so InsertRow's own CREATE TABLE IF NOT EXISTS changes nothing.
            string definition = ColumnDefinitions(typeof(Fan), FanCardIColumns);
            CreateInputTable("FANCARDI", definition);
            CreateInputTable("FANCARDII", FanCardIIDefinition);
            CreateInputTable("FANCARDIII", FanCardIIIDefinition);
            // One transaction covers the rows of all three tables, unless one was already open,
            // which these inserts then join.
            CppSQL.BeginTransaction();
            for (int index = 0; index < Fans.Count; index++)
            {
                Fan fan = Fans[index];
                // The DataCount column is written from the points held, not from the DataCount
                // field.
                CppSQL.InsertRow("FANCARDI", definition, fan.AirwayNo, fan.Data.Count, fan.CurveFittingMethod);
                for (int point = 0; point < fan.Data.Count; point++)
                {
                    // Point numbers start at 1 and are the same in FANCARDII and FANCARDIII, which
                    // is what the load's join matches on.
                    CppSQL.InsertRow("FANCARDII", FanCardIIDefinition, fan.AirwayNo, point + 1, ToVDS(ConversionType.Airflow, fan.Data[point].AirFlowData));
                    CppSQL.InsertRow("FANCARDIII", FanCardIIIDefinition, fan.AirwayNo, point + 1, ToVDS(ConversionType.Pressure, fan.Data[point].PressureData));
                }
            }
            CppSQL.Commit();
        }

        private void SaveFireLineDB()
        {
            SaveRecords("CONTAMINATION", FireColumns, Fires);
        }

        private void SaveControlLine2ValuesDB()
        {
            SaveRecords("CONTROLCARDII", ControlCardIIColumns, new List<MFireConfig> { this });
        }

        /// <summary>
        /// The averages have a row only when AvgValueDataPresent is 1 or more
        /// </summary>
        private void SaveAverageValuesDB()
        {
            // Without averages the table is still created, empty, so loading finds it and leaves
            // the averages as they were.
            SaveRecords("AVERAGEVALUE", AverageValueColumns, (AvgValueDataPresent >= 1) ? new List<MFireConfig> { this } : new List<MFireConfig>());
        }

        private void save_TimeTableEvents1()
        {
            SaveRecords("TIMETABLE1", TimeTable1Columns, AirwayNormalEvents);
        }

        /// <summary>
        /// One row per curve point; EventNo keeps the points of each event together
        /// </summary>
        private void save_TimeTableEvents2()
        {
            CreateInputTable("TIMETABLE2", TimeTable2Definition);
            CppSQL.BeginTransaction();
            for (int index = 0; index < FanEvents.Count; index++)
            {
                FanEvent fe = FanEvents[index];
                for (int point = 0; point < fe.Count; point++)
                {
                    // EventNo is the event's list position plus 1, shared by all its points; TS
                    // and AirwayNo repeat on every point row, and loading takes them from the
                    // first. The points written are the first fe.Count of Data.
                    CppSQL.InsertRow("TIMETABLE2", TimeTable2Definition, index + 1, fe.TS, fe.AirwayNo, point + 1,
                        ToVDS(ConversionType.Airflow, fe.Data[point].AirFlowData), ToVDS(ConversionType.Pressure, fe.Data[point].PressureData));
                }
            }
            CppSQL.Commit();
        }

        private void save_TimeTableEvents3()
        {
            SaveRecords("TIMETABLE3", TimeTable3Columns, FireSourceEvents);
        }

        private void save_TimeTableEvents4()
        {
            SaveRecords("TIMETABLE4", TimeTable4Columns, ClearFireEvents);
        }

        private void save_TimeTableEvents5()
        {
            SaveRecords("TIMETABLE5", TimeTable5Columns, ChangeTimeIncrementEvents);
        }

        private void save_TimeTableEvents6()
        {
            SaveRecords("TIMETABLE6", TimeTable6Columns, ChangeOutputTimeIntervalEvents);
        }

        private void save_TimeTableEvents7()
        {
            SaveRecords("TIMETABLE7", TimeTable7Columns, ShowDetailedJunctionOutputEvents);
        }

        /// <summary>
        /// A value held in InputUnits, as stored in VDSOutputUnits
        /// </summary>
        private double ToVDS(ConversionType type, double value)
        {
            // Two steps: ConvertInputUnits takes the value from InputUnits, as FromVDS uses it to
            // reach imperial units, then ConvertOutputUnits turns it into VDSOutputUnits. A file
            // read back with VDSInputUnits equal to the VDSOutputUnits it was written in gives
            // imperial values again.
            return ConvertOutputUnits(type, ConvertInputUnits(type, value, InputUnits), VDSOutputUnits);
        }

        /// <summary>
        /// A stored value in VDSInputUnits, in imperial units
        /// </summary>
        private double FromVDS(ConversionType type, object value)
        {
            return ConvertInputUnits(type, Convert.ToDouble(value, CultureInfo.InvariantCulture), VDSInputUnits);
        }

        private static FieldInfo ColumnField(Type record, string column)
        {
            // The field name is the text after the colon: "NO:Number" gives Number; without a
            // colon IndexOf returns -1, so Substring(0) keeps the whole name.
            return record.GetField(column.Substring(column.IndexOf(':') + 1));
        }

        private static string ColumnName(string column)
        {
            // The text before the colon, "NO" for "NO:Number", or the whole name when there is no
            // colon.
            return column.Split(':')[0];
        }

        /// <summary>
        /// "NAME TYPE, ..." for CREATE TABLE
        /// </summary>
        private static string ColumnDefinitions(Type record, string columns)
        {
            List<string> definitions = new List<string>();
            foreach (string column in columns.Split(' '))
            {
                // Only int fields become INTEGER and every other type REAL; for example
                // "JNO:Number Temperature" on a record with an int Number and a double Temperature
                // gives "JNO INTEGER, Temperature REAL".
                definitions.Add(ColumnName(column) + ((ColumnField(record, column).FieldType == typeof(int)) ? " INTEGER" : " REAL"));
            }
            return string.Join(", ", definitions);
        }

        private static void CreateInputTable(string table, string definition)
        {
            // An existing table keeps its rows and columns; nothing here empties it.
            CppSQL.execDML("CREATE TABLE IF NOT EXISTS " + table + " (" + definition + ")");
        }

        /// <summary>
        /// Creates the table when absent and inserts one row per record, in one transaction
        /// </summary>
        private void SaveRecords<T>(string table, string columns, List<T> records)
        {
            string definition = ColumnDefinitions(typeof(T), columns);
            string[] names = columns.Split(' ');
            CreateInputTable(table, definition);
            // Inserts for one table share a transaction unless one is already open, in which case
            // they join it and the Commit below ends it.
            CppSQL.BeginTransaction();
            foreach (T record in records)
            {
                object[] values = new object[names.Length];
                for (int index = 0; index < names.Length; index++)
                {
                    FieldInfo field = ColumnField(typeof(T), names[index]);
                    ConversionType type;
                    // A field listed in InputTableUnits is unboxed as double and passed through
                    // ToVDS, e.g. Resistance with ConversionType.Resistance; any other field, such
                    // as StartJunction, is stored as it is.
                    values[index] = InputTableUnits.TryGetValue(field.Name, out type) ? ToVDS(type, (double)field.GetValue(record)) : field.GetValue(record);
                }
                CppSQL.InsertRow(table, definition, values);
            }
            CppSQL.Commit();
        }

        private static List<object[]> LoadRows(string table, string columns)
        {
            List<string> names = new List<string>();
            foreach (string column in columns.Split(' '))
            {
                names.Add(ColumnName(column));
            }
            // ORDER BY rowid returns rows in insertion order, so lists load in the order they were
            // saved.
            return CppSQL.Query("SELECT " + string.Join(", ", names) + " FROM " + table + " ORDER BY rowid");
        }

        /// <summary>
        /// Sets the record's fields from a row read with LoadRows
        /// </summary>
        private void LoadRecord(object record, string columns, object[] row)
        {
            string[] names = columns.Split(' ');
            for (int index = 0; index < names.Length; index++)
            {
                FieldInfo field = ColumnField(record.GetType(), names[index]);
                ConversionType type;
                // An int field is converted directly; any other field is treated as a double,
                // converted from VDS units when InputTableUnits lists it.
                if (field.FieldType == typeof(int))
                {
                    field.SetValue(record, Convert.ToInt32(row[index], CultureInfo.InvariantCulture));
                }
                else
                {
                    field.SetValue(record, InputTableUnits.TryGetValue(field.Name, out type) ? FromVDS(type, row[index]) : Convert.ToDouble(row[index], CultureInfo.InvariantCulture));
                }
            }
        }

        /// <summary>
        /// Adds a record to the list for each row of the table
        /// </summary>
        private void LoadRecords<T>(string table, string columns, List<T> records) where T : new()
        {
            foreach (object[] row in LoadRows(table, columns))
            {
                // Records are appended; the list is not cleared first, so loading into a filled
                // list keeps its earlier entries.
                T record = new T();
                LoadRecord(record, columns, row);
                records.Add(record);
            }
        }

        /// <summary>
        /// Sets the configuration's own fields from the table's row
        /// </summary>
        private void LoadSettings(string table, string columns)
        {
            // Each row overwrites the same fields, so with several rows the last wins and with
            // none the current values stay.
            foreach (object[] row in LoadRows(table, columns))
            {
                LoadRecord(this, columns, row);
            }
        }

        private void LoadEvents<T>(string table, string columns, List<T> events, EventType eventType) where T : SimulationEvent, new()
        {
            LoadRecords(table, columns, events);
            foreach (T e in events)
            {
                // The event type is not stored in the tables, so it is set from the table being
                // read.
                e.EventType = (int)eventType;
            }
        }
    }
}
