/*
 * Reads per-airway temperatures and control-volume data to set each airway's average temperature,
 * elevation term and temperature-corrected resistance. It also prints mesh and junction tables,
 * builds blank or copied airways and junctions, and handles database output, saving input, and
 * loading a configuration. The airway pass walks the shared Airways list and ControlVolumes, and
 * writes its results back onto each airway. The public database methods share the EncryptMe flag
 * and the unit fields, so setOutputType must run before setOutputDatabase or
 * SaveInputValuesToSQLiteFile to affect the connection. LoadMFire builds an instance from XML or
 * text and then runs a fixed chain of post-load steps on it.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.Common;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Security.Cryptography;

namespace MELVANIA
    {
    public partial class MFireConfig : IDisposable
        {
        #region MF2_PARAM
        /// <summary>
        /// Visits every airway once, from index 0 to NumOfAirways. Fans are handled first. Any
        /// airway whose ControlVolumeDataIndex is non-negative then goes through the thermal block,
        /// which can overwrite values the fan step set. Airways that are neither fans nor linked to
        /// control-volume data keep their current values.
        /// </summary>
        private void MF2_PARAM()
            {
            // Any exception is logged as critical and then rethrown, so callers still see the
            // failure.
            try
                {
                // this loop initializes the average time information and computes the
                // initial K factors
                int i = 0;
                // NumOfAirways, not Airways.Count, bounds this loop, so Airways must hold at least
                // that many entries.
                while (i < NumOfAirways)
                    {
                    // K holds the squared temperature factor used in the resistance correction. It
                    // is only read at the resistance step, and every branch of the control-volume
                    // block assigns it before that.
                    double K;
                    // Corrects elevation temp for fans
                    if (Airways[i].Type == (int)AirwayType.Fan)
                        {
                        // A fan takes its road-end temperature as its average, with no profile
                        // along its length.
                        Airways[i].AverageTemperature = Airways[i].RoadEndTemperature;
                        // The elevation term scales ElevationDifference by the constant 2116 and
                        // divides by the road-end temperature shifted by 460, times 53.352.
                        double mtemp = Airways[i].ElevationDifference * 2116.0;
                        double ele = mtemp / ((Airways[i].RoadEndTemperature + 460) * 53.352);
                        Airways[i].TemperatureByElevation = ele;
                        K = (Airways[i].AverageTemperature + 460.0);
                        double K2 = (ReferenceTemperature + 460.0);
                        // Resistance scales by the squared ratio of shifted temperatures. Example:
                        // road end 100 and reference 60 give 560² / 520² = 313600 / 270400, about
                        // 1.16 times StandardResistance.
                        Airways[i].Resistance = Airways[i].StandardResistance * Math.Pow(K, 2) / Math.Pow(K2, 2);
                        }

                    //  Only airways with control volume data, then...
                    if (Airways[i].ControlVolumeDataIndex >= 0)
                        {
                        // Reset to 0 here because the branches below either assign it outright or,
                        // with control volumes, add into it with +=.
                        Airways[i].TemperatureByElevation = 0;
                        // if there are no control volumes
                        if (Airways[i].ControlVolumeDataCount == 0)
                            {                            
                            // Temp2 is the larger distance of either end from the rock
                            // temperature. Under 0.1 degrees, the airway is treated as being at
                            // one uniform temperature.
                            double Temp5 = Module1.abs(Airways[i].RoadBegTemperature - Airways[i].RockTemperature);
                            double Temp6 = Module1.abs(Airways[i].RoadEndTemperature - Airways[i].RockTemperature);
                            double Temp2;
                            if (Temp5 > Temp6) { Temp2 = Temp5; } else { Temp2 = Temp6; }
                            if (Temp2 < 0.1)
                                {
                                // Case where all temps are same
                                Airways[i].AverageTemperature = Airways[i].RoadBegTemperature;
                                // K is the square of the shifted inlet temperature, which is what
                                // the profile formula below gives when both ends are equal.
                                K = Airways[i].RoadBegTemperature + 460.0;
                                K = K * K;
                                double mtemp = Airways[i].ElevationDifference * 2116.0;
                                double ele = mtemp / ((Airways[i].RoadBegTemperature + 460.0) * 53.352);
                                Airways[i].TemperatureByElevation = ele;
                                }
                            else
                                {
                                // The profile is measured from a base temperature, the rock
                                // temperature by default. Both end differences from it must be
                                // nonzero and share a sign so the logarithm below is defined.
                                double baseTemp = Airways[i].RockTemperature;
                                if (Module1.abs(Airways[i].RoadBegTemperature - baseTemp) < .01)
                                    {
                                    // If the inlet sits on the rock temperature, the ratio below
                                    // would divide by zero, so the base moves 5 degrees below the
                                    // inlet.
                                    baseTemp = Airways[i].RoadBegTemperature - 5.0;
                                    }
                                // OutFact is the outlet-to-inlet ratio of distances from the base.
                                // Example: rock 50, inlet 90, outlet 70 gives 20 / 40 = 0.5.
                                double OutFact = (Airways[i].RoadEndTemperature - baseTemp) / (Airways[i].RoadBegTemperature - baseTemp);
                                // A ratio under 0.01, including a negative one when the ends
                                // straddle the base, cannot go through the logarithm. The base is
                                // reset to 5 degrees below the cooler end so both differences are
                                // positive. Example: inlet 40, outlet 60, rock 50 gives -1; the
                                // new base 35 gives 25 / 5 = 5.
                                if (OutFact < .01)
                                    {
                                    if (Airways[i].RoadBegTemperature < Airways[i].RoadEndTemperature)
                                        {
                                        baseTemp = Airways[i].RoadBegTemperature;
                                        }
                                    else
                                        {
                                        baseTemp = Airways[i].RoadEndTemperature;
                                        }
                                    baseTemp -= 5.0;
                                    OutFact = (Airways[i].RoadEndTemperature - baseTemp) / (Airways[i].RoadBegTemperature - baseTemp);
                                    }
                                // A ratio within 0.001 of 1 would make the logarithm nearly zero
                                // in the divisors below, so the airway is treated as uniform at
                                // its inlet temperature.
                                if (Module1.abs(OutFact - 1.0) < .001)
                                    {
                                    Airways[i].AverageTemperature = Airways[i].RoadBegTemperature;
                                    K = Airways[i].RoadBegTemperature + 460.0;
                                    K = K * K;
                                    double mtemp = Airways[i].ElevationDifference * 2116.0;
                                    double ele = mtemp / ((Airways[i].RoadBegTemperature + 460.0) * 53.352);
                                    Airways[i].TemperatureByElevation = ele;
                                    }
                                else
                                    {
                                    // temp and temp2 are the outlet and inlet distances from the
                                    // base, and B1D2 is the base shifted by 460.
                                    double temp = Airways[i].RoadEndTemperature - baseTemp;
                                    double temp2 = (Airways[i].RoadBegTemperature - baseTemp);
                                    double B1D2 = baseTemp + 460.0;
                                    // AFlog is the divisor of every profile term below and is
                                    // nonzero once the checks above pass. With the worked example
                                    // (base 50, B1D2 510, temp 20, temp2 40, AFlog about -0.693),
                                    // K comes to about 29430 + 260100 + 866 = 290396. Its square
                                    // root, 538.9, lies 460 above 78.9.
                                    double AFlog = Math.Log(OutFact);
                                    // Mean of the squared shifted temperature over an exponential
                                    // profile between the two ends, measured from baseTemp. It
                                    // becomes the temperature factor in the resistance below.
                                    K = (Airways[i].RoadEndTemperature - Airways[i].RoadBegTemperature) *
                                        (B1D2 * 2) / AFlog + B1D2 * B1D2 + (temp * temp -
                                        temp2 * temp2) / (AFlog * 2.0);
                                    // This is the logarithmic mean of the end temperatures over
                                    // the profile. Example: (70 - 90) / ln 0.5 + 50 = -20 / -0.693
                                    // + 50, about 78.85.
                                    Airways[i].AverageTemperature =
                                        (Airways[i].RoadEndTemperature - Airways[i].RoadBegTemperature) /
                                        AFlog + baseTemp;
                                    // logRatio compares the log of the shifted end-temperature
                                    // ratio with AFlog. The elevation term is the uniform-case
                                    // term scaled by (1 - logRatio), with the shifted base in
                                    // place of the shifted inlet.
                                    double TempTemp = (Airways[i].RoadEndTemperature + 460.0) /
                                        (Airways[i].RoadBegTemperature + 460.0);
                                    double logRatio = Math.Log(TempTemp) / AFlog;
                                    Airways[i].TemperatureByElevation = Airways[i].ElevationDifference * 2116.0 *
                                        (1.0 - logRatio) / (B1D2 * 53.352);
                                    }
                                }
                            }
                        else
                            // if there are control volumes
                            {
                            // Segments run from index 0 through ConVolInc inclusive, which is
                            // ConVolInc + 1 passes. The loop therefore reads Iteration up to index
                            // ConVolInc and AirTempRearSegment up to ConVolInc - 1.
                            int ConVolInc = Airways[i].ControlVolumeDataCount;
                            int cvIndex = Airways[i].ControlVolumeDataIndex;
                            // The three accumulators start at zero. Each segment adds a
                            // length-weighted value, and the sums are divided by Length after the
                            // loop.
                            Airways[i].AverageTemperature = 0.0;
                            K = 0.0;
                            int index = 0;
                            do
                                {
                                double Temp;
                                double temp;
                                double LenOfSeg;
                                int prevIndex;
                                ControlVolumeData tempData;
                                // Segment 0 spans from the full airway length down to
                                // Iteration[0].Length. Its end temperatures are
                                // AirTempFirstSegment and the road-end temperature.
                                if (index <= 0)
                                    {
                                    LenOfSeg = Airways[i].Length - ControlVolumes[cvIndex].Iteration[index].Length;
                                    Temp = ControlVolumes[cvIndex].AirTempFirstSegment;
                                    temp = Airways[i].RoadEndTemperature;
                                    }
                                else
                                    {
                                    // Each later segment spans from Iteration[index-1].Length down
                                    // to Iteration[index].Length, so lengths are expected to fall
                                    // as index rises. Its temperatures come from the previous
                                    // rear-segment air temperature and the previous iteration's
                                    // temperature.
                                    prevIndex = index - 1;
                                    tempData = ControlVolumes[cvIndex];
                                    var iteration = tempData.Iteration;
                                    temp = iteration[prevIndex].Temperature;
                                    LenOfSeg = iteration[prevIndex].Length - iteration[index].Length;
                                    Temp = tempData.AirTempRearSegment[prevIndex];
                                    }
                                // A span under 0.00001, including a negative one, is raised to
                                // 0.01 so the segment still carries a small weight. The Length
                                // divisor after the loop is not adjusted for this.
                                if (LenOfSeg < .00001)
                                    {
                                    LenOfSeg = 0.01;
                                    }
                                // This is the same uniform-temperature test as the whole-airway
                                // case, applied to this segment's two end temperatures.
                                double Temp3 = Module1.abs(Temp - Airways[i].RockTemperature);
                                double Temp4 = Module1.abs(temp - Airways[i].RockTemperature);
                                double Temp2;
                                if (Temp3 > Temp4)
                                    {
                                    Temp2 = Temp3;
                                    }
                                else
                                    {
                                    Temp2 = Temp4;
                                    }
                                if (Temp2 < 0.1)
                                    {
                                    // Case where all temps are same
                                    Airways[i].AverageTemperature += Temp * LenOfSeg;
                                    // Uniform segment: its temperature, its squared shifted
                                    // temperature and its elevation term are each added, weighted
                                    // by the segment length.
                                    double TempPlus = Temp + 460.0;
                                    K = TempPlus * TempPlus * LenOfSeg + K;
                                    double dblTemp = Airways[i].ElevationDifference * 2116.0 * LenOfSeg / (TempPlus * 53.352);
                                    Airways[i].TemperatureByElevation += dblTemp;
                                    }
                                else
                                    {
                                    // The base rules match the whole-airway case, with Temp as the
                                    // segment inlet and temp as its outlet.
                                    double baseTemp = Airways[i].RockTemperature;
                                    {
                                    if (Module1.abs(Temp - baseTemp) < .01)
                                    {
                                    baseTemp = Temp - 5.0;
                                    }

                                    }
                                    double EndMinus = temp - baseTemp;
                                    double TempMinus = Temp - baseTemp;
                                    double OutFact = EndMinus / TempMinus;
                                    // As above, a ratio under 0.01 resets the base to 5 degrees
                                    // below the cooler end so the logarithm gets a positive
                                    // argument.
                                    if (OutFact < .01)
                                        {
                                        if (Temp < temp)
                                            {
                                            baseTemp = Temp;
                                            }
                                        else
                                            {
                                            baseTemp = temp;
                                            }
                                        baseTemp -= 5.0;
                                        EndMinus = temp - baseTemp;
                                        TempMinus = Temp - baseTemp;
                                        OutFact = EndMinus / TempMinus;
                                        }
                                    // A ratio close to 1 is treated as a uniform segment at its
                                    // inlet temperature, which avoids a near-zero logarithm
                                    // divisor.
                                    if (Module1.abs(OutFact - 1.0) < .001)
                                        {
                                        Airways[i].AverageTemperature += Temp * LenOfSeg;
                                        double TempPlus = Temp + 460.0;
                                        K = TempPlus * TempPlus * LenOfSeg + K;
                                        double dblTemp = Airways[i].ElevationDifference * 2116.0 * LenOfSeg / (TempPlus * 53.352);
                                        Airways[i].TemperatureByElevation += dblTemp;
                                        }
                                    else
                                        {
                                        // These are the whole-airway profile formulas applied to
                                        // one segment. Each result is multiplied by LenOfSeg
                                        // before it is added.
                                        double mtemp = temp - Temp;
                                        double AFlog = Math.Log(OutFact);
                                        Airways[i].AverageTemperature +=
                                            (mtemp / AFlog + baseTemp) * LenOfSeg;
                                        double B1D2 = baseTemp + 460.0;
                                        double c2 = AFlog * 2.0;

                                        // This is the same K expression as the whole-airway
                                        // profile, with EndMinus and TempMinus in place of temp
                                        // and temp2, weighted by segment length.
                                        K = ((EndMinus * EndMinus - TempMinus * TempMinus) / c2 + (B1D2 * 2.0 * mtemp / AFlog +
                                            B1D2 * B1D2)) * LenOfSeg + K;
                                        double temp2 = (temp + 460.0) / (Temp + 460.0);
                                        double logRatio = Math.Log(temp2) / AFlog;
                                        double dblTemp = Airways[i].ElevationDifference * 2116.0 * LenOfSeg * (1.0 - logRatio) / (B1D2 * 53.352);
                                        Airways[i].TemperatureByElevation += dblTemp;
                                        }
                                    }
                                // The do-while runs its body before testing, so even a ConVolInc
                                // of 0 processes segment 0.
                                index++;
                                } while (index <= ConVolInc);
                            // Dividing each sum by Length gives length-weighted means. Example:
                            // Length 1000, with 600 at 80 and 400 at 70, gives (48000 + 28000) /
                            // 1000 = 76.
                            Airways[i].AverageTemperature /= Airways[i].Length;
                            K /= Airways[i].Length;
                            Airways[i].TemperatureByElevation /= Airways[i].Length;
                            }
                        // Resistance of airways set.
                        if (Airways[i].Type != (int)AirwayType.FixedResistance)
                            {
                            // Fixed-resistance airways keep whatever Resistance they already had.
                            // For the others, K replaces the squared shifted average. Example: K
                            // 290396 over 520² = 270400 gives about 1.074 times
                            // StandardResistance.
                            double ReferenceTemperatureInK = ReferenceTemperature + 460;
                            Airways[i].Resistance = Airways[i].StandardResistance * K /
                                (ReferenceTemperatureInK * ReferenceTemperatureInK);
                            }
                        }
                    // The index advances whether or not the airway went through either block.
                    i++;
                    }     // this loop executes for each airway
                }
            catch (Exception e)
                {
                // The true flag is passed so the critical message is also written out, as with the
                // other logged messages in this file.
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "\r\n CRITICAL PROBLEM IN MF2_PARAM. \r\n", true);
                // Rethrowing passes the original failure on to the caller after the message is
                // logged.
                throw e;
                }
            }
        #endregion

        #region ListMesh
        /// <summary>
        /// This sub displays mesh data to the output window.
        /// </summary>
        private void ListMesh()
            {
            // put initial line in to the file stream object
            COutput.OutMsg("\r\n\r\n\r\n MESH         FNVP    AIRWAY INDEX\r\n");
            // this do loop adds the Mesh index and the accumulated NVP value to the string
            int i = 0;
            // Each guard ahead of a do-while stops the body from running when the count is zero,
            // so the pair acts as a plain while loop.
            if (i < NumOfMeshes)
                {
                do
                    {
                    string label = "";
                    // AccumulatedNVP is converted into OutputUnits before being formatted with six
                    // decimals.
                    double OutputPressure = ConvertOutputUnits(ConversionType.Pressure, Meshes[i].AccumulatedNVP, OutputUnits);
                    // The line starts with the mesh index and its pressure; airway entries are
                    // appended after them.
                    label = RJ((i).ToString("0"), 5) + "     " + RJ(OutputPressure.ToString("0.000000"), 9) + " ";
                    int airwaysOnLine = 0;
                    int j = 0;
                    // A mesh with an empty MeshList adds nothing to the output, so its index and
                    // pressure are never printed.
                    if (j < Meshes[i].MeshListCount)
                        {
                        do
                            {
                            // Each airway index gets a marker: + for direction 1, - for direction
                            // -1, and ? for any other value.
                            if (Meshes[i].MeshList[j].FlowDirection == +1)
                                {
                                label = label + RJ(Meshes[i].MeshList[j].AirwayIndex.ToString("0"), 5) + "+";
                                }
                            else if (Meshes[i].MeshList[j].FlowDirection == -1)
                                {
                                label = label + RJ(Meshes[i].MeshList[j].AirwayIndex.ToString("0"), 5) + "-";
                                }
                            else
                                {
                                label = label + RJ(Meshes[i].MeshList[j].AirwayIndex.ToString("0"), 5) + "?";
                                }
                            airwaysOnLine++;
                            // After eight entries the line is written and a 20-space prefix starts
                            // the next line. Example: 19 airways print as lines of 8, 8 and 3.
                            if (airwaysOnLine >= 8)
                                {
                                COutput.OutMsg(label + "\r\n");
                                label = "                    ";
                                airwaysOnLine = 0;
                                }
                            j++;
                            } while (j < Meshes[i].MeshListCount);
                        // Any remainder shorter than eight entries is written here, so no entries
                        // are lost.
                        if (airwaysOnLine > 0)
                            COutput.OutMsg(label + "\r\n");
                        }
                    i++;
                    } while (i < NumOfMeshes);
                }
            // A final blank line follows the table only when at least one mesh was listed.
            if (NumOfMeshes > 0)
                COutput.OutMsg("\r\n");
            }
        #endregion

        #region ListJunctionAndAirways
        /// <summary>
        /// This procedure outputs the junction's entering and exiting airways and
        /// checks if any were cutoff.
        /// </summary>
        private void ListJunctionAndAirways()
            {
            // put the initial line in the file stream object
            COutput.OutMsg("\r\n\r\n\r\n JUNC.     AIRWAYS\r\n");
            // Declared outside the loop but reset for each junction, and again before the OUT
            // list.
            int airwaysOnLine = 0;
            int i = 0;
            if (i < NumOfJunctions)
                {
                do
                    {
                    string label;
                    string label2;
                    int outIndex;
                    int inIndex;
                    int tempIndex;
                    // The IN part starts with the junction's Number, not its position in
                    // Junctions.
                    label2 = RJ(Junctions[i].Number.ToString("0"), 5) + "      IN: ";
                    inIndex = 0;
                    airwaysOnLine = 0;
                    if (inIndex < Junctions[i].EnteringAirwayCount)
                        {
                        do
                            {
                            // EnteringAirways holds positions in Airways; the value printed is
                            // that airway's Number.
                            tempIndex = Junctions[i].EnteringAirways[inIndex];
                            label2 += RJ(Airways[tempIndex].Number.ToString("0"), 6);
                            // A star marks an airway whose EndJunction is negative.
                            if (Airways[tempIndex].EndJunction < 0)
                                label2 += "*";
                            else
                                label2 += " ";
                            airwaysOnLine++;
                            // Six airways fit on a line; continuation lines start with a 15-space
                            // prefix.
                            if (airwaysOnLine >= 6)
                                {
                                COutput.OutMsg(label2 + "\r\n");
                                airwaysOnLine = 0;
                                label2 = "               ";
                                }
                            inIndex++;
                            } while (inIndex < Junctions[i].EnteringAirwayCount);
                        }
                    // The IN remainder is written without a line break, so the OUT list continues
                    // on the same output line. A junction with no entering airways never prints
                    // its number prefix.
                    if (airwaysOnLine > 0)
                        COutput.OutMsg(label2);
                    //Force out the last label
                    label = "           OUT:";
                    airwaysOnLine = 0;
                    outIndex = 0;
                    // The OUT list uses the same six-per-line layout and star marking as the IN
                    // list.
                    if (outIndex < Junctions[i].ExitingAirwayCount)
                        {
                        do
                            {
                            tempIndex = Junctions[i].ExitingAirways[outIndex];
                            label += RJ(Airways[tempIndex].Number.ToString("0"), 6);
                            if (Airways[tempIndex].EndJunction < 0)
                                label += "*";
                            else
                                label += " ";
                            airwaysOnLine++;
                            if (airwaysOnLine >= 6)
                                {
                                COutput.OutMsg(label + "\r\n");
                                airwaysOnLine = 0;
                                label = "               ";
                                }
                            outIndex++;
                            } while (outIndex < Junctions[i].ExitingAirwayCount);
                        // Only a remainder ends with a line break here. A junction with no exiting
                        // airways leaves its IN text unterminated, so the next junction's line
                        // follows directly.
                        if (airwaysOnLine > 0)
                            COutput.OutMsg(label + "\r\n");
                        }
                    i++;
                    } while (i < NumOfJunctions);
                }
            }
        #endregion

        #region Airway functions
        /// <summary>
        /// Creates a new air way
        /// </summary>
        /// <returns> Airway that has all values set to 0 or default. </returns>
        private Airway CreateAirway()
            {
            // Every field is set explicitly so a new airway has known values before any input is
            // applied.
            Airway airway = new Airway();
            airway.Number = 0;
            airway.StartJunction = 0;
            airway.EndJunction = 0;
            airway.Type = 0;
            airway.Resistance = 0.0;
            airway.FlowRate = 0.0;
            airway.FrictionFactor = 0.0;
            airway.Length = 0.0;
            airway.CrossSectionalArea = 0.0;
            airway.Perimeter = 0.0;
            airway.ThermalDefusivity = 0.0;
            airway.ThermalConductivity = 0.0;
            airway.CH4EmissionRateAirway = 0.0;
            airway.CH4EmissionRateSurfArea = 0.0;
            airway.RockTemperature = 0.0;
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
            airway.AvgFlowRateAtReversal = 0.0;
            airway.FlowRateDelta = 0.0;
            airway.FlowRateBkp = 0.0;
            airway.StartJunctionBkp = 0;
            airway.Biot = 0.0;
            airway.ResistanceXFlowRate = 0.0;
            // -1 keeps MF2_PARAM from running the thermal block for this airway until a
            // control-volume index is assigned.
            airway.ControlVolumeDataIndex = -1;
            airway.ControlVolumeDataFlag = 0;
            airway.ControlVolumeDataFlagBkp = 0;
            airway.ControlVolumeDataCount = 0;
            airway.ControlVolumeDataCountBkp = 0;
            airway.CollectDetailedData = false;
            // Both per-iteration arrays have ten slots, filled with zeros.
            airway.IterAvgTemp = new double[10];
            int i = 0;
            if (i < 10)
                    {
                    do
                        {
                        airway.IterAvgTemp[i] = 0.0;
                        i++;
                        } while (i < 10);
                    }
            airway.IterAvgFlowRate = new double[10];
            int j = 0;
            if (j < 10)
               {
                    do
                        {
                    airway.IterAvgFlowRate[j] = 0.0;
                    j++;
                        } while (j < 10);
                    }
            return airway;
            }

        /// <summary>
        ///  Creates a copy of an existing airway.
        /// </summary>
        /// <param name="existing"> The existing airway. </param>
        /// <returns> A copy of the existing airway passed in. </returns>
        private Airway CreateAirway(Airway existing)
            {
            // Copies each scalar field one by one from existing.
            Airway airway = new Airway();
            airway.Number = existing.Number;
            airway.StartJunction = existing.StartJunction;
            airway.EndJunction = existing.EndJunction;
            airway.Type = existing.Type;
            airway.Resistance = existing.Resistance;
            airway.FlowRate = existing.FlowRate;
            airway.FrictionFactor = existing.FrictionFactor;
            airway.Length = existing.Length;
            airway.CrossSectionalArea = existing.CrossSectionalArea;
            airway.Perimeter = existing.Perimeter;
            airway.ThermalDefusivity = existing.ThermalDefusivity;
            airway.ThermalConductivity = existing.ThermalConductivity;
            airway.CH4EmissionRateAirway = existing.CH4EmissionRateAirway;
            airway.CH4EmissionRateSurfArea = existing.CH4EmissionRateSurfArea;
            airway.RockTemperature = existing.RockTemperature;
            airway.PressureLoss = existing.PressureLoss;
            airway.StandardResistance = existing.StandardResistance;
            airway.ElevationDifference = existing.ElevationDifference;
            airway.TemperatureByElevation = existing.TemperatureByElevation;
            airway.ElevationPerTemperature = existing.ElevationPerTemperature;
            airway.IntervalReversals = existing.IntervalReversals;
            airway.SimulationReversals = existing.SimulationReversals;
            airway.RoadEndCH4Conc = existing.RoadEndCH4Conc;
            airway.RoadEndCH4ConcBkp = existing.RoadEndCH4ConcBkp;
            airway.RoadEndContamConc = existing.RoadEndContamConc;
            airway.RoadEndContamConcBkp = existing.RoadEndContamConcBkp;
            airway.RoadBegTemperature = existing.RoadBegTemperature;
            airway.RoadBegTemperatureInter = existing.RoadBegTemperatureInter;
            airway.RoadBegTemperatureBkp = existing.RoadBegTemperatureBkp;
            airway.RoadEndTemperature = existing.RoadEndTemperature;
            airway.RoadEndTemperatureInter = existing.RoadEndTemperatureInter;
            airway.RoadEndTemperatureBkp = existing.RoadEndTemperatureBkp;
            airway.FlowRateInter = existing.FlowRateInter;
            airway.AverageTemperature = existing.AverageTemperature;
            airway.AverageTemperatureBkp = existing.AverageTemperatureBkp;
            airway.ResistanceBkp = existing.ResistanceBkp;
            airway.TemperatureExponent = existing.TemperatureExponent;
            airway.CoeffOfAge = existing.CoeffOfAge;
            airway.FlowRateDamped = existing.FlowRateDamped;
            airway.AvgFlowRateAtReversal = existing.AvgFlowRateAtReversal;
            airway.FlowRateDelta = existing.FlowRateDelta;
            airway.FlowRateBkp = existing.FlowRateBkp;
            airway.StartJunctionBkp = existing.StartJunctionBkp;
            airway.Biot = existing.Biot;
            airway.ResistanceXFlowRate = existing.ResistanceXFlowRate;
            airway.ControlVolumeDataIndex = existing.ControlVolumeDataIndex;
            airway.ControlVolumeDataFlag = existing.ControlVolumeDataFlag;
            airway.ControlVolumeDataFlagBkp = existing.ControlVolumeDataFlagBkp;
            airway.ControlVolumeDataCount = existing.ControlVolumeDataCount;
            airway.ControlVolumeDataCountBkp = existing.ControlVolumeDataCountBkp;
            airway.CollectDetailedData = existing.CollectDetailedData;

            // The two per-iteration arrays are not copied. The copy gets new ten-slot arrays of
            // zeros, so it shares no array with existing and starts with an empty iteration
            // history.
            airway.IterAvgTemp = new double[10];
            int i = 0;
            if (i < 10)
                {
                do
                    {
                    airway.IterAvgTemp[i] = 0.0;
                    i++;
                    } while (i < 10);
                }
            airway.IterAvgFlowRate = new double[10];
            int j = 0;
            if (j < 10)
                {
                do
                    {
                    airway.IterAvgFlowRate[j] = 0.0;
                    j++;
                    } while (j < 10);
                }
            return airway;
            } 
        

        #endregion

        #region Junction functions
        /// <summary>
        /// Creates a new junction
        /// </summary>
        /// <returns> Junction that has all values set to 0 or default. </returns>
        private Junction CreateJunction()
            {
            // All fields start at zero, false or empty.
            Junction junction = new Junction();            
            junction.Number = 0;
            junction.Temperature = 0.0;
            junction.Elevation = 0.0;
            junction.CH4InitialConc = 0.0;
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
            junction.IsInAtmosphere = false;
            junction.AtmosphereJuncType = 0;
            junction.ConnectedAirway = 0;
            junction.AtmosphereTemperature = 0.0;
            junction.TimeIntervalIncrement = 0.0;
            junction.ConditionChanged = false;
            // Each list has a count field beside it, and the loops in this file use the count, not
            // the list length, so the two must stay in step.
            junction.EnteringAirways = new List<int>();
            junction.EnteringAirwayCount = 0;
            junction.ExitingAirways = new List<int>();
            junction.ExitingAirwayCount = 0;
            return junction;
            }

        /// <summary>
        /// Creates a copy of an existing junction.
        /// </summary>
        /// <param name="existing"> The existing junction. </param>
        /// <returns> A copy of the the existing junction passed in. </returns>
        private Junction CreateJunction(Junction existing)
            {
            Junction junction = new Junction();
            junction.Number = existing.Number;
            junction.Temperature = existing.Temperature;
            junction.Elevation = existing.Elevation;
            junction.CH4InitialConc = existing.CH4InitialConc;
            junction.ContamConcentration = existing.ContamConcentration;
            junction.CH4Concentration = existing.CH4Concentration;
            junction.TotalAirFlow = existing.TotalAirFlow;
            junction.TotalContaminant = existing.TotalContaminant;
            junction.TotalCH4 = existing.TotalCH4;
            junction.TotalHeat = existing.TotalHeat;
            junction.ContamConcentrationBkp = existing.ContamConcentrationBkp;
            junction.CH4ConcentrationBkp = existing.CH4ConcentrationBkp;
            junction.TemperatureBkp = existing.TemperatureBkp;
            junction.TemperatureInter = existing.TemperatureInter;
            junction.IsInAtmosphere = existing.IsInAtmosphere;
            junction.AtmosphereJuncType = existing.AtmosphereJuncType;
            junction.ConnectedAirway = existing.ConnectedAirway;
            junction.AtmosphereTemperature = existing.AtmosphereTemperature;
            junction.TimeIntervalIncrement = existing.TimeIntervalIncrement;
            junction.ConditionChanged = existing.ConditionChanged;
            // Fresh lists are built so the copy shares no list with existing.
            junction.EnteringAirways = new List<int>();
            junction.EnteringAirwayCount = existing.EnteringAirwayCount;
            junction.ExitingAirways = new List<int>();
            junction.ExitingAirwayCount = existing.ExitingAirwayCount;
            int j = 0;
            // Only the first EnteringAirwayCount entries are copied. A count larger than the
            // existing list throws from the list indexer.
            if (j < junction.EnteringAirwayCount)
                {
                do
                    {
                    junction.EnteringAirways.Add(existing.EnteringAirways[j]);
                    j++;
                    } while (j < junction.EnteringAirwayCount);
                }
            int j2 = 0;
            if (j2 < junction.ExitingAirwayCount)
                {
                do
                    {
                    // Exiting airways are copied the same way, bounded by ExitingAirwayCount.
                    junction.ExitingAirways.Add(existing.ExitingAirways[j2]);
                    j2++;
                    } while (j2 < junction.ExitingAirwayCount);
                }
            return junction;
            }

        /// <summary>
        /// Gets the Airway Index from the Airway List that corresponds
        /// to the number given
        /// </summary>
        /// <param name="number"> number by which to find the airway </param>
        /// <returns> index of the airway </returns>
        private int GetAirwayIndex(int number)
            {
            // Linear search that returns the position of the first airway with a matching Number,
            // or -1. Example: Numbers 10, 20, 30 give 1 for 20 and -1 for 25.
            int i = 0;
            if (i < Airways.Count)
                {
                do
                    {
                    if (Airways[i].Number == number)
                        return i;
                    i++;
                    } while (i < Airways.Count);
                }
            return -1;
            }

        #endregion

        #region Extra stuff
        /// <summary>
        /// This function sets whether the saved database will be WELSAVEX RC 4, 5, or 6 compatible
        /// </summary>
        /// <param name="WELSAVEX_Style"></param>
        public void setOutputType(bool WELSAVEX_Style)
            {
            // EncryptMe is only handed to CppSQL just before Connect in setOutputDatabase and
            // SaveInputValuesToSQLiteFile, so this must be called before those to take effect.
            if (WELSAVEX_Style == true)
                {
                EncryptMe = true;
                }
            else
                {
                EncryptMe = false;
                }
            }

        /// <summary>
        /// This function sets the fully qualified path to the SQLite database output.
        /// It connects to the SQLite database and also clears all the output tables.
        /// PARAM:: FullyQualifiedDatabaseFileName = System.String be sure to include ".vdb" as part of the filename
        /// </summary>
        /// <param name="FullyQualifiedDatabaseFileName"> fully qualified db file </param>
        public void setOutputDatabase(string FullyQualifiedDatabaseFileName)
            {
            // Fixes Imperial output units with Metric for both VDS unit settings.
            setOutputDatabase(FullyQualifiedDatabaseFileName, EngineeringUnits.Imperial, EngineeringUnits.Metric, EngineeringUnits.Metric);
            }

        /// <summary>
        /// This function sets the fully qualified path to the SQLite database output.
        /// It connects to the SQLite database and also clears all the output tables. The output units will be
        /// based on the forceOutputUnits.
        /// PARAM1:: FullyQualifiedDatabaseFileName = System.String be sure to include ".vdb" as part of the filename
        /// PARAM2:: ForcedOutputUnits = MFireSimulator.MFire.EngineeringUnits pass in either EngineeringUnits.Imperial or EngineeringUnits.Metric
        /// </summary>
        /// <param name="FullyQualifiedDatabaseFileName"> fully qualified db file </param>
        /// <param name="ForceOutputUnits"> set to EngineeringUnits Imperial or Metric </param>
        public void setOutputDatabase(string FullyQualifiedDatabaseFileName, EngineeringUnits ForceOutputUnits)
            {
            // Keeps the caller's output units and fixes Metric for both VDS unit settings.
            setOutputDatabase(FullyQualifiedDatabaseFileName, ForceOutputUnits, EngineeringUnits.Metric, EngineeringUnits.Metric);
            }

        /// <summary>
        /// This function sets the FullyQualifiedDatabaseFileName property to the fully qualified
        /// path to the SQLite database output.
        /// It also connects to the SQLite database and also clears all the output tables. The output units will be
        /// based on the forceOutputUnits. Unlike setOutputDatabase(FullyQualifiedDatabaseFileName) which forces
        /// the VDS file that is saved to always be input Imperial output Metric, this function forces the VDS file that is saved to take into
        /// account both of the  ForceOutputUnits PARAMs.
        /// PARAM1:: FullyQualifiedDatabaseFileName = System.String be sure to include ".vdb" as part of the filename
        /// PARAM2:: ForcedOutputUnits = MFireSimulator.MFire.EngineeringUnits pass in either EngineeringUnits.Imperial or EngineeringUnits.Metric
        /// PARAM3:: ForcedVDSInputUnits = MFireSimulator.MFire.EngineeringUnits pass in either EngineeringUnits.Imperial or EngineeringUnits.Metric
        /// PARAM4:: ForcedVDSOutputUnits = MFireSimulator.MFire.EngineeringUnits pass in either EngineeringUnits.Imperial or EngineeringUnits.Metric
        /// </summary>
        /// <param name="FullyQualifiedDatabaseFileName"> fully qualified db file </param>
        /// <param name="ForceOutputUnits"> engineering units for output </param>
        /// <param name="ForceVDSInputUnits"> engineering units for inputted VDS </param>
        /// <param name="ForceVDSOutputUnits"> engineering unist for saved VDS </param>
        public void setOutputDatabase(string FullyQualifiedDatabaseFileName, EngineeringUnits ForceOutputUnits, EngineeringUnits ForceVDSInputUnits, EngineeringUnits ForceVDSOutputUnits)
            {
            // All three unit fields are set on every call, even when a database is already open.
            OutputUnits = ForceOutputUnits;
            VDSInputUnits = ForceVDSInputUnits;
            VDSOutputUnits = ForceVDSOutputUnits;
            CLogger.LogMsg(LogSeverityLevel.INFO, "\r\nSETTING DATABASE OUTPUT UNITS TO " + ForceOutputUnits.ToString() + "\r\n", true);
            // to see if the databse is connected to we need to call this function
            if (!CppSQL.isOpenDB())
                {
                CppSQL.EncryptMe = EncryptMe; // this is for oct 07 release defect #45 fix
                // Connect and ClearOutputTables run only when no database is open. A later call
                // naming a different file while one is open keeps the old connection and changes
                // only the units.
                CppSQL.Connect(FullyQualifiedDatabaseFileName);
                CppSQL.ClearOutputTables();
                }
            }

        /// <summary>
        /// This function sets whether time information should be recorded or not
        /// </summary>
        /// <param name="TimingState"></param>
        public void setTimingFlag(bool TimingState)
            {
            // Only stores the flag in DoTiming.
            DoTiming = TimingState;
            }

        /// <summary>
        /// This function calls LoadValuesFromVDSFile with Imperial units for the first and Metric units for the other unit settings
        /// </summary>
        public void LoadValuesFromVDSFile(string VDSiteFile)
            {
            // Passes Imperial for the first unit setting and Metric for the other two.
            LoadValuesFromVDSFile(VDSiteFile, EngineeringUnits.Imperial, EngineeringUnits.Metric, EngineeringUnits.Metric);
            }

        /// <summary>
        /// This function saves input values to an existing sqlite database. It calls functions SaveXLineValuesDB
        /// where X is the name of the specific data table. i.e SaveControlLine1ValuesDB will save data to SD_CONTROL_LINE_1
        /// PARAM:: SQLiteFile is the fully qualified path to the sqlite database existing file into which it is wished to write the data.
        /// </summary>
        /// <param name="SQLiteFile"></param>
        /// <param name="ForceOutputUnits"></param>
        public void SaveInputValuesToSQLiteFile(string SQLiteFile, EngineeringUnits ForceOutputUnits)
            {
            // outputFlag, not true, controls whether these messages are echoed.
            CLogger.LogMsg(LogSeverityLevel.INFO, "Saving input data to " + SQLiteFile + "\r\n", outputFlag);
            CppSQL.EncryptMe = EncryptMe; //this is for oct 07 release defect #45 fix
            // Unlike setOutputDatabase, this connects without first checking isOpenDB.
            CppSQL.Connect(SQLiteFile);
            // VDSOutputUnits is set before any save call runs, and it stays changed after this
            // method returns.
            VDSOutputUnits = ForceOutputUnits;
            CLogger.LogMsg(LogSeverityLevel.WARNING, "WARNING: DATA SAVED TO VDB FILE WILL BE SAVED IN " + ForceOutputUnits.ToString() + " UNITS\r\n", outputFlag);
            // Input tables are cleared before writing, so the file ends up holding only this
            // configuration's input.
            CppSQL.ClearInputTables();
            SaveControlLine1ValuesDB();
            SaveAirwayLineDB();
            SaveJunctionLineDB();
            SaveAtmosphereJunctionDB();
            savefansdb();
            SaveFireLineDB();
            SaveControlLine2ValuesDB();
            SaveAverageValuesDB();
            save_TimeTableEvents1();
            save_TimeTableEvents2();
            save_TimeTableEvents3();
            save_TimeTableEvents4();
            save_TimeTableEvents5();
            save_TimeTableEvents6();
            save_TimeTableEvents7();
            CLogger.LogMsg(LogSeverityLevel.INFO, "Input saved disconnecting database.\r\n", outputFlag);
            // The connection is closed once every table has been written.
            DisconnectDB();
            }

        /// <summary>
        /// Creates a configuration databse
        /// </summary>
        /// <param name="CreateMe"></param>
        public void CreateDB(string CreateMe)
            {
            // Does nothing, and logs nothing, while a database is open.
            if (!CppSQL.isOpenDB())
                {
                CLogger.LogMsg(LogSeverityLevel.INFO, "CREATING DATABASE " + CreateMe + "\r\n", true);
                // File.Create makes the file or truncates an existing one to empty; Close releases
                // the handle at once.
                File.Create(CreateMe).Close();                
                }
            }

        /// <summary>
        /// Loads a MFireConfig object from either a legacy text file or a serialized XML file
        /// </summary>
        /// <param name="filename">The filename</param>
        /// <returns></returns>
        public static MFireConfig LoadMFire(string filename, EngineeringUnits forceUnits, ref EngineeringUnits resultUnits)
            {
            // ret stays null on every failure path, and resultUnits is changed only after a
            // successful load.
            MFireConfig ret = null;
            // A null or missing file logs "Invalid filename" and returns null.
            if (filename != null && File.Exists(filename))
                {
                // Format is chosen by a case-sensitive suffix match, so ".XML" falls through to
                // the unsupported-type message.
                if (filename.EndsWith(".xml"))
                    try
                        {
                        // DTD processing is ignored and the resolver is null, so no external
                        // resources are fetched while reading.
                        XmlSerializer x = new XmlSerializer(typeof(MFireConfig));
                        using FileStream input = new FileStream(filename, FileMode.Open);
                        XmlReaderSettings settings = new XmlReaderSettings();
                        settings.DtdProcessing = DtdProcessing.Ignore;
                        settings.XmlResolver = null;
                        // If the root does not deserialize as MFireConfig, ret is null and the
                        // next line throws into the catch, which returns null.
                        ret = x.Deserialize(XmlReader.Create(input, settings)) as MFireConfig;
                        // This flag is set to true for XML files too.
                        ret.LegacyFormatLoadSuccessful = true;
                        input.Close();

                        // For XML, units come from the file's InputUnits, and forceUnits is not
                        // used.
                        resultUnits = ret.InputUnits;                       
                        }
                    catch (Exception ex)
                        {
                        CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Error occurred while deserializing XML configuration");
                        CLogger.LogMsg(LogSeverityLevel.ERROR_MF, ex);

                        // A failed XML load logs the message and the exception, then leaves ret
                        // null.
                        ret = null;
                        }
                else if (filename.EndsWith(".txt") || filename.EndsWith(".dat"))
                    using (StreamReader configReader = new StreamReader(filename))
                        {
                        StringBuilder result = new StringBuilder();
                        try
                            {
                            String line;
                            while ((line = configReader.ReadLine()) != null)
                                {
                                // Lines starting with $ are dropped. The test runs before Trim, so
                                // a $ after leading spaces is kept.
                                if (!line.StartsWith("$"))
                                    {
                                    // Whitespace becomes comma separators. Example: "  1   2 , 3"
                                    // trims to "1   2 , 3", collapses to "1 2 , 3", loses the
                                    // spaces around the comma as "1 2,3", and ends as "1,2,3".
                                    line = line.Trim();
                                    while (line.Contains("  "))
                                        line = line.Replace("  ", " ");
                                    while (line.Contains(" ,"))
                                        line = line.Replace(" ,", ",");
                                    while (line.Contains(", "))
                                        line = line.Replace(", ", ",");
                                    line = line.Replace(" ", ",");
                                    result.AppendLine(line);
                                    }
                                }
                            configReader.Close();

                            // InputUnits is set before LoadValuesFromTextFile so parsing runs with
                            // the forced units.
                            ret = new MFireConfig();
                            ret.InputUnits = forceUnits;
                            ret.LoadValuesFromTextFile(result.ToString());

                            // For text files, the caller's forced units are returned as the result
                            // units.
                            resultUnits = forceUnits;
                            }
                        catch (Exception ex)
                            {
                            CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Error occurred while parsing legacy configuration file");
                            CLogger.LogMsg(LogSeverityLevel.ERROR_MF, ex);

                            // A partly built instance is disposed before being discarded.
                            if (ret != null)
                                ret.Dispose();
                            ret = null;
                            }
                        }
                else
                    CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Unsupported configuration file type");
                }
            else
                {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "Invalid filename");
                }

            if (ret != null)
                {
                // Both formats go through the same post-load chain, in this order: units, event
                // merging, legacy initialisation, then validation.
                ret.ApplyEngineeringUnits();
                ret.CombineEvents();
                ret.PerformLegacyInit();
                ret.Validate();
                }

            // Returns null when the name is invalid, the type is unsupported or parsing failed.
            return ret;

            }
        #endregion    
        }
}
