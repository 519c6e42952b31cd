namespace MELVANIA
{
    using System;
    using MELVANIA.Events;
    using MELVANIA.Events.AirwayEvents;
    using MELVANIA.Events.SettingEvents;

    /// <summary>
    /// The legacy text input format
    /// </summary>
    public partial class MFireConfig
    {
        /// <summary>
        /// Reads a legacy text configuration, normalised by the caller to one record per line of
        /// comma-separated values by position: control card I, the airways, the junctions, the
        /// atmosphere junctions, three fan cards per fan, the fires, control card II, the average
        /// values when AvgValueDataPresent >= 1, then time-table lines to the end of the text, each
        /// starting with its table number 1 to 7 and its time stamp in minutes. Values stay in the
        /// file's units. Throws on a missing or malformed record.
        /// </summary>
        /// <param name="text"> the whole normalised file </param>
        internal void LoadValuesFromTextFile(string text)
        {
            // Trimming first means empty or whitespace-only text fails at the first record with
            // "CONTROL CARD I IS MISSING" rather than reading an empty record.
            string remaining = text.Trim();

            // Every later loop bound comes from this card, so it must be read first; a negative
            // count read here just makes the matching loop run zero times.
            double[] v = NextTextRecord(ref remaining, "CONTROL CARD I", 22);
            NumOfAirways = TextInt(v[0]);
            NumOfFans = TextInt(v[1]);
            NumOfFires = TextInt(v[2]);
            NumOfJunctions = TextInt(v[3]);
            OmitJunctions = TextInt(v[4]);
            NetworkOnly = TextInt(v[5]);
            ReferenceTemperature = v[6];
            MaxTemperatureIterations = TextInt(v[7]);
            MaxDynamicIterations = TextInt(v[8]);
            TemperatureOnly = TextInt(v[9]);
            TimeIncrement = v[10];
            TimeSpan = v[11];
            TimeAfterEvent = v[12];
            OutputDetail = TextInt(v[13]);
            TimeIntervalForReport = v[14];
            TimeIntervalForVerboseReport = v[15];
            TimeIntervalForModelQuery = v[16];
            TransientState = TextInt(v[17]);
            ReferenceDensity = v[18];
            NumOfAtmosphereJunctions = TextInt(v[19]);
            FanCurveBoundry = TextInt(v[20]);
            AvgValueDataPresent = TextInt(v[21]);

            // Objects are added to their lists as soon as they are read, so a FormatException
            // part-way leaves the records read so far in Airways, Junctions, Fans and so on.
            for (int index = 0; index < NumOfAirways; index++)
            {
                v = NextTextRecord(ref remaining, "AIRWAY", 15);
                Airway airway = CreateAirway();
                airway.Number = TextInt(v[0]);
                airway.StartJunction = TextInt(v[1]);
                airway.EndJunction = TextInt(v[2]);
                airway.Type = TextInt(v[3]);
                airway.Resistance = v[4];
                airway.FlowRate = v[5];
                airway.FrictionFactor = v[6];
                airway.Length = v[7];
                airway.CrossSectionalArea = v[8];
                airway.Perimeter = v[9];
                airway.ThermalDefusivity = v[10];
                airway.ThermalConductivity = v[11];
                airway.CH4EmissionRateAirway = v[12];
                airway.CH4EmissionRateSurfArea = v[13];
                airway.RockTemperature = v[14];
                Airways.Add(airway);
            }

            // A count of 0 on control card I means one junction line per junction the airways name.
            int junctionCount = (NumOfJunctions > 0) ? NumOfJunctions : GetJunctionCount();
            for (int index = 0; index < junctionCount; index++)
            {
                v = NextTextRecord(ref remaining, "JUNCTION", 4);
                Junction junction = CreateJunction();
                junction.Number = TextInt(v[0]);
                junction.Temperature = v[1];
                junction.Elevation = v[2];
                junction.CH4InitialConc = v[3];
                Junctions.Add(junction);
            }
            // This runs after all junction lines are read and before the atmosphere records, whose
            // lookups below need the Junctions list to be complete.
            CheckAirwayJunctions();

            for (int index = 0; index < NumOfAtmosphereJunctions; index++)
            {
                v = NextTextRecord(ref remaining, "ATMOSPHERE JUNCTION", 2);
                int number = TextInt(v[0]);
                // Find returns the first junction with that number; the record only marks an
                // existing junction and never adds one.
                Junction junction = Junctions.Find(j => j.Number == number);
                if (junction == null)
                {
                    throw new FormatException("ATMOSPHERE JUNCTION " + number + " IS NOT DEFINED");
                }
                junction.IsInAtmosphere = true;
                junction.AtmosphereJuncType = TextInt(v[1]);
            }

            // Each fan takes three consecutive lines, for example "12,3,2" (airway 12, three
            // points), then "100,200,300" as airflows and "5,4,2" as pressures.
            for (int index = 0; index < NumOfFans; index++)
            {
                v = NextTextRecord(ref remaining, "FAN CARD I", 3);
                Fan fan = new Fan();
                fan.AirwayNo = TextInt(v[0]);
                fan.DataCount = TextInt(v[1]);
                fan.CurveFittingMethod = TextInt(v[2]);
                // DataCount is checked before the next two lines are read, because it becomes
                // their required value count; a count of 0 would otherwise turn off the length
                // check in NextTextRecord.
                if (fan.DataCount < 1)
                {
                    throw new FormatException("FAN " + fan.AirwayNo + " HAS NO CURVE POINTS");
                }
                double[] airflows = NextTextRecord(ref remaining, "FAN CARD II", fan.DataCount);
                double[] pressures = NextTextRecord(ref remaining, "FAN CARD III", fan.DataCount);
                // Airflows and pressures are paired by position, so the point-th airflow goes with
                // the point-th pressure.
                for (int point = 0; point < fan.DataCount; point++)
                {
                    fan.AddData(airflows[point], pressures[point]);
                }
                Fans.Add(fan);
            }

            for (int index = 0; index < NumOfFires; index++)
            {
                v = NextTextRecord(ref remaining, "FIRE", 9);
                Fire fire = new Fire();
                fire.AirwayNo = TextInt(v[0]);
                fire.ContamFlowRate = v[1];
                fire.ContamConcentration = v[2];
                fire.HeatInput = v[3];
                fire.O2ConcLeavingFire = v[4];
                fire.ContamPerCuFtO2 = v[5];
                fire.HeatPerCuFtO2 = v[6];
                fire.StandardAirFlow = v[7];
                fire.TransitionTime = v[8];
                Fires.Add(fire);
            }

            // Control card II always follows the last fire record; with NumOfFires set wrong, a
            // fire line or this card lands on the wrong record and usually fails the value count.
            v = NextTextRecord(ref remaining, "CONTROL CARD II", 10);
            StartJunction = TextInt(v[0]);
            StartJunctionTemperature = v[1];
            TimeEquillibrium = v[2];
            FumeCriteria = v[3];
            CH4Criteria = v[4];
            TemperatureCriteria = v[5];
            PressureDropWarningLimit = v[6];
            FumeWarningLimit = v[7];
            CH4WarningLimit = v[8];
            TemperatureLimit = v[9];

            // The average-values line is expected only when this flag is 1 or more; otherwise the
            // next line is read as a time-table record.
            if (AvgValueDataPresent >= 1)
            {
                v = NextTextRecord(ref remaining, "AVERAGE VALUES", 6);
                AverageDiffusivity = v[0];
                AverageConductivity = v[1];
                AverageFrictionFactor = v[2];
                AverageLength = v[3];
                AverageCrossSection = v[4];
                AveragePerimiter = v[5];
            }

            // Every line left after the fixed records is a time-table record, so a stray extra
            // line fails as a time-table record.
            while (remaining.Length > 0)
            {
                // A count of 0 skips the length check, since each table has its own length,
                // checked per case below.
                v = NextTextRecord(ref remaining, "TIME TABLE", 0);
                // Records with fewer than three values get table 0 and fall to the default case,
                // which is why the cases below can read v[2] before their own length check.
                int table = (v.Length >= 3) ? TextInt(v[0]) : 0;
                switch (table)
                {
                    case 1:
                        CheckTimeTableRecord(v, 4);
                        AirwayNormalEvent ane = new AirwayNormalEvent();
                        ane.AirwayNo = TextInt(v[2]);
                        ane.StandardResistance = v[3];
                        SetTextTimeTableEvent(ane, v);
                        AirwayNormalEvents.Add(ane);
                        break;
                    // Table 2 is laid out as table, time, airway, point count, then airflow and
                    // pressure pairs, e.g. "2,30,7,2,100,5,200,3" is eight values for two points.
                    case 2:
                        FanEvent fe = new FanEvent();
                        fe.AirwayNo = TextInt(v[2]);
                        // The guard keeps a three-value record from indexing past the end; its
                        // count of 0 is then rejected just below.
                        fe.Count = (v.Length > 3) ? TextInt(v[3]) : 0;
                        if (fe.Count < 1)
                        {
                            throw new FormatException("FAN EVENT FOR AIRWAY " + fe.AirwayNo + " HAS NO CURVE POINTS");
                        }
                        // Four fixed values plus two per point: with Count 2 the record must hold
                        // exactly 8 values.
                        CheckTimeTableRecord(v, 4 + 2 * fe.Count);
                        for (int point = 0; point < fe.Count; point++)
                        {
                            // Point p takes its airflow from index 4+2p and its pressure from
                            // 5+2p, so point 1 uses v[6] and v[7].
                            fe.AddData(v[4 + 2 * point], v[5 + 2 * point]);
                        }
                        SetTextTimeTableEvent(fe, v);
                        FanEvents.Add(fe);
                        break;
                    case 3:
                        CheckTimeTableRecord(v, 11);
                        FireSourceEvent fse = new FireSourceEvent();
                        fse.AirwayNo = TextInt(v[2]);
                        fse.ContamFlowRate = v[3];
                        fse.ContamConcentration = v[4];
                        fse.HeatInput = v[5];
                        fse.O2ConcLeavingFire = v[6];
                        fse.ContamPerCuFtO2 = v[7];
                        fse.HeatPerCuFtO2 = v[8];
                        fse.StandardAirFlow = v[9];
                        fse.TransitionTime = v[10];
                        SetTextTimeTableEvent(fse, v);
                        FireSourceEvents.Add(fse);
                        break;
                    case 4:
                        CheckTimeTableRecord(v, 3);
                        ClearFireEvent cfe = new ClearFireEvent();
                        cfe.AirwayNo = TextInt(v[2]);
                        SetTextTimeTableEvent(cfe, v);
                        ClearFireEvents.Add(cfe);
                        break;
                    case 5:
                        CheckTimeTableRecord(v, 3);
                        ChangeTimeIncrementEvent ctie = new ChangeTimeIncrementEvent();
                        // Example: "5,120,0.5" sets a time increment of 0.5 at time stamp 120.
                        ctie.TimeIncrement = v[2];
                        SetTextTimeTableEvent(ctie, v);
                        ChangeTimeIncrementEvents.Add(ctie);
                        break;
                    case 6:
                        CheckTimeTableRecord(v, 3);
                        ChangeOutputTimeIntervalEvent cotie = new ChangeOutputTimeIntervalEvent();
                        cotie.TimeIntervalForReport = v[2];
                        SetTextTimeTableEvent(cotie, v);
                        ChangeOutputTimeIntervalEvents.Add(cotie);
                        break;
                    case 7:
                        CheckTimeTableRecord(v, 3);
                        ShowDetailedJunctionOutputEvent sdjoe = new ShowDetailedJunctionOutputEvent();
                        sdjoe.JunctionNo = TextInt(v[2]);
                        SetTextTimeTableEvent(sdjoe, v);
                        ShowDetailedJunctionOutputEvents.Add(sdjoe);
                        break;
                    default:
                        throw new FormatException("TIME TABLE RECORD " + string.Join(",", v) + " HAS NO TABLE NUMBER 1 TO 7");
                }
            }

            // This flag is set only after every record has been read; any exception above leaves
            // it unchanged.
            LegacyFormatLoadSuccessful = true;
        }

        /// <summary>
        /// Takes the next line off the text and reads its comma-separated numbers; count > 0 is the
        /// number of values the record must hold.
        /// </summary>
        private double[] NextTextRecord(ref string remaining, string record, int count)
        {
            // An empty remainder means the text ended before a record the layout still requires,
            // and the record name in the message tells which one.
            if (remaining.Length == 0)
            {
                throw new FormatException("RECORD " + record + " IS MISSING");
            }
            // Without a further newline the rest of the text is the last line.
            int end = remaining.IndexOf(Environment.NewLine);
            string line = (end >= 0) ? remaining.Substring(0, end) : remaining;
            // The remainder is advanced before the line is checked, so a malformed line is already
            // consumed when the exception is thrown.
            remaining = LoadToNextLine(remaining);
            string[] fields = line.Split(',');
            // A record with the wrong number of fields fails as a whole here, before any field is
            // parsed.
            if (count > 0 && fields.Length != count)
            {
                throw new FormatException("RECORD " + record + " NEEDS " + count + " VALUES: " + line);
            }
            double[] values = new double[fields.Length];
            for (int index = 0; index < fields.Length; index++)
            {
                // NaN is passed as the default, so a field ParseFloat cannot read comes back as
                // NaN and is reported as not a number.
                values[index] = ParseFloat(fields[index], double.NaN);
                if (double.IsNaN(values[index]))
                {
                    throw new FormatException("RECORD " + record + " HOLDS '" + fields[index] + "', NOT A NUMBER: " + line);
                }
            }
            return values;
        }

        /// <summary>
        /// A value that must be a whole number.
        /// </summary>
        private static int TextInt(double value)
        {
            // A fractional value such as 2.5 fails the Floor test, so it is rejected and never
            // truncated. Infinity passes the Floor test but fails the range test. 3.0 passes and
            // becomes 3.
            if (value != Math.Floor(value) || Math.Abs(value) > int.MaxValue)
            {
                throw new FormatException(value + " IS NOT A WHOLE NUMBER");
            }
            return (int)value;
        }

        /// <summary>
        /// Throws unless a time-table record holds the given number of values.
        /// </summary>
        private static void CheckTimeTableRecord(double[] values, int count)
        {
            // Callers reach this only with at least three values, so values[0] used in the message
            // is always present.
            if (values.Length != count)
            {
                throw new FormatException("TIME TABLE " + values[0] + " RECORD NEEDS " + count + " VALUES: " + string.Join(",", values));
            }
        }

        /// <summary>
        /// Sets the event type (the table number) and the time stamp (minutes) of a time-table event.
        /// </summary>
        private static void SetTextTimeTableEvent(SimulationEvent e, double[] values)
        {
            e.EventType = TextInt(values[0]);
            // The time stamp is kept as read and may be fractional, unlike the table number, which
            // goes through TextInt.
            e.TS = values[1];
        }
    }
}
