using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace MELVANIA
{
    [XmlRoot("MFireConfig", IsNullable = false)]
    public partial class MFireConfig : IDisposable
    {
        #region PRIVATE CONSTANTS
        /**
        <summary>
        Contains constant values that were implemented for MFire.
        </summary>
        */
        private static int BIGMODEL;

        /**
        <summary>
        Contains one of several constant variables that were implemented for MFire.
        </summary>
        */
        private static int NMZ;

        /**
        <summary>
        Contains one of several constant variables that were implemented for MFire.
        </summary>
        */
        private static int IMX;

        /**
        <summary>
        Contains one of several constant variables that were implemented for MFire.
        </summary>
        */
        private static int IMY;

        /**
        <summary>
        Contains one of several constant variables that were implemented for MFire.
        </summary>
        */
        private static int NXX;

        /**
        <summary>
        Contains the maximum amount of airways allowed in a MFire analysis.
        </summary>
        */
        private static int MAXAIRWAYNUMBER;

        /**
        <summary>
        Contains the maximum amount of junctions allowed in a MFire analysis.
        </summary>
        */
        private static int MAXJUNCTIONNUMBER;

        /**
        <summary>
        Encrpts the configuration
        </summary>
        */
        private static bool EncryptMe;


        /**
        <summary>
        Database
        </summary>
        */
        private static CppSQL MyDB;

        /**
        <summary>
        Specifies whether timing data is written.
        </summary>
        */
        private static bool DoTiming = false;

        #endregion

        #region PRIVATE MEMBER VARIABLES
        private int[] AirwaysSortedByRQ;
        private MeshEntry[] BaseAirways;
        private int[] BaseStartJunctions;
        private int[] BaseEndJunctions;
        private int[] SortedJunctionsNo;
        private int[] SortedJunctionsIx;
        private int[] RecircAirways;
        private Estimate[] Estimates;
        private double[] IterNVPVariation;
        private int LastControlVolumeIndex;
        private ControlVolumeData[] ControlVolumes;
        private ControlVolumeIterationData[] DataTransfer;
        private int[] ITITLE;
        private int NCOMT1;
        private int NCOMTS;
        private int NCOMT2;
        private int LLINE;
        private int MARKR;
        private int MARKX;
        private int MARKY;
        private int DynamicIterationCounter;
        private int DynamicIterationOutputOmittedFlag;
        private double DynamicIterationAccumulatedTime;
        private MFirePhase ActivePhase;
        private int NumOfMeshes;
        private int NumOfNonStartAtmosJuncts;
        private int MeshReformFlag;
        private int MaxJunctionNumber;
        private static int SearchInt;
        private int NumOfFanCoefficients;
        private double SumOfNVPCorrection;
        private OmittedAirwayData[] AirwaysOmitted;
        private int OmittedAirwayIndex;
        internal double TimeSpanIncrement;
        private double FirstIntervalAirflowChange;
        private bool outputFlag;
        private bool continuousMode;

        #endregion

       
        #region INTERNAL OVERRIDABLE MEMBER VARIABLES
        /**
        <summary>
        Specifies the engineering units used for outputs.
        </summary>
        <remarks>Follows the EngineeringUnits enumeration.</remarks>
        */
        [XmlIgnore()]
        internal EngineeringUnits OutputUnits;

        /**
        <summary>
        Specifies the engineering units used for VDS outputs.
        </summary>
        <remarks>Follows the EngineeringUnits enumeration.</remarks>
        */
        [XmlIgnore()]
        internal EngineeringUnits VDSOutputUnits;

        /**
        <summary>
        Specifies the engineering units used for VDS Airway outputs.
        </summary>
        <remarks>Follows the EngineeringUnits enumeration.</remarks>
        */
        [XmlIgnore()]
        internal EngineeringUnits VDSInputUnits;


        /**
        <summary>
        Specifies whether the Configuration file loaded correctly.
        </summary>
        <returns>
        Returns true if file loaded correctly, false otherwise.
        </returns>
        */
        [XmlIgnore()]
        internal bool LegacyFormatLoadSuccessful = false;


        /**
        <summary>
        Specifies whether the database file loaded correctly.
        </summary>
        <returns>
        Returns true if file loaded correctly, false otherwise.
        </returns>
        */
        [XmlIgnore()]
        internal bool SQLiteLoadSuccessful = false;


        /**
        <summary>
        Specifies whether the configuration passes all input constraints enforcement.
        </summary>
        <returns>
        Returns true if the configuration pass validation, false otherwise.
        </returns>
        */
        [XmlIgnore()]
        internal bool ValidationSuccessful = false;

        /**
        <summary>
        Contains the list of simulation events.
        </summary>
        <returns>List of SimulationEvent objects</returns>
        */
        [XmlIgnore()]
        internal List<MELVANIA.Events.SimulationEvent> Events = null;
        #endregion

        #region OBJECT MEMBER VARIABLES

        /**
        <summary>
        Contains a list of Airway objects that is a member of this configuration.
        </summary>
        <returns>List of Airway objects</returns>
        */
        public List<Airway> Airways = new List<Airway>();

        /**
        <summary>
        Contains a list of Junction objects that is a member of this configuration.
        </summary>
        <returns>List of Junction objects</returns>
        */
        public List<Junction> Junctions = new List<Junction>();

        /**
        <summary>
        Contains a list of Fan objects that is a member of this configuration.
        </summary>
        <returns>List of Fan objects</returns>
        */
        public List<Fan> Fans = new List<Fan>();

        /**
        <summary>
        Contains a list of Fire objects that is a member of this configuration.
        </summary>
        <returns>List of Fire objects</returns>
        */
        public List<Fire> Fires = new List<Fire>();

        /**
        <summary>
        Contains a list of AirwayNormalEvent objects that is a member of this configuration.
        </summary>
        <returns>List of AirwayNormalEvent objects</returns>
        */
        public List<MELVANIA.Events.AirwayEvents.AirwayNormalEvent> AirwayNormalEvents = new List<MELVANIA.Events.AirwayEvents.AirwayNormalEvent>();

        /**
        <summary>
        Contains a list of FanEvent objects that is a member of this configuration.
        </summary>
        <returns>List of FanEvent objects</returns>
        */
        public List<MELVANIA.Events.AirwayEvents.FanEvent> FanEvents = new List<MELVANIA.Events.AirwayEvents.FanEvent>();

        /**
        <summary>
        Contains a list of FireSourceEvent objects that is a member of this configuration.
        </summary>
        <returns>List of FireSourceEvent objects</returns>
        */
        public List<MELVANIA.Events.AirwayEvents.FireSourceEvent> FireSourceEvents = new List<MELVANIA.Events.AirwayEvents.FireSourceEvent>();

        /**
        <summary>
        Contains a list of ClearFireEvent objects that is a member of this configuration.
        </summary>
        <returns>List of ClearFireEvent objects</returns>
        */
        public List<MELVANIA.Events.AirwayEvents.ClearFireEvent> ClearFireEvents = new List<MELVANIA.Events.AirwayEvents.ClearFireEvent>();

        /**
        <summary>
        Contains a list of ChangeTimeIncrementEvent objects that is a member of this configuration.
        </summary>
        <returns>List of ChangeTimeIncrementEvent objects</returns>
        */
        public List<MELVANIA.Events.SettingEvents.ChangeTimeIncrementEvent> ChangeTimeIncrementEvents = new List<MELVANIA.Events.SettingEvents.ChangeTimeIncrementEvent>();

        /**
        <summary>
        Contains a list of ChangeOutputTimeIntervalEvent objects that is a member of this configuration.
        </summary>
        <returns>List of ChangeOutputTimeIntervalEvent objects</returns>
        */
        public List<MELVANIA.Events.SettingEvents.ChangeOutputTimeIntervalEvent> ChangeOutputTimeIntervalEvents = new List<MELVANIA.Events.SettingEvents.ChangeOutputTimeIntervalEvent>();

        /**
        <summary>
        Contains a list of ShowDetailedJunctionOutputEvent objects that is a member of this configuration.
        </summary>
        <returns>List of ShowDetailedJunctionOutputEvent objects</returns>
        */
        public List<MELVANIA.Events.SettingEvents.ShowDetailedJunctionOutputEvent> ShowDetailedJunctionOutputEvents = new List<MELVANIA.Events.SettingEvents.ShowDetailedJunctionOutputEvent>();

        /**
        <summary>
        Contains a list of ChangeParameterEvent objects that is a member of this configuration.
        </summary>
        <returns>List of ChangeParameterEvent objects</returns>
        */
        public List<MELVANIA.Events.SettingEvents.ChangeParameterEvent> ChangeParameterEvents = new List<MELVANIA.Events.SettingEvents.ChangeParameterEvent>();

        /**
        <summary>
        Contains a list of SimulationEvent objects that is a member of this configuration.
        </summary>
        <returns>List of SimulationEvent objects</returns>
        */
        public List<MELVANIA.Events.SimulationEvent> SimulationEvents = new List<MELVANIA.Events.SimulationEvent>();

        /**
        <summary>
        Contains a list of Mesh objects that will be analyzed in this configuration.
        </summary>
        <returns>List of Mesh objects</returns>
        */
        public List<Mesh> Meshes = new List<Mesh>();

        #endregion

        #region PUBLIC MEMBER VARIABLES
        /**
        <summary>
        Specifies the engineering units used for inputs.
        </summary>
        <remarks>Follows the EngineeringUnits enumeration.</remarks>
        */
        public EngineeringUnits InputUnits;

        /**
        <summary>
        Specifies whether simulation should automatically be run when the configuration is loaded.
        </summary>
        <remarks>Defaults to false. If true, "RunAndCloseMFire" as the first command line argument is not needed.</remarks>
        */
        public bool AutoStart;

        /**
        <summary>
        Specifies the number of airways defined in the configuration.
        </summary>
        <remarks>Used for legacy input format only. Automatically calculated when using SQLite.</remarks>
        */
        public int NumOfAirways;

        /**
        <summary>
        Specifies the number of fans defined in the configuration.
        </summary>
        <remarks>Used for legacy input format only. Automatically calculated when using SQLite.</remarks>
        */
        public int NumOfFans;

        /**
        <summary>
        Specifies the number of fires defined in the configuration.
        </summary>
        <remarks>Used for legacy input format only. Automatically calculated when using SQLite.</remarks>
        */
        public int NumOfFires;

        /**
        <summary>
        Specifies the number of junctions defined in the configuration.
        </summary>
        <remarks>Used for legacy input format only. Automatically calculated when using SQLite.</remarks>
        */
        public int NumOfJunctions;

        /**
        <summary>
        Specifies whether the junction related outputs should be omitted or not.
        </summary>
        <remarks>Legacy input only, but soon to be deprecated.</remarks>
        */
        public int OmitJunctions;

        /**
        <summary>
        Specifies whether the simulation is limited to network calculation only.
        </summary>
        <remarks>If true, then external data and dynamic forces are ignored. Legacy input format only and soon to be deprecated.</remarks>
        */
        public int NetworkOnly;

        /**
        <summary>
        Specifies the reference temperature used in simulation in Celsius.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public double ReferenceTemperature;

        /**
        <summary>
        Specifies the maximum temperature iterations allowed.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public int MaxTemperatureIterations;

        /**
        <summary>
        Specifies the maximum dynamic iterations allowed.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public int MaxDynamicIterations;

        /**
        <summary>
        Specifies whether the simulation is limited to temperature only analysis.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public int TemperatureOnly;

        /**
        <summary>
        Specifies the initial length of time, in seconds, for simulation analysis time step.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public double TimeIncrement;

        /**
        <summary>
        Specifies the total length of time, in seconds, for the simulation analysis.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public double TimeSpan;

        /**
        <summary>
        Specifies the time, in seconds, elapsed after an event and after the increase of analysis time step.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public double TimeAfterEvent;

        /**
        <summary>
        Specifies the level of details included in the outputs.
        </summary>
        <remarks>1: Prints msg.out file and all sheets of the excel file (detailed output). 2: Prints msg.out and the Airway, Junctions, and SimilevelMaximumLevel sheets of excel file (summary output). 3: Prints msg.out file and the Fire and MineSummary sheets of the excel file (fire event monitoring report).</remarks>
        */
        public int OutputDetail;

        /**
        <summary>
        Specifies the time intervals used to print results in Excel file.
        </summary>
        <remarks>Rrcommended value is greater than or equal to the TimeIncrement. When value is less than the TimeIncrement, detailed output is not printed in Excel file.</remarks>
        */
        public double TimeIntervalForReport;

        /**
        <summary>
        Specifies the time intervals used to print detailed results (airway and junction data) in Excel file.
        </summary>
        <remarks>Recommended value is greater than or equal to the TimeSpan. When value is less than the TimeSpan, the TimeIntervalForReport (whichever the smaller one) is used.</remarks>
        */
        public double TimeIntervalForVerboseReport;

        /**
        <summary>
        Specifies the time intervals for the simulator to pause and write small summary output in msg.out file.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public double TimeIntervalForModelQuery;

        /**
        <summary>
        Specifies whether fire is in steady state at first time increment.
        </summary>
        <remarks>If true, fire is considered to be in steady state.</remarks>
        */
        public int TransientState;

        /**
        <summary>
        Specifies the average air density throughout the entire network.
        </summary>
        <remarks>Recommended to be 0.0752 in English and 1.205 in metric units.</remarks>
        */
        public double ReferenceDensity;

        /**
        <summary>
        Specifies the number of atmosphere junctions.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public int NumOfAtmosphereJunctions;

        /**
        <summary>
        Specifies whether the fan curve shown in the graphical system should be kept when the system is modified.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public int FanCurveBoundry;

        /**
        <summary>
        Specifies whether the temperature data of Mean, Maximum, and Minimum are present in the input file.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public int AvgValueDataPresent;

        /**
        <summary>
        Specifies whether to set the starting junction temperature.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public int StartJunction;

        /**
        <summary>
        Specifies the starting junction temperature in Celsius if Start Junction is set to 2.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public double StartJunctionTemperature;

        /**
        <summary>
        Specifies the time required for complete mixing throughout the systems to occur in order for temperature at surface to be recorded.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public double TimeEquillibrium;

        /**
        <summary>
        Specifies the acceptable combustion product concentration for safe reentry after mitigation process.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public double FumeCriteria;

        /**
        <summary>
        Specifies the acceptable methane concentration for safe reentry after mitigation process.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public double CH4Criteria;

        /**
        <summary>
        Specifies the acceptable temperature for safe reentry after mitigation process.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public double TemperatureCriteria;

        /**
        <summary>
        Specifies the warning limit used for reporting excessive pressure drops in the system.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public double PressureDropWarningLimit;

        /**
        <summary>
        Specifies the warning limit used for reporting qat reentry criteria for combustion product.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public double FumeWarningLimit;

        /**
        <summary>
        Specifies the warning limit used for reporting qat reentry criteria for methane.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public double CH4WarningLimit;

        /**
        <summary>
        Specifies the warning limit used for reporting qat reentry criteria for temperature.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public double TemperatureLimit;

        /**
        <summary>
        Specifies the average thermal diffusivity throughout the entire network.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public double AverageDiffusivity;

        /**
        <summary>
        Specifies the average thermal conductivity throughout the entire network.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public double AverageConductivity;

        /**
        <summary>
        Specifies the average friction factor throughout the entire network.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public double AverageFrictionFactor;

        /**
        <summary>
        Specifies the average airway length throughout the entire network.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public double AverageLength;

        /**
        <summary>
        Specifies the average cross sectional area throughout the entire network.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public double AverageCrossSection;

        /**
        <summary>
        Specifies the average perimiter throughout the entire network.
        </summary>
        <remarks>Legacy input format only.</remarks>
        */
        public double AveragePerimiter;
        #endregion

        #region PRIVATE MEMBER FUNCTIONS
        /// <summary>
        /// Records how long a calculation step took and writes it to the timing table. It does
        /// nothing unless DoTiming is set. BaseStartTime and FunctionStartTime are
        /// Environment.TickCount readings taken by the caller.
        /// </summary>
        private void WriteTiming(int BaseStartTime, int FunctionStartTime, string FunctionName)
        {
            // Phase is filled in from ActivePhase below. It is then used to strip the phase prefix
            // from FunctionName.
            string Phase = null;
            if (DoTiming)
            {
                // TickCount is a millisecond count held in an int, so these differences are in
                // milliseconds.
                System.TimeSpan BaseCPUUsed = System.TimeSpan.FromMilliseconds(Environment.TickCount - BaseStartTime);
                System.TimeSpan LocalCPUUsed = System.TimeSpan.FromMilliseconds(Environment.TickCount - FunctionStartTime);
                // Only steps that took at least one tick are written. A step finishing inside the
                // same millisecond adds no row.
                if ((Environment.TickCount - FunctionStartTime) > 0)
                {
                    // The phase label must match the prefix the caller puts on FunctionName, or
                    // the Substring below cuts the wrong characters.
                    switch (ActivePhase)
                    {
                        case MFirePhase.MFire1A:
                            {
                                Phase = "1a";
                                break;
                            }

                        case MFirePhase.MFire1B:
                            {
                                Phase = "1b";
                                break;
                            }

                        case MFirePhase.MFire2:
                            {
                                Phase = "2";
                                break;
                            }
                    }
                    // FunctionName is expected to be the phase label, one separator character,
                    // then the name. For example, "1a_Setup" has Phase "1a" of length 2, so the
                    // Substring starts at index 3 with length 8 - 2 - 1 = 5 and gives "Setup".
                    string ShortFunctionName = FunctionName.Substring(Phase.Length + 1, FunctionName.Length - Phase.Length - 1);
                    // The time stored is the step's own elapsed milliseconds, measured from
                    // FunctionStartTime rather than BaseStartTime.
                    CppSQL.WriteTimingTable(Phase, ShortFunctionName.Trim(), (Environment.TickCount - FunctionStartTime));
                }
            }

        }

        /**
        <summary>
        Converts the input units to English if the user specified metric units in the inputs. Otherwise leaves in English.
        </summary>
        <returns>
        Returns a value representing what was converted </returns>
        <remarks>
        PLEASE NOTE: Pressures remain in gauge pressures throughout the MVSK3DOTNET project. They are converted
        to absolute pressures when needed for things such as initial conditions but all pressures are converted back
        to gauge when results leave the Quickwork function.
        </remarks>
        */
        private double ConvertInputUnits(ConversionType type, double value, EngineeringUnits units)
        {
            // Types that no case changes keep the value as given.
            double ReturnValue = value;

            // Just return the original value if units are in English
            if (units == EngineeringUnits.Imperial)
            {
                // Any unit setting other than English is treated as metric from here on.
                return value;
            }

            // Each metric case multiplies by a metric-to-English factor. ConvertOutputUnits
            // divides by the same factor, so a value sent through both comes back unchanged apart
            // from floating-point rounding.
            switch (type)
            {
                case ConversionType.Pressure:
                    {
                        ReturnValue = (MFireConvert.PASCALS_TO_INCH_WATER_GAUGE) * (value);
                        break;
                    }
                case ConversionType.Length:
                    {
                        ReturnValue = (MFireConvert.METERS_TO_FEET) * (value);
                        break;
                    }
                // Area uses the length factor passed to pow with 2, so it stays consistent with
                // Length rather than using a separate constant.
                case ConversionType.Area:
                    {
                        ReturnValue = (Module1.pow(MFireConvert.METERS_TO_FEET, 2) * (value));
                        break;
                    }
                // Volume uses the same length factor with 3, matching Length and Area.
                case ConversionType.Volume:
                    {
                        ReturnValue = (Module1.pow(MFireConvert.METERS_TO_FEET, 3)) * (value);
                        break;
                    }
                case ConversionType.Mass:
                    {
                        ReturnValue = (MFireConvert.KILOGRAMS_TO_POUNDS) * (value);
                        break;
                    }
                case ConversionType.Density:
                    {
                        ReturnValue = (MFireConvert.KILOGRAMS_PER_CUBIC_METER_TO_POUNDS_PER_CUBIC_FOOT) * (value);
                        break;
                    }
                case ConversionType.Airflow:
                    {
                        ReturnValue = (MFireConvert.CUBIC_METER_PER_SECOND_TO_CUBIC_FEET_PER_MINUTE) * (value);
                        break;
                    }
                // Temperature has an offset as well as a scale, so it goes through a function
                // instead of a single factor.
                case ConversionType.Temperature:
                    {
                        ReturnValue = (MFireConvert.CelciusToFarenheit(value));
                        break;
                    }
                case ConversionType.Resistance:
                    {
                        ReturnValue = (MFireConvert.RESISTANCE_CONV_FACTOR) * (value);
                        break;
                    }
                case ConversionType.FrictionFactor:
                    {
                        ReturnValue = (MFireConvert.FRICTION_FACTOR_CONV_FACTOR) * (value);
                        break;
                    }
                case ConversionType.ThermalDiffusivity:
                    {
                        ReturnValue = (MFireConvert.THERMAL_DIFFUSIVITY_CONV_FACTOR) * (value);
                        break;
                    }

                case ConversionType.ThermalConductivity:
                    {
                        ReturnValue = (MFireConvert.THERMAL_CONDUCTIVITY_CONV_FACTOR) * (value);
                        break;
                    }

                // Concentrations have no unit system, so they pass through unchanged.
                case ConversionType.Concentration:
                    {
                        break;
                    }
                case ConversionType.HeatInput:
                    {
                        ReturnValue = (MFireConvert.WATTS_TO_BTU_PER_MINUTE) * (value);
                        break;
                    }
                // CH4 production uses the same volume-rate factor as Airflow, so both quantities
                // share one scale.
                case ConversionType.CH4Production:
                    {
                        ReturnValue = (MFireConvert.CUBIC_METER_PER_SECOND_TO_CUBIC_FEET_PER_MINUTE) * (value);
                        break;
                    }
                // These per-oxygen-volume quantities are left as given in both unit systems.
                case ConversionType.ContamPerCuFtO2:
                    {
                        break;
                    }
                case ConversionType.HeatPerCuFtO2:
                    {
                        break;
                    }
                // This is a per-area, per-time rate, so it has its own constant instead of a
                // product of the length and time factors.
                case ConversionType.CH4EmissionRateSurfArea:
                    {
                        // kg/(m2.sec) to lb/(ft2.min)   19.67
                        ReturnValue = MFireConvert.EMISSION_RATE_SURFACE_AREA * value;
                        break;
                    }

            }

            // Any ConversionType value not listed here also falls through to this point unchanged.
            return ReturnValue;
        }

        /**
        <summary>
        This wrapper function converts the input units to English if the user specified metric units in the inputs. Otherwise leaves in English.
        </summary>
        <returns>A converted value</returns>
        <remarks>
        PLEASE NOTE: Pressures remain in gauge pressures throughout the MVSK3DOTNET project. They are converted
        to absolute pressures when needed for things such as initial conditions but all pressures are converted back
        to gauge when results leave the Quickwork function.
        </remarks>
        */
        private double ConvertInputUnits(ConversionType type, double value)
        {
            // Uses the configuration's InputUnits, so InputUnits must be set before any input
            // value is converted.
            return ConvertInputUnits(type, value, InputUnits);
        }

        /**
        <summary>
        Converts the output units to metric if the user specified metric units. Otherwise leaves in English.
        </summary>
        <returns>A converted value</returns>
        <remarks>
        PLEASE NOTE: Pressures remain in gauge pressures throughout the MVSK3DOTNET project. They are converted
        to absolute pressures when needed for things such as initial conditions but all pressures are converted back
        to gauge when results leave the Quickwork function.
        </remarks>
        */
        private double ConvertOutputUnits(ConversionType type, double value, EngineeringUnits units)
        {
            // Types that no case changes keep the value as given.
            double ReturnValue = value;

            // Just return the original value if units are in English
            if (units == EngineeringUnits.Imperial)
            {
                // Any unit setting other than English is treated as metric from here on.
                return value;
            }

            // Each case reverses the matching case in ConvertInputUnits by dividing by the same
            // factor. A factor of zero would make the result infinite or NaN.
            switch (type)
            {
                case ConversionType.Pressure:
                    {
                        ReturnValue = (value) / (MFireConvert.PASCALS_TO_INCH_WATER_GAUGE);
                        break;
                    }
                case ConversionType.Length:
                    {
                        ReturnValue = (value) / (MFireConvert.METERS_TO_FEET);
                        break;
                    }
                // This divides by the length factor passed to pow with 2, the reverse of the input
                // Area case.
                case ConversionType.Area:
                    {
                        ReturnValue = (value) / (Module1.pow(MFireConvert.METERS_TO_FEET, 2));
                        break;
                    }
                // This divides by the length factor passed to pow with 3, the reverse of the input
                // Volume case.
                case ConversionType.Volume:
                    {
                        ReturnValue = (value) / (Module1.pow(MFireConvert.METERS_TO_FEET, 3));
                        break;
                    }
                case ConversionType.Mass:
                    {
                        ReturnValue = (value) / (MFireConvert.KILOGRAMS_TO_POUNDS);
                        break;
                    }
                case ConversionType.Density:
                    {
                        ReturnValue = (value) / (MFireConvert.KILOGRAMS_PER_CUBIC_METER_TO_POUNDS_PER_CUBIC_FOOT);
                        break;
                    }
                case ConversionType.Airflow:
                    {
                        ReturnValue = (value) / (MFireConvert.CUBIC_METER_PER_SECOND_TO_CUBIC_FEET_PER_MINUTE);
                        break;
                    }
                // Temperature is the reverse of CelciusToFarenheit, with the offset handled inside
                // the function.
                case ConversionType.Temperature:
                    {
                        ReturnValue = MFireConvert.FarenheitToCelcius(value);
                        break;
                    }
                case ConversionType.Resistance:
                    {
                        ReturnValue = (value) / (MFireConvert.RESISTANCE_CONV_FACTOR);
                        break;
                    }
                case ConversionType.FrictionFactor:
                    {
                        ReturnValue = (value) / (MFireConvert.FRICTION_FACTOR_CONV_FACTOR);
                        break;
                    }
                case ConversionType.ThermalDiffusivity:
                    {
                        ReturnValue = (value) / (MFireConvert.THERMAL_DIFFUSIVITY_CONV_FACTOR);
                        break;
                    }

                case ConversionType.ThermalConductivity:
                    {
                        ReturnValue = (value) / (MFireConvert.THERMAL_CONDUCTIVITY_CONV_FACTOR);
                        break;
                    }

                // These unitless and per-oxygen-volume types pass through unchanged, as they do on
                // input.
                case ConversionType.Concentration:
                    {
                        break;
                    }
                case ConversionType.HeatInput:
                    {
                        ReturnValue = (value) / (MFireConvert.WATTS_TO_BTU_PER_MINUTE);
                        break;
                    }
                case ConversionType.CH4Production:
                    {
                        ReturnValue = (value) / (MFireConvert.CUBIC_METER_PER_SECOND_TO_CUBIC_FEET_PER_MINUTE);
                        break;
                    }
                case ConversionType.ContamPerCuFtO2:
                    {
                        break;
                    }
                case ConversionType.HeatPerCuFtO2:
                    {
                        break;
                    }
                // This is the reverse of the input emission-rate case, using the same constant.
                case ConversionType.CH4EmissionRateSurfArea:
                    {
                        // kg/(m2.sec) to lb/(ft2.min)   19.67
                        ReturnValue = value / MFireConvert.EMISSION_RATE_SURFACE_AREA;
                        break;
                    }
            }

            return ReturnValue;
        }

        /**
        <summary>
        This wrapper function converts the output units to metric if the user specified metric units. Otherwise leaves in English.
        </summary>
        <returns>A converted value</returns>
        <remarks>
        PLEASE NOTE: Pressures remain in gauge pressures throughout the MVSK3DOTNET project. They are converted
        to absolute pressures when needed for things such as initial conditions but all pressures are converted back
        to gauge when results leave the Quickwork function.
        </remarks>
        */
        private double ConvertOutputUnits(ConversionType type, double value)
        {
            // Uses the configuration's OutputUnits. VDS outputs must pass VDSOutputUnits to the
            // three-argument form instead.
            return ConvertOutputUnits(type, value, OutputUnits);
        }

        /**
        <summary>
        Converts the units to what is specified as target units.
        </summary>
        <returns>Absolutely converted value</returns>
        <remarks>
        PLEASE NOTE: Pressures remain in gauge pressures throughout the MVSK3DOTNET project. They are converted
        to absolute pressures when needed for things such as initial conditions but all pressures are converted back
        to gauge when results leave the Quickwork function.
        </remarks>
        */
        private double ConvertUnits(EngineeringUnits TargetUnits, ConversionType type, double value)
        {
            // Unlike the two methods above, this one does not look at the configuration's unit
            // settings. The value is taken to be in the opposite system from TargetUnits. If
            // TargetUnits is neither English nor Metric, the value is returned unchanged.
            double ReturnValue = value;

            // Convert everything from metric to English
            if (TargetUnits == EngineeringUnits.Imperial)
            {
                // This branch performs the same steps as the metric cases of ConvertInputUnits. A
                // change to one should be made in both.
                switch (type)
                {
                    case ConversionType.Pressure:
                        {
                            ReturnValue = (MFireConvert.PASCALS_TO_INCH_WATER_GAUGE) * (value);
                            break;
                        }
                    case ConversionType.Length:
                        {
                            ReturnValue = (MFireConvert.METERS_TO_FEET) * (value);
                            break;
                        }
                    case ConversionType.Area:
                        {
                            ReturnValue = (Module1.pow(MFireConvert.METERS_TO_FEET, 2) * (value));
                            break;
                        }
                    case ConversionType.Volume:
                        {
                            ReturnValue = (Module1.pow(MFireConvert.METERS_TO_FEET, 3)) * (value);
                            break;
                        }
                    case ConversionType.Mass:
                        {
                            ReturnValue = (MFireConvert.KILOGRAMS_TO_POUNDS) * (value);
                            break;
                        }
                    case ConversionType.Density:
                        {
                            ReturnValue = (MFireConvert.KILOGRAMS_PER_CUBIC_METER_TO_POUNDS_PER_CUBIC_FOOT) * (value);
                            break;
                        }
                    case ConversionType.Airflow:
                        {
                            ReturnValue = (MFireConvert.CUBIC_METER_PER_SECOND_TO_CUBIC_FEET_PER_MINUTE) * (value);
                            break;
                        }
                    // The value is taken as Celsius here and returned as Fahrenheit.
                    case ConversionType.Temperature:
                        {
                            ReturnValue = (MFireConvert.CelciusToFarenheit(value));
                            break;
                        }
                    case ConversionType.Resistance:
                        {
                            ReturnValue = (MFireConvert.RESISTANCE_CONV_FACTOR) * (value);
                            break;
                        }
                    case ConversionType.FrictionFactor:
                        {
                            ReturnValue = (MFireConvert.FRICTION_FACTOR_CONV_FACTOR) * (value);
                            break;
                        }
                    case ConversionType.ThermalDiffusivity:
                        {
                            ReturnValue = (MFireConvert.THERMAL_DIFFUSIVITY_CONV_FACTOR) * (value);
                            break;
                        }

                    case ConversionType.ThermalConductivity:
                        {
                            ReturnValue = (MFireConvert.THERMAL_CONDUCTIVITY_CONV_FACTOR) * (value);
                            break;
                        }

                    // These types pass through unchanged in this direction too.
                    case ConversionType.Concentration:
                        {
                            break;
                        }
                    case ConversionType.HeatInput:
                        {
                            ReturnValue = (MFireConvert.WATTS_TO_BTU_PER_MINUTE) * (value);
                            break;
                        }
                    case ConversionType.CH4Production:
                        {
                            ReturnValue = (MFireConvert.CUBIC_METER_PER_SECOND_TO_CUBIC_FEET_PER_MINUTE) * (value);
                            break;
                        }
                    case ConversionType.ContamPerCuFtO2:
                        {
                            break;
                        }
                    case ConversionType.HeatPerCuFtO2:
                        {
                            break;
                        }
                    case ConversionType.CH4EmissionRateSurfArea:
                        {
                            // kg/(m2.sec) to lb/(ft2.min)   19.67
                            ReturnValue = MFireConvert.EMISSION_RATE_SURFACE_AREA * value;
                            break;
                        }
                }

            }
            else if (TargetUnits == EngineeringUnits.Metric)
            {
                // Convert to metric
                switch (type)
                {
                    // This branch performs the same steps as ConvertOutputUnits. A change to one
                    // should be made in both.
                    case ConversionType.Pressure:
                        {
                            ReturnValue = (value) / (MFireConvert.PASCALS_TO_INCH_WATER_GAUGE);
                            break;
                        }
                    case ConversionType.Length:
                        {
                            ReturnValue = (value) / (MFireConvert.METERS_TO_FEET);
                            break;
                        }
                    case ConversionType.Area:
                        {
                            ReturnValue = (value) / (Module1.pow(MFireConvert.METERS_TO_FEET, 2));
                            break;
                        }
                    case ConversionType.Volume:
                        {
                            ReturnValue = (value) / (Module1.pow(MFireConvert.METERS_TO_FEET, 3));
                            break;
                        }
                    case ConversionType.Mass:
                        {
                            ReturnValue = (value) / (MFireConvert.KILOGRAMS_TO_POUNDS);
                            break;
                        }
                    case ConversionType.Density:
                        {
                            ReturnValue = (value) / (MFireConvert.KILOGRAMS_PER_CUBIC_METER_TO_POUNDS_PER_CUBIC_FOOT);
                            break;
                        }
                    case ConversionType.Airflow:
                        {
                            ReturnValue = (value) / (MFireConvert.CUBIC_METER_PER_SECOND_TO_CUBIC_FEET_PER_MINUTE);
                            break;
                        }
                    // The value is taken as Fahrenheit here and returned as Celsius.
                    case ConversionType.Temperature:
                        {
                            ReturnValue = (MFireConvert.FarenheitToCelcius(value));
                            break;
                        }
                    case ConversionType.Resistance:
                        {
                            ReturnValue = (value) / (MFireConvert.RESISTANCE_CONV_FACTOR);
                            break;
                        }
                    case ConversionType.FrictionFactor:
                        {
                            ReturnValue = (value) / (MFireConvert.FRICTION_FACTOR_CONV_FACTOR);
                            break;
                        }
                    case ConversionType.ThermalDiffusivity:
                        {
                            ReturnValue = (value) / (MFireConvert.THERMAL_DIFFUSIVITY_CONV_FACTOR);
                            break;
                        }

                    case ConversionType.ThermalConductivity:
                        {
                            ReturnValue = (value) / (MFireConvert.THERMAL_CONDUCTIVITY_CONV_FACTOR);
                            break;
                        }

                    // These types pass through unchanged in this direction too.
                    case ConversionType.Concentration:
                        {
                            break;
                        }
                    case ConversionType.HeatInput:
                        {
                            ReturnValue = (value) / (MFireConvert.WATTS_TO_BTU_PER_MINUTE);
                            break;
                        }
                    case ConversionType.CH4Production:
                        {
                            ReturnValue = (value) / (MFireConvert.CUBIC_METER_PER_SECOND_TO_CUBIC_FEET_PER_MINUTE);
                            break;
                        }
                    case ConversionType.ContamPerCuFtO2:
                        {
                            break;
                        }
                    case ConversionType.HeatPerCuFtO2:
                        {
                            break;
                        }
                    case ConversionType.CH4EmissionRateSurfArea:
                        {
                            // kg/(m2.sec) to lb/(ft2.min)   19.67
                            ReturnValue = value / MFireConvert.EMISSION_RATE_SURFACE_AREA;
                            break;
                        }
                }
            }


            // Reached by both branches and by any other TargetUnits value.
            return ReturnValue;
        }
        #endregion


        //Checks to see if thisJunction is in atmosphere
        private static bool FindInAtmosphere(Junction thisJunction)
        {
            // This predicate has the shape used by List.Find-style searches over junctions. It
            // selects junctions whose IsInAtmosphere flag is set.
            if (thisJunction.IsInAtmosphere)
            {
                return true;
            }

            return false;
        }

        //Finds the search int
        private static bool FindSearchInt(int s)
        {
            // SearchInt is static, so it is shared by every MFireConfig instance. It must be set
            // to the wanted value just before this predicate is used.
            return ((s == SearchInt));
        }
    }

}
