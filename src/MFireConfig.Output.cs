using System;

namespace MELVANIA
{
    public partial class MFireConfig : IDisposable
    {
        /// <summary>
        /// Writes one report section per call, chosen by section: 4 gives the interval report
        /// (convergence, airway ends, fume fronts, heat sources, junctions, reversals), 5 gives
        /// critical conditions, 6 gives control-volume records. reversalReport == 5 also forces the reversal
        /// list in section 4. iteration is the current iteration count and is compared with
        /// MaxDynamicIterations.
        /// </summary>
        private void MF2_OUTPUT(int section, int reversalReport, int iteration)
        {
            // Local names keep the numbered K-names of the matching step comments, so each
            // assignment can be traced back to its "K.. =" line.
            int K0, K8, K10, K12, K14, K16, K18, K24, K26, K28, K30, K32, K34; // INT16
            double K20, K22, K36, K224, K838; // REAL
            int K176, K638, K2036, K2042, K2300, K10504; // INT16
            double K1382, K1504, K1506, K2166, K2548, MCC600; // REAL
            double K900, K904, K2318; // REAL
            bool K2050, K2060, K2102, K4018; // BOOLEAN
            string K3304; // CHAR

            // headerWritten is true when a section header has already been written. The critical and
            // record sections reset it to false before their loops so the header is written once.
            bool headerWritten = true;

            // K0 = KAN -> 01538;
            K0 = NumOfAirways;

            // INT16[] halt = new INT16[KAN];
            int[] halt = new int[K0];
            // REAL[] C = new REAL[KAN];
            double[] C = new double[K0];

            // K12 is the detected cycle length (0 when none). K10504 is how many entries of halt
            // are valid. Both must start at zero because the convergence report reads them even
            // when the analysis below is skipped.
            K12 = 0;
            K10504 = 0;
            // MCC600 is the mean airway pressure loss. Section 5 uses it to set the headloss
            // threshold. It is only computed when section != 1.
            MCC600 = 0;

            try
            {
                // Pressure losses are refreshed on every call except section == 1, so later sections
                // print the current values.
                if (section != 1)
                {
                    // DO 2130 K18 = 1 TO KAN;
                    K18 = 0;
                    K2548 = 0;
                    // Airways with Type > 0 and Type != 10 take Resistance directly as their loss.
                    // All other airways use the square law R*Q*|Q| scaled by 1e-10. Because of the
                    // |Q| factor the loss keeps the sign of the flow. Example: R = 2, Q = 10000
                    // gives 10000*2*10000*1e-10 = 0.02.
                    while (K18 < NumOfAirways)
                    {
                        // IF (KA(K18) -> 01208 > 0) & (KA(K18)->01208 != 10) THEN
                        if (Airways[K18].Type > 0 && Airways[K18].Type != 10)
                        {
                            // KA(K18) -> 00014 = KA(K18) -> 00258;
                            Airways[K18].PressureLoss = Airways[K18].Resistance;
                        }
                        else
                        {
                            // KA(K18) -> 00014 = ABS(KA(K18) -> 00066) * KA(K18) -> 00258 * KA(K18) -> 00066 * 0.0000000001;
                            Airways[K18].PressureLoss = Math.Abs(Airways[K18].FlowRate) * (Airways[K18].Resistance * Airways[K18].FlowRate) * 0.0000000001;
                        }
                        // K2548 = K2548 + KA(K18) -> 00014;
                        K2548 = Airways[K18].PressureLoss + K2548;

                        ++K18;
                    } // END;

                    // MCC600 = K2548 / KAN;
                    MCC600 = K2548 / NumOfAirways;

                    // The oscillation analysis runs only when the iteration limit was reached
                    // while writing section 4. It assumes IterAvgTemp holds the last 10 iteration
                    // averages for each airway.
                    if (iteration >= MaxDynamicIterations && section == 4)
                    {
                        // C[i] is the sum of squared deviations of the last 10 average
                        // temperatures from their mean. It measures how much an airway swung
                        // during those iterations. Example: values alternating 100 and 110 have
                        // mean 105, so C = 10*25 = 250.
                        for (K18 = 0; K18 < NumOfAirways; K18++)
                        {
                            K22 = 0;
                            for (K24 = 0; K24 < 10; K24++)
                            {
                                K22 += Airways[K18].IterAvgTemp[K24];
                            }

                            K22 /= 10;

                            C[K18] = 0;
                            for (K26 = 0; K26 < 10; K26++)
                            {
                                C[K18] += Math.Pow(Airways[K18].IterAvgTemp[K26] - K22, 2);
                            }
                        }

                        // K2300 counts passes of the seed search. The loop stops once K2300
                        // exceeds 3, which allows at most five seeds.
                        K2300 = -1;
                        K10 = 0;
                        // Each pass takes the unmarked airway with the largest C as a seed. It
                        // then follows connected airways whose C is above 20 and adds them to
                        // halt. Chosen airways are marked by negating Number, so they are skipped
                        // in later searches.
                        while (true)
                        {
                            K24 = -1;
                            K36 = 0;

                            K18 = 0;
                            while (K18 < NumOfAirways)
                            {
                                if (Airways[K18].Number > 0)
                                {
                                    K224 = C[K18];
                                    // The K24 < 0 test makes the first positive-numbered airway
                                    // win even when its C is 0, so a candidate is found whenever
                                    // any airway is still unmarked.
                                    if (K224 > K36 || K24 < 0)
                                    {
                                        K36 = K224;
                                        K24 = K18;
                                    }
                                }
                                ++K18;
                            }

                            // Every airway is already marked, so no seed is left.
                            if (K24 < 0) break;

                            // Later seeds must stand out. The break happens when C[K24] beats
                            // fewer than K10 - 1 of the already collected airways, or when C[K24]
                            // is below 20. K638 starts at -1, so it ends up one less than the
                            // number of airways beaten.
                            if (K10 > 0)
                            {
                                K638 = -1;
                                K28 = 0;
                                while (K28 < K10)
                                {
                                    if (C[K24] > C[halt[K28]])
                                    {
                                        ++K638;
                                    }

                                    ++K28;
                                }

                                if (K638 < K10 - 2 || C[K24] < 20)
                                    break;
                            }

                            ++K10;
                            // halt is sized to NumOfAirways. Each airway is stored at most once
                            // because it is negated as soon as it is stored, so the index cannot
                            // overflow.
                            halt[K10 - 1] = K24;
                            Airways[K24].Number = Airways[K24].Number * -1;

                            K26 = Airways[K24].StartJunction;
                            K28 = Airways[K24].EndJunction;
                            // Walks outward from both ends of the seed. K26 and K28 are the
                            // current frontier junctions. Each accepted airway moves the frontier
                            // to its far end, and the scan restarts from airway 0 until no
                            // unmarked neighbour with C > 20 is left.
                            do
                            {
                                K2050 = false;
                                K14 = 0;
                                while (K14 < NumOfAirways)
                                {
                                    if (Airways[K14].Number > 0)
                                    {
                                        if (Airways[K14].StartJunction == K26 || Airways[K14].EndJunction == K26 ||
                                            Airways[K14].StartJunction == K28 || Airways[K14].EndJunction == K28)
                                        {

                                            // The threshold of 20 is the same one used for seeds.
                                            // Quieter airways end the chain.
                                            if (C[K14] > 20)
                                            {
                                                ++K10;
                                                halt[K10 - 1] = K14;
                                                Airways[K14].Number = Airways[K14].Number * -1;
                                                if (Airways[K14].StartJunction == K26)
                                                {
                                                    K26 = Airways[K14].EndJunction;
                                                }
                                                else if (Airways[K14].EndJunction == K26)
                                                {
                                                    K26 = Airways[K14].StartJunction;
                                                }
                                                else if (Airways[K14].StartJunction == K28)
                                                {
                                                    K28 = Airways[K14].EndJunction;
                                                }
                                                else
                                                {
                                                    K28 = Airways[K14].StartJunction;
                                                }
                                                K2050 = true;
                                                // Restarts the scan because the frontier junction
                                                // has changed.
                                                break;
                                            }
                                        }
                                    }
                                    ++K14;
                                }
                            } while (K2050);

                            ++K2300;
                            if (K2300 > 3)
                                break;
                        } // END;

                        K20 = 0;
                        K2166 = 0;
                        K36 = 0;
                        K34 = 0;
                        // For each collected airway, sums the mean squared differences between
                        // temperatures that are 2, 3 and 4 iterations apart. Over the 10 samples
                        // that gives 8, 7 and 6 pairs, matching the divisors 0.125, 7 and 6. A
                        // small value at a lag means the pattern repeats with that period.
                        while (K34 < K10)
                        {
                            K18 = halt[K34];
                            // Restores the sign that marked the airway during the search, so later
                            // output shows positive airway numbers.
                            Airways[K18].Number = Math.Abs(Airways[K18].Number);

                            K22 = 0;
                            K32 = 9;

                            while (K32 >= 2)
                            {
                                K22 = Math.Pow(Airways[K18].IterAvgTemp[K32] - Airways[K18].IterAvgTemp[K32 - 2], 2) + K22;
                                --K32;
                            }

                            K20 = K22 * 0.125 + K20;
                            K22 = 0;
                            K32 = 9;
                            while (K32 >= 3)
                            {
                                K22 = Math.Pow(Airways[K18].IterAvgTemp[K32] - Airways[K18].IterAvgTemp[K32 - 3], 2) + K22;
                                --K32;
                            }

                            K2166 = K22 / 7 + K2166;
                            K22 = 0;
                            K30 = 9;
                            while (K30 >= 4)
                            {
                                K22 = Math.Pow(Airways[K18].IterAvgTemp[K30] - Airways[K18].IterAvgTemp[K30 - 4], 2) + K22;
                                --K30;
                            }

                            K36 = K22 / 6 + K36;
                            ++K34;
                        }

                        // Averages over the K10 collected airways. If K10 were 0 the divisions
                        // would give NaN. In practice K10 is at least 1 whenever an unmarked
                        // airway existed.
                        K1506 = K10;
                        K20 = K20 / K1506;
                        K2166 = K2166 / K1506;
                        K36 = K36 / K1506;
                        // K1504 becomes the largest of the three lag averages and K1382 the
                        // smallest.
                        if (K20 > K2166)
                        {
                            K1506 = K20;
                        }
                        else
                        {
                            K1506 = K2166;
                        }
                        if (K1506 > K36)
                        {
                            if (K20 > K2166)
                            {
                                K838 = K20;
                            }
                            else
                            {
                                K838 = K2166;
                            }
                            K1504 = K838;
                        }
                        else
                        {
                            K1504 = K36;
                        }

                        if (K20 < K2166)
                        {
                            K1506 = K20;
                        }
                        else
                        {
                            K1506 = K2166;
                        }
                        if (K1506 < K36)
                        {
                            if (K20 < K2166)
                            {
                                K838 = K20;
                            }
                            else
                            {
                                K838 = K2166;
                            }
                            K1382 = K838;
                        }
                        else
                        {
                            K1382 = K36;
                        }
                        K10504 = K10;
                        // A cycle is reported only when the smallest lag average is at most a
                        // tenth of the largest. Lag 2 is the default. Lag 3 replaces it when it is
                        // below 95% of lag 2, and lag 4 replaces either when it is below 90% of
                        // lag 2 and below lag 3. Example: K20 = 1.0, K2166 = 50, K36 = 40 gives
                        // period 2.
                        if (K1382 * 10 <= K1504)
                        {
                            K12 = 2;
                            if (K2166 < K20 * 0.95)
                            {
                                K12 = 3;
                            }

                            if (K36 < K20 * 0.9 && K36 < K2166)
                            {
                                K12 = 4;
                            }

                        }
                        else
                        {
                            // No dominant period, so the report says the failure was not cyclic.
                            K12 = 0;
                        }
                    }
                }

                if (section == 4)
                {
                    // Lists records that were dropped because arrays were full, then clears the
                    // counter so they are reported only once.
                    if (OmittedAirwayIndex > 0)
                    {
                        COutput.OutMsg("THE FOLLOWING DATA RECORDS WERE OMITTED DUE TO ARRAY CAPACITIES.\r\n");
                        COutput.OutData("\"THE FOLLOWING DATA RECORDS WERE OMITTED DUE TO ARRAY CAPACITIES.\"\r\n");
                        COutput.OutMsg("AIRWAY         PARAMETERS AT STARTING JUNCTIONS IN THE CURRENT TIME INTERVAL \r\n");
                        COutput.OutMsg("\r\n                     JS       TEMPERATURE    FUME %         CH4 %\r\n");
                        COutput.OutData("\"AIRWAY\", \"JS\", \"TEMPERATURE\", \"FUME %\", \"CH4 %\"\r\n");

                        // Database writes run inside a transaction only when the database is open.
                        // The Write calls below run either way.
                        if (CppSQL.isOpenDB())
                        {
                            CppSQL.BeginTransaction();
                        }
                        for (K18 = 0; K18 < OmittedAirwayIndex; K18++)
                        {
                            // AirwayNo is used as a zero-based index into Airways, not as an
                            // airway Number.
                            K2042 = AirwaysOmitted[K18].AirwayNo;
                            COutput.OutMsg(RJ(Airways[K2042].Number.ToString("0"), 5) + "             " + RJ(Airways[K2042].StartJunction.ToString("0"), 5) + "       "
                                + RJ(ConvertOutputUnits(ConversionType.Temperature, AirwaysOmitted[K18].Temperature, OutputUnits).ToString(".0"), 8) + "     "
                                + RJ(ConvertOutputUnits(ConversionType.Concentration, AirwaysOmitted[K18].FumeConc, OutputUnits).ToString(".000"), 7) + "        "
                                + RJ(ConvertOutputUnits(ConversionType.Concentration, AirwaysOmitted[K18].CH4Conc, OutputUnits).ToString(".000"), 7) + "\r\n");
                            COutput.OutData(Airways[K2042].Number.ToString("0") + ", " + Airways[K2042].StartJunction.ToString("0") + ", "
                                + ConvertOutputUnits(ConversionType.Temperature, AirwaysOmitted[K18].Temperature, OutputUnits).ToString("0.000000E+00") + ", "
                                + ConvertOutputUnits(ConversionType.Concentration, AirwaysOmitted[K18].FumeConc, OutputUnits).ToString("0.000000E+00") + ", "
                                + ConvertOutputUnits(ConversionType.Concentration, AirwaysOmitted[K18].CH4Conc, OutputUnits).ToString("0.000000E+00") + "\r\n");
                            // The database row uses VDSOutputUnits, while the printed and CSV rows
                            // use OutputUnits. The two can differ.
                            CppSQL.WriteOMITTED(Airways[K2042].Number + ", " + Airways[K2042].StartJunction + ", " + ConvertOutputUnits(ConversionType.Temperature, AirwaysOmitted[K18].Temperature, VDSOutputUnits)
                                + ", " + ConvertOutputUnits(ConversionType.Concentration, AirwaysOmitted[K18].FumeConc, VDSOutputUnits) + ", " + ConvertOutputUnits(ConversionType.Concentration, AirwaysOmitted[K18].CH4Conc, VDSOutputUnits));
                        }

                        if (CppSQL.isOpenDB())
                        {
                            CppSQL.Commit();
                        }
                        OmittedAirwayIndex = 0;
                    }

                    // K34 keeps the iteration count for the messages below.
                    K34 = iteration;
                    COutput.OutMsg("\r\n\r\n\r\n\r\n                    TIME AT " + RJ(TimeAfterEvent.ToString("0.") + ".", 6) + " SEC. AFTER EVENT\r\n\r\n\r\n");

                    COutput.OutData("\"ELAPSED TIME\", " + TimeAfterEvent.ToString("0.") + "\r\n");
                    // The iteration limit was reached, so convergence failed. The code reports the
                    // mean NVP correction per mesh and the airways that reversed too often, then
                    // the last-10-iteration table.
                    if (iteration >= MaxDynamicIterations)
                    {
                        COutput.OutMsg("\r\n\r\n\r\n THE CALCULATION WAS NOT COMPLETED SINCE THE" + " NUMBER OF EXCHANGES BETWEEN" + "\r\n");
                        COutput.OutMsg(" NETWORK AND TEMPERATURE PARTS OF THE PROGRAM BECAME EXCESSIVE.\r\n");
                        if (OutputUnits == EngineeringUnits.Imperial)
                        {
                            COutput.OutMsg(" THRESHOLD IN NVP IS 0.0002 IN.W.G. PER MESH. THE NVP CORRECTION PER\r\n");
                            // Divides by NumOfMeshes, which is assumed to be non-zero.
                            COutput.OutMsg(" MESH NOW EQUALS " + RJ((SumOfNVPCorrection / NumOfMeshes).ToString(".00000"), 7) + " IN.W.G.\r\n");
                        }
                        else
                        {
                            COutput.OutMsg(" THRESHOLD IN NVP IS 48.9 mPa PER MESH. THE NVP CORRECTION PER\r\n");
                            COutput.OutMsg(" MESH NOW EQUALS " + RJ(ConvertOutputUnits(ConversionType.Pressure, SumOfNVPCorrection / NumOfMeshes, OutputUnits).ToString(".00000"), 7) + " Pa\r\n");
                        }
                        K2102 = false;
                        for (K16 = 0; K16 < NumOfAirways; K16++)
                        {
                            K2036 = Airways[K16].SimulationReversals;
                            // Only airways that reversed in at least a third of the allowed
                            // iterations are listed. The division is integer, so 100 iterations
                            // gives a limit of 33.
                            if (K2036 < MaxDynamicIterations / 3)
                            {
                                continue;
                            }

                            if (!K2102)
                            {
                                COutput.OutMsg("THE FOLLOWING UNSTABLE AIRWAYS MAY HAVE CAUSED THE INCOMPLETION\r\n" + " OF NETWORK BALANCING:\r\n");
                                K2102 = true;
                            }
                            // Only Type 1 takes Resistance directly here. The refresh step above
                            // uses a broader condition (Type > 0 and not 10).
                            if (Airways[K16].Type == (int)AirwayType.FixedResistance)
                            {
                                K2548 = Airways[K16].Resistance;
                            }
                            else
                            {
                                K2548 = Math.Abs(Airways[K16].FlowRate) * (Airways[K16].Resistance * Airways[K16].FlowRate) * 0.0000000001;
                            }

                            switch (OutputUnits)
                            {
                                case EngineeringUnits.Imperial:
                                    {
                                        COutput.OutMsg("AIRWAY" + RJ(Airways[K16].Number.ToString("0"), 5) + " OF AIRFLOW RATE" + RJ(Airways[K16].FlowRate.ToString("0.") + ".", 7)
                                         + " (CFM) AND HEADLOSS OF " + RJ(K2548.ToString(".000"), 7) + " IN W.G.\r\n");

                                        break;
                                    }
                                default:
                                    {
                                        // The value holds a pressure loss as in the US branch.
                                        COutput.OutMsg("AIRWAY" + RJ(Airways[K16].Number.ToString("0"), 5) + " OF AIRFLOW RATE"
                                            + RJ(ConvertOutputUnits(ConversionType.Airflow, Airways[K16].FlowRate, OutputUnits).ToString("0.") + ".", 7)
                                            + " (M3/S) AND HEADLOSS OF " + RJ(ConvertOutputUnits(ConversionType.Pressure, K2548, OutputUnits).ToString(".000"), 7) + " PA\r\n");

                                        break;
                                    }
                            }
                            COutput.OutMsg(" HAD ITS AIRFLOW DIRECTION REVERSED " + RJ(K2036.ToString("0"), 3) + " TIMES IN" + RJ(K34.ToString("0"), 3) + " ITERATIONS\r\n");
                        }

                        // K16 is the iteration number just before the last 10, so the column
                        // headers read limit-8 through limit+1.
                        K16 = MaxDynamicIterations - 9;
                        if (K12 == 0)
                        {
                            COutput.OutMsg("\r\n\r\n\r\n THE FAILURE IN CONVERGING WAS NOT CAUSED BY A CYCLIC PATTERN.  DATA OF\r\n");
                            COutput.OutMsg(" SIGNIFICANT CONDITION CHANGE DURING LAST 10 ITERATIONS FOLLOW.  FURTHER\r\n");
                            COutput.OutMsg(" ANALYSES ARE NEEDED.  (\"ITR\" STANDS FOR ITERATION)\r\n\r\n");
                            if (OutputUnits == EngineeringUnits.Imperial)
                            {
                                COutput.OutMsg(" UNITS: Q: AIRFLOW RATE IN 1000 FT3/MIN;                 T: TEMP. IN F;\r\n");
                                COutput.OutMsg("        H: NVP CORRECTION PER MESH IN IN.W.G. \r\n\r\n");
                            }
                            else
                            {
                                COutput.OutMsg(" UNITS: Q: AIRFLOW RATE IN 1000 M3/MIN;                 T: TEMP. IN C;\r\n");
                                COutput.OutMsg("        H: NVP CORRECTION PER MESH IN Pa \r\n\r\n");
                            }
                            COutput.OutMsg(" ITR ");
                            // Starts at 1, while the cyclic branch starts at 0, so the two headers
                            // are offset by one iteration.
                            for (K14 = 1; K14 <= 10; K14 += 1)
                            {
                                COutput.OutMsg(RJ((K14 + K16).ToString("0"), 8));
                            }
                        }
                        else
                        {
                            COutput.OutMsg("\r\n\r\n\r\n THE FAILURE IN CONVERGING WAS CAUSED BY A CYCLIC PATTERN IN EVERY" + RJ(K12.ToString("0"), 3)
                                + "\r\n");
                            COutput.OutMsg(" ITERATIONS AS SHOWN BELOW: (\"ITR\" STANDS FOR ITERATION)\r\n\r\n");
                            if (OutputUnits == EngineeringUnits.Imperial)
                            {
                                COutput.OutMsg(" UNITS: Q: AIRFLOW RATE IN 1000FT3/MIN;                 T: TEMP. IN F;\r\n");
                                COutput.OutMsg("        H: NVP CORRECTION PER MESH IN IN.W.G.\r\n\r\n");
                            }
                            else
                            {
                                COutput.OutMsg(" UNITS: Q: AIRFLOW RATE IN 1000M3/MIN;                 T: TEMP. IN C;\r\n");
                                COutput.OutMsg("        H: NVP CORRECTION PER MESH IN Pa\r\n\r\n");
                            }
                            COutput.OutMsg(" ITR ");
                            for (K14 = 0; K14 < 10; K14++)
                            {
                                if (K14 > 0)
                                {
                                    COutput.OutMsg("   ");
                                }

                                COutput.OutMsg(RJ((K14 + K16).ToString("0"), 4));
                            }
                        }
                        COutput.OutMsg("\r\n\r\n");
                        COutput.OutMsg(" H ");

                        // K12 is reused as a loop counter here, so the detected cycle length is
                        // lost after this point.
                        K12 = 0;
                        while (K12 < 10)
                        {
                            if (K12 > 0)
                            {
                                COutput.OutMsg(" ");
                            }
                            // IterNVPVariation is expected to hold at least 10 entries.
                            COutput.OutMsg(RJ(ConvertOutputUnits(ConversionType.Pressure, IterNVPVariation[K12], OutputUnits).ToString(".0000"), 6));
                            ++K12;
                        }
                        COutput.OutMsg("\r\n\r\n");
                        K12 = 0;
                        // Loops over the airways collected by the oscillation analysis. K10504 is
                        // 0 when that analysis did not run, and then no airway tables are printed.
                        while (K12 < K10504)
                        {
                            K8 = halt[K12];
                            // Prints the airway in its original orientation. If the start junction
                            // no longer matches its backup, the stored ends are treated as
                            // swapped.
                            if (Airways[K8].StartJunctionBkp == Airways[K8].StartJunction)
                            {
                                K26 = Airways[K8].StartJunction;
                                K28 = Airways[K8].EndJunction;
                            }
                            else
                            {
                                K26 = Airways[K8].EndJunction;
                                K28 = Airways[K8].StartJunction;
                            }

                            COutput.OutMsg(" AIRWAY: " + RJ(Math.Abs(Airways[K8].Number).ToString("0"), 4) + "          JS:" + RJ(Math.Abs(K26).ToString("0"), 4) + "      JF:" +
                                RJ(Math.Abs(K28).ToString("0"), 4) + "\r\n");

                            COutput.OutMsg(" T");
                            for (K14 = 0; K14 < 10; K14++)
                            {
                                COutput.OutMsg(" ");
                                COutput.OutMsg(RJ(ConvertOutputUnits(ConversionType.Temperature, Airways[K8].IterAvgTemp[K14], OutputUnits).ToString(".0"), 6));
                            }

                            COutput.OutMsg("\r\n");
                            COutput.OutMsg(" Q");
                            for (K14 = 0; K14 < 10; K14++)
                            {
                                COutput.OutMsg(" ");
                                // Flow is divided by 1000 first to match the "1000 FT3/MIN" units
                                // header.
                                COutput.OutMsg(RJ(ConvertOutputUnits(ConversionType.Airflow, Airways[K8].IterAvgFlowRate[K14] / 1000d, OutputUnits).ToString(".0"), 6));
                            }

                            COutput.OutMsg("\r\n\r\n");
                            ++K12;
                        }
                    }
                    else
                    {
                        // The comparison uses the raw value in internal units against 0.0002. The
                        // metric text quotes a mPa threshold, but the test is the same for both
                        // unit systems.
                        if (SumOfNVPCorrection / NumOfMeshes <= 0.0002)
                        {
                            if (OutputUnits == EngineeringUnits.Imperial)
                            {
                                COutput.OutMsg("\r\n\r\n\r\n\r\n\r\n THRESHOLD IN ACCURACY (SUM OF NVP CORRECTIONS PER MESH < 2.E-4 IN.W.G.)\r\n");
                                COutput.OutMsg(" SATISFIED. CURRENT SUMFNV PER MESH" + RJ((SumOfNVPCorrection / NumOfMeshes).ToString(".000000"), 9) + " IN.W.G.,   ITERATIONS " + RJ(K34.ToString("0"), 5)
                                    + "\r\n");
                            }
                            else
                            {
                                COutput.OutMsg("\r\n\r\n\r\n\r\n\r\n THRESHOLD IN ACCURACY (SUM OF NVP CORRECTIONS PER MESH < 49.8 mPa)\r\n");
                                // The metric branch converts the sum first and then divides by the
                                // mesh count. The US branch divides without converting.
                                COutput.OutMsg(" SATISFIED. CURRENT SUMFNV PER MESH"
                                    + RJ((ConvertOutputUnits(ConversionType.Pressure, SumOfNVPCorrection, OutputUnits) / NumOfMeshes).ToString(".000000"), 9) + " Pa,   ITERATIONS "
                                    + RJ(K34.ToString("0"), 5) + "\r\n");
                            }
                        }

                        // Tested separately from the branch above with the opposite inequality, so
                        // exactly one of the two messages is written.
                        if (SumOfNVPCorrection / NumOfMeshes > 0.0002)
                        {
                            if (OutputUnits == EngineeringUnits.Imperial)
                            {
                                COutput.OutMsg("\r\n\r\n\r\n\r\n\r\n THRESHOLD IN ACCURACY (SUM OF NVP CORRECTIONS PER MESH<2.E-4 IN. W.G.)\r\n");
                                COutput.OutMsg(" NOT SATISFIED. CURRENT SUMFNV:" + RJ((SumOfNVPCorrection / NumOfMeshes).ToString(".000000"), 9) + " IN.W.G., ITER." + RJ(K34.ToString("0"), 5) + "\r\n");
                            }
                            else
                            {
                                COutput.OutMsg("\r\n\r\n\r\n\r\n\r\n THRESHOLD IN ACCURACY (SUM OF NVP CORRECTIONS PER MESH<49.8 mPa)\r\n");
                                COutput.OutMsg(" NOT SATISFIED. CURRENT SUMFNV:"
                                    + RJ((ConvertOutputUnits(ConversionType.Pressure, SumOfNVPCorrection, OutputUnits) / NumOfMeshes).ToString(".000000"), 9) + " Pa, ITER."
                                    + RJ(K34.ToString("0"), 5) + "\r\n");
                            }
                        }
                    }

                    COutput.OutMsg("\r\n\r\n\r\n       TEMP. AND CONCENTRA. AT AIRWAY ENDS, HEADLOSS IN AIRWAYS\r\n\r\n");
                    COutput.OutData("\"TEMP. AND CONCENTRA. AT AIRWAY ENDS, HEADLOSS IN AIRWAYS\"\r\n");
                    COutput.OutMsg(" AIRWAY FROM  TO  DELTA Q   AIRFLOW  AVE. T T AT END FUMES  CH4    HEADLOSS\r\n\r\n");
                    COutput.OutData("\"AIRWAY\", \"FROM\", \"TO\", \"DELTA Q\", \"AIRFLOW\", \"AVE.T\", \"T AT END\", \"FUMES\", \"CH4\", \"HEADLOSS\"\r\n");
                    if (CppSQL.isOpenDB())
                    {
                        CppSQL.BeginTransaction();
                    }
                    for (K14 = 0; K14 < NumOfAirways; K14++)
                    {
                        // In the steady case all columns are written. Otherwise the temperature
                        // columns are left blank, and the CSV and database rows keep empty fields
                        // so column positions stay the same.
                        if (TransientState == (int)MFireTransientState.None)
                        {
                            // Concentrations are stored as fractions and multiplied by 100 for
                            // percent.
                            COutput.OutMsg(RJ(Airways[K14].Number.ToString("0"), 5) + RJ(Math.Abs(Airways[K14].StartJunction).ToString("0"), 6)
                                + RJ(Math.Abs(Airways[K14].EndJunction).ToString("0"), 5)
                                + RJ(ConvertOutputUnits(ConversionType.Airflow, Airways[K14].FlowRateDelta, OutputUnits).ToString("0.") + ".", 8)
                                + RJ(ConvertOutputUnits(ConversionType.Airflow, Airways[K14].FlowRate, OutputUnits).ToString("0.") + ".", 11)
                                + RJ(ConvertOutputUnits(ConversionType.Temperature, Airways[K14].AverageTemperature, OutputUnits).ToString(".00"), 8)
                                + RJ(ConvertOutputUnits(ConversionType.Temperature, Airways[K14].RoadEndTemperature, OutputUnits).ToString(".00"), 8)
                                + RJ((ConvertOutputUnits(ConversionType.Concentration, Airways[K14].RoadEndContamConc, OutputUnits) * 100).ToString(".0000"), 8)
                                + RJ((ConvertOutputUnits(ConversionType.Concentration, Airways[K14].RoadEndCH4Conc, OutputUnits) * 100).ToString(".00"), 6) + "  "
                                + RJ(ConvertOutputUnits(ConversionType.Pressure, Airways[K14].PressureLoss, OutputUnits).ToString(".000"), 6) + "\r\n");

                            COutput.OutData(Airways[K14].Number.ToString("0") + ", " + Math.Abs(Airways[K14].StartJunction).ToString("0") + ", "
                                + Math.Abs(Airways[K14].EndJunction).ToString("0") + ", "
                                + ConvertOutputUnits(ConversionType.Airflow, Airways[K14].FlowRateDelta, OutputUnits).ToString("0.000000E+00") + ", "
                                + ConvertOutputUnits(ConversionType.Airflow, Airways[K14].FlowRate, OutputUnits).ToString("0.000000E+00") + ", "
                                + ConvertOutputUnits(ConversionType.Temperature, Airways[K14].AverageTemperature, OutputUnits).ToString("0.000000E+00") + ", "
                                + ConvertOutputUnits(ConversionType.Temperature, Airways[K14].RoadEndTemperature, OutputUnits).ToString("0.000000E+00") + ", "
                                + (ConvertOutputUnits(ConversionType.Concentration, Airways[K14].RoadEndContamConc, OutputUnits) * 100).ToString("0.000000E+00") + ", "
                                + (ConvertOutputUnits(ConversionType.Concentration, Airways[K14].RoadEndCH4Conc, OutputUnits) * 100).ToString("0.000000E+00") + ", "
                                + ConvertOutputUnits(ConversionType.Pressure, Airways[K14].PressureLoss, OutputUnits).ToString("0.000000E+00") + "\r\n");
                            CppSQL.WriteTEMPANDCONCENTRAAIRWAY(TimeAfterEvent + ", '" + ActivePhase.ToString() + "', " + Airways[K14].Number +
                                ", " + Math.Abs(Airways[K14].StartJunction) + ", " + Math.Abs(Airways[K14].EndJunction) + ", " + ConvertOutputUnits(ConversionType.Airflow, Airways[K14].FlowRateDelta, VDSOutputUnits)
                                + ", " + ConvertOutputUnits(ConversionType.Airflow, Airways[K14].FlowRate, VDSOutputUnits)
                                + ", " + ConvertOutputUnits(ConversionType.Temperature, Airways[K14].AverageTemperature, VDSOutputUnits)
                                + ", " + ConvertOutputUnits(ConversionType.Temperature, Airways[K14].RoadEndTemperature, VDSOutputUnits)
                                + ", " + ConvertOutputUnits(ConversionType.Concentration, Airways[K14].RoadEndContamConc, VDSOutputUnits) * 100
                                + ", " + ConvertOutputUnits(ConversionType.Concentration, Airways[K14].RoadEndCH4Conc, VDSOutputUnits) * 100
                                + ", " + ConvertOutputUnits(ConversionType.Pressure, Airways[K14].PressureLoss, VDSOutputUnits));
                        }
                        else
                        {
                            // Here the factor 100 is applied before conversion, unlike the steady
                            // branch. This matches only if the conversion is linear.
                            COutput.OutMsg(RJ(Airways[K14].Number.ToString("0"), 5) + " " + RJ(Math.Abs(Airways[K14].StartJunction).ToString("0"), 6)
                                + RJ(Math.Abs(Airways[K14].EndJunction).ToString("0"), 5)
                                + RJ(ConvertOutputUnits(ConversionType.Airflow, Airways[K14].FlowRateDelta, OutputUnits).ToString("0."), 8) + "  "
                                + RJ(ConvertOutputUnits(ConversionType.Airflow, Airways[K14].FlowRate, OutputUnits).ToString("0"), 9) + "                      "
                                + RJ(ConvertOutputUnits(ConversionType.Concentration, Airways[K14].RoadEndContamConc * 100, OutputUnits).ToString(".0000"), 8)
                                + RJ((ConvertOutputUnits(ConversionType.Concentration, Airways[K14].RoadEndCH4Conc, OutputUnits) * 100).ToString(".000"), 6) + "   "
                                + RJ(ConvertOutputUnits(ConversionType.Pressure, Airways[K14].PressureLoss, OutputUnits).ToString(".000"), 6) + "\r\n");

                            COutput.OutData(Airways[K14].Number.ToString("0") + ", " + Math.Abs(Airways[K14].StartJunction).ToString("0") + ", "
                                + Math.Abs(Airways[K14].EndJunction).ToString("0") + ", "
                                + ConvertOutputUnits(ConversionType.Airflow, Airways[K14].FlowRateDelta, OutputUnits).ToString("0.000000E+00") + ", "
                                + ConvertOutputUnits(ConversionType.Airflow, Airways[K14].FlowRate, OutputUnits).ToString("0.000000E+00") + ", " + ", , "
                                + (ConvertOutputUnits(ConversionType.Concentration, Airways[K14].RoadEndContamConc, OutputUnits) * 100).ToString("0.000000E+00") + ", "
                                + (ConvertOutputUnits(ConversionType.Concentration, Airways[K14].RoadEndCH4Conc, OutputUnits) * 100).ToString("0.000000E+00") + ", "
                                + ConvertOutputUnits(ConversionType.Pressure, Airways[K14].PressureLoss, OutputUnits).ToString("0.000000E+00") + "\r\n");
                            CppSQL.WriteTEMPANDCONCENTRAAIRWAY(TimeAfterEvent + ", '" + ActivePhase.ToString() + "', " + Airways[K14].Number + ", " + Math.Abs(Airways[K14].StartJunction) + ", " + Math.Abs(Airways[K14].EndJunction)
                                + ", " + ConvertOutputUnits(ConversionType.Airflow, Airways[K14].FlowRateDelta, VDSOutputUnits) + ", " + ConvertOutputUnits(ConversionType.Airflow, Airways[K14].FlowRate, VDSOutputUnits)
                                + ", " + ", " + ", " + ConvertOutputUnits(ConversionType.Concentration, Airways[K14].RoadEndContamConc, VDSOutputUnits) * 100
                                + ", " + ConvertOutputUnits(ConversionType.Concentration, Airways[K14].RoadEndCH4Conc, VDSOutputUnits) * 100
                                + ", " + ConvertOutputUnits(ConversionType.Pressure, Airways[K14].PressureLoss, VDSOutputUnits));
                        }
                    }
                    if (CppSQL.isOpenDB())
                    {
                        CppSQL.Commit();
                    }

                    K2060 = false;
                    if (CppSQL.isOpenDB())
                    {
                        CppSQL.BeginTransaction();
                    }

                    for (K14 = 0; K14 < NumOfAirways; K14++)
                    {
                        // Only airways that carry control-volume data can have a fume front.
                        if (Airways[K14].ControlVolumeDataFlag != 1)
                        {
                            continue;
                        }
                        K176 = Airways[K14].ControlVolumeDataIndex;
                        // Picks the control volume holding the front. Iteration[0] is used if its
                        // fume concentration is at least 0.0001, otherwise Iteration[1] is used.
                        // If neither reaches that level the airway is skipped.
                        K30 = -1;

                        if (ControlVolumes[K176].Iteration[1].FumeConc >= 0.0001)
                            K30 = 1;
                        if (ControlVolumes[K176].Iteration[0].FumeConc >= 0.0001)
                        {
                            K30 = 0;
                        }
                        else
                        {
                            if (K30 < 0)
                                continue;
                        }

                        if (!K2060)
                        {
                            K2060 = true;
                            COutput.OutMsg("\r\n\r\n\r\n                    DATA FOR THE FUME FRONT IN AIRWAYS" + "\r\n\r\n\r\n AIRWAY   POSITION  FROM            TEMPERATURE   FUME      METHANE\r\n\r\n");
                            COutput.OutData("\"DATA FOR THE FUME FRONT IN AIRWAYS\"\r\n" + "\"AIRWAY\", \"POSITION\", \"FROM\", \"TEMPERATURE\", \"FUME\", \"METHANE\"\r\n");
                        }

                        if (TransientState == (int)MFireTransientState.None)
                        {
                            COutput.OutMsg(RJ(Airways[K14].Number.ToString("0"), 6) + "    "
                                + RJ(ConvertOutputUnits(ConversionType.Length, ControlVolumes[K176].Iteration[K30].Length, OutputUnits).ToString(".00"), 7) + " "
                                + RJ(Airways[K14].StartJunction.ToString("0"), 5) + "              "
                                + RJ(ConvertOutputUnits(ConversionType.Temperature, ControlVolumes[K176].Iteration[K30].Temperature, OutputUnits).ToString(".00"), 8) + "   "
                                + RJ((ControlVolumes[K176].Iteration[K30].FumeConc * 100).ToString(".0000"), 7) + "     "
                                + RJ((ControlVolumes[K176].Iteration[K30].CH4Conc * 100).ToString(".00"), 6) + "\r\n");
                            COutput.OutData(Airways[K14].Number.ToString("0") + ", "
                                + ConvertOutputUnits(ConversionType.Length, ControlVolumes[K176].Iteration[K30].Length, OutputUnits).ToString("0.000000E+00") + ", "
                                + Airways[K14].StartJunction.ToString("0") + ", "
                                + ConvertOutputUnits(ConversionType.Temperature, ControlVolumes[K176].Iteration[K30].Temperature, OutputUnits).ToString("0.000000E+00") + ", "
                                + (ConvertOutputUnits(ConversionType.Concentration, ControlVolumes[K176].Iteration[K30].FumeConc, OutputUnits) * 100).ToString("0.000000E+00")
                                + ", " + (ConvertOutputUnits(ConversionType.Concentration, ControlVolumes[K176].Iteration[K30].CH4Conc, OutputUnits) * 100).ToString("0.000000E+00")
                                + "\r\n");
                            CppSQL.WriteFUMEFRONT(TimeAfterEvent + ", " + Airways[K14].Number + ", " + ConvertOutputUnits(ConversionType.Length, ControlVolumes[K176].Iteration[K30].Length, VDSOutputUnits)
                                + ", " + Airways[K14].StartJunction + ", " + ConvertOutputUnits(ConversionType.Temperature, ControlVolumes[K176].Iteration[K30].Temperature, VDSOutputUnits)
                                + ", " + ConvertOutputUnits(ConversionType.Concentration, ControlVolumes[K176].Iteration[K30].FumeConc, VDSOutputUnits) * 100
                                + ", " + ConvertOutputUnits(ConversionType.Concentration, ControlVolumes[K176].Iteration[K30].CH4Conc, VDSOutputUnits) * 100);
                        }
                        else
                        {
                            COutput.OutMsg(RJ(Airways[K14].Number.ToString("0"), 5) + "      "
                                + RJ(ConvertOutputUnits(ConversionType.Length, ControlVolumes[K176].Iteration[K30].Length, OutputUnits).ToString(".00"), 7) + " "
                                + RJ(Airways[K14].StartJunction.ToString("0"), 5) + "                          "
                                + RJ((ConvertOutputUnits(ConversionType.Concentration, ControlVolumes[K176].Iteration[K30].FumeConc, OutputUnits) * 100).ToString(".0000"), 7)
                                + "     "
                                + RJ((ConvertOutputUnits(ConversionType.Concentration, ControlVolumes[K176].Iteration[K30].CH4Conc, OutputUnits) * 100).ToString(".00"), 6)
                                + "\r\n");
                            COutput.OutData(Airways[K14].Number.ToString("0") + ", "
                                + ConvertOutputUnits(ConversionType.Length, ControlVolumes[K176].Iteration[K30].Length, OutputUnits).ToString("0.000000E+00") + ", "
                                + Airways[K14].StartJunction.ToString("0") + ", , "
                                + (ConvertOutputUnits(ConversionType.Concentration, ControlVolumes[K176].Iteration[K30].FumeConc, OutputUnits) * 100).ToString("0.000000E+00")
                                + ", " + (ConvertOutputUnits(ConversionType.Concentration, ControlVolumes[K176].Iteration[K30].CH4Conc, OutputUnits) * 100).ToString("0.000000E+00")
                                + "\r\n");
                            CppSQL.WriteFUMEFRONT(TimeAfterEvent + ", " + Airways[K14].Number + ", " + ConvertOutputUnits(ConversionType.Length, ControlVolumes[K176].Iteration[K30].Length, VDSOutputUnits) + ", " + Airways[K14].StartJunction +
                                ", " + ", " + ConvertOutputUnits(ConversionType.Concentration, ControlVolumes[K176].Iteration[K30].FumeConc, VDSOutputUnits) * 100 + ", " + ConvertOutputUnits(ConversionType.Concentration, ControlVolumes[K176].Iteration[K30].CH4Conc, VDSOutputUnits) * 100);
                        }
                    }
                    if (CppSQL.isOpenDB())
                    {
                        CppSQL.Commit();
                    }

                    // Matches each fire to its airway by Number. Each fire opens and commits its
                    // own transaction.
                    if (NumOfFires > 0)
                    {
                        COutput.OutMsg("\r\n\r\n\r\n                       DATA FOR HEAT SOURCES");
                        COutput.OutMsg("\r\n\r\n AIRWAY   AIRFLOW   TEMPERATURE     FUME          O2 LEFT   HEAT INPUT\r\n\r\n");
                        COutput.OutData("\"DATA FOR HEAT SOURCES\"\r\n" + 
                            "\"AIRWAY\", \"AIRFLOW\", \"TEMPERATURE\", \"FUME\", \"O2 LEFT\", \"HEAT INPUT\"\r\n");
                        for (K12 = 0; K12 < NumOfFires; K12++)
                        {
                            if (CppSQL.isOpenDB())
                            {
                                CppSQL.BeginTransaction();
                            }

                            for (K14 = 0; K14 < NumOfAirways; K14++)
                            {
                                if (Fires[K12].AirwayNo == Airways[K14].Number)
                                {
                                    // These conversions pass no unit argument, so they use the
                                    // conversion's default target, not OutputUnits.
                                    COutput.OutMsg(RJ(Airways[K14].Number.ToString("0"), 5) + "  "
                                        + RJ(ConvertOutputUnits(ConversionType.Airflow, Airways[K14].FlowRate).ToString("0.") + ".", 10) + "    "
                                        + RJ(ConvertOutputUnits(ConversionType.Temperature, Airways[K14].RoadBegTemperature).ToString(".00"), 8) + "    "
                                        + RJ((ConvertOutputUnits(ConversionType.Concentration, Airways[K14].RoadEndContamConc) * 100).ToString(".0000"), 7) + "         "
                                        + RJ(ConvertOutputUnits(ConversionType.Concentration, Fires[K12].O2BehindFire).ToString(".00"), 7) + "   "
                                        + RJ(ConvertOutputUnits(ConversionType.HeatInput, Fires[K12].ReducedHeatInput).ToString(".000E+00"), 10) + "\r\n");
                                    COutput.OutData(Airways[K14].Number.ToString("0") + ", " + ConvertOutputUnits(ConversionType.Airflow, Airways[K14].FlowRate).ToString("0.000000E+00") + ", "
                                        + ConvertOutputUnits(ConversionType.Temperature, Airways[K14].RoadBegTemperature).ToString("0.000000E+00") + ", "
                                        + ConvertOutputUnits(ConversionType.Concentration, Airways[K14].RoadEndContamConc * 100).ToString("0.000000E+00") + ", "
                                        + ConvertOutputUnits(ConversionType.Concentration, Fires[K12].O2BehindFire).ToString("0.000000E+00") + ", "
                                        + ConvertOutputUnits(ConversionType.HeatInput, Fires[K12].ReducedHeatInput).ToString("0.000000E+00") + "\r\n");
                                    CppSQL.WriteHEATSOURCE(TimeAfterEvent + ", " + Airways[K14].Number + ", '" + ActivePhase.ToString() + "', "
                                        + ConvertOutputUnits(ConversionType.Airflow, Airways[K14].FlowRate, VDSOutputUnits) + ", " + ConvertOutputUnits(ConversionType.Temperature, Airways[K14].RoadBegTemperature, VDSOutputUnits)
                                        + ", " + ConvertOutputUnits(ConversionType.Concentration, Airways[K14].RoadEndContamConc * 100, VDSOutputUnits) + ", " + ConvertOutputUnits(ConversionType.Concentration, Fires[K12].O2BehindFire, VDSOutputUnits)
                                        + ", " + ConvertOutputUnits(ConversionType.HeatInput, Fires[K12].ReducedHeatInput, VDSOutputUnits));

                                    // The limit of 3200 is compared against the raw stored
                                    // temperature before any conversion.
                                    if (Airways[K14].RoadBegTemperature > 3200)
                                    {
                                        COutput.OutMsg("\r\n* WARNING *  AIR TEMP. IN BRANCH " + RJ(Airways[K14].Number.ToString("0"), 5) + " IS ABNORMAL UNDER MINING CONDITIONS\r\n"
                                            + " THE POSSIBLE CAUSES ARE:\r\n" + " 1. \"QCENT\" WAS NOT SPECIFIED;\r\n" + " 2. \"QCENT\" DOES NOT MATCH \"HEAT\";\r\n"
                                            + " 3. \"HTPO2\" WAS TOO LARGE.\r\n");
                                    }

                                    // Stops at the first airway with this Number.
                                    break;
                                }
                            }
                            if (CppSQL.isOpenDB())
                            {
                                CppSQL.Commit();
                            }
                        }
                    }

                    if (OutputDetail != 0)
                    {
                        COutput.OutMsg("\r\n\r\n\r\n                   PARAMETERS OF AIR IN JUNCTIONS\r\n\r\n" + 
                            " JUNCTION   TEMP.  FUMES     METHANE    JUNCTION TEMP.     FUMES   METHANE\r\n\r\n");
                        COutput.OutData("\"PARAMETERS OF AIR IN JUNCTIONS\"\r\n" + 
                            "\"JUNCTION\", \"TEMP.\", \"FUMES\", \"METHANE\"\r\n");
                        K4018 = false;
                        // The steady-state case writes junction rows to the database first, then
                        // prints two junctions per line. Odd indices end the line. K4018 is true
                        // when a line was left half-filled, so a final newline is added below.
                        if (TransientState == (int)MFireTransientState.None)
                        {
                            if (CppSQL.isOpenDB())
                            {
                                CppSQL.BeginTransaction();
                            }

                            for (K10 = 0; K10 < NumOfJunctions; K10++)
                            {
                                CppSQL.WriteToAIRINJUNCTIONS(TimeAfterEvent + "," + Junctions[K10].Number + ", " + ConvertOutputUnits(ConversionType.Temperature, Junctions[K10].Temperature, VDSOutputUnits) + ","
                                    + ConvertOutputUnits(ConversionType.Concentration, Junctions[K10].ContamConcentration, VDSOutputUnits) * 100 + ", " + ConvertOutputUnits(ConversionType.Concentration, Junctions[K10].CH4Concentration, VDSOutputUnits) * 100);
                            }

                            if (CppSQL.isOpenDB())
                            {
                                CppSQL.Commit();
                            }
                            for (K10 = 0; K10 < NumOfJunctions; K10++)
                            {
                                if (K10 % 2 != 0)
                                {
                                    COutput.OutMsg(RJ(Junctions[K10].Number.ToString("0"), 8)
                                        + RJ(ConvertOutputUnits(ConversionType.Temperature, Junctions[K10].Temperature).ToString(".00"), 9) + "    "
                                        + RJ((ConvertOutputUnits(ConversionType.Concentration, Junctions[K10].ContamConcentration) * 100).ToString(".0000"), 8)
                                        + RJ((ConvertOutputUnits(ConversionType.Concentration, Junctions[K10].CH4Concentration) * 100).ToString(".00"), 8));
                                    COutput.OutMsg("\r\n");
                                    K4018 = false;
                                }
                                else
                                {
                                    COutput.OutMsg(RJ(Junctions[K10].Number.ToString("0"), 6)
                                        + RJ(ConvertOutputUnits(ConversionType.Temperature, Junctions[K10].Temperature).ToString(".00"), 8) + "     "
                                        + RJ((ConvertOutputUnits(ConversionType.Concentration, Junctions[K10].ContamConcentration) * 100).ToString(".0000"), 8) + "  "
                                        + RJ((ConvertOutputUnits(ConversionType.Concentration, Junctions[K10].CH4Concentration) * 100).ToString(".00"), 8));
                                    K4018 = true;
                                }
                            }
                        }
                        else
                        {
                            // These database writes come before BeginTransaction, so they run
                            // outside the transaction opened below.
                            for (K12 = 0; K12 < NumOfJunctions; K12++)
                            {
                                K3304 = ", ";
                                CppSQL.WriteToAIRINJUNCTIONS(TimeAfterEvent + "," + Junctions[K12].Number + K3304 + K3304 + ConvertOutputUnits(ConversionType.Concentration, 
                                    Junctions[K12].ContamConcentration, VDSOutputUnits) * 100 + ", " + ConvertOutputUnits(ConversionType.Concentration, 
                                    Junctions[K12].CH4Concentration, VDSOutputUnits) * 100);
                            }
                            if (CppSQL.isOpenDB())
                            {
                                CppSQL.BeginTransaction();
                            }

                            for (K8 = 0; K8 < NumOfJunctions; K8++)
                            {
                                COutput.OutMsg(RJ(Junctions[K8].Number.ToString("0"), 6) + "              "
                                    + RJ((ConvertOutputUnits(ConversionType.Concentration, Junctions[K8].ContamConcentration) * 100).ToString(".0000"), 8) + "  "
                                    + RJ((ConvertOutputUnits(ConversionType.Concentration, Junctions[K8].CH4Concentration) * 100).ToString(".00"), 8) + "  ");

                                COutput.OutData(Junctions[K8].Number.ToString("0") + ", , "
                                    + (ConvertOutputUnits(ConversionType.Concentration, Junctions[K8].ContamConcentration) * 100).ToString("0.000000E+00") + ", "
                                    + (ConvertOutputUnits(ConversionType.Concentration, Junctions[K8].CH4Concentration) * 100).ToString("0.000000E+00") + "\r\n");

                                // Odd indices end the line, as in the steady branch.
                                if (K8 % 2 != 0)
                                {
                                    COutput.OutMsg("\r\n");
                                    K4018 = false;                                
                                }
                                else
                                {
                                    K4018 = true;
                                }
                            }
                            if (CppSQL.isOpenDB())
                            {
                                CppSQL.Commit();
                            }
                        }
                        if (K4018)
                        {
                            COutput.OutMsg("\r\n");
                        }
                    }
                    // Lists airways whose reversal count is odd, meaning their direction is now
                    // opposite to the start. Only airways with positive flow are printed, so
                    // odd-count airways with zero or negative flow are skipped. If none are
                    // printed, the closing message says no reversal was detected.
                    if (OutputDetail < 0 || reversalReport == 5)
                    {
                        K2102 = false;
                        if (CppSQL.isOpenDB())
                        {
                            CppSQL.BeginTransaction();
                        }

                        for (K8 = 0; K8 < NumOfAirways; K8++)
                        {
                            K2036 = Airways[K8].SimulationReversals;
                            if ((K2036 / 2) * 2 != K2036)
                            {
                                if (!K2102)
                                {
                                    COutput.OutMsg("\r\n\r\n\r\n REVERSAL OF AIRFLOW HAS OCCURRED IN THE FOLLOWING PLACES\r\n");
                                    COutput.OutData("\"REVERSAL OF AIRFLOW HAS OCCURRED IN THE FOLLOWING PLACES\"\r\n");
                                    K2102 = true;
                                }

                                if (Airways[K8].FlowRate > 0)
                                {
                                    COutput.OutMsg("\r\n AIRWAY" + RJ(Airways[K8].Number.ToString("0"), 6) + " IS NOW CARRYING AIR FROM"
                                        + RJ(Math.Abs(Airways[K8].StartJunction).ToString("0"), 6) + " TO" + RJ(Math.Abs(Airways[K8].EndJunction).ToString("0"), 6));
                                    COutput.OutData("\"AIRWAY" + RJ(Airways[K8].Number.ToString("0"), 6) + " IS NOW CARRYING AIR FROM "
                                        + RJ(Math.Abs(Airways[K8].StartJunction).ToString("0"), 6) + " TO " + RJ(Math.Abs(Airways[K8].EndJunction).ToString("0"), 6) + "\"\r\n");

                                    CppSQL.WriteAIRREVERSALS(TimeAfterEvent, Airways[K8].Number, Math.Abs(Airways[K8].StartJunction), Math.Abs(Airways[K8].EndJunction));
                                }
                            }
                        }
                        if (CppSQL.isOpenDB())
                        {
                            CppSQL.Commit();
                        }
                        if (!K2102)
                        {
                            COutput.OutMsg("\r\n\r\n NO AIRFLOW REVERSAL WAS DETECTED IN THE SYSTEM.\r\n");
                            COutput.OutData("\"NO AIRFLOW REVERSAL WAS DETECTED IN THE SYSTEM.\"\r\n");
                        }
                        else
                        {
                            COutput.OutMsg("\r\n");
                        }
                    }
                }
                else if (section == 5)
                {
                    K2318 = PressureDropWarningLimit;
                    // The four limits are summed only to test whether any were set. If their sum
                    // is at most zero, nothing is checked.
                    if (CH4WarningLimit + K2318 + FumeWarningLimit + TemperatureLimit <= 0)
                    {
                        COutput.OutMsg("\r\n\r\n\r\n NO THRESHOLD FOR CRITICAL STATES WERE SPECIFIED.\r\n");
                        COutput.OutData("\"NO THRESHOLD FOR CRITICAL STATES WERE SPECIFIED.\"\r\n");
                    }
                    else
                    {
                        headerWritten = false;
                        // The headloss limit is normally the user value. It is replaced by 5% of
                        // the mean airway loss when that is at most half the user value. Example:
                        // a mean of 0.2 gives 0.01. With a limit of 0.05 the half is 0.025, so
                        // 0.01 is used.
                        K904 = K2318;
                        K900 = MCC600 * 0.05;
                        if (K900 <= K2318 * 0.5)
                        {
                            K904 = K900;
                        }
                        if (CppSQL.isOpenDB())
                        {
                            CppSQL.BeginTransaction();
                        }
                        // K0 is reused here as the airway loop index.
                        for (K0 = 0; K0 < NumOfAirways; K0++)
                        {
                            K10 = 0;
                            K12 = 0;
                            K14 = 0;
                            K16 = 0;

                            // CH4, fume and temperature are critical at or above their limits.
                            // Headloss is critical below its limit, which flags airways with
                            // little flow.
                            if (Airways[K0].RoadEndCH4Conc * 100 >= CH4WarningLimit)
                                K10 = 1;

                            if (Airways[K0].RoadEndContamConc * 100 >= FumeWarningLimit)
                                K12 = 1;

                            if (Airways[K0].RoadEndTemperature >= TemperatureLimit)
                                K14 = 1;

                            if (Airways[K0].PressureLoss < K904)
                                K16 = 1;

                            if (K16 + K14 + K12 + K10 > 0)
                            {
                                if (!headerWritten)
                                {
                                    // The printed header always shows "F" and "IN.WG." whatever
                                    // OutputUnits is.
                                    COutput.OutMsg("\r\n\r\n\r\n         IN THE FOLLOWING AIRWAYS EXIST CRITICAL CONDITIONS\r\n\r\n"
                                        + " AIRWAY  FROM  TO    CH4 %      FUMES %     TEMPERATURE     HEADLOSS\r\n" + "                     >"
                                        + RJ(ConvertOutputUnits(ConversionType.Concentration, CH4WarningLimit).ToString(".000"), 5) + "     >"
                                        + RJ(ConvertOutputUnits(ConversionType.Concentration, FumeWarningLimit).ToString(".0000"), 7) + "     >"
                                        + RJ(ConvertOutputUnits(ConversionType.Temperature, TemperatureLimit).ToString("0."), 4) + ". F     <"
                                        + RJ(ConvertOutputUnits(ConversionType.Pressure, K904).ToString(".000"), 6) + " IN.WG.\r\n\r\n");
                                    COutput.OutData("\"IN THE FOLLOWING AIRWAYS EXIST CRITICAL CONDITIONS\"\r\n"
                                        + "\"AIRWAY\", \"FROM\" , \"TO\", \"CH4 %\", \"FUMES %\", \"TEMPERATURE\", \"HEADLOSS\"\r\n" + 
                                        ", , , \">" + ConvertOutputUnits(ConversionType.Concentration, CH4WarningLimit).ToString("0.000000E+00") + "\", \">" + ConvertOutputUnits(ConversionType.Concentration, FumeWarningLimit).ToString("0.000000E+00")
                                        + "\", \">" + ConvertOutputUnits(ConversionType.Temperature, TemperatureLimit).ToString("0.000000E+00") + "\", \"<" + ConvertOutputUnits(ConversionType.Pressure, K904).ToString("0.000000E+00") + "\"\r\n");
                                    headerWritten = true;
                                }
                                // The printed percentages are not converted, while the CSV row
                                // below converts them.
                                COutput.OutMsg(RJ(Airways[K0].Number.ToString("0"), 5) + RJ(Math.Abs(Airways[K0].StartJunction).ToString("0"), 7)
                                    + RJ(Math.Abs(Airways[K0].EndJunction).ToString("0"), 5) + "   " + RJ((Airways[K0].RoadEndCH4Conc * 100).ToString(".00"), 6) + "     "
                                    + RJ((Airways[K0].RoadEndContamConc * 100).ToString(".0000"), 8) + "     "
                                    + RJ(ConvertOutputUnits(ConversionType.Temperature, Airways[K0].RoadEndTemperature).ToString(".0"), 8) + "         "
                                    + RJ(ConvertOutputUnits(ConversionType.Pressure, Airways[K0].PressureLoss).ToString(".000"), 6) + "\r\n");
                                COutput.OutData(Airways[K0].Number.ToString("0") + ", " + Math.Abs(Airways[K0].StartJunction).ToString("0") + ", "
                                    + Math.Abs(Airways[K0].EndJunction).ToString("0") + ", "
                                    + (ConvertOutputUnits(ConversionType.Concentration, Airways[K0].RoadEndCH4Conc) * 100).ToString("0.000000E+00") + ", "
                                    + (ConvertOutputUnits(ConversionType.Concentration, Airways[K0].RoadEndContamConc) * 100).ToString("0.000000E+00") + ", "
                                    + ConvertOutputUnits(ConversionType.Temperature, Airways[K0].RoadEndTemperature).ToString("0.000000E+00") + ", "
                                    + ConvertOutputUnits(ConversionType.Pressure, Airways[K0].PressureLoss).ToString("0.000000E+00") + "\r\n");
                                CppSQL.WriteCRITICALAIRWAYS(TimeAfterEvent + ", " + Airways[K0].Number + ", '" + ActivePhase.ToString() + "', " + Math.Abs(Airways[K0].StartJunction) + ", " + Math.Abs(Airways[K0].EndJunction) +
                                    ", " + ConvertOutputUnits(ConversionType.Concentration, Airways[K0].RoadEndCH4Conc, VDSOutputUnits) * 100 + ", " + ConvertOutputUnits(ConversionType.Concentration, Airways[K0].RoadEndContamConc, VDSOutputUnits) * 100 +
                                    ", " + ConvertOutputUnits(ConversionType.Temperature, Airways[K0].RoadEndTemperature, VDSOutputUnits) + ", " + ConvertOutputUnits(ConversionType.Pressure, Airways[K0].PressureLoss, VDSOutputUnits));
                            }
                        }
                        if (CppSQL.isOpenDB())
                        {
                            CppSQL.Commit();
                        }

                        if (!headerWritten)
                        {
                            COutput.OutMsg("\r\n\r\n\r\n NO CRITICAL CONDITIONS AT AIRWAY ENDS WERE DETECTED\r\n");
                            COutput.OutData("\"NO CRITICAL CONDITIONS AT AIRWAY ENDS WERE DETECTED\"\r\n");
                        }

                        headerWritten = false;
                        // Critical junctions are printed two per line. K10 holds the index of a
                        // pending first junction (-1 when none). A pair is written when the second
                        // one arrives.
                        K10 = -1;

                        for (K12 = 0; K12 < NumOfJunctions; K12++)
                        {
                            K14 = 0;
                            K16 = 0;
                            K18 = 0;
                            if (Junctions[K12].CH4Concentration * 100 >= CH4WarningLimit)
                            {
                                K14 = 1;
                            }

                            if (Junctions[K12].ContamConcentration * 100 >= FumeWarningLimit)
                            {
                                K16 = 1;
                            }

                            if (Junctions[K12].Temperature >= TemperatureLimit)
                            {
                                K18 = 1;
                            }

                            if (K18 + K16 + K14 > 0)
                            {
                                if (!headerWritten)
                                {
                                    COutput.OutMsg("\r\n\r\n\r\n          IN THE FOLLOWING JUNCTIONS EXIST CRITICAL CONDITIONS\r\n\r\n"
                                        + " JUNCTION CH4  %  FUMES %  TEMP. F     JUNCTION CH4  %  FUMES %  TEMP. F");
                                    // Only the temperature limit is converted. The other limits
                                    // are printed as stored.
                                    COutput.OutMsg("\r\n          >" + RJ(CH4WarningLimit.ToString(".00"), 5) + "  >" + RJ(FumeWarningLimit.ToString(".000"), 6) + "   >"
                                        + RJ(ConvertOutputUnits(ConversionType.Temperature, TemperatureLimit).ToString("0."), 4) + ".              >"
                                        + RJ(CH4WarningLimit.ToString(".00"), 5) + "  >" + RJ(FumeWarningLimit.ToString(".000"), 6) + "   >"
                                        + RJ(ConvertOutputUnits(ConversionType.Temperature, TemperatureLimit).ToString("0.") + ".", 5) + "\r\n\r\n");
                                    COutput.OutData("\"IN THE FOLLOWING JUNCTIONS EXIST CRITICAL CONDITIONS\"\r\n" + "\"JUNCTION\", \"CH4 %\", \"FUMES %\", \"TEMP. F\"\r\n"
                                        + ", \">" + ConvertOutputUnits(ConversionType.Concentration, CH4WarningLimit).ToString("0.000000E+00") + "\", \">"
                                        + ConvertOutputUnits(ConversionType.Concentration, FumeWarningLimit).ToString("0.000000E+00") + "\", \">"
                                        + ConvertOutputUnits(ConversionType.Temperature, TemperatureLimit).ToString("0.000000E+00") + "\"\r\n");
                                    
                                }
                                headerWritten = true;
                                if (K10 == -1)
                                {
                                    K10 = K12;
                                }
                                else
                                {
                                    COutput.OutMsg(RJ(Junctions[K10].Number.ToString("0"), 6) + "    " + RJ((Junctions[K10].CH4Concentration * 100).ToString(".00"), 5) + " "
                                        + RJ((Junctions[K10].ContamConcentration * 100).ToString(".0000"), 8) + "  "
                                        + RJ(ConvertOutputUnits(ConversionType.Temperature, Junctions[K10].Temperature).ToString(".0"), 7) + "     "
                                        + RJ(Junctions[K12].Number.ToString("0"), 6) + "    " + RJ((Junctions[K12].CH4Concentration * 100).ToString(".00"), 5) + " "
                                        + RJ((Junctions[K12].ContamConcentration * 100).ToString(".0000"), 8) + "  "
                                        + RJ(ConvertOutputUnits(ConversionType.Temperature, Junctions[K12].Temperature).ToString(".0"), 7) + "\r\n");
                                    COutput.OutData(Junctions[K10].Number.ToString("0") + ", "
                                        + (ConvertOutputUnits(ConversionType.Concentration, Junctions[K10].CH4Concentration) * 100).ToString("0.000000E+00") + ", "
                                        + (ConvertOutputUnits(ConversionType.Concentration, Junctions[K10].ContamConcentration) * 100).ToString("0.000000E+00") + ", "
                                        + ConvertOutputUnits(ConversionType.Temperature, Junctions[K10].Temperature).ToString("0.000000E+00") + ", "
                                        + Junctions[K12].Number.ToString("0") + ", "
                                        + (ConvertOutputUnits(ConversionType.Concentration, Junctions[K12].CH4Concentration) * 100).ToString("0.000000E+00") + ", "
                                        + (ConvertOutputUnits(ConversionType.Concentration, Junctions[K12].ContamConcentration) * 100).ToString("0.000000E+00") + ", "
                                        + ConvertOutputUnits(ConversionType.Temperature, Junctions[K12].Temperature).ToString("0.000000E+00") + "\r\n");
                                    // Database rows for a pair; a final unpaired junction is
                                    // stored below.
                                    CppSQL.WriteCRITICALJUNCTIONS(TimeAfterEvent + ", " + Junctions[K10].Number + ", '" + ActivePhase.ToString() + "', " + ConvertOutputUnits(ConversionType.Concentration, Junctions[K10].CH4Concentration, VDSOutputUnits) * 100 + ", "
                                        + ConvertOutputUnits(ConversionType.Concentration, Junctions[K10].ContamConcentration, VDSOutputUnits) * 100 + ", " + ConvertOutputUnits(ConversionType.Temperature, Junctions[K10].Temperature, VDSOutputUnits));

                                    CppSQL.WriteCRITICALJUNCTIONS(TimeAfterEvent + ", " +
                                        Junctions[K12].Number + ", '" + ActivePhase.ToString() + "', " + ConvertOutputUnits(ConversionType.Concentration, Junctions[K12].CH4Concentration, VDSOutputUnits) * 100 + ", " + ConvertOutputUnits(ConversionType.Concentration, Junctions[K12].ContamConcentration, VDSOutputUnits) * 100 + ", " + ConvertOutputUnits(ConversionType.Temperature, Junctions[K12].Temperature, VDSOutputUnits));
                                    K10 = -1;
                                }
                            }
                        }
                        // Writes the leftover unpaired junction. Its CSV row uses fixed decimals
                        // rather than the exponent format.
                        if (K10 >= 0)
                        {
                            COutput.OutMsg(RJ(Junctions[K10].Number.ToString("0"), 6) + "    " + RJ((Junctions[K10].CH4Concentration * 100).ToString(".00"), 5) + " "
                                + RJ((Junctions[K10].ContamConcentration * 100).ToString(".0000"), 8) + "  "
                                + RJ(ConvertOutputUnits(ConversionType.Temperature, Junctions[K10].Temperature).ToString(".0"), 7) + "\r\n");

                            COutput.OutData(Junctions[K10].Number.ToString("0") + ", "
                                + (ConvertOutputUnits(ConversionType.Concentration, Junctions[K10].CH4Concentration) * 100).ToString("0.00") + ", "
                                + (ConvertOutputUnits(ConversionType.Concentration, Junctions[K10].ContamConcentration) * 100).ToString("0.0000") + ", "
                                + ConvertOutputUnits(ConversionType.Temperature, Junctions[K10].Temperature).ToString("0.0") + "\t\r\n");
                            CppSQL.WriteCRITICALJUNCTIONS(TimeAfterEvent + ", " + Junctions[K10].Number + ", '" + ActivePhase.ToString() + "', " + ConvertOutputUnits(ConversionType.Concentration, Junctions[K10].CH4Concentration, VDSOutputUnits) * 100 + ", "
                                + ConvertOutputUnits(ConversionType.Concentration, Junctions[K10].ContamConcentration, VDSOutputUnits) * 100 + ", " + ConvertOutputUnits(ConversionType.Temperature, Junctions[K10].Temperature, VDSOutputUnits));
                        }
                        if (!headerWritten)
                        {
                            COutput.OutMsg("\r\n\r\n\r\n NO CRITICAL CONDITIONS IN JUNCTIONS WERE DETECTED.\r\n");
                        }
                    }
                }
                else if (section == 6)
                {
                    // Control-volume records are listed for every state except Transient.
                    if (TransientState != (int)MFireTransientState.Transient)
                    {
                        headerWritten = false;
                        K16 = 0;

                        for (K16 = 0; K16 < NumOfAirways; K16++)
                        {
                            K10 = Airways[K16].ControlVolumeDataIndex;
                            // A negative index means the airway has no control volumes.
                            if (K10 < 0)
                            {
                                continue;
                            }

                            if (!headerWritten)
                            {
                                COutput.OutMsg("\r\n\r\n\r\n                       DATA RECORD IN AIRWAYS\r\n\r\n" +
                                    " AIRWAY    DIST.  FROM   FRONT T    REAR T    FUME      CH4   AIR M (LB)\r\n\r\n");
                                headerWritten = true;
                            }
                            K12 = Airways[K16].ControlVolumeDataCount;

                            if (K12 > 0)
                            {
                                COutput.OutMsg(RJ(Airways[K16].Number.ToString("0"), 6));
                                K14 = K12 - 1;
                                // Control volumes are printed from the last to the first. The
                                // airway number appears only on the first line, and the following
                                // lines are indented.
                                for (K8 = K14; K8 >= 0; K8 -= 1)
                                {
                                    if (K8 < K14)
                                    {
                                        COutput.OutMsg("      ");
                                    }
                                    COutput.OutMsg(RJ(ControlVolumes[K10].Iteration[K8].Length.ToString(".00"), 10) + RJ(Airways[K16].StartJunction.ToString("0"), 5) + "    "
                                        + RJ(ConvertOutputUnits(ConversionType.Temperature, ControlVolumes[K10].Iteration[K8].Temperature).ToString(".00"), 7) + "  "
                                        + RJ(ConvertOutputUnits(ConversionType.Temperature, ControlVolumes[K10].AirTempRearSegment[K8]).ToString(".00"), 8)
                                        + RJ((ControlVolumes[K10].Iteration[K8].FumeConc * 100).ToString(".00"), 8) + "  "
                                        + RJ((ControlVolumes[K10].Iteration[K8].CH4Conc * 100).ToString(".00"), 7)
                                        + RJ(ConvertOutputUnits(ConversionType.Mass, ControlVolumes[K10].Iteration[K8].AirMass).ToString(".00"), 10) + "\r\n");
                                }
                                COutput.OutMsg("\r\n");
                                continue;
                            }

                            // Airways that have an index but a count of 0 show only their end
                            // temperatures and fume level.
                            COutput.OutMsg(RJ(Airways[K16].Number.ToString("0"), 6) + "  " + "NO C.V. T(BGG)="
                                + RJ(ConvertOutputUnits(ConversionType.Temperature, Airways[K16].RoadBegTemperature).ToString(".0"), 7) + ", T(END)="
                                + RJ(ConvertOutputUnits(ConversionType.Temperature, Airways[K16].RoadEndTemperature).ToString(".0"), 7) + ",          FUME="
                                + RJ((ConvertOutputUnits(ConversionType.Concentration, Airways[K16].RoadEndContamConc) * 100).ToString(".0000"), 8) + "%.\r\n\r\n");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Logs the failure and then rethrows. "throw e" resets the stack trace to this
                // line.
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "\r\n CRITICAL PROBLEM IN MF2_OUTPUT. \r\n", true);
                throw e;
            }
        }
    }
}
