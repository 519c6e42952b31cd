/*
 * Prepares the in-memory network model for a run and provides helpers around it. PerformLegacyInit
 * zeroes the working fields of every junction, airway, fan and fire. It copies each fan's data
 * points into fixed-size arrays and sizes the shared work arrays from the junction count.
 * CheckAirwayJunctions confirms that both end junctions of every airway exist, and CombineEvents
 * merges the separate event lists into Events. LoadToNextLine, RJ, ParseFloat and CharToString
 * advance through text, right-justify, parse numbers and convert byte buffers. DumpConfigMemory
 * writes the model as tab-separated text, and DisconnectDB closes the CppSQL connection when it is
 * open.
 */
using System;
using System.Collections.Generic;


using System.Xml.Schema;


using System.Xml.Serialization;

using MELVANIA.Events;

using MELVANIA.Events.SettingEvents;

using MELVANIA.Events.AirwayEvents;

using System.IO;






namespace MELVANIA
{
    public partial class MFireConfig : IDisposable

    {

        /// <summary>
        /// This method will dump all of the configuration file to a file in
        /// plain text format.
        /// 
        /// Useful for diagnostics or comparing two different runs.
        /// </summary>
        private void DumpConfigMemory()
        {
            
            // The dump always goes to this fixed path; StreamWriter(string) creates the file or
            // overwrites an existing one, so each call replaces the previous dump.
            string filename = @"Z:\dev\MELVANIA\TestApp\test case 1\MELVANIA_CONFIG.txt";
            StreamWriter sw = new StreamWriter(filename);

            // Global settings come first, one per line as name, two tabs, value; in
            // {0,0:0.00000000} the alignment 0 adds no padding and the format prints eight
            // decimals, so 1.5 is written as 1.50000000.
            sw.WriteLine("AutoStart\t\t{0}",AutoStart);
            sw.WriteLine("AverageConductivity\t\t{0,0:0.00000000}",AverageConductivity);
            sw.WriteLine("AverageCrossSection\t\t{0,0:0.00000000}",AverageCrossSection);
            sw.WriteLine("AverageDiffusivity\t\t{0,0:0.00000000}",AverageDiffusivity);
            sw.WriteLine("AverageFrictionFactor\t\t{0,0:0.00000000}",AverageFrictionFactor);
            sw.WriteLine("AverageLength\t\t{0,0:0.00000000}",AverageLength);
            sw.WriteLine("AveragePerimiter\t\t{0,0:0.00000000}",AveragePerimiter);
            sw.WriteLine("AvgValueDataPresent\t\t{0}",AvgValueDataPresent);
            sw.WriteLine("CH4Criteria\t\t{0,0:0.00000000}",CH4Criteria);
            sw.WriteLine("CH4WarningLimit\t\t{0,0:0.00000000}",CH4WarningLimit);
            sw.WriteLine("FanCurveBoundry\t\t{0}",FanCurveBoundry);
            sw.WriteLine("FumeCriteria\t\t{0,0:0.00000000}",FumeCriteria);
            sw.WriteLine("FumeWarningLimit\t\t{0,0:0.00000000}",FumeWarningLimit);
            sw.WriteLine("MaxDynamicIterations\t\t{0}",MaxDynamicIterations);
            sw.WriteLine("MaxTemperatureIterations\t\t{0}",MaxTemperatureIterations);
            sw.WriteLine("NetworkOnly\t\t{0}",NetworkOnly);
            sw.WriteLine("PressureDropWarningLimit\t\t{0,0:0.00000000}",PressureDropWarningLimit);
            sw.WriteLine("StartJunctionTemperature\t\t{0,0:0.00000000}",StartJunctionTemperature);
            sw.WriteLine("TemperatureCriteria\t\t{0,0:0.00000000}",TemperatureCriteria);
            sw.WriteLine("TemperatureLimit\t\t{0,0:0.00000000}",TemperatureLimit);
            sw.WriteLine("TemperatureOnly\t\t{0}",TemperatureOnly);
            sw.WriteLine("TimeAfterEvent\t\t{0,0:0.00000000}",TimeAfterEvent);
            sw.WriteLine("TimeEquillibrium\t\t{0,0:0.00000000}",TimeEquillibrium);
            sw.WriteLine("TimeIncrement\t\t{0,0:0.00000000}",TimeIncrement);
            sw.WriteLine("TransientState\t\t{0}",TransientState);


            // The count is written before the per-airway blocks so a reader knows how many blocks
            // follow; each block ends with an empty line.
            sw.WriteLine("Number of Airways\t\t{0}",Airways.Count);

            for (int airwayIndex = 0; airwayIndex < Airways.Count; airwayIndex++)
            {
                sw.WriteLine("Airway Number:\t{0}",Airways[airwayIndex].Number);
                sw.WriteLine("Airway Type:\t{0}",Airways[airwayIndex].Type);
                sw.WriteLine("StartJunction:\t{0}",Airways[airwayIndex].StartJunction);
                sw.WriteLine("EndJunction:\t{0}",Airways[airwayIndex].EndJunction);
                sw.WriteLine("Length:\t{0,0:0.00000000}",Airways[airwayIndex].Length);
                sw.WriteLine("AverageTemperature:\t{0,0:0.00000000}",Airways[airwayIndex].AverageTemperature);
                sw.WriteLine("AverageTemperatureBkp:\t{0,0:0.00000000}",Airways[airwayIndex].AverageTemperatureBkp);
                sw.WriteLine("AvgFlowRateAtReversal:\t{0,0:0.00000000}",Airways[airwayIndex].AvgFlowRateAtReversal);
                sw.WriteLine("Biot:\t{0,0:0.00000000}",Airways[airwayIndex].Biot);
                sw.WriteLine("CH4EmissionRateAirway:\t{0,0:0.00000000}",Airways[airwayIndex].CH4EmissionRateAirway);
                sw.WriteLine("CH4EmissionRateSurfArea:\t{0,0:0.00000000}",Airways[airwayIndex].CH4EmissionRateSurfArea);
                sw.WriteLine("CoeffOfAge:\t{0,0:0.00000000}",Airways[airwayIndex].CoeffOfAge);
                // The numeric format only applies to numbers: a bool such as CollectDetailedData
                // prints True or False, and an int such as ControlVolumeDataCount prints with
                // eight decimals, e.g. 3.00000000.
                sw.WriteLine("CollectDetailedData:\t{0,0:0.00000000}",Airways[airwayIndex].CollectDetailedData);
                sw.WriteLine("ControlVolumeDataCount:\t{0,0:0.00000000}",Airways[airwayIndex].ControlVolumeDataCount);
                sw.WriteLine("ControlVolumeDataCountBkp:\t{0,0:0.00000000}",Airways[airwayIndex].ControlVolumeDataCountBkp);
                sw.WriteLine("ControlVolumeDataFlag:\t{0,0:0.00000000}",Airways[airwayIndex].ControlVolumeDataFlag);
                sw.WriteLine("ControlVolumeDataFlagBkp:\t{0,0:0.00000000}",Airways[airwayIndex].ControlVolumeDataFlagBkp);
                sw.WriteLine("ControlVolumeDataIndex:\t{0,0:0.00000000}",Airways[airwayIndex].ControlVolumeDataIndex);
                sw.WriteLine("CrossSectionalArea:\t{0,0:0.00000000}",Airways[airwayIndex].CrossSectionalArea);
                sw.WriteLine("ElevationDifference:\t{0,0:0.00000000}",Airways[airwayIndex].ElevationDifference);
                sw.WriteLine("ElevationPerTemperature:\t{0,0:0.00000000}",Airways[airwayIndex].ElevationPerTemperature);
                sw.WriteLine("FlowRate:\t{0,0:0.00000000}",Airways[airwayIndex].FlowRate);
                sw.WriteLine("FlowRateBkp:\t{0,0:0.00000000}",Airways[airwayIndex].FlowRateBkp);
                sw.WriteLine("FlowRateDamped:\t{0,0:0.00000000}",Airways[airwayIndex].FlowRateDamped);
                sw.WriteLine("FlowRateDelta:\t{0,0:0.00000000}",Airways[airwayIndex].FlowRateDelta);
                sw.WriteLine("FlowRateInter:\t{0,0:0.00000000}",Airways[airwayIndex].FlowRateInter);
                sw.WriteLine("FrictionFactor:\t{0,0:0.00000000}",Airways[airwayIndex].FrictionFactor);
                sw.WriteLine("IntervalReversals:\t{0,0:0.00000000}",Airways[airwayIndex].IntervalReversals);

                // Each history array is written as its length followed by all elements on one
                // tab-separated line; after PerformLegacyInit both arrays hold 10 elements, so 10
                // values appear.
                sw.WriteLine("IterAvgFlowRate Length:\t{0,0:0.00000000}",Airways[airwayIndex].IterAvgFlowRate.Length);
                for (int index = 0; index < Airways[airwayIndex].IterAvgFlowRate.Length; index++)
                {
                    sw.Write("{0,0:0.00000000}\t",Airways[airwayIndex].IterAvgFlowRate[index]);
                }
                sw.WriteLine("");

                sw.WriteLine("IterAvgTemp Lentgh:\t{0,0:0.00000000}",Airways[airwayIndex].IterAvgTemp.Length);
                for (int index = 0; index < Airways[airwayIndex].IterAvgTemp.Length; index++)
                {
                    sw.Write("{0,0:0.00000000}\t",Airways[airwayIndex].IterAvgTemp[index]);
                }
                sw.WriteLine("");


                sw.WriteLine("Perimeter:\t{0,0:0.00000000}",Airways[airwayIndex].Perimeter);
                sw.WriteLine("PressureLoss:\t{0,0:0.00000000}",Airways[airwayIndex].PressureLoss);
                sw.WriteLine("Resistance:\t{0,0:0.00000000}",Airways[airwayIndex].Resistance);
                sw.WriteLine("ResistanceBkp:\t{0,0:0.00000000}",Airways[airwayIndex].ResistanceBkp);
                sw.WriteLine("ResistanceXFlowRate:\t{0,0:0.00000000}",Airways[airwayIndex].ResistanceXFlowRate);
                sw.WriteLine("RoadBegTemperature:\t{0,0:0.00000000}",Airways[airwayIndex].RoadBegTemperature);
                sw.WriteLine("RoadBegTemperatureBkp:\t{0,0:0.00000000}",Airways[airwayIndex].RoadBegTemperatureBkp);
                sw.WriteLine("RoadBegTemperatureInter:\t{0,0:0.00000000}",Airways[airwayIndex].RoadBegTemperatureInter);
                sw.WriteLine("RoadEndCH4Conc:\t{0,0:0.00000000}",Airways[airwayIndex].RoadEndCH4Conc);
                sw.WriteLine("RoadEndCH4ConcBkp:\t{0,0:0.00000000}",Airways[airwayIndex].RoadEndCH4ConcBkp);
                sw.WriteLine("RoadEndContamConc:\t{0,0:0.00000000}",Airways[airwayIndex].RoadEndContamConc);
                sw.WriteLine("RoadEndContamConcBkp:\t{0,0:0.00000000}",Airways[airwayIndex].RoadEndContamConcBkp);
                sw.WriteLine("RoadEndTemperature:\t{0,0:0.00000000}",Airways[airwayIndex].RoadEndTemperature);
                sw.WriteLine("RoadEndTemperatureBkp:\t{0,0:0.00000000}",Airways[airwayIndex].RoadEndTemperatureBkp);
                sw.WriteLine("RoadEndTemperatureInter:\t{0,0:0.00000000}",Airways[airwayIndex].RoadEndTemperatureInter);
                sw.WriteLine("RockTemperature:\t{0,0:0.00000000}",Airways[airwayIndex].RockTemperature);
                sw.WriteLine("SimulationReversals:\t{0,0:0.00000000}",Airways[airwayIndex].SimulationReversals);
                sw.WriteLine("StandardResistance:\t{0,0:0.00000000}",Airways[airwayIndex].StandardResistance);
                sw.WriteLine("StartJunctionBkp:\t{0,0:0.00000000}",Airways[airwayIndex].StartJunctionBkp);
                sw.WriteLine("TemperatureByElevation:\t{0,0:0.00000000}",Airways[airwayIndex].TemperatureByElevation);
                sw.WriteLine("TemperatureExponent:\t{0,0:0.00000000}",Airways[airwayIndex].TemperatureExponent);
                sw.WriteLine("ThermalConductivity:\t{0,0:0.00000000}",Airways[airwayIndex].ThermalConductivity);
                sw.WriteLine("ThermalDefusivity:\t{0,0:0.00000000}",Airways[airwayIndex].ThermalDefusivity);
                sw.WriteLine("");
            }

            // Junction blocks are not separated by empty lines; a single empty line follows the
            // whole junction section.
            sw.WriteLine("Number of Junctions\t\t{0}",Junctions.Count);
            for (int junctionIndex = 0; junctionIndex < Junctions.Count; junctionIndex++)
            {
                sw.WriteLine("Junction Number:\t{0}",Junctions[junctionIndex].Number);
                sw.WriteLine("AtmosphereJuncType:\t{0}",Junctions[junctionIndex].AtmosphereJuncType);
                sw.WriteLine("AtmosphereTemperature:\t{0,0:0.00000000}",Junctions[junctionIndex].AtmosphereTemperature);
                sw.WriteLine("CH4Concentration:\t{0,0:0.00000000}",Junctions[junctionIndex].CH4Concentration);
                sw.WriteLine("CH4ConcentrationBkp:\t{0,0:0.00000000}",Junctions[junctionIndex].CH4ConcentrationBkp);
                sw.WriteLine("CH4InitialConc:\t{0,0:0.00000000}",Junctions[junctionIndex].CH4InitialConc);
                sw.WriteLine("ConditionChanged:\t{0,0:0.00000000}",Junctions[junctionIndex].ConditionChanged);
                sw.WriteLine("ConnectedAirway:\t{0,0:0.00000000}",Junctions[junctionIndex].ConnectedAirway);
                sw.WriteLine("ContamConcentration:\t{0,0:0.00000000}",Junctions[junctionIndex].ContamConcentration);
                sw.WriteLine("ContamConcentrationBkp:\t{0,0:0.00000000}",Junctions[junctionIndex].ContamConcentrationBkp);
                sw.WriteLine("Elevation:\t{0,0:0.00000000}",Junctions[junctionIndex].Elevation);
                sw.WriteLine("EnteringAirwayCount:\t{0,0:0.00000000}",Junctions[junctionIndex].EnteringAirwayCount);

                sw.Write("EnteringAirways:");
                // The loop is bounded by EnteringAirwayCount, not by the list's Count, so the
                // count field must not exceed the list length or the indexer throws.
                for (int index = 0; index < Junctions[junctionIndex].EnteringAirwayCount; index++)
                {
                    sw.Write("\t{0,0:0.00000000}",Junctions[junctionIndex].EnteringAirways[index]);
                }
                sw.WriteLine("");
                
                sw.WriteLine("ExitingAirwayCount:\t{0,0:0.00000000}",Junctions[junctionIndex].ExitingAirwayCount);
                sw.Write("ExitingAirways:");
                // Same rule as the entering list: ExitingAirwayCount bounds the loop and must not
                // exceed ExitingAirways' length.
                for (int index = 0; index < Junctions[junctionIndex].ExitingAirwayCount; index++)
                {
                    sw.Write("\t{0,0:0.00000000}",Junctions[junctionIndex].ExitingAirways[index]);
                }
                sw.WriteLine("");
                
                sw.WriteLine("IsInAtmosphere:\t{0,0:0.00000000}",Junctions[junctionIndex].IsInAtmosphere);
                sw.WriteLine("Temperature:\t{0,0:0.00000000}",Junctions[junctionIndex].Temperature);
                sw.WriteLine("TemperatureBkp:\t{0,0:0.00000000}",Junctions[junctionIndex].TemperatureBkp);
                sw.WriteLine("TemperatureInter:\t{0,0:0.00000000}",Junctions[junctionIndex].TemperatureInter);
                sw.WriteLine("TimeIntervalIncrement:\t{0,0:0.00000000}",Junctions[junctionIndex].TimeIntervalIncrement);
                sw.WriteLine("TotalAirFlow:\t{0,0:0.00000000}",Junctions[junctionIndex].TotalAirFlow);
                sw.WriteLine("TotalCH4:\t{0,0:0.00000000}",Junctions[junctionIndex].TotalCH4);
                sw.WriteLine("TotalContaminant:\t{0,0:0.00000000}",Junctions[junctionIndex].TotalContaminant);
                sw.WriteLine("TotalHeat:\t{0,0:0.00000000}",Junctions[junctionIndex].TotalHeat);
            }
            sw.WriteLine("");

            // Each fan block prints every AirFlowData slot with its index; after PerformLegacyInit
            // the array has 40 slots, so slots beyond the fan's real data points show 0.00000000.
            sw.WriteLine("Number of Fans\t\t{0}",Fans.Count);
            for (int fanIndex = 0; fanIndex < Fans.Count; fanIndex++)
            {
                sw.WriteLine("AirwayNo\t\t{0}",Fans[fanIndex].AirwayNo);
                sw.WriteLine("CurveFittingMethod\t\t{0}",Fans[fanIndex].CurveFittingMethod);

                for (int index = 0; index < Fans[fanIndex].AirFlowData.Length; index++)
                {
                    sw.WriteLine("AirFlowData\t\t{0},\t{1,0:0.00000000}",index,Fans[fanIndex].AirFlowData[index]);
                }
                sw.WriteLine("CharacteristicsExceeded\t\t{0}",Fans[fanIndex].CharacteristicsExceeded);
                sw.WriteLine("CoeffCount\t\t{0}",Fans[fanIndex].CoeffCount);
                sw.WriteLine("CurveFittingDone\t\t{0}",Fans[fanIndex].CurveFittingDone);
                sw.WriteLine("FanCharacteristic\t\t{0}",Fans[fanIndex].FanCharacteristic);
                sw.WriteLine("");
            }

            // Meshes print with ten decimals for AccumulatedNVP; the loop uses MeshList.Count,
            // while MeshListCount is printed as stored, so the two can be compared in the dump.
            sw.WriteLine("Meshes Count:\t{0}", Meshes.Count);
            for (int meshIndex = 0; meshIndex < Meshes.Count; meshIndex++)
            {
                sw.WriteLine("Mesh Number\t\t{0}",Meshes[meshIndex].Number);
                sw.WriteLine("AccumulatedNVP\t\t{0,0:0.0000000000}",Meshes[meshIndex].AccumulatedNVP);
                sw.WriteLine("MeshListCount\t\t{0}",Meshes[meshIndex].MeshListCount);
                for (int index = 0; index < Meshes[meshIndex].MeshList.Count; index++)
                {
                    sw.WriteLine("Mesh\t{0}\t\tAirwayIndex\t\t{1}",Meshes[meshIndex].Number,
                        Meshes[meshIndex].MeshList[index].AirwayIndex);
                    sw.WriteLine("Mesh\t{0}\t\tFlowDirection\t\t{1}",Meshes[meshIndex].Number,
                        Meshes[meshIndex].MeshList[index].FlowDirection);
                }
                sw.WriteLine("");
            }
            // Close flushes the buffered text to disk; until it runs the file may hold only part
            // of the dump.
            sw.Close();
        }

        /// <summary>
        /// Acts only when isOpenDB reports an open connection, logging the data source at INFO
        /// level before closing it.
        /// </summary>
        private void DisconnectDB()
        {
            if (CppSQL.isOpenDB() == true)
            {
                CLogger.LogMsg(LogSeverityLevel.INFO, "DISCONNECTING DATABASE " + CppSQL.DataSource + " \r\n", true);
                CppSQL.Close();
            }
        } // DisconnectDB


        /// <summary>
        /// For each airway, searches Junctions linearly by Number for the start junction and then
        /// for the end junction, so the cost is airways times junctions. The first missing junction
        /// is logged at ERROR_MF and ends the check with ArgumentException, and later airways go
        /// unchecked. With no airways it returns at once; with no junctions the first airway fails.
        /// </summary>
        void CheckAirwayJunctions()
        {
            for (int airwayIndex = 0; airwayIndex < Airways.Count; airwayIndex++)
            {
                int junctionIndex = 0;
                while (junctionIndex < Junctions.Count && Junctions[junctionIndex].Number != Airways[airwayIndex].StartJunction)
                {
                    junctionIndex++;
                }
                // An index equal to Junctions.Count means the search ran past the last junction
                // without a match.
                if (junctionIndex >= Junctions.Count)
                {
                    CLogger.LogMsg(LogSeverityLevel.ERROR_MF, ("\r\n * ERROR *  AIRWAY START JUNCTION " +
                                  Airways[airwayIndex].StartJunction) + " IS NOT DEFINED\r\n", true);
                    throw new System.ArgumentException("Airway start junction does not exist");
                }
                // The index must restart at zero because the end junction may sit anywhere in the
                // list, including before the start junction.
                junctionIndex = 0;
                while (junctionIndex < Junctions.Count && Junctions[junctionIndex].Number != Airways[airwayIndex].EndJunction)
                {
                    junctionIndex++;
                }
                if (junctionIndex >= Junctions.Count)
                {
                    CLogger.LogMsg(LogSeverityLevel.ERROR_MF, ("\r\n * ERROR *  AIRWAY END JUNCTION " +
                                  Airways[airwayIndex].EndJunction) + " IS NOT DEFINED\r\n", true);
                    throw new System.ArgumentException("Airway end junction does not exist");
                }
            }
        }

        /// <summary>
        /// Returns the text after the first Environment.NewLine, trimmed at both ends, so blank
        /// lines and leading spaces before the next content are dropped. For example, with NewLine
        /// "\r\n", "a\r\n\r\n  b\r\nc" becomes "b\r\nc". When no newline remains, the result is
        /// empty, so a final line without a terminator is discarded rather than returned.
        /// </summary>
        string LoadToNextLine(string remainingFile)
        {
            int cr = remainingFile.IndexOf(Environment.NewLine);
            if (cr >= 0)
            {
                remainingFile = remainingFile.Substring(Environment.NewLine.Length + cr).Trim();
                if (remainingFile.StartsWith(Environment.NewLine))
                {
                    do
                    {
                        remainingFile = remainingFile.Substring(Environment.NewLine.Length).Trim();
                    } while (remainingFile.StartsWith(Environment.NewLine));
                }
            }
            else
            {
                remainingFile = "";
            }
            return remainingFile;
        }

        /// <summary>
        /// Right-justifies buf in a field of the given width by prepending spaces; text as long as
        /// or longer than the field is returned unchanged, not truncated. For example, RJ("42", 5)
        /// gives "   42" (diff 3, three spaces), and RJ("123456", 5) gives "123456".
        /// </summary>
        string RJ(string buf, int field)
        {
            string padding = "";
            int diff;
            int index;

            int buflen = buf.Length;

            if (buflen >= field)
            {
                return (buf);
            }
            else
            {
                diff = field - buflen;
                if (diff > 0)
                {
                    index = diff;
                    do
                    {
                        padding = padding + " ";
                        index = index - 1;
                    } while (index > 0);
                }
                return (padding + buf);
            }
        }

        /// <summary>
        /// new string(sbyte*) reads bytes up to the first zero byte and decodes them with the
        /// platform's default code page, so the buffer must be zero-terminated; the method needs an
        /// unsafe context.
        /// </summary>
        unsafe private string CharToString(sbyte* cPtr, int lineSize)
        {
            return new string(cPtr);
        }

        /// <summary>
        /// Shorthand with 0.0 as the default; the double result is boxed into ValueType, so callers
        /// must unbox or cast it to use the number.
        /// </summary>
        private ValueType ParseFloat(string lineToParse)
        {
            return ParseFloat(lineToParse, 0.0);
        }

        /// <summary>
        /// The number in the field, read with the invariant culture, or the default when it holds none
        /// </summary>
        private double ParseFloat(string lineToParse, double defaultValue)
        {
            double value;
            // NumberStyles.Float accepts surrounding blanks, a leading sign, a decimal point and
            // an exponent, but not thousands separators: " 1.5E3 " gives 1500, while "1,500", null
            // or empty text gives defaultValue.
            if (lineToParse != null && double.TryParse(lineToParse.Trim(), System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out value))
            {
                return value;
            }
            return defaultValue;
        }

        /// <summary>
        /// Counts the distinct junction numbers referenced as a start or end by any airway, e.g.
        /// airways 1→2, 2→3 and 3→1 give 3. Junctions that no airway references are not counted.
        /// List.Contains makes the check quadratic in the number of distinct junctions.
        /// </summary>
        private int GetJunctionCount()
        {
            List<int> junctionReferences = new List<int>();

            for (int airwayIndex = 0; airwayIndex < Airways.Count; airwayIndex++)
            {
                Airway airway = Airways[airwayIndex];
                if (!junctionReferences.Contains(airway.StartJunction))
                {
                    junctionReferences.Add(airway.StartJunction);
                }
                if (!junctionReferences.Contains(airway.EndJunction))
                {
                    junctionReferences.Add(airway.EndJunction);
                }
            }
            return junctionReferences.Count;
        }


        

        /// <summary>
        /// Replaces Events with a new list and appends the typed lists in this fixed order, keeping
        /// each list's own order; nothing is sorted or de-duplicated, so an event held in two lists
        /// appears twice. Every source list must be non-null or the Count access throws.
        /// </summary>
        private void CombineEvents()
        {
            this.Events = new List<SimulationEvent>();
            for (int index = 0; index < AirwayNormalEvents.Count; index++)
            {
                this.Events.Add(AirwayNormalEvents[index]);
            }
            for (int index = 0; index < FanEvents.Count; index++)
            {
                this.Events.Add(FanEvents[index]);
            }
            for (int index = 0; index < FireSourceEvents.Count; index++)
            {
                this.Events.Add(FireSourceEvents[index]);
            }
            for (int index = 0; index < ClearFireEvents.Count; index++)
            {
                this.Events.Add(ClearFireEvents[index]);
            }
            for (int index = 0; index < ChangeTimeIncrementEvents.Count; index++)
            {
                this.Events.Add(ChangeTimeIncrementEvents[index]);
            }
            for (int index = 0; index < ChangeOutputTimeIntervalEvents.Count; index++)
            {
                this.Events.Add(ChangeOutputTimeIntervalEvents[index]);
            }
            for (int index = 0; index < ShowDetailedJunctionOutputEvents.Count; index++)
            {
                this.Events.Add(ShowDetailedJunctionOutputEvents[index]);
            }
            for (int index = 0; index < ChangeParameterEvents.Count; index++)
            {
                this.Events.Add(ChangeParameterEvents[index]);
            }
            for (int index = 0; index < SimulationEvents.Count; index++)
            {
                this.Events.Add(SimulationEvents[index]);
            }
        }


        


        private void PerformLegacyInit()
        {
            // Junction accumulators, backups and concentrations are reset to zero, and the
            // entering and exiting airway lists are replaced with new empty lists whose counts are
            // set to 0, so connection data from a previous run cannot carry over.
            for (int index = 0; index < Junctions.Count; index++)
            {
                Junction junction = Junctions[index];
                junction.ContamConcentration = 0.0;
                junction.CH4Concentration = 0.0;
                junction.TotalAirFlow = 0.0;
                junction.TotalContaminant = 0.0;
                junction.TotalCH4 = 0.0;
                junction.TotalHeat = 0.0;
                junction.ContamConcentrationBkp = 0.0;
                junction.CH4ConcentrationBkp = 0.0;
                junction.TemperatureBkp = 0.0;
                junction.TemperatureInter = 0.0;
                junction.ConnectedAirway = 0;
                junction.AtmosphereTemperature = 0.0;
                junction.TimeIntervalIncrement = 0.0;
                junction.ConditionChanged = false;
                junction.EnteringAirways = new List<int>();
                junction.EnteringAirwayCount = 0;
                junction.ExitingAirways = new List<int>();
                junction.ExitingAirwayCount = 0;
            }
            for (int index = 0; index < Airways.Count; index++)
            {
                Airway airway = Airways[index];
                airway.PressureLoss = 0.0;
                airway.StandardResistance = 0.0;
                airway.ElevationDifference = 0.0;
                airway.TemperatureByElevation = 0.0;
                airway.ElevationPerTemperature = 0.0;
                airway.IntervalReversals = 0;
                airway.SimulationReversals = 0;
                airway.RoadEndCH4Conc = 0.0;
                airway.RoadEndCH4ConcBkp = 0.0;
                airway.RoadEndContamConc = 0.0;
                airway.RoadEndContamConcBkp = 0.0;
                airway.RoadBegTemperature = 0.0;
                airway.RoadBegTemperatureInter = 0.0;
                airway.RoadBegTemperatureBkp = 0.0;
                airway.RoadEndTemperature = 0.0;
                airway.RoadEndTemperatureInter = 0.0;
                airway.RoadEndTemperatureBkp = 0.0;
                airway.FlowRateInter = 0.0;
                airway.AverageTemperature = 0.0;
                airway.AverageTemperatureBkp = 0.0;
                airway.ResistanceBkp = 0.0;
                airway.TemperatureExponent = 0.0;
                airway.CoeffOfAge = 0.0;
                airway.FlowRateDamped = 0.0;
                airway.FlowRateBkp = 0.0;
                // The backup start junction is copied from the current start junction rather than
                // zeroed, so the backup matches the airway's orientation at the start of the run.
                airway.StartJunctionBkp = airway.StartJunction;
                airway.Biot = 0.0;
                airway.ResistanceXFlowRate = 0.0;
                airway.FlowRateDelta = 0.0;
                airway.AvgFlowRateAtReversal = 0.0;
                // The control volume index starts at -1 rather than 0, a value that cannot be a
                // valid array index.
                airway.ControlVolumeDataIndex = -1;
                airway.ControlVolumeDataFlag = 0;
                airway.ControlVolumeDataFlagBkp = 0;
                airway.ControlVolumeDataCount = 0;
                airway.ControlVolumeDataCountBkp = 0;
                airway.CollectDetailedData = false;
                // Both per-airway iteration histories get ten slots, matching the ten-entry
                // DataTransfer and Iteration arrays allocated below.
                airway.IterAvgTemp = new double[10];
                airway.IterAvgFlowRate = new double[10];
                for (int index1 = 0; index1 < 10; index1++)
                {
                    airway.IterAvgTemp[index1] = 0.0;
                    airway.IterAvgFlowRate[index1] = 0.0;
                }
            }
            for (int index = 0; index < Fans.Count; index++)
            {
                Fan fan = Fans[index];
                // Fan curve arrays have a fixed capacity of 40, so a fan with more than 40 data
                // points makes the copy loop throw IndexOutOfRangeException; DataCount records how
                // many leading slots hold real data.
                fan.AirFlowData = new double[40];
                fan.PressureData = new double[40];
                fan.LeastSquareCoeff = new double[30];
                fan.DataCount = fan.Data.Count;
                for (int dataIndex = 0; dataIndex < fan.Data.Count; dataIndex++)
                {
                    FanDataPoint data = Fans[index].Data[dataIndex];
                    fan.PressureData[dataIndex] = data.PressureData;
                    fan.AirFlowData[dataIndex] = data.AirFlowData;
                }
                // Forty rows of four coefficients each, one row per possible data point, all
                // starting at zero.
                fan.PolynomialCoeff = new double[40][];
                for (int index1 = 0; index1 < 40; index1++)
                {
                    fan.PolynomialCoeff[index1] = new double[4];
                    for (int subIndex1 = 0; subIndex1 < 4; subIndex1++)
                    {
                        fan.PolynomialCoeff[index1][subIndex1] = 0.0;
                    }
                }
                fan.FanCharacteristic = 0;
                fan.Slope = 0.0;
                fan.CharacteristicsExceeded = 0;
                fan.CurveFittingDone = 0;
                fan.FlowReversal = 0;
                fan.CoeffCount = 0;
                fan.LeastSquareDegree = 0;
                fan.SplineParm1 = new double[40];
                fan.SplineParm2 = new double[40];
                fan.SplineParm3 = new double[40];
                fan.InterpolatedAirFlow = new double[40];
                fan.FanCoefficient = new double[40];
            }
            // Fires keep their definitions; only the three values that build up during a run are
            // reset.
            for (int index = 0; index < Fires.Count; index++)
            {
                Fire fire = Fires[index];
                fire.TemperatureBehindFire = 0;
                fire.O2BehindFire = 0;
                fire.ReducedHeatInput = 0;
            }
            // The counts are taken from the lists after the reset, so they match the lists'
            // current sizes.
            NumOfAirways = Airways.Count;
            NumOfFans = Fans.Count;
            NumOfFires = Fires.Count;
            int junctionCount = Junctions.Count;
            NumOfJunctions = junctionCount;
            // Three control volumes are reserved per junction: with 20 junctions, NMZ is 60 and
            // ControlVolumes below gets 61 entries, indexes 0 through 60.
            NMZ = junctionCount * 3;
            // NXX, equal to the junction count, sizes the base start-junction, end-junction and
            // airway arrays.
            NXX = NumOfJunctions;
            BaseStartJunctions = new int[NXX];
            BaseEndJunctions = new int[NXX];
            // Each MeshEntry slot is filled with a new object so later code can write into any
            // slot without a null check.
            MeshEntry[] meshEntries = new MeshEntry[NXX];
            BaseAirways = meshEntries;
            for (int meshEntryIndex = 0; meshEntryIndex < meshEntries.Length; meshEntryIndex++)
            {
                BaseAirways[meshEntryIndex] = new MeshEntry();
            }
            IterNVPVariation = new double[30];
            DataTransfer = new ControlVolumeIterationData[10];
            for (int dataIndex = 0; dataIndex < 10; dataIndex++)
            {
                DataTransfer[dataIndex] = new ControlVolumeIterationData();
            }
            // The array has NMZ + 1 entries so index NMZ is valid; each entry gets its own ten
            // Iteration and ten IterationBkp objects, so no two control volumes share iteration
            // data.
            ControlVolumes = new ControlVolumeData[NMZ + 1];
            for (int index = 0; index <= NMZ; index++)
            {
                ControlVolumes[index] = new ControlVolumeData();
                ControlVolumes[index].Iteration = new ControlVolumeIterationData[10];
                ControlVolumes[index].IterationBkp = new ControlVolumeIterationData[10];
                for (int subIndex = 0; subIndex < 10; subIndex++)
                {
                    ControlVolumes[index].Iteration[subIndex] = new ControlVolumeIterationData();
                    ControlVolumes[index].IterationBkp[subIndex] = new ControlVolumeIterationData();
                }
            }
            // ITITLE has 51 entries so indexes 0 through 50 inclusive are valid, as the loop bound
            // shows.
            ITITLE = new int[51];
            for (int index = 0; index <= 50; index++)
            {
                ITITLE[index] = 0;
            }
            NCOMT1 = 0;
            NCOMTS = 0;
            NCOMT2 = 0;
            LLINE = 0;
            
            // 31 omitted-airway records, indexes 0 through 30, each a separate object;
            // OmittedAirwayIndex starts at 0 below.
            AirwaysOmitted = new OmittedAirwayData[31];
            for (int index = 0; index <= 30; index++)
            {
                AirwaysOmitted[index] = new OmittedAirwayData();
            }
            // Scalar run counters and totals return to zero, including TimeAfterEvent, which is a
            // global setting printed by DumpConfigMemory.
            OmittedAirwayIndex = 0;
            NumOfMeshes = 0;
            TimeAfterEvent = 0.0;
            SumOfNVPCorrection = 0.0;
            MaxJunctionNumber = 0;
            NumOfNonStartAtmosJuncts = 0;
            NumOfFanCoefficients = 0;
            MeshReformFlag = 0;
            
        }
    }
}
