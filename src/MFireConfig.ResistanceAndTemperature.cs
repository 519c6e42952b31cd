/*
 * Works out airway resistances and temperature effects for a mine ventilation network by updating
 * the shared Airways array in place. MF1_RGLT walks each mesh whose first airway has a negative
 * Type and balances the mesh pressures. It writes the airway's StandardResistance, or turns it
 * into a FixedResistance airway whose Resistance field then holds a pressure. MF1_TEVAL sets each
 * airway's AverageTemperature and TemperatureByElevation and rescales Resistance from
 * StandardResistance. MF2_COLUMN reads that AverageTemperature and a control volume's air mass,
 * solves one heat-exchange equation for a value returned through a pointer, and like the others
 * logs any exception and rethrows it.
 */
using System;
using System.Xml.Serialization;


namespace MELVANIA
{
    public partial class MFireConfig : IDisposable
    {
        /// <summary>
        /// Balances each qualifying mesh at the current flow rates, so the FlowRate values it reads
        /// must already be set. Messages are printed only when printLevel is zero or less.
        /// </summary>
        void MF1_RGLT(int printLevel)
        {
            int I;
            int JB;
            double X1;
            double X2;
            try
            {

                //          I:      ACTUAL AIRWAY
                for (int MESH = 0; MESH < NumOfMeshes; MESH++)
                {
                    // The first mesh-list entry is the airway being solved for, and the inner loop
                    // starts at index 1 so that this airway is left out of the sum.
                    I = Meshes[MESH].MeshList[0].AirwayIndex;
                    X1 = 0.0D;
                    // Meshes whose first airway has a Type of zero or more are skipped and stay
                    // unchanged.
                    if (Airways[I].Type < 0)
                    {
                        for (int JB1 = 1; JB1 < Meshes[MESH].MeshListCount; JB1++)
                        {
                            JB = Meshes[MESH].MeshList[JB1].AirwayIndex;
                            if (Airways[JB].Type == (int)AirwayType.FixedResistance)
                            {
                                // A FixedResistance airway keeps a pressure in its Resistance
                                // field, so the value is used directly with its sign flipped
                                // instead of going through the square law.
                                X2 = -Airways[JB].Resistance;
                            }
                            else
                            {
                                double aFlowRate = Airways[JB].FlowRate;
                                // Square-law drop R·Q·|Q| scaled by 1.0E-10, where abs keeps the
                                // sign of the flow. For example R = 50 and Q = 1000 give
                                // 50·1000·1000·1.0E-10 = 0.005, and Q = -1000 gives -0.005.
                                X2 = Airways[JB].Resistance * aFlowRate * Module1.abs(aFlowRate) * 1.0E-10D;
                            }

                            // FlowDirection gives each term its sign from the airway's orientation
                            // around the mesh, so X1 becomes the net pressure of the rest of the
                            // mesh.
                            X1 = Meshes[MESH].MeshList[JB1].FlowDirection * X2 + X1;
                        }

                        if (OmitJunctions >= 0)
                        {
                            // The mesh's AccumulatedNVP enters the balance only when OmitJunctions
                            // is non-negative.
                            X1 = X1 - Meshes[MESH].AccumulatedNVP;
                        }

                        // Inverts the square law at the solved airway's own flow: R =
                        // -X1·1.0E+10/Q². For example X1 = -1.995 and Q = 2000 give
                        // 1.995E+10/4.0E+6 = 4987.5. Resistance is first set to the same value,
                        // and MF1_TEVAL later rescales it.
                        Airways[I].StandardResistance = X1 * -1.0D * 1.0E+10D / (Airways[I].FlowRate * Airways[I].FlowRate);
                        Airways[I].Resistance = Airways[I].StandardResistance;


                        // A negative result means no resistance can balance the mesh. The airway
                        // instead gets the pressure X1 and becomes FixedResistance, which the loop
                        // above and MF1_TEVAL then treat as a pressure.
                        if (Airways[I].Resistance < 0.0D)
                        {
                            Airways[I].Resistance = X1;
                            Airways[I].StandardResistance = Airways[I].Resistance;
                            Airways[I].Type = (int)AirwayType.FixedResistance;

                            // Only the messages depend on printLevel. The Type and resistance
                            // changes above happen either way.
                            if (printLevel <= 0)
                            {
                                if (OutputUnits == EngineeringUnits.Imperial)
                                {
                                    COutput.OutMsg($"\r\n\r\n * ATTENTION *  A CONSTANT PRESSURE FAN OF {RJ(Airways[I].Resistance.ToString("#.000"), 6)} IN.W.G.");
                                    COutput.OutMsg($"\r\n IS INSTALLED IN PREVIOUSLY FIXED-Q AIRWAY {RJ(Airways[I].Number.ToString("0"), 5)}\r\n");
                                    CLogger.LogMsg(LogSeverityLevel.WARNING,
                                      $"\r\n * ATTENTION *  A CONSTANT PRESSURE FAN OF {RJ(Airways[I].Resistance.ToString("#.000"), 6)} IN.W.G." +
                                      $" IS INSTALLED IN PREVIOUSLY FIXED-Q AIRWAY {RJ(Airways[I].Number.ToString("0"), 5)}\r\n");
                                }
                                else
                                {
                                    // The conversion only affects what is shown. The stored
                                    // Resistance keeps its original units.
                                    double output = ConvertOutputUnits(ConversionType.Pressure, Airways[I].Resistance, OutputUnits);
                                    COutput.OutMsg($"\r\n\r\n * ATTENTION *  A CONSTANT PRESSURE FAN OF {RJ(output.ToString("#.000"), 6)} mPa");
                                    COutput.OutMsg($"\r\n IS INSTALLED IN PREVIOUSLY FIXED-Q AIRWAY {RJ(Airways[I].Number.ToString("0"), 5)}\r\n");
                                    output = ConvertOutputUnits(ConversionType.Pressure, Airways[I].Resistance, OutputUnits);
                                    CLogger.LogMsg(LogSeverityLevel.WARNING,
                                        $"\r\n * ATTENTION *  A CONSTANT PRESSURE FAN OF {RJ(output.ToString("#.000"), 6)} mPa" +
                                       $" IS INSTALLED IN PREVIOUSLY FIXED-Q AIRWAY {RJ(Airways[I].Number.ToString("0"), 5)}\r\n");
                                }
                            }
                        }
                        else
                        {
                            // Type 0 is not negative, so later calls of this method skip the
                            // airway because of the check on its Type.
                            Airways[I].Type = 0;
                            if (printLevel <= 0)
                            {
                                if (OutputUnits == EngineeringUnits.Imperial)
                                {
                                    COutput.OutMsg($"\r\n\r\n * ATTENTION *  RESISTANCE OF {RJ(Airways[I].Resistance.ToString(".000E+00"), 10)} IN.W.G./CFM2");
                                    COutput.OutMsg($"\r\n IS PROVIDED IN PREVIOUSLY FIXED-Q AIRWAY {RJ(Airways[I].Number.ToString("0"), 5)}\r\n");
                                    CLogger.LogMsg(LogSeverityLevel.WARNING,
                                        $"\r\n * ATTENTION *  RESISTANCE OF {RJ(Airways[I].Resistance.ToString(".000E00"), 10)} IN.W.G./CFM2" +
                                        $" IS PROVIDED IN PREVIOUSLY FIXED-Q AIRWAY {RJ(Airways[I].Number.ToString("0"), 5)}\r\n");
                                }
                                else
                                {
                                    // Converted as a resistance rather than a pressure, because in
                                    // this branch the airway keeps a real resistance.
                                    double output = ConvertOutputUnits(ConversionType.Resistance, Airways[I].Resistance, OutputUnits);
                                    COutput.OutMsg($"\r\n\r\n * ATTENTION *  RESISTANCE OF {RJ(output.ToString(".000E+00"), 10)} 1.E-10 KG/M3");
                                    COutput.OutMsg($"\r\n IS PROVIDED IN PREVIOUSLY FIXED-Q AIRWAY {RJ(Airways[I].Number.ToString("0"), 5)}\r\n");
                                    output = ConvertOutputUnits(ConversionType.Resistance, Airways[I].Resistance, OutputUnits);
                                    CLogger.LogMsg(LogSeverityLevel.WARNING,
                                        $"\r\n * ATTENTION *  RESISTANCE OF {RJ(output.ToString(".000E00"), 10)} 1.E-10 KG/M3" +
                                        $" IS PROVIDED IN PREVIOUSLY FIXED-Q AIRWAY {RJ(Airways[I].Number.ToString("0"), 5)}\r\n");
                                }
                            }
                        }
                    }
                }
                return;
            }

            catch (System.Exception ex)
            {
                // Rethrowing with "throw ex" resets the stack trace to this method.
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                    "\r\n CRITICAL PROBLEM IN MF1_RGLT. \r\n", true);
                throw ex;
            }
        }

        /// <summary>
        /// Handles every airway in one pass. Each airway's results depend only on its own fields
        /// and on ReferenceTemperature.
        /// </summary>
        void MF1_TEVAL()

        {
            double R;        // STRETCH FACTOR

            try
            {

                for (int i = 0; i < NumOfAirways; i++)
                {
                    // Specific heat taken from the mean of the two end temperatures, which is the
                    // same linear form MF2_COLUMN uses with AverageTemperature. For example 60 and
                    // 80 give 140·1.2E-05 + .2376 = 0.23928.
                    double specificHeat = (Airways[i].RoadEndTemperature + Airways[i].RoadBegTemperature) * 1.2E-05 + .2376;
                    double power = Airways[i].ElevationDifference / (specificHeat * 1556.52);    // POWER 
                    // Starting difference between road and rock temperature. It is used only in
                    // the Z series further down.
                    double s = Airways[i].RoadBegTemperature - Airways[i].RockTemperature;

                    double Y;
                    double M;
                    // R grows with length and with TemperatureExponent. Y and M are e^-R and
                    // e^-2R.
                    R = Airways[i].TemperatureExponent * Airways[i].Length / specificHeat;
                    // e^-25 is about 1.4E-11, so at this size and above both terms are treated as
                    // zero.
                    if (R >= 25.0)
                    {
                        Y = 0;
                        M = 0;
                    }
                    else
                    {
                        Y = Math.Exp(R * -1.0);
                        M = Math.Exp(R * -2.0);
                    }

                    double T0_Abs = Module1.abs(Airways[i].RoadBegTemperature - Airways[i].RockTemperature);
                    double T1_Abs = Module1.abs(Airways[i].RoadEndTemperature - Airways[i].RockTemperature);
                    // LB is the larger deviation of either end from the rock temperature. Below
                    // 0.1 the airway counts as isothermal and goes to the else branch.
                    var LB = T1_Abs > T0_Abs ? T1_Abs : T0_Abs;

                    if (LB >= .1)
                    {                                               // MODIFIED HEATFLOW SOLUTION
                        double DIFF = Airways[i].RockTemperature - (Y - 1) * (Airways[i].RoadBegTemperature - Airways[i].RockTemperature) / R -
                              (.5 - ((Y - 1) / R + Y) / R) * power;
                        Airways[i].AverageTemperature = DIFF;
                        double RAD = Airways[i].RockTemperature;
                        if (Module1.abs(Airways[i].RoadBegTemperature - RAD) < .01)
                        {
                            RAD = Airways[i].RoadBegTemperature - 5.0;
                        }
                        double FIN = Airways[i].RoadEndTemperature - RAD;
                        double RM0086A = FIN / (Airways[i].RoadBegTemperature - RAD);
                        // This test also catches negative ratios, where the end crossed RAD.
                        // Moving RAD 5 below the cooler end makes both differences positive. For
                        // example start 80, end 70 and rock 75 give -5/5 = -1, then RAD = 65 and
                        // the ratio becomes 5/15 ≈ 0.333.
                        if (RM0086A < .01)
                        {                    // IF WE MADE TOO BIG A JUMP - TRY AGAIN
                            double JF;
                            if (Airways[i].RoadBegTemperature < Airways[i].RoadEndTemperature)
                            {
                                JF = Airways[i].RoadBegTemperature;
                            }
                            else
                            {
                                JF = Airways[i].RoadEndTemperature;
                            }
                            RAD = JF - 5.0;
                            FIN = Airways[i].RoadEndTemperature - RAD;
                            RM0086A = FIN / (Airways[i].RoadBegTemperature - RAD);
                        }
                        if (Module1.abs(RM0086A - 1.0) < .001)
                        {
                            double X4 = Airways[i].ElevationDifference * 2116.0;
                            Airways[i].TemperatureByElevation =
                              X4 / ((Airways[i].RoadBegTemperature + 460.0) * 53.352);
                        }
                        else
                        {
                            double absoluteRatio = (Airways[i].RoadEndTemperature + 460.0) /
                                          (Airways[i].RoadBegTemperature + 460.0);
                            // Compares the log of the absolute-temperature ratio (degrees plus
                            // 460) with the log of the difference ratio. KI scales the elevation
                            // term by one minus that quotient.
                            double logRatio = Math.Log(absoluteRatio) / Math.Log(RM0086A);
                            double KI = (Airways[i].ElevationDifference * 2116.0 * (1 - logRatio));
                            double KJ = (RAD + 460.0) * 53.352;
                            Airways[i].TemperatureByElevation = KI / KJ;

                        }
                    }
                    else
                    {
                        // For a near-isothermal airway the start temperature is used as the
                        // average.
                        Airways[i].AverageTemperature = Airways[i].RoadBegTemperature;
                        double X4 = Airways[i].ElevationDifference * 2116.0;
                        Airways[i].TemperatureByElevation =
                          X4 / ((Airways[i].RoadBegTemperature + 460.0) * 53.352);
                    }

                    double TEMP_V7 = Airways[i].RockTemperature + 460.0;
                    double YZ = power * 2;
                    double YX = YZ * power;
                    double Y2 = R * 2;
                    double Y4 = R * 4 * R;
                    double Z1 = Math.Pow(Y2, 3);
                    double Z4 = YX / Z1 + YZ * s / Y4 - s * s / Y2;
                    double X = power * 920.0;
                    double T2 = R * R;
                    double T4 = power * 4 * power;
                    double Z3 = (Airways[i].RoadBegTemperature * YZ + X) / T2 +
                                T4 / Math.Pow(R, 3) - TEMP_V7 * 2.0 * s / R;
                    double Z2 = (Airways[i].RoadBegTemperature * YZ + X) / R + (T4 / T2 + YX / R);
                    double Z5 = power * power / Y2 + YX / Y4 + s * power / R;
                    // When power and s are both zero, every term except TEMP_V7² vanishes, so Z =
                    // (RockTemperature + 460)².
                    double Z = TEMP_V7 * TEMP_V7 - TEMP_V7 * power -
                               Airways[i].Length * power / 3.0 +
                               (M - 1.0) * Z4 + (Y - 1.0) * Z3 + Z2 * Y + Z5 * M;
                    // Resistance is rebuilt from StandardResistance and not from its previous
                    // value, so repeated calls do not compound. FixedResistance airways are
                    // skipped because their field holds a pressure.
                    if (Airways[i].Type != (int)AirwayType.FixedResistance)
                    {
                        double BK = ReferenceTemperature + 460.0;
                        // For example, rock temperature equal to ReferenceTemperature with power =
                        // s = 0 gives Z = BK², which leaves Resistance equal to
                        // StandardResistance.
                        Airways[i].Resistance = Airways[i].StandardResistance * Z / (BK * BK);
                    }
                }
                return;
            }

            catch (System.Exception exception)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                    "\r\n CRITICAL PROBLEM IN MF1_TEVAL. \r\n", true);
                throw exception;
            }

        }

        /// <summary>
        /// Writes its result through X3, so the caller must pass a valid pointer to a double. The
        /// value written is never below 0.1.
        /// </summary>
        unsafe void MF2_COLUMN(double T1, double* X3, int I, int JQ, int JP)
        {
            // JQ:            THE ACTUAL CALCULATING CONTROL VOLUME
            // JP:            THE ACTUAL (CV/HI) POINTER
            // I :            THE ACTUAL AIRWAY

            try
            {
                // Control volumes with less than 3.0 air mass get the minimum 0.1 without any
                // solving.
                if (ControlVolumes[JQ].Iteration[JP].AirMass < 3.0)
                {
                    *X3 = 0.1;
                    return;
                }

                int iteration = 0;
                double COL_LOW = 1.0;
                double COL_HIGH = 100.0;
                // Depends on the AverageTemperature that MF1_TEVAL stores for the airway.
                double M0 = Airways[I].AverageTemperature * 2.4E-05 + .2376;
                // T is the rock temperature plus 460, and M2 is how far T1 lies above the rock
                // temperature.
                double T = Airways[I].RockTemperature + 460.0;                     // INDICATE ROCK TEMP RELATIVE TO 460
                double M2 = T1 - Airways[I].RockTemperature;                       // TEMPERATURE RISE 
                double M3 = Airways[I].ThermalConductivity * -1.0;
                double M4 = Airways[I].CoeffOfAge * M3;
                double M1 = Airways[I].Perimeter * M4;
                // Perimeter enters twice: in the wall coefficient Biot*k*P/(2A) and as the
                // heated perimeter, as in the steady phases.
                double M3_T_L = Airways[I].Perimeter * M1;
                double M7 = Airways[I].FlowRateDamped * ReferenceDensity * M0 * 120.0;
                double ABSORP = M3_T_L / (Airways[I].CrossSectionalArea * M7);
                double M6 = ControlVolumes[JQ].Iteration[JP].AirMass * 53.34;
                // The loops below look for x where VALUE(x) = x/T - ln((e^(ABSORP·x)·M2 + T)/(M2 +
                // T))/(ABSORP·T) equals TARGET.
                double TARGET = M6 / (Airways[I].CrossSectionalArea * 2116.7999999999997);

                double VALUE_LOW;
                double VALUE_HIGH;
                double M5;
                double M8;
                double M9;
                double RATIO;
                do
                {
                    // bound it -- got to do this in order to ensure that the ultimate answer is valid
                    // if not, then we might get a X^2 curve in our attempts to locate the root of an equation
                    // unfortunately, this unexpected curve has shown up in numerous attempts in the past
                    M5 = 0.0;
                    M8 = ABSORP * COL_LOW;
                    // Exponents at or below -25 leave M5 at zero instead of calling Math.Exp.
                    if (M8 > -25.0)
                        M5 = Math.Exp(M8);

                    RATIO = (M5 * M2 + T) / (M2 + T);
                    M9 = 0.0;
                    // The logarithm is skipped when RATIO lies within 1.0E-4 of 1, which leaves
                    // VALUE = x/T.
                    if (Module1.abs(RATIO - 1.0) > .0001)
                    {
                        M9 = Math.Log(RATIO);
                    }
                    VALUE_LOW = COL_LOW / T - M9 / (ABSORP * T);
                    if (VALUE_LOW > TARGET)
                    {
                        // The lower bound shrinks by a factor of 5 until it gives VALUE at or
                        // below TARGET, stopping at the last bound above 0.001, the one VALUE_LOW
                        // was taken at.
                        COL_LOW = COL_LOW / 5.0;
                        // The trial values run 1, 0.2, 0.04, 0.008, 0.0016. The next one, 0.00032,
                        // fails the test, so 0.0016 is restored.
                        if (COL_LOW > .001)
                            continue;
                        COL_LOW = COL_LOW * 5.0;
                    }
                    break;

                } while (true);

                do
                {
                    M5 = 0.0;
                    M8 = ABSORP * COL_HIGH;
                    if (M8 > -25.0)
                        M5 = Math.Exp(M8);

                    RATIO = (M5 * M2 + T) / (M2 + T);
                    M9 = 0.0;
                    if (Module1.abs(RATIO - 1.0) > .0001)
                    {
                        M9 = Math.Log(RATIO);
                    }
                    VALUE_HIGH = COL_HIGH / T - M9 / (ABSORP * T);

                    if (VALUE_HIGH < TARGET)
                    {
                        // The upper bound doubles until it gives VALUE at or above TARGET, up to
                        // the last bound below 1.0E+4, the one VALUE_HIGH was taken at. If it
                        // still falls short there, the bracket does not enclose the root.
                        COL_HIGH = COL_HIGH * 2.0;
                        // The trial values run 100, 200, …, 6400. The next one, 12800, fails the
                        // test, so 6400 is restored.
                        if (COL_HIGH < 1.0E+4)
                            continue;
                        COL_HIGH = COL_HIGH / 2.0;
                    }
                    break;
                } while (true);

                // Tightens the upper bound from above. Each pass tries one fifth of COL_HIGH and
                // keeps it only while VALUE stays above TARGET, going on while the trial exceeds
                // 10. Starting from 6400 the trials are 1280, 256, 51.2, 10.24 and 2.048, and the
                // loop stops after 2.048 is tried.
                double M6p = 0.0;
                do
                {
                    M6p = COL_HIGH / 5.0;
                    M5 = 0.0;
                    M8 = M6p * ABSORP;
                    if (M8 > -25.0)
                        M5 = Math.Exp(M8);

                    RATIO = (M5 * M2 + T) / (M2 + T);
                    M9 = 0.0;
                    if (Module1.abs(RATIO - 1.0) > .0001)
                    {
                        M9 = Math.Log(RATIO);
                    }
                    double VALUE = M6p / T - M9 / (ABSORP * T);

                    if (VALUE > TARGET)
                    {
                        COL_HIGH = M6p;
                        VALUE_HIGH = VALUE;
                        if (M6p > 10.0)
                            continue;
                    }

                    break;
                } while (true);

                do
                {
                    *X3 = (TARGET - VALUE_LOW) * (COL_HIGH - COL_LOW) / (VALUE_HIGH - VALUE_LOW) + COL_LOW;
                    M5 = 0.0;
                    M8 = *X3 * ABSORP;
                    if (M8 > -25.0)
                        M5 = Math.Exp(M8);

                    RATIO = (M5 * M2 + T) / (M2 + T);
                    M9 = 0.0;
                    if (Module1.abs(RATIO - 1.0) > .0001)
                    {
                        M9 = Math.Log(RATIO);
                    }
                    double VALUE = *X3 / T - M9 / (ABSORP * T);

                    double V7 = Module1.abs(VALUE - TARGET);
                    // The tolerance is 0.05% of TARGET. On a miss, the bracket end on the same
                    // side as VALUE is replaced, which keeps TARGET between the two ends.
                    if (V7 > (TARGET * .0005))
                    {
                        if (VALUE <= TARGET)
                        {
                            COL_LOW = *X3;
                            VALUE_LOW = VALUE;
                        }
                        else
                        {
                            COL_HIGH = *X3;
                            VALUE_HIGH = VALUE;
                        }

                        // The pre-increment allows at most 41 evaluations. After that the last X3
                        // is kept even if it has not converged.
                        if (++iteration <= 40)
                            continue;
                    }
                    break;

                } while (true);

                // Applies the same 0.1 floor as the early return for small air masses.
                if (*X3 < 0.1) *X3 = 0.1;
                return;
            }

            catch (System.Exception ex)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF,
                    "\r\n CRITICAL PROBLEM IN MF2_COLUMN. \r\n", true);
                throw ex;
            }

        }
    }
}
