using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;
using System.Collections.Generic;
using MELVANIA.Events;
using MELVANIA.Events.AirwayEvents;
using MELVANIA.Events.SettingEvents;

namespace MELVANIA
{
    /// <summary>
    /// A class that stores and manages state data for a running instance of MFire.
    /// </summary>
    public partial class MFireConfig : System.IDisposable
    {
        /// <summary>
        /// Convenience function for converting between metric and imperial units in MFire config files (XML, mfire1, or VDS)
        /// </summary>
        /// <param name="filename">The file to load and convert from</param>
        /// <param name="SourceUnits">The units of the file referenced by filename</param>
        /// <param name="TargetUnits">Units to produce in the resulting structure or output</param>
        /// <returns>A fully initialized MFireConfig object, with units specified in TargetUnits, or null on error</returns>
        public static MFireConfig ConvertMFire(string filename, EngineeringUnits SourceUnits, EngineeringUnits TargetUnits)
        {
            // Stays null on every error path. Callers must check for null instead of catching
            // exceptions, because load failures are only logged.
            MFireConfig config = null;

            if (filename != null && File.Exists(filename))
            {
                // The file type is chosen only by a case-sensitive suffix. Database and VDS files
                // take the first branch. Apart from ".TXT", upper-case extensions fall through to
                // the unsupported-type message.
                if (!filename.EndsWith(".vds") && !filename.EndsWith(".db"))
                {
                    if (filename.EndsWith(".xml"))
                    {
                        try
                        {
                            // try to load the XML

                            XmlSerializer xmlDeserializer = new XmlSerializer(typeof(MFireConfig));

                            using FileStream inputStream = new FileStream(filename, FileMode.Open);
#pragma warning disable 1591

                            config = xmlDeserializer.Deserialize(inputStream) as MFireConfig;

#pragma warning restore 1591
                            // This flag is set after a successful XML load, even though the format
                            // is not legacy text.
                            config.LegacyFormatLoadSuccessful = true;
                            inputStream.Close();

                            // Converting a file to the units it already uses is treated as an
                            // error, and null is returned. This check applies only to XML input,
                            // because only XML carries its own InputUnits. For text and database
                            // input, InputUnits is taken from SourceUnits.
                            if (config.InputUnits == TargetUnits)
                            {
                                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "The source XML configuration file is already in the requested engineering units");
                                config = null;
                            }
                        }
                        catch (Exception ex)
                        {
                            // it failed
                            CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Error occurred while deserializing XML configuration");

                            CLogger.LogMsg(LogSeverityLevel.ERROR_MF, ex);

                            config = null;
                        }
                    }
                    else if (filename.EndsWith(".txt") || filename.EndsWith(".TXT") || filename.EndsWith(".dat"))
                    {
                        // it's likely a text file

                        // MFire 1 text files can have data as follows:
                        //
                        // name value name value...
                        //
                        // 1 2 3 4 5 6 7
                        //
                        //
                        // to normalise this, we rewrite the contents as comma-separated values,
                        // skipping lines that start with '$'.

                        // read in the contents:

                        StreamReader reader = new StreamReader(filename);

                        string data, formatted;

                        StringBuilder builder = new StringBuilder();

                        try
                        {
                            while ( (data = reader.ReadLine()) != null)
                            {
                                // Lines that start with '$' are dropped entirely and never reach
                                // the parser. The check is made before trimming, so a '$' that
                                // follows leading whitespace does not cause the line to be
                                // skipped.
                                if (!data.StartsWith("$"))
                                {
                                    formatted = data.Trim();

                                    // Runs of spaces are collapsed first so that each gap between
                                    // values becomes exactly one space. For example, "A   1 ,  2"
                                    // becomes "A 1 , 2" here, then "A 1,2" after the comma passes,
                                    // and finally "A,1,2".
                                    while (formatted.Contains("  "))
                                    {
                                        formatted = formatted.Replace("  ", " ");
                                    }

                                    // The spaces around commas must be removed before the last
                                    // replace turns every remaining space into a comma. Otherwise
                                    // " , " would produce empty fields such as "1,,,2".
                                    while (formatted.Contains(" ,"))
                                    {
                                        formatted = formatted.Replace(" ,", ",");
                                    }

                                    while (formatted.Contains(", "))
                                    {
                                        formatted = formatted.Replace(", ", ",");
                                    }

                                    // At this point every remaining single space is a value
                                    // separator. This makes whitespace-separated and
                                    // comma-separated legacy lines parse the same way.
                                    formatted = formatted.Replace(" ", ",");

                                    builder.AppendLine(formatted);
                                }
                            }

                            reader.Close();

                            config = new MFireConfig();
                            config.InputUnits = SourceUnits;
                            config.LoadValuesFromTextFile(builder.ToString());
                        }
                        catch (Exception mfex)
                        {
                            CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Error occurred while parsing legacy configuration file");

                            CLogger.LogMsg(LogSeverityLevel.ERROR_MF, mfex);

                            // A partially loaded text configuration is disposed before it is
                            // discarded. This closes its lists and database handle so that a
                            // failed parse does not leave them open.
                            if (config != null)
                            {
                                config.Dispose();
                            }

                            config = null;
                        }
                        finally
                        {
                            // The finally block also disposes the reader when the loop succeeds
                            // and has already closed it. A second close of the reader is harmless.
                            reader.Dispose();
                        }
                    }
                    else
                    {
                        config = null;
                        CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Unsupported configuration file type");
                    }
                }
                else
                {
                    // is a vent sim db file or a VDS file

                    config = new MFireConfig();
                    // The VDS input and output units are both fixed to metric here. The load call
                    // is given explicit units and does not use SourceUnits.
                    config.InputUnits = SourceUnits;
                    config.VDSInputUnits = EngineeringUnits.Metric;
                    config.VDSOutputUnits = EngineeringUnits.Metric;
                    config.LoadValuesFromVDSFile(filename, EngineeringUnits.Imperial, EngineeringUnits.Metric, EngineeringUnits.Metric);
                    // The loader logs its failure; null tells the caller, as on the other paths.
                    if (!config.SQLiteLoadSuccessful)
                    {
                        config.Dispose();
                        config = null;
                    }
                }
            }
            else
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Invalid filename or file not found");
            }

            // Every load path leaves config either null or loaded in its source units. Conversion
            // to TargetUnits happens only here, once, after loading succeeds.
            if (config != null)
            {
                config.ApplyEngineeringUnits(TargetUnits);
            }

            return config;
        }

        /// <summary>
        /// Saves the static engineering unit configuration portion of the MFireConfig object in XML format using the given file name
        /// </summary>
        /// <param name="filename">The file to save to, or using a leading dot extension, the name of the file (absolute path or not) in which to save</param>
        /// <param name="suppresslogmessage">Flag that indicates whether or not a log message should accompany the status of the save operation.</param>
        /// <returns>True on success, false on error</returns>
        public bool Save(string filename, bool suppresslogmessage) 
        {
            // Any serialization or IO failure is caught and reported as false. The log output can
            // be turned off, so callers must rely on the return value.
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MFireConfig));
                using TextWriter writer = new StreamWriter(filename);
                serializer.Serialize(writer, this);
                writer.Close();

                if (!suppresslogmessage)
                {
                    CLogger.LogMsg(LogSeverityLevel.INFO, "Configuration saved as XML: " + filename);
                }

                return true;
            }
            catch (Exception e)
            {
                if (!suppresslogmessage)
                {
                    CLogger.LogMsg(LogSeverityLevel.ERROR_MF, e);
                }
            }

            return false;
        }

        /// <summary>
        /// Saves the static engineering unit configuration portion of the MFireConfig object in XML format using the given file name.
        /// Outputs a default message upon success or failure.
        /// </summary>
        /// <param name="filename">The file to save to, or using a leading dot extension, the name of the file (absolute path or not) in which to save</param>
        /// <returns>True on success, false on error</returns>
        public bool Save(string filename)
        {
            return Save(filename, false);
        }

        /// <summary>
        /// Constructs a new MFireConfig simulation configuration container
        /// </summary>
        public MFireConfig()
        {
            // A new configuration starts idle, in imperial units, and not validated. Loaders must
            // set InputUnits before loading values that depend on units.
            ActivePhase = MFirePhase.MFireIdle;
            DynamicIterationCounter = 0;
            InputUnits = EngineeringUnits.Imperial;
            OutputUnits = EngineeringUnits.Imperial;
            LegacyFormatLoadSuccessful = false;
            ValidationSuccessful = false;
            
            // instantiate fields:

            Airways = new List<Airway>();
            Junctions = new List<Junction>();
            Fans = new List<Fan>();
            Fires = new List<Fire>();
            Meshes = new List<Mesh>();

            // events

            AirwayNormalEvents = new List<MELVANIA.Events.AirwayEvents.AirwayNormalEvent>();
            FanEvents = new List<MELVANIA.Events.AirwayEvents.FanEvent>();
            FireSourceEvents = new List<MELVANIA.Events.AirwayEvents.FireSourceEvent>();
            ClearFireEvents = new List<MELVANIA.Events.AirwayEvents.ClearFireEvent>();

            ChangeTimeIncrementEvents = new List<MELVANIA.Events.SettingEvents.ChangeTimeIncrementEvent>();
            ChangeOutputTimeIntervalEvents = new List<MELVANIA.Events.SettingEvents.ChangeOutputTimeIntervalEvent>();
            ShowDetailedJunctionOutputEvents = new List<MELVANIA.Events.SettingEvents.ShowDetailedJunctionOutputEvent>();
            ChangeParameterEvents = new List<MELVANIA.Events.SettingEvents.ChangeParameterEvent>();

            SimulationEvents = new List<MELVANIA.Events.SimulationEvent>();
        }

        /// <summary>
        /// Each list is cleared and then disposed if it implements IDisposable. The null checks let
        /// cleanup run on an object whose lists were replaced or cleared by deserialization. The
        /// database handle is closed last, after the lists are emptied.
        /// </summary>
        private void InternalCleanup()
        {
            IDisposable disposable;

            if (Airways != null) Airways.Clear();
            disposable = Airways as IDisposable;
            if (disposable != null) disposable.Dispose();

            if (Junctions != null) Junctions.Clear();
            disposable = Junctions as IDisposable;
            if (disposable != null) disposable.Dispose();

            if (Fans != null) Fans.Clear();
            disposable = Fans as IDisposable;
            if (disposable != null) disposable.Dispose();

            if (Fires != null) Fires.Clear();
            disposable = Fires as IDisposable;
            if (disposable != null) disposable.Dispose();

            if (Meshes != null) Meshes.Clear();
            disposable = Meshes as IDisposable;
            if (disposable != null) disposable.Dispose();

            // clean up events

            if (ChangeParameterEvents != null) ChangeParameterEvents.Clear();
            disposable = ChangeParameterEvents as IDisposable;
            if (disposable != null) disposable.Dispose();

            if (ShowDetailedJunctionOutputEvents != null) ShowDetailedJunctionOutputEvents.Clear();
            disposable = ShowDetailedJunctionOutputEvents as IDisposable;
            if (disposable != null) disposable.Dispose();

            if (ChangeOutputTimeIntervalEvents != null) ChangeOutputTimeIntervalEvents.Clear();
            disposable = ChangeOutputTimeIntervalEvents as IDisposable;
            if (disposable != null) disposable.Dispose();

            if (ChangeTimeIncrementEvents != null) ChangeTimeIncrementEvents.Clear();
            disposable = ChangeTimeIncrementEvents as IDisposable;
            if (disposable != null) disposable.Dispose();

            if (ClearFireEvents != null) ClearFireEvents.Clear();
            disposable = ClearFireEvents as IDisposable;
            if (disposable != null) disposable.Dispose();

            if (FireSourceEvents != null) FireSourceEvents.Clear();
            disposable = FireSourceEvents as IDisposable;
            if (disposable != null) disposable.Dispose();

            if (FanEvents != null) FanEvents.Clear();
            disposable = FanEvents as IDisposable;
            if (disposable != null) disposable.Dispose();

            if (AirwayNormalEvents != null) AirwayNormalEvents.Clear();
            disposable = AirwayNormalEvents as IDisposable;
            if (disposable != null) disposable.Dispose();

            CppSQL.Close();
        }

        /// <summary>
        /// Turns on or off the use of continuous simulation mode. In this mode, fundamental limitations of MFire are removed from execution.
        /// </summary>
        /// <param name="continuous">If true, continuous mode will be used when executing/simulating. Otherwise continuous mode is disabled.</param>
        public void SetContinuousMode(bool continuous)
        {
            continuousMode = continuous;
        }

        /// <summary>
        /// Gets value indicating if simulation will operate in continuous mode, in mid-development.
        /// </summary>
        /// <returns>If true, continuous mode will be used when executing/simulating. Otherwise continuous mode is not being used</returns>
        public bool GetContinuousMode()
        {
            return continuousMode;
        }

        /// <summary>
        /// (INTERNAL) Prepares for only the MFire 1A phase
        /// </summary>
        internal void InitMFire1A()
        {
            // Validation runs with outputFlag set to true, and the flag is reset to false
            // afterwards. If Validate throws, the flag is not reset before the exception is logged
            // and rethrown.
            try
            {
                // Phase 1A uses MARKY equal to 0, while phase 1B uses 1. This value is the only
                // difference between how the two phases prepare before validation.
                MARKY = 0;

                ActivePhase = MFirePhase.MFire1A;
                outputFlag = true;
                this.Validate();
                outputFlag = false;
            }
            catch(System.Exception ex)
            {
                // The exception is logged in full and then rethrown. This lets the caller stop the
                // run, because a partly initialised phase is not usable.
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "\r\n CRITICAL PROBLEM IN InitMFire1A. \r\n" + ex.ToString(), true);
                throw;
            }
        }

        /// <summary>
        /// (INTERNAL) Prepares for only the MFire 2 phase
        /// </summary>
        internal void InitMFire2()
        {
            try
            {
                MARKY = 0;

                ActivePhase = MFirePhase.MFire2;

                DynamicIterationCounter = 0;

                // INITIALIZATION

                MARKX = 1;

                MARKR = 0;
                MARKY = 0;

                DynamicIterationOutputOmittedFlag = 1;
                DynamicIterationAccumulatedTime = 0.0;
                LastControlVolumeIndex = 0;

                CLogger.LogMsg(LogSeverityLevel.INFO, "ENTERING DYNAMIC SIMULATION PART OF THE PROGRAM.");
                CLogger.LogMsg(LogSeverityLevel.INFO, "PREFIXED ACCURACY CRITERION = 0.0002 IN.W.G. PER MESH.");

                int k = 0;

                // The current flow and temperature values are copied into the intermediate fields
                // only when TransientState is 1. With any other value, both copy loops run zero
                // times.
                while (k < NumOfAirways && TransientState == (int)MFireTransientState.Transient)
                {
                    Airways[k].FlowRateInter = Airways[k].FlowRate;
                    Airways[k].RoadEndTemperatureInter = Airways[k].RoadEndTemperature;
                    Airways[k].RoadBegTemperatureInter = Airways[k].RoadBegTemperature;

                    k++;
                }

                int jx = 0;
                while (jx < NumOfJunctions && TransientState == (int)MFireTransientState.Transient)
                {
                    Junctions[jx].TemperatureInter = Junctions[jx].Temperature;
                    jx++;
                }

                MeshReformFlag = 0;
                TimeAfterEvent = 0;

                COutput.OutMsg("\r\n\r\n\r\n");
                COutput.OutMsg("\r\n ***********************************************************************");
                COutput.OutMsg("\r\n\r\n\r\n\r\n" +
                                    "                  " + 
                                    "NON-STEADY STATE SIMULATION OUTPUT\r\n");
                COutput.OutData("\"NON-STEADY STATE SIMULATION OUTPUT\"\r\n");

                if (TransientState == (int)MFireTransientState.Transient)
                {
                    COutput.OutMsg("\r\n" +
                                        "               " + 
                                        "---FOR CONCENTRATION CALCULATION ONLY---");
                }

                // MF2_INIT runs before the junction adjacency is rebuilt. This means any
                // airway-junction links it reads are still the ones from the previous build.
                MF2_INIT(1);

                // The starting increment is kept in TimeSpanIncrement so that events that later
                // change TimeIncrement can still refer to the original value.
                this.TimeSpanIncrement = this.TimeIncrement; // save the time increment

                // The adjacency lists are cleared first because InitMFire2 may run more than once.
                // Without clearing, airway indices would be added again on each call.
                for (int j = 0; j < Junctions.Count; j++)
                {
                    Junctions[j].EnteringAirways.Clear();
                    Junctions[j].ExitingAirways.Clear();
                }

                // Each airway is matched to junctions by comparing junction numbers, not list
                // positions. The index stored is the airway's position in Airways, not its Number.
                // The scan is O(airways × junctions). An airway whose start and end are the same
                // junction is added to both lists of that junction.
                for (int airwayIdx = 0; airwayIdx < Airways.Count; airwayIdx++)
                {
                    int startJunc = Airways[airwayIdx].StartJunction;
                    int endJunc = Airways[airwayIdx].EndJunction;

                    for (int j = 0; j < Junctions.Count; j++)
                    {
                        int junctionNumber = Junctions[j].Number;

                        if (junctionNumber == startJunc)
                        {
                            Junctions[j].ExitingAirways.Add(airwayIdx);
                        }

                        if (junctionNumber == endJunc)
                        {
                            Junctions[j].EnteringAirways.Add(airwayIdx);
                        }
                    }
                }

                // These strings are built only as text listings of the exiting and entering
                // airways for each junction.
                string NGOUT = " INIT:: NGOUT:\r\n";

                // This uses NumOfJunctions rather than Junctions.Count. The two must agree, or an
                // index will go out of range.
                for (int ik = 0; ik < NumOfJunctions; ik++)
                {
                    NGOUT += Junctions[ik].Number.ToString("0") + ": ";

                    for (int LN4 = 0; LN4 < Junctions[ik].ExitingAirways.Count; LN4++)
                    {
                        NGOUT += Airways[Junctions[ik].ExitingAirways[LN4]].Number.ToString("0") + " ";
                    }

                    NGOUT += "\r\n";
                }

                string NGIN = " INIT:: NGIN:\r\n";

                for (int ik = 0; ik < NumOfJunctions; ik++)
                {
                    NGIN += Junctions[ik].Number.ToString("0") + ": ";

                    for (int LN4 = 0; LN4 < Junctions[ik].EnteringAirways.Count; LN4++)
                    {
                        NGIN += Airways[Junctions[ik].EnteringAirways[LN4]].Number.ToString("0") + " ";
                    }

                    NGIN += "\r\n";
                }

                // MARKR was set to 0 above, so this separator line is always written.
                if (MARKR == 0)
                {
                    COutput.OutMsg("\r\n\r\n\r\n ***********************************************************************\r\n\r\n\r\n");
                }
            }
            catch(System.Exception ex)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "\r\n CRITICAL PROBLEM IN InitMFire2. \r\n" + ex.ToString(), true);
                throw;
            }
        }

        /// <summary>
        /// (INTERNAL) Completes the MFire phases 1A and 2, results in MFire Phase 1B
        /// </summary>
        internal void InitMFire1B()
        {
            try
            {
                MARKY = 1;

                ActivePhase = MFirePhase.MFire1B;
                outputFlag = true;
                this.Validate();
                outputFlag = false;
            }
            catch (System.Exception ex)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "\r\n CRITICAL PROBLEM IN InitMFire1B. \r\n" + ex.ToString(), true);
                throw;
            }
        }
    }
}
