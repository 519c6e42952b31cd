/*
 * Checks the loaded mine data set and repairs some of it in place before it is used, logging every
 * problem through CLogger as a warning or an error. Missing or out-of-range values such as the
 * reference temperature, time steps, reference density, iteration limits, airway flow and
 * resistance, and the average values are replaced with defaults. Validation then walks the global
 * settings, airways, junctions, fans, fan-typed airways, fires, the start junction, the criteria
 * and limits, the averages, and finally network topology and duplicate numbers, in that order. The
 * first error returns at once with ValidationSuccessful still false, while warnings let the checks
 * go on. The file also declares the ReadStatus and WriteStatus result codes.
 */
using System;
using System.Xml.Serialization;

namespace MELVANIA
{
  public partial class MFireConfig : IDisposable
  {
    #region Private Methods

    /// <summary>
    /// Validates the data set loaded into the mine.
    /// </summary>
    /// <returns>True if valid, false otherwise.</returns>
    private Boolean Validate()
    {
      // Set our flag first to indicate an error.
      ValidationSuccessful = false;

      // A reference temperature below the 60 +/- 50 band is reset here; one above it is left to
      // the 110 check further down.
      if ((Math.Abs(ReferenceTemperature - 60e0) > 50e0) && ReferenceTemperature < 60e0)
      {
        // Example: an input of 5 gives |5 - 60| = 55, which is above 50 and below 60, so it
        // becomes 75 and then passes the 110 limit checked below.
        ReferenceTemperature = 75e0;
      }

      // A zero, negative or near-zero verbose report interval becomes 1. Example: 0 becomes 1, and
      // 0.000001 becomes 1 as well.
      if (TimeIntervalForVerboseReport < 0.00001)
      {
        TimeIntervalForVerboseReport = 1e0;
      }

      // This must run before the report interval is floored. A zero or negative increment would
      // otherwise produce a zero or negative floor. Example: -5 becomes 15, so the floor becomes
      // 0.25.
      if (TimeIncrement <= 0e0)
      {
        TimeIncrement = 15e0;
      }

      // Example: with TimeIncrement = 15 s and a report interval under 0.25 min, the interval
      // becomes 15 / 60 = 0.25.
      if (TimeIntervalForReport < TimeIncrement / 60e0)
      {
        TimeIntervalForReport = TimeIncrement / 60e0;
      }

      // The local copy is read after the reset above, so both the 110 limit and the density
      // estimate use the adjusted reference temperature.
      var temperature = ReferenceTemperature;
      // The same 110 threshold is applied whatever the output units are. Only the message text
      // changes with OutputUnits. Failing here returns before any density handling.
      if (temperature > 110)
      {
        if (OutputUnits == EngineeringUnits.Imperial)
        {
          CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "\r\n * ERROR *  REF. TEMPERATURE GREATER THAN 110.0 DEF.F\r\n");
        }
        else
        {
          CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                         "\r\n * ERROR *  REF. TEMPERATURE GREATER THAN 43 DEG.C\r\n");
        }
        return ValidationSuccessful;
      }

      // The expected density depends only on the reference temperature. Example: at 60 the divisor
      // is 520 * 53.35 = 27742, so the estimate is 2112.6 / 27742 ≈ 0.07615.
      var estimatedDensity = 2112.6e0 / ((temperature + 460e0) * 53.35e0);

      // A density below 0.001, including zero or a negative value, is replaced by the estimate,
      // and the deviation checks are skipped.
      if (ReferenceDensity < 0.001)
      {
        ReferenceDensity = estimatedDensity;
      }
      else
      {
        // The deviation is relative to the estimate. Example: an estimate of 0.07615 with an input
        // of 0.12 gives |0.12 - 0.07615| / 0.07615 ≈ 0.576.
        var deviation = System.Math.Abs((ReferenceDensity - estimatedDensity) / estimatedDensity);

        // A deviation above 0.70 is fatal. Example: an input of 0.14 against 0.07615 gives about
        // 0.838, so validation stops here with false.
        if (deviation > 0.70)
        {
          if (OutputUnits == EngineeringUnits.Imperial)
          {
            CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                           "\r\n * ERROR *  REF. DENSITY MUST MATCH REF. TEMPERATURE AND  ATM. PRESSURE." +
                           "    CURRENT INPUT = " +
                           ConvertOutputUnits(ConversionType.Density, ReferenceDensity, EngineeringUnits.Imperial).ToString("0.00000000") +
                           " LBM/FT3\r\n", outputFlag);
          }
          else
          {
            CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                           "\r\n * ERROR *  REF. DENSITY MUST MATCH REF. TEMPERATURE AND  ATM. PRESSURE." +
                           "    CURRENT INPUT = " +
                           ConvertOutputUnits(ConversionType.Density, ReferenceDensity, OutputUnits).ToString("0.00000000") +
                           " KG/M3\r\n", outputFlag);
          }

          return ValidationSuccessful;
        }

        // A deviation between 0.50 and 0.70 only logs a warning, and the supplied density is kept.
        // The 0.576 example above lands here.
        if (deviation > 0.50)
        {
          if (OutputUnits == EngineeringUnits.Imperial)
          {
            CLogger.LogMsg(LogSeverityLevel.WARNING,
                           "\r\n * WARNING *  REF. DENSITY MUST MATCH REF. TEMPERATURE AND  ATM. PRESSURE." +
                           "    CURRENT INPUT = " +
                           ConvertOutputUnits(ConversionType.Density, ReferenceDensity, EngineeringUnits.Imperial).ToString("0.00000000") +
                           " LBM/FT3\r\n", outputFlag);
          }
          else
          {
            CLogger.LogMsg(LogSeverityLevel.WARNING,
                           "\r\n * WARNING *  REF. DENSITY MUST MATCH REF. TEMPERATURE AND  ATM. PRESSURE." +
                           "    CURRENT INPUT = " +
                           ConvertOutputUnits(ConversionType.Density, ReferenceDensity, OutputUnits).ToString("0.00000000") +
                           " KG/M3\r\n", outputFlag);
          }
        }
      }

      int temperatureIterations;
      {
        // The local copy is used only for the message text. An out-of-range property is reset to
        // 10 and validation continues. The accepted range 5 to 80 is inclusive, so both 5 and 80
        // pass.
        temperatureIterations = MaxTemperatureIterations;
        if (temperatureIterations < 5 || temperatureIterations > 80)
        {
          CLogger.LogMsg(LogSeverityLevel.WARNING,
                         "\r\n * WARNING *  'MaxTemperatureIterations' MUST HAVE A VALUE OF 5 TO 80." +
                         "    CURRENT INPUT = " + temperatureIterations.ToString("0") + "\r\n DEFAULTING TO 10\r\n");
          MaxTemperatureIterations = 10;
        }
      }
      int dynamicIterations;
      {
        // This follows the same rule as the temperature iteration limit: the range 5 to 80 is
        // inclusive, and an out-of-range value is replaced by 10 with only a warning.
        dynamicIterations = MaxDynamicIterations;
        if (dynamicIterations < 5 || dynamicIterations > 80)
        {
          CLogger.LogMsg(LogSeverityLevel.WARNING,
                         "\r\n * WARNING *  'MaxDynamicIterations' MUST HAVE A VALUE OF 5 TO 80." +
                         "    CURRENT INPUT = " + dynamicIterations.ToString("0") + "\r\n DEFAULTING TO 10\r\n");
          MaxDynamicIterations = 10;
        }
      }

      // Only -2, -1, 0 and 1 are accepted. Any other value, such as 2 or -3, is an error and ends
      // validation.
      switch (OutputDetail)
      {
        case -2:
        case -1:
        case 0:
        case 1:
          break;
        default:
          {
            CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "\r\n * ERROR *  'OutputDetail' MUST HAVE A VALUE OF '1', '0', '-1' or '-2'." + "    CURRENT INPUT = " + OutputDetail.ToString("0") + "\r\n");
            return ValidationSuccessful;
          }
      }

      // A value of 1 or more also forces NetworkOnly to 1. Every later junction-list check is
      // gated on OmitJunctions <= 0, so those checks are skipped as well. The start-junction
      // lookup further down is not gated.
      if (OmitJunctions >= 1)
      {
        NetworkOnly = 1;
      }

      // The do-while loop needs this guard because its body runs before its condition is tested.
      // Each of the first NumOfAirways entries goes through the checks below in order. The first
      // error returns, and warnings fall through to the next check.
      if (NumOfAirways > 0)
      {
        var j = 0;
        do
        {
          // A negative airway number is fatal. Numbers above 99999 are only warned about, and 0 is
          // allowed.
          if (Airways[j].Number < 0)
          {
            CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                           "\r\n * ERROR *  'Airways[" + j.ToString("0") + "]->Number' CANNOT BE NEGATIVE." +
                           "  CURRENT INPUT = " + Airways[j].Number.ToString("0") + "\r\n");
            return ValidationSuccessful;
          }
          if (Airways[j].Number > 99999)
          {
            CLogger.LogMsg(LogSeverityLevel.WARNING,
                           "\r\n * WARNING *  'Airways[" + j.ToString("0") +
                           "]->Number' IS GREATER THAN " + 99999 + ".  CURRENT INPUT = " + Airways[j].Number.ToString("0") + "\r\n");
          }
          // The start and end junction numbers follow the same rule as the airway number. A
          // negative value is an error, and anything above 99999 only draws a warning.
          if (Airways[j].StartJunction < 0)
          {
            CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                           "\r\n * ERROR *  THE 'StartJunction' FOR AIRWAY " + Airways[j].Number.ToString("0") +
                           " CANNOT BE NEGATIVE.    CURRENT INPUT = " + Airways[j].StartJunction.ToString("0") + "\r\n");
            return ValidationSuccessful;
          }
          if (Airways[j].StartJunction > 99999)
          {
            CLogger.LogMsg(LogSeverityLevel.WARNING,
                           "\r\n * WARNING *  THE 'StartJunction' FOR AIRWAY " + Airways[j].Number.ToString("0") +
                           " IS GREATER THAN " + 99999 + ".    CURRENT INPUT = " + Airways[j].StartJunction.ToString("0") + "\r\n");
          }

          if (Airways[j].EndJunction < 0)
          {
            CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                           "\r\n * ERROR *  THE 'EndJunction' FOR AIRWAY " + Airways[j].Number.ToString("0") +
                           " CANNOT BE NEGATIVE.    CURRENT INPUT = " + Airways[j].EndJunction.ToString("0") + "\r\n");
            return ValidationSuccessful;
          }
          if (Airways[j].EndJunction > 99999)
          {
            CLogger.LogMsg(LogSeverityLevel.WARNING,
                           "\r\n * WARNING *  THE 'EndJunction' FOR AIRWAY " + Airways[j].Number.ToString("0") +
                           " IS GREATER THAN " + 99999 + ".    CURRENT INPUT = " + Airways[j].EndJunction.ToString("0") + "\r\n");
          }

          // The type must be -1, 0 or 1 inclusive. Later steps treat -1 as a fixed airflow and 0
          // as an airway whose resistance may be derived from its dimensions.
          if (Airways[j].Type < -1 || Airways[j].Type > 1)
          {
            CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                           "\r\n * ERROR *  'Type' FOR AIRWAY " + Airways[j].Number.ToString("0") +
                           " MUST HAVE A VALUE OF '-1', '0' OR '1'.    CURRENT INPUT = " + Airways[j].Type.ToString("0") + "\r\n");
            return ValidationSuccessful;
          }

          // A zero friction factor passes this check. In the derived-resistance step it would
          // yield a zero resistance.
          if (Airways[j].FrictionFactor < 0e0)
          {
            if (OutputUnits == EngineeringUnits.Imperial)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  ILLEGAL NEGATIVE INPUT DETECTED FOR 'FrictionFactor' FOR AIRWAY " +
                             Airways[j].Number.ToString("0") + ".    CURRENT INPUT = " +
                             ConvertOutputUnits(ConversionType.FrictionFactor, Airways[j].FrictionFactor, OutputUnits).ToString("0.00000000") + " LBM*MIN2/FT4\r\n", outputFlag);
            }
            else
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  ILLEGAL NEGATIVE INPUT DETECTED FOR 'FrictionFactor' FOR AIRWAY " +
                             Airways[j].Number.ToString("0") + ".    CURRENT INPUT = " +
                             ConvertOutputUnits(ConversionType.FrictionFactor, Airways[j].FrictionFactor, OutputUnits).ToString("0.00000000") + " KG/M3\r\n", outputFlag);
            }

            return ValidationSuccessful;
          }
          // A zero length passes here but blocks the resistance derivation below when no
          // resistance is given.
          if (Airways[j].Length < 0e0)
          {
            if (OutputUnits == EngineeringUnits.Imperial)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  ILLEGAL NEGATIVE INPUT DETECTED FOR 'Length' FOR AIRWAY " +
                             Airways[j].Number.ToString("0") + ".    CURRENT INPUT = " +
                             ConvertOutputUnits(ConversionType.Length, Airways[j].Length, OutputUnits).ToString("0.00000000") + " FT\r\n", outputFlag);
            }
            else
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  ILLEGAL NEGATIVE INPUT DETECTED FOR 'Length' FOR AIRWAY " +
                             Airways[j].Number.ToString("0") + ".    CURRENT INPUT = " +
                             ConvertOutputUnits(ConversionType.Length, Airways[j].Length, OutputUnits).ToString("0.00000000") + " M\r\n", outputFlag);
            }
            return ValidationSuccessful;
          }

          if (Airways[j].CrossSectionalArea < 0e0)
          {
            if (OutputUnits == EngineeringUnits.Imperial)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  ILLEGAL NEGATIVE INPUT DETECTED FOR 'CrossSectionalArea' FOR AIRWAY " +
                             Airways[j].Number.ToString("0") + ".    CURRENT INPUT = " +
                             ConvertOutputUnits(ConversionType.Area, Airways[j].CrossSectionalArea, OutputUnits).ToString("0.00000000") + " FT2\r\n", outputFlag);
            }
            else
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  ILLEGAL NEGATIVE INPUT DETECTED FOR 'CrossSectionalArea' FOR AIRWAY " +
                             Airways[j].Number.ToString("0") + ".    CURRENT INPUT = " +
                             ConvertOutputUnits(ConversionType.Area, Airways[j].CrossSectionalArea, OutputUnits).ToString("0.00000000") + " M2\r\n", outputFlag);
            }

            return ValidationSuccessful;
          }
          if (Airways[j].Perimeter < 0e0)
          {
            if (OutputUnits == EngineeringUnits.Imperial)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  ILLEGAL NEGATIVE INPUT DETECTED FOR 'Perimeter' FOR AIRWAY " +
                             Airways[j].Number.ToString("0") + ".    CURRENT INPUT = " +
                             ConvertOutputUnits(ConversionType.Length, Airways[j].Perimeter, OutputUnits).ToString("0.00000000") + " FT\r\n", outputFlag);
            }
            else
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  ILLEGAL NEGATIVE INPUT DETECTED FOR 'Perimeter' FOR AIRWAY " +
                             Airways[j].Number.ToString("0") + ".    CURRENT INPUT = " +
                             ConvertOutputUnits(ConversionType.Length, Airways[j].Perimeter, OutputUnits).ToString("0.00000000") + " M\r\n", outputFlag);
            }
            return ValidationSuccessful;
          }

          // This combined test must come before the two single tests. Otherwise an airway whose
          // area and perimeter are both at or below 0.01 would be reported for its area alone.
          if (Airways[j].CrossSectionalArea <= 1e-2 && Airways[j].Perimeter <= 1e-2)
          {
            if (OutputUnits == EngineeringUnits.Imperial)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  THE 'CrossSectionalArea' (" +
                             ConvertOutputUnits(ConversionType.Area, Airways[j].CrossSectionalArea, OutputUnits).ToString("0.00000000") +
                             " FT2) AND " + " 'Perimeter' (" +
                             ConvertOutputUnits(ConversionType.Length, Airways[j].Perimeter, OutputUnits).ToString("0.00000000") +
                             " FT) FOR AIRWAY " + Airways[j].Number.ToString("0") + " ARE UNREASONABLE.\r\n", outputFlag);
            }
            else
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  THE 'CrossSectionalArea' (" +
                             ConvertOutputUnits(ConversionType.Area, Airways[j].CrossSectionalArea, OutputUnits).ToString("0.00000000") +
                             " M2) AND " + " 'Perimeter' (" +
                             ConvertOutputUnits(ConversionType.Length, Airways[j].Perimeter, OutputUnits).ToString("0.00000000") + " M) FOR AIRWAY " +
                             Airways[j].Number.ToString("0") + " ARE UNREASONABLE.\r\n", outputFlag);
            }

            return ValidationSuccessful;
          }

          // By this point the perimeter is above 0.01, so only the area is named. Together with
          // the perimeter check below, every surviving airway has area and perimeter both above
          // 0.01.
          if (Airways[j].CrossSectionalArea <= 1e-2)
          {
            if (OutputUnits == EngineeringUnits.Imperial)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  THE 'CrossSectionalArea' (" +
                             ConvertOutputUnits(ConversionType.Area, Airways[j].CrossSectionalArea, OutputUnits).ToString("0.00000000") +
                             " FT2) FOR AIRWAY " + Airways[j].Number.ToString("0") + " IS UNREASONABLE.\r\n", outputFlag);
            }
            else
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  THE 'CrossSectionalArea' (" +
                             ConvertOutputUnits(ConversionType.Area, Airways[j].CrossSectionalArea, OutputUnits).ToString("0.00000000") +
                             " M2) FOR AIRWAY " + Airways[j].Number.ToString("0") + " IS UNREASONABLE.\r\n", outputFlag);
            }
            return ValidationSuccessful;
          }

          if (Airways[j].Perimeter <= 1e-2)
          {
            if (OutputUnits == EngineeringUnits.Imperial)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  THE 'Perimeter' (" +
                             ConvertOutputUnits(ConversionType.Length, Airways[j].Perimeter, OutputUnits).ToString("0.00000000") +
                             " FT) FOR AIRWAY " + Airways[j].Number.ToString("0") + " IS UNREASONABLE.\r\n", true);
            }
            else
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  'Perimeter' (" +
                             ConvertOutputUnits(ConversionType.Length, Airways[j].Perimeter, OutputUnits).ToString("0.00000000") + " M) FOR AIRWAY " +
                             Airways[j].Number.ToString("0") + " IS UNREASONABLE.\r\n", outputFlag);
            }

            return ValidationSuccessful;
          }
          // A fixed-flow airway (type -1) needs a flow of at least 1, which also rejects negative
          // values. For that reason a type -1 airway never reaches the negative-flow reset below.
          if (Airways[j].Type == -1 && Airways[j].FlowRate < 1e0)
          {
            if (OutputUnits == EngineeringUnits.Imperial)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  THE SPECIFIED FIXED AIRFLOW FOR AIRWAY " + Airways[j].Number.ToString("0") + " WAS\r\n" +
                             " UNLIKELY SMALL OR NEGATIVE.  INPUT OF Q WAS " +
                             RJ(ConvertOutputUnits(ConversionType.Airflow, Airways[j].FlowRate, OutputUnits).ToString("0.0"), 12) + " FT3/MIN\r\n", outputFlag);
            }
            else
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  THE SPECIFIED FIXED AIRFLOW FOR AIRWAY " + Airways[j].Number.ToString("0") + " WAS\r\n" +
                             " UNLIKELY SMALL OR NEGATIVE.  INPUT OF Q WAS " +
                             RJ(ConvertOutputUnits(ConversionType.Airflow, Airways[j].FlowRate, OutputUnits).ToString("0.0"), 12) + " M3/SEC\r\n", outputFlag);
            }

            return ValidationSuccessful;
          }
          // For types 0 and 1, a negative flow is replaced by 1000 with a warning, while zero is
          // kept. The metric message shows the converted 1000 using default number formatting.
          if (Airways[j].FlowRate < 0e0)
          {
            Airways[j].FlowRate = 1e3;
            if (OutputUnits == EngineeringUnits.Imperial)
            {
              CLogger.LogMsg(LogSeverityLevel.WARNING,
                             "\r\n * WARNING *  THE FLOWRATE FOR AIRWAY " + Airways[j].Number.ToString("0") +
                             " HAS BEEN SET TO 1000.\r\n");
            }
            else
            {
              CLogger.LogMsg(LogSeverityLevel.WARNING,
                             "\r\n * WARNING *  THE FLOWRATE FOR AIRWAY " + Airways[j].Number.ToString("0") + " HAS BEEN SET TO " +
                             ConvertOutputUnits(ConversionType.Airflow, 1e3, OutputUnits) + ".\r\n");
            }
          }
          // A type 0 airway with a zero or negative resistance gets one derived from its
          // dimensions. Types -1 and 1 keep whatever resistance they were given.
          if (Airways[j].Type == 0 && Airways[j].Resistance <= 0e0)
          {
            // Only area and length need testing here, because the earlier checks already guarantee
            // a perimeter above 0.01.
            if (Airways[j].CrossSectionalArea > 0e0 && Airways[j].Length > 0e0)
            {
              var frictionLength = Airways[j].FrictionFactor * Airways[j].Length;
              var numerator = Airways[j].Perimeter * frictionLength;
              var denominator = (Math.Pow(Airways[j].CrossSectionalArea, 3e0) * 5.2e0);
              // Example: friction 100, length 500, perimeter 40 and area 100 give 2,000,000 /
              // (1,000,000 * 5.2) ≈ 0.3846. At a reference density of 0.075 the final factor is 1,
              // so the resistance is 0.3846.
              Airways[j].Resistance = numerator / denominator * ReferenceDensity / 0.075e0;
            } else
            { 
              // Although this is logged at WARNING severity, the return below still ends
              // validation with false.
              CLogger.LogMsg(LogSeverityLevel.WARNING,
                  "\r\n * WARNING *  NO RESISTANCE AND DIMENSION (OR KF) WERE STATED FOR AIRWAY " +
                  Airways[j].Number.ToString("0") + "\r\n", outputFlag);

              return ValidationSuccessful;
            }
          }

          // The copy is taken after any derivation above, so StandardResistance holds the value
          // the airway actually ended with, for every airway that passes.
          Airways[j].StandardResistance = Airways[j].Resistance;

          j = j + 1;
        } while (j < NumOfAirways);
      }

      // Junction values and fan curves are checked only when junctions are not omitted. With
      // OmitJunctions of 1 or more, this whole block is skipped.
      if (OmitJunctions <= 0)
      {
        var c = 0;
        if (Junctions.Count > 0)
        {
          do
          {
            // Junction numbers must run from 1 to 99999. Zero is rejected here even though airway
            // numbers allow it.
            if (Junctions[c].Number <= 0 || Junctions[c].Number > 99999)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  'Junctions[" + c.ToString("0") + "]->Number' MUST HAVE A VALUE OF 1 TO " + 99999 +
                             ".    CURRENT INPUT = " + Junctions[c].Number.ToString("0") + "\r\n");
              return ValidationSuccessful;
            }
            // A CH4 concentration outside 0 to 100 inclusive is fatal. Example: -0.5 and 100.1 are
            // both errors, while 100 passes.
            if (Junctions[c].CH4InitialConc < 0e0 || Junctions[c].CH4InitialConc > 1e2)
            {
              if (OutputUnits == EngineeringUnits.Imperial)
              {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                               "\r\n * ERROR *  THE 'CH4InitialConc' (" +
                               ConvertOutputUnits(ConversionType.Concentration, Junctions[c].CH4InitialConc, OutputUnits).ToString("0.00000000") +
                               " %) FOR JUNCTION " + Junctions[c].Number.ToString("0") +
                               " IS INVALID.  IT MUST BE WITHIN 0.0 (NO CH4) AND 100.0 (PURE CH4).\r\n", outputFlag);
              }
              else
              {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                               "\r\n * ERROR *  THE 'CH4InitialConc' (" +
                               ConvertOutputUnits(ConversionType.Concentration, Junctions[c].CH4InitialConc, OutputUnits).ToString("0.00000000") +
                               " %) FOR JUNCTION " + Junctions[c].Number.ToString("0") +
                               " IS INVALID.  IT MUST BE WITHIN 0.0 (NO CH4) AND 100.0 (PURE CH4).\r\n", outputFlag);
              }

              return ValidationSuccessful;
            }
            // A value above 5, up to 100, is only flagged as unlikely. Example: 8 logs a warning
            // and validation continues.
            if (Junctions[c].CH4InitialConc > 5e0)
            {
              if (OutputUnits == EngineeringUnits.Imperial)
              {
                CLogger.LogMsg(LogSeverityLevel.WARNING,
                               "\r\n * WARNING *  AN UNLIKELY INPUT OF CH4 CONCENTRATION" +
                               RJ(ConvertOutputUnits(ConversionType.Concentration, Junctions[c].CH4InitialConc, OutputUnits).ToString("0.0"), 6) + " %\r\n" +
                               " AT JUNCTION " + RJ(Junctions[c].Number.ToString("0"), 3) + " DETECTED.\r\n", outputFlag);
              }
              else
              {
                CLogger.LogMsg(LogSeverityLevel.WARNING,
                               "\r\n * WARNING *  AN UNLIKELY INPUT OF 'CH4InitialConc' (" +
                               RJ(ConvertOutputUnits(ConversionType.Concentration, Junctions[c].CH4InitialConc, OutputUnits).ToString("0.0"), 6) + " %\r\n" +
                               " AT JUNCTION " + RJ(Junctions[c].Number.ToString("0"), 3) + " DETECTED.\r\n", outputFlag);
              }
            }
            // A temperature outside 25 to 125 draws a warning only. Example: 130 gives |130 - 75|
            // = 55, which is above 50.
            if (Math.Abs(Junctions[c].Temperature - 75e0) > 50e0)
            {
              if (OutputUnits == EngineeringUnits.Imperial)
              {
                CLogger.LogMsg(LogSeverityLevel.WARNING,
                               "\r\n * WARNING *  AN UNLIKELY INPUT OF 'Temperature' (" +
                               ConvertOutputUnits(ConversionType.Temperature, Junctions[c].Temperature, OutputUnits).ToString("0.00000000") +
                               " DEG.F) FOR JUNCTION " + RJ(Junctions[c].Number.ToString("0"), 3) + " DETECTED.\r\n", outputFlag);
              }
              else
              {
                CLogger.LogMsg(LogSeverityLevel.WARNING,
                               "\r\n * WARNING *  AN UNLIKELY INPUT OF 'Temperature' (" +
                               ConvertOutputUnits(ConversionType.Temperature, Junctions[c].Temperature).ToString("0.00000000") +
                               " DEG.C) FOR JUNCTION " + RJ(Junctions[c].Number.ToString("0"), 3) + " DETECTED.\r\n", outputFlag);
              }
            }
            c = c + 1;
          } while (c < Junctions.Count);
        }
        // The index i advances only in the branch where the curve size is valid. The other branch
        // returns, so the loop cannot stall on an invalid curve.
        if (NumOfFans > 0)
        {
          var i = 0;
          do
          {
            // This is a linear search over airway numbers. If nothing matches, a ends equal to
            // NumOfAirways. With no airways at all, a stays 0, so 0 >= 0 also triggers the
            // isolation warning.
            var a = 0;
            if (NumOfAirways > 0)
            {
              do
              {
                if (Fans[i].AirwayNo == Airways[a].Number)
                {
                  break;
                }
                a = a + 1;
              } while (a < NumOfAirways);
            }
            // An unmatched fan is only a warning here, and its curve is still checked.
            if (a >= NumOfAirways)
            {
              CLogger.LogMsg(LogSeverityLevel.WARNING,
                             "\r\n * WARNING *  FAN " + Fans[i].AirwayNo.ToString("0") + " IS ISOLATED FROM THE NETWORK.\r\n", outputFlag);
            }
            // A curve must have 1 to 40 points. A count of 0, a negative count, or 41 or more is
            // fatal.
            if (Fans[i].DataCount >= 1 && Fans[i].DataCount <= 40)
            {
              var outOfOrder = false;
              var k = 0;
              // A single-point curve has no adjacent pairs, so the order and sign scan is skipped
              // for it.
              if (Fans[i].DataCount - 1 > 0)
              {
                do
                {
                  // Each point must have a strictly larger flow than the one before it, so equal
                  // flows also count as out of order. Example: flows of 100, 200, 200 set the flag
                  // on the second pair.
                  if (Fans[i].Data[k].AirFlowData >= Fans[i].Data[k + 1].AirFlowData)
                  {
                    outOfOrder = true;
                  }
                  // A negative flow stops validation at once. That can happen before an ordering
                  // problem found earlier in the same curve is reported.
                  if (Fans[i].Data[k].AirFlowData < 0e0)
                  {
                    CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                                   "\r\n * ERROR *  NEGATIVE 'AirFlowData' INPUT DETECTED FOR FAN " + Fans[i].AirwayNo.ToString("0") + ".\r\n", outputFlag);
                    return ValidationSuccessful;
                  }
                  k = k + 1;
                } while (k < Fans[i].DataCount - 1);
                // Ordering is reported only after the whole scan, so one message covers every bad
                // pair in the curve.
                if (outOfOrder == true)
                {
                  CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                                 "\r\n * ERROR *  FAN CURVE INPUT MUST BE IN THE ORDER FROM LOW-QF TO HIGH-QF. INVALID ORDER DETECTED FOR FAN  " +
                                 Fans[i].AirwayNo.ToString("0") + ".\r\n", outputFlag);
                  return ValidationSuccessful;
                }
              }
              i = i + 1;
            }
            else
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  FAN CURVE FOR FAN " + Fans[i].AirwayNo.ToString("0") + " CONTAINS " + Fans[i].DataCount.ToString("0") +
                             " POINTS WHICH IS BEYOND THE CAPACITY OF THE DATA ARRAY (" + 40.ToString("0") + ").\r\n", outputFlag);
              return ValidationSuccessful;
            }
          } while (i < NumOfFans);
        }
      }

      var airwayIndex = 0;
      if (NumOfAirways > 0)
      {
        do
        {
          // This pass runs whether or not junctions are omitted. It looks only at airways typed as
          // fans.
          if (Airways[airwayIndex].Type == (int)AirwayType.Fan)
          {
            // When no fan curves exist, fan-typed airways are not checked here at all.
            if (NumOfFans > 0)
            {
              var f = 0;
              var fanFound = false;
              if (NumOfFans > 0)
              {
                do
                {
                  if (Airways[airwayIndex].Number == Fans[f].AirwayNo)
                  {
                    fanFound = true;
                    break;
                  }
                  f = f + 1;
                } while (f < NumOfFans);
              }
              // A fan-typed airway with no matching curve has its Resistance value treated as a
              // fixed fan pressure. A negative pressure is fatal, and one above 18 only draws a
              // warning.
              if (!fanFound)
              {
                if (Airways[airwayIndex].Resistance < 0e0)
                {
                  if (OutputUnits == EngineeringUnits.Imperial)
                  {
                    CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                                   "\r\n * ERROR *  FIXED-PRESSURE FAN " + Airways[airwayIndex].Number.ToString("0") +
                                   " HAS AN ILLEGAL NEGATIVE PRESSURE VALUE " + Airways[airwayIndex].Resistance.ToString("0.000") + ".\r\n", outputFlag);
                  }
                  else
                  {
                    CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                                   "\r\n * ERROR *  FIXED-PRESSURE FAN " + Airways[airwayIndex].Number.ToString("0") +
                                   " HAS AN ILLEGAL NEGATIVE PRESSURE VALUE " +
                                   ConvertOutputUnits(ConversionType.Resistance, Airways[airwayIndex].Resistance).ToString("0.000") + ".\r\n", outputFlag);
                  }
                  return ValidationSuccessful;
                }
                if (Airways[airwayIndex].Resistance > 18e0)
                {
                  if (OutputUnits == EngineeringUnits.Imperial)
                  {
                    CLogger.LogMsg(LogSeverityLevel.WARNING,
                                   "\r\n * WARNING *  THE INPUT VALUE FOR FIXED-PRESSURE FAN " + Airways[airwayIndex].Number.ToString("0") +
                                   " WAS\r\n UNLIKELY TOO LARGE. THE INPUT FAN PRESSURE WAS " + RJ(Airways[airwayIndex].Resistance.ToString("0.000"), 9) + ".\r\n", outputFlag);
                  }
                  else
                  {
                    CLogger.LogMsg(LogSeverityLevel.WARNING,
                                   "\r\n * WARNING *  THE INPUT VALUE FOR FIXED-PRESSURE FAN " + Airways[airwayIndex].Number.ToString("0") +
                                   " WAS\r\n UNLIKELY TOO LARGE. THE INPUT FAN PRESSURE WAS " +
                                   RJ(ConvertOutputUnits(ConversionType.Resistance, Airways[airwayIndex].Resistance).ToString("0.000"), 9) + ".\r\n", outputFlag);
                  }
                }
              }
            }
          }
          airwayIndex = airwayIndex + 1;
        } while (airwayIndex < NumOfAirways);
      }

      // The flag becomes true if any Fans entry names a fan-typed airway. With NumOfFans at 0 it
      // stays false, so the warning below is logged, but validation continues.
      var fanAirwayFound = false;
      var d = 0;
      if (NumOfFans > 0)
      {
        do
        {
          var j = 0;
          if (NumOfAirways > 0)
          {
            do
            {
              if (Airways[j].Type == (int)AirwayType.Fan &&
                  Airways[j].Number == Fans[d].AirwayNo)
              {
                fanAirwayFound = true;
              }
              j = j + 1;
            } while (j < NumOfAirways);
          }
          d = d + 1;
        } while (d < NumOfFans);
      }
      if (fanAirwayFound == false)
      {
        CLogger.LogMsg(LogSeverityLevel.WARNING, "\r\n* WARNING * NO FAN IN THE NETWORK.\r\n", outputFlag);
      }
      // Each fire is validated in turn, and its first failing check ends validation. A
      // cooling-station fire also has some of its fields rewritten.
      if (NumOfFires > 0)
      {
        // Several sources are allowed, but only with a warning.
        if (NumOfFires > 1)
        {
          CLogger.LogMsg(LogSeverityLevel.WARNING,
                         "\r\n * WARNING *  A MINE NETWORK CONTAINING MORE THAN ONE FIRE/HEAT/CONTAMINATION SOURCE " +
                         "MAY PRODUCE UNPREDICTABLE RESULTS.  " + NumOfFires.ToString("0") +
                         " FIRE/HEAT/CONTAMINATION SOURCES HAVE BEEN SPECIFIED IN THIS MINE NETWORK.\r\n");
        }
        var i = 0;
        if (NumOfFires > 0)
        {
          do
          {
            // After a break, j keeps the index of the matching airway. The start-junction lookup
            // below reads that airway through j.
            var j = 0;
            var airwayFound = false;
            if (NumOfAirways > 0)
            {
              do
              {
                if (Airways[j].Number == Fires[i].AirwayNo)
                {
                  airwayFound = true;
                  break;
                }
                j = j + 1;
              } while (j < NumOfAirways);
            }
            if (!airwayFound)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  HEAT SOURCE " + Fires[i].AirwayNo.ToString("0") +
                             " DOES NOT MATCH ANY AIRWAY IN THE NETWORK.\r\n", outputFlag);
              return ValidationSuccessful;
            }
            // The start junction of the fire's airway must appear in Junctions. This check runs
            // even when OmitJunctions is 1 or more, so an empty junction list fails here.
            var a = 0;
            var junctionFound = false;
            if (Junctions.Count > 0)
            {
              do
              {
                if (Airways[j].StartJunction == Junctions[a].Number)
                {
                  junctionFound = true;
                  break;
                }
                a = a + 1;
              } while (a < Junctions.Count);
            }
            if (!junctionFound)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  THE STARTING JUNCTION NUMBER OF HEAT SOURCE " + Fires[i].AirwayNo.ToString("0") +
                             " COULD NOT BE FOUND.\r\n", outputFlag);
              return ValidationSuccessful;
            }
            // Each of these fields is checked for sign separately, so only the first negative one
            // is reported.
            if (Fires[i].ContamFlowRate < 0)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  ILLEGAL NEGATIVE INPUT DETECTED FOR 'ContamFlowRate' FOR HEAT SOURCE " +
                             Fires[i].AirwayNo.ToString("0") + ".    CURRENT INPUT = " +
                             ConvertOutputUnits(ConversionType.Airflow, Fires[i].ContamFlowRate).ToString("0.00000000") + " FT\r\n", outputFlag);
              return ValidationSuccessful;
            }
            if (Fires[i].ContamConcentration < 0)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  ILLEGAL NEGATIVE INPUT DETECTED FOR 'ContamConcentration' FOR HEAT SOURCE " +
                             Fires[i].AirwayNo.ToString("0") + ".    CURRENT INPUT = " +
                             ConvertOutputUnits(ConversionType.Concentration, Fires[i].ContamConcentration).ToString("0.00000000") + " %\r\n", outputFlag);
              return ValidationSuccessful;
            }
            // The concentration must lie from 0 to 100 inclusive, because the negative check above
            // covers the lower bound.
            if (Fires[i].ContamConcentration > 100e0)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  'ContamConcentration' HIGHER THAN 100% FOR HEAT SOURCE " +
                             Fires[i].AirwayNo.ToString("0") + ".    CURRENT INPUT = " +
                             ConvertOutputUnits(ConversionType.Concentration, Fires[i].ContamConcentration).ToString("0.00000000") + " %\r\n", outputFlag);
              return ValidationSuccessful;
            }
            if (Fires[i].O2ConcLeavingFire < 0)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  ILLEGAL NEGATIVE INPUT DETECTED FOR 'O2ConcLeavingFire' FOR HEAT SOURCE " +
                             Fires[i].AirwayNo.ToString("0") + ".    CURRENT INPUT = " +
                             ConvertOutputUnits(ConversionType.Concentration, Fires[i].O2ConcLeavingFire).ToString("0.00000000") + " FT\r\n", outputFlag);
              return ValidationSuccessful;
            }
            if (Fires[i].ContamPerCuFtO2 < 0)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  ILLEGAL NEGATIVE INPUT DETECTED FOR 'ContamPerCuFtO2' FOR HEAT SOURCE " +
                             Fires[i].AirwayNo.ToString("0") + ".    CURRENT INPUT = " +
                             ConvertOutputUnits(ConversionType.ContamPerCuFtO2, Fires[i].ContamPerCuFtO2).ToString("0.00000000") + " FT\r\n", outputFlag);
              return ValidationSuccessful;
            }
            if (Fires[i].HeatPerCuFtO2 < 0)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  ILLEGAL NEGATIVE INPUT DETECTED FOR 'HeatPerCuFtO2' FOR HEAT SOURCE " +
                             Fires[i].AirwayNo.ToString("0") + ".    CURRENT INPUT = " +
                             ConvertOutputUnits(ConversionType.HeatPerCuFtO2, Fires[i].HeatPerCuFtO2).ToString("0.00000000") + " FT\r\n", outputFlag);
              return ValidationSuccessful;
            }
            // A transition time below 0.00001 minutes is fatal, and that includes zero.
            if (Fires[i].TransitionTime < 1e-05)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  'TransitionTime' LESS THAN 1.0E-5 MINS FOR HEAT SOURCE " + Fires[i].AirwayNo.ToString("0") +
                             ".    CURRENT INPUT = " + Fires[i].TransitionTime.ToString("0.00000000") + " MINS\r\n", outputFlag);
              return ValidationSuccessful;
            }
            if (Fires[i].StandardAirFlow < 0e0)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  ILLEGAL NEGATIVE INPUT DETECTED FOR 'StandardAirFlow' FOR HEAT SOURCE " +
                             Fires[i].AirwayNo.ToString("0") + ".    CURRENT INPUT = " +
                             ConvertOutputUnits(ConversionType.Airflow, Fires[i].StandardAirFlow).ToString("0.00000000") + " FT\r\n", outputFlag);
              return ValidationSuccessful;
            }
            // The temperature estimate runs only when StandardAirFlow is above 10, which also
            // keeps the divisor of riseTerm away from zero. Flows from 0 to 10 skip the estimate
            // entirely.
            if (Fires[i].StandardAirFlow > 10e0)
            {
              // Example: HeatInput 1000, StandardAirFlow 100 and density 0.075 give 2000 / (100 *
              // 0.075 * 24e-6) = 2000 / 0.00018 ≈ 11,111,111.
              var riseTerm = Fires[i].HeatInput * 2e0 / (Fires[i].StandardAirFlow * ReferenceDensity * 24e-6);
              // The rise term riseTerm is added to (T + 9900)^2 and the square root is taken. Example:
              // T = 75 gives 9975^2 = 99,500,625. The sum drops below 9.4e7, and is reported as an
              // error, only when riseTerm is below about -5.5e6, which a negative HeatInput can
              // produce.
              var rootArgument = Math.Pow(ReferenceTemperature + 9900e0, 2e0) + riseTerm;
              // 9.4e7 keeps the square-root argument positive. Its root, about 9695, makes -205
              // the lowest estimate estimatedTemperature can take.
              if (rootArgument >= 9.4e+07)
              {
                // Continuing the example at a reference temperature of 75: the square root of
                // 99,500,625 + 11,111,111 is about 10517.2, so the estimate is about 617.
                var estimatedTemperature = Math.Sqrt(rootArgument) - 9900e0;
                // The warning can fire only when all three fields are small. They still hold their
                // input values here, because the cooling-station reset below runs later in the
                // same pass.
                if (Fires[i].O2ConcLeavingFire <= 0.1e0 && Fires[i].ContamPerCuFtO2 <= 1.0e-3 &&
                    Fires[i].HeatPerCuFtO2 < 1e0)
                {
                  // An estimate outside -70 to 3000 only warns. The 617 example passes silently.
                  if (estimatedTemperature < -70e0 || estimatedTemperature > 3e3)
                  {
                    CLogger.LogMsg(LogSeverityLevel.WARNING,
                                   "\r\n * WARNING *  ABNORMAL TEMPERATURE MAY RESULT IN AIRWAY " + Fires[i].AirwayNo.ToString("0") +
                                   ".  ADJUST 'HeatInput' AND/OR 'StandardAirFlow'.\r\n", outputFlag);
                  }
                }
              }
              else
              {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                               "\r\n * ERROR *  ABNORMAL TEMPERATURE WAS RESULTED IN AIRWAY " + Fires[i].AirwayNo.ToString("0") +
                               ".  ADJUST 'HeatInput' AND/OR 'StandardAirFlow'.\r\n", outputFlag);
                return ValidationSuccessful;
              }
            }
            // A value of 500 or more draws a warning and nothing more.
            if (Fires[i].HeatPerCuFtO2 >= 500e0)
            {
              CLogger.LogMsg(LogSeverityLevel.WARNING,
                             "\r\n * WARNING *  'HeatPerCuFtO2' FOR HEAT SOURCE " + Fires[i].AirwayNo.ToString("0") +
                             " IS UNLIKELY HIGH,  ANOMALOUS CONSEQUENCE MAY RESULT.    CURRENT INPUT = " +
                             ConvertOutputUnits(ConversionType.HeatPerCuFtO2, Fires[i].HeatPerCuFtO2).ToString("0.00000000") + "\r\n", outputFlag);
            }
            // A negative heat input marks a cooling station. The three fields are zeroed only
            // after every check above has read their original values, and the zeroed values stay
            // in Fires afterwards.
            if (Fires[i].HeatInput < 0e0)
            {
              CLogger.LogMsg(LogSeverityLevel.INFO,
                             "\r\n * ATTENTION *  AIRWAY " + Fires[i].AirwayNo.ToString("0") +
                             " IS DECLARED AS A FIXED-CAPACITY COOLING STATION.\r\n", outputFlag);
              Fires[i].O2ConcLeavingFire = 0e0;
              Fires[i].ContamPerCuFtO2 = 0e0;
              Fires[i].HeatPerCuFtO2 = 0e0;
            }
            i = i + 1;
          } while (i < NumOfFires);
        }
      }

      // This lookup is not gated on OmitJunctions. An empty junction list therefore always fails
      // with the start junction not found.
      var js = 0;
      var startFound = false;
      if (Junctions.Count > 0)
      {
        do
        {
          if (Junctions[js].Number == StartJunction)
          {
            startFound = true;
            break;
          }
          js = js + 1;
        } while (js < Junctions.Count);
      }
      if (!startFound)
      {
        CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                       "\r\n * ERROR *  'StartJunction' " + StartJunction.ToString("0") + " NOT FOUND.\r\n", outputFlag);
        return ValidationSuccessful;
      }

      var startTemperature = StartJunctionTemperature;
      // A start temperature outside -40 to 120 only draws a warning. The message labels the value
      // with F after conversion.
      if (startTemperature < -40.0 || startTemperature > 120.0)
      {
        CLogger.LogMsg(LogSeverityLevel.WARNING,
                       "\r\n * WARNING *  CHECK UNLIKELY VALUE OF AIR TEMP. AT STARTING JUNCTION.\r\n" +
                       " THE CURRENT INPUT VALUE WAS" + RJ(ConvertOutputUnits(ConversionType.Temperature, startTemperature).ToString(".00"), 9) + " (F).\r\n");
      }

      // A zero or negative value is fatal. Note that this message is logged without outputFlag.
      if (TimeEquillibrium <= 0e0)
      {
        CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                       "\r\n * ERROR *  ILLEGAL ZERO OR NEGATIVE INPUT VALUE " +
                       "OF 'TimeEquillibrium' " + TimeEquillibrium.ToString("0.0") + " (HOURS) DETECTED.");
        return ValidationSuccessful;
      }

      // Each of the three criteria must lie in the inclusive range 0.0001 to 1. Example: 0.00005
      // and 1.2 both fail.
      if (FumeCriteria < 0.0001 || FumeCriteria > 1e0)
      {
        CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                       "\r\n * ERROR *  ILLEGAL INPUT DETECTED FOR 'FumeCriteria'.    CURRENT INPUT = " +
                       ConvertOutputUnits(ConversionType.Concentration, FumeCriteria).ToString("0.00000000") +
                       " %\r\n", outputFlag);
        return ValidationSuccessful;
      }
      if (CH4Criteria < 0.0001 || CH4Criteria > 1e0)
      {
        CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                       "\r\n * ERROR *  ILLEGAL INPUT DETECTED FOR 'CH4Criteria'.    CURRENT INPUT = " +
                       ConvertOutputUnits(ConversionType.Concentration, CH4Criteria).ToString("0.00000000") +
                       " %\r\n", outputFlag);
        return ValidationSuccessful;
      }
      if (TemperatureCriteria < 0.0001 || TemperatureCriteria > 1e0)
      {
        CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                       "\r\n * ERROR *  ILLEGAL INPUT DETECTED FOR 'TemperatureCriteria'.    CURRENT INPUT = " +
                       ConvertOutputUnits(ConversionType.Temperature, TemperatureCriteria).ToString("0.00000000") +
                       " DEG.F\r\n", outputFlag);
        return ValidationSuccessful;
      }
      // Each warning limit has its own upper bound: 0.5, 1, 10 and 1000. Every limit shares the
      // lower bound of 1e-10, so zero is always rejected.
      if (PressureDropWarningLimit < 1.0e-10 || PressureDropWarningLimit > 0.5e0)
      {
        CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                       "\r\n * ERROR *  ILLEGAL INPUT DETECTED FOR 'PressureDropWarningLimit'.    CURRENT INPUT = " +
                       ConvertOutputUnits(ConversionType.Pressure, PressureDropWarningLimit).ToString("0.00000000") + "\r\n", outputFlag);
        return ValidationSuccessful;
      }
      if (FumeWarningLimit < 1.0e-10 || FumeWarningLimit > 1e0)
      {
        CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                       "\r\n * ERROR *  ILLEGAL INPUT DETECTED FOR 'FumeWarningLimit'.    CURRENT INPUT = " +
                       ConvertOutputUnits(ConversionType.Concentration, FumeWarningLimit).ToString("0.00000000") +
                       " %\r\n", outputFlag);
        return ValidationSuccessful;
      }
      if (CH4WarningLimit < 1.0e-10 || CH4WarningLimit > 1e1)
      {
        CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                       "\r\n * ERROR *  ILLEGAL INPUT DETECTED FOR 'CH4WarningLimit'.    CURRENT INPUT = " +
                       ConvertOutputUnits(ConversionType.Concentration, CH4WarningLimit).ToString("0.00000000") +
                       " %\r\n", outputFlag);
        return ValidationSuccessful;
      }
      if (TemperatureLimit < 1.0e-10 || TemperatureLimit > 1000e0)
      {
        CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                       "\r\n * ERROR *  ILLEGAL INPUT DETECTED FOR 'TemperatureLimit'.    CURRENT INPUT = " +
                       ConvertOutputUnits(ConversionType.Temperature, TemperatureLimit).ToString("0.00000000") +
                       " DEG.F\r\n", outputFlag);
        return ValidationSuccessful;
      }

      // Without average data, fixed defaults are used and not range-checked. Each default lies
      // inside the range the else branch would enforce. Example: 500 falls within 10 to 3000.
      if (AvgValueDataPresent < 1)
      {
        AverageDiffusivity = 0.1e0;
        AverageConductivity = 3e0;
        AverageFrictionFactor = 100e0;
        AverageLength = 500e0;
        AverageCrossSection = 100e0;
        AveragePerimiter = 40e0;
      }
      else
      {
        // Supplied averages are checked in order against inclusive ranges, and the first
        // out-of-range value ends validation.
        if (AverageDiffusivity < 0.00001 || AverageDiffusivity > 10e0)
        {
          CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                         "\r\n * ERROR *  ILLEGAL INPUT DETECTED FOR 'AverageDiffusivity'.    CURRENT INPUT = " +
                         ConvertOutputUnits(ConversionType.ThermalDiffusivity, AverageDiffusivity).ToString("0.00000000") + " FT2/HR\r\n", outputFlag);
          return ValidationSuccessful;
        }
        if (AverageConductivity < 0.00001 || AverageConductivity > 50e0)
        {
          CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                         "\r\n * ERROR *  ILLEGAL INPUT DETECTED FOR 'AverageConductivity'.    CURRENT INPUT = " +
                         ConvertOutputUnits(ConversionType.ThermalConductivity, AverageConductivity).ToString("0.00000000") + " BTU/HR*FT*F\r\n", outputFlag);
          return ValidationSuccessful;
        }
        if (AverageFrictionFactor < 10e0 || AverageFrictionFactor > 1000e0)
        {
          CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                         "\r\n * ERROR *  ILLEGAL INPUT DETECTED FOR 'AverageFrictionFactor'.    CURRENT INPUT = " +
                         ConvertOutputUnits(ConversionType.FrictionFactor, AverageFrictionFactor).ToString("0.00000000") +
                         " LBM*MIN2/FT4\r\n", outputFlag);
          return ValidationSuccessful;
        }
        if (AverageLength < 1.0e+1 || AverageLength > 3.0e+3)
        {
          CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                         "\r\n * ERROR *  ILLEGAL INPUT DETECTED FOR 'AverageLength'.    CURRENT INPUT = " +
                         ConvertOutputUnits(ConversionType.Length, AverageLength).ToString("0.00000000") + " FT\r\n", outputFlag);
          return ValidationSuccessful;
        }
        if (AverageCrossSection < 0.1 || AverageCrossSection > 5.0e+2)
        {
          CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                         "\r\n * ERROR *  ILLEGAL INPUT DETECTED FOR 'AverageCrossSection'.    CURRENT INPUT = " +
                         ConvertOutputUnits(ConversionType.Area, AverageCrossSection).ToString("0.00000000") + " FT2\r\n", outputFlag);
          return ValidationSuccessful;
        }
        if (AveragePerimiter < 0.1 || AveragePerimiter > 1.0e+2)
        {
          CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                         "\r\n * ERROR *  ILLEGAL INPUT DETECTED FOR 'AveragePerimiter'.    CURRENT INPUT = " +
                         ConvertOutputUnits(ConversionType.Length, AveragePerimiter).ToString("0.00000000") + " FT\r\n", outputFlag);
          return ValidationSuccessful;
        }
      }

      // The topology pass runs after every value check, so an airway reaching it has already
      // passed all of its own field checks.
      var w = 0;
      if (NumOfAirways > 0)
      {
        do
        {
          // An airway whose two ends are the same junction is fatal. This check applies even when
          // junctions are omitted.
          if (Airways[w].StartJunction == Airways[w].EndJunction)
          {
            CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                           "\r\n * ERROR *  AIRWAY " + Airways[w].Number.ToString("0") + " IS ISOLATED FROM THE NETWORK.\r\n", outputFlag);
            return ValidationSuccessful;
          }
          var a = 0;
          var j = 0;
          // For each end, the number of junction entries with the same number is counted. Example:
          // a start junction listed twice gives a = 2.
          if (OmitJunctions <= 0)
          {
            var k = 0;
            if (Junctions.Count > 0)
            {
              do
              {
                if (Airways[w].StartJunction == Junctions[k].Number)
                {
                  a = a + 1;
                }
                if (Airways[w].EndJunction == Junctions[k].Number)
                {
                  j = j + 1;
                }
                k = k + 1;
              } while (k < Junctions.Count);
            }
            // A count of 0 means the end is absent from the junction list.
            if (a == 0)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  AIRWAY " + Airways[w].Number.ToString("0") + " IS ISOLATED FROM THE NETWORK " +
                             " FOR THE UNSPECIFIED END " + Airways[w].StartJunction.ToString("0") + " IN JUNCTION LIST.\r\n", outputFlag);
              return ValidationSuccessful;
            }
            // A count of 2 or more means the junction number appears more than once in the list.
            if (a >= 2)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  DUPLICATED JUNCTION NUMBER " + Airways[w].StartJunction.ToString("0") +
                             " IN JUNCTION LIST.\r\n", outputFlag);
              return ValidationSuccessful;
            }
            if (j == 0)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  AIRWAY " + Airways[w].Number.ToString("0") + " IS ISOLATED FROM THE NETWORK " +
                             " FOR THE UNSPECIFIED END " + Airways[w].EndJunction.ToString("0") + " IN JUNCTION LIST.\r\n", outputFlag);
              return ValidationSuccessful;
            }
            if (j >= 2)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  DUPLICATED JUNCTION NUMBER " + Airways[w].EndJunction.ToString("0") +
                             " IN JUNCTION LIST.\r\n", outputFlag);
              return ValidationSuccessful;
            }
          }
          w = w + 1;
        } while (w < NumOfAirways);
      }
      // This counts how many airway ends touch each junction. An airway touching the junction at
      // both ends still counts once, but such airways were already rejected above.
      if (OmitJunctions <= 0)
      {
        var i = 0;
        if (Junctions.Count > 0)
        {
          do
          {
            var a = 0;
            var k = 0;
            if (NumOfAirways > 0)
            {
              do
              {
                if (Airways[k].StartJunction == Junctions[i].Number ||
                    Airways[k].EndJunction == Junctions[i].Number)
                {
                  a = a + 1;
                }
                k = k + 1;
              } while (k < NumOfAirways);
            }
            // A junction with no connecting airway is isolated, and one with a single airway is a
            // dead end. Both cases are fatal. A count of 2 or more falls through and passes.
            switch (a)
            {
              case 0:
                {
                  CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                                 "\r\n * ERROR *  JUNCTION " + Junctions[i].Number.ToString("0") + " IS ISOLATED FROM THE NETWORK.\r\n", outputFlag);
                  return ValidationSuccessful;
                }
              case 1:
                {
                  CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                                 "\r\n * ERROR *  JUNCTION " + Junctions[i].Number.ToString("0") + " IS A DEADEND.\r\n", outputFlag);
                  return ValidationSuccessful;
                }
            }
            i = i + 1;
          } while (i < Junctions.Count);
        }
      }
      // Each airway is compared with every later one, so four airways take 3 + 2 + 1 = 6
      // comparisons. The guard skips the scan when there is only one airway.
      var first = 0;
      if (NumOfAirways - 1 > 0)
      {
        do
        {
          var a = 0;
          var jk = first + 1;
          if (first + 1 < NumOfAirways)
          {
            do
            {
              if (Airways[first].Number == Airways[jk].Number)
              {
                a = a + 1;
              }
              jk = jk + 1;
            } while (jk < NumOfAirways);
            if (a > 0)
            {
              CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                             "\r\n * ERROR *  DUPLICATED AIRWAY ID NUMBER " + Airways[first].Number.ToString("0") +
                             " IN THE AIRWAY SPECIFICATIONS.\r\n", outputFlag);
              return ValidationSuccessful;
            }
          }
          first = first + 1;
        } while (first < NumOfAirways - 1);
      }
      // This catches duplicate junction numbers even when no airway refers to them, which the
      // per-airway count above would not see.
      if (OmitJunctions <= 0)
      {
        var i = 0;
        if (Junctions.Count - 1 > 0)
        {
          do
          {
            var a = 0;
            var jk = i + 1;
            if (i + 1 < Junctions.Count)
            {
              do
              {
                if (Junctions[i].Number == Junctions[jk].Number)
                {
                  a = a + 1;
                }
                jk = jk + 1;
              } while (jk < Junctions.Count);
              if (a >= 1)
              {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                               "\r\n * ERROR *  DUPLICATED JUNCTION ID NUMBER " + Junctions[i].Number.ToString("0") +
                               " IN THE JUNCTION SPECIFICATIONS.\r\n", outputFlag);
                return ValidationSuccessful;
              }
            }
            i = i + 1;
          } while (i < Junctions.Count - 1);
        }
      }
      // This is the only place the flag becomes true. Every earlier return leaves it false.
      ValidationSuccessful = true;
      return true;
    }
    #endregion
  }

  #region Enumerations

  /// <summary>
  /// Explicit values keep each status tied to a fixed integer even if the members are reordered.
  /// </summary>
  public enum ReadStatus
  {
    ReadSuccess = 0,

    FileNotFound = 1,

    CouldNotDeserialize = 2,

    UnknownReadError = 3
  }

  /// <summary>
  /// Each write status is pinned to an explicit integer in the same way as the read statuses.
  /// </summary>
  public enum WriteStatus
  {
    WritingSuccess = 0,

    FileAccessDenied = 1,

    CouldNotSerialize = 2,

    UnknownReadError = 3
  }

  #endregion
}
