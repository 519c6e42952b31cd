/*
 * Writes one section of a network simulation report per call to three outputs: fixed-width text
 * through COutput.OutMsg, comma-separated rows through COutput.OutData, and database rows through
 * the CppSQL Write methods. Database writes are grouped between BeginTransaction and Commit when
 * CppSQL reports an open database. Every call except section 1 first recomputes each airway's
 * PressureLoss and their mean, which the airway-ends table and the section 5 thresholds then read.
 * When section 4 is requested at the iteration limit, a search over the last ten stored
 * temperatures collects oscillating airways and estimates a cycle length. During that search
 * Airways[].Number is negated to mark airways, and the sign is restored before anything is
 * printed. Any exception is logged and rethrown.
 */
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
            // Most of these locals are reused for unrelated purposes in different sections. entry,
            // counter, index and position serve as flags, loop indices and pending-pair markers,
            // and figure is both a divisor and a comparison temporary. Check every use in the
            // current section before giving one a new role.
            int airway, item, entry, counter, index, position, current, pick, left, right, slot, sample, haltIndex;
            double lag2Spread, sum, spread, candidateSpread, extreme;
            int volumeIndex, beaten, reversals, omittedAirway, seedPasses, haltCount;
            double smallestSpread, largestSpread, figure, lag3Spread, pressureLoss, meanPressureLoss;
            double meanThreshold, headlossThreshold, headlossLimit;
            bool chainExtended, frontHeaderWritten, listHeaderWritten, lineOpen;
            string separator;

            // headerWritten is true when a section header has already been written. The critical and
            // record sections reset it to false before their loops so the header is written once.
            bool headerWritten = true;

            // airway holds the airway count only to size the two work arrays. Section 5 later
            // reuses it as its loop index, so the count is not available after that point.
            airway = NumOfAirways;

            // halt lists indices of airways collected by the oscillation search, in the order
            // found. Collecting an airway negates its Number, and only airways with Number > 0 are
            // eligible. Each airway can therefore be collected at most once, so entry never
            // exceeds the array length.
            int[] halt = new int[airway];
            // C[i] ends up as the sum of squared deviations of airway i's ten stored IterAvgTemp
            // values from their mean, not divided by the count. Example: five values of 10 and
            // five of 20 give mean 15 and C = 10 × 25 = 250.
            double[] C = new double[airway];

            // counter is the detected cycle length (0 when none). haltCount is how many entries of halt
            // are valid. Both must start at zero because the convergence report reads them even
            // when the analysis below is skipped.
            counter = 0;
            haltCount = 0;
            // meanPressureLoss is the mean airway pressure loss. Section 5 uses it to set the headloss
            // threshold. It is only computed when section != 1.
            meanPressureLoss = 0;

            // Any exception raised while formatting or writing reaches the catch block at the end,
            // which logs it and rethrows it to the caller.
            try
            {
                // Pressure losses are refreshed on every call except section == 1, so later sections
                // print the current values.
                if (section != 1)
                {
                    // Every airway's PressureLoss is overwritten here, not only the airways that
                    // get printed. The section 4 and section 5 tables below print these stored
                    // values.
                    current = 0;
                    pressureLoss = 0;
                    while (current < NumOfAirways)
                    {
                        // Airways whose Type is positive and not 10 take Resistance itself as
                        // their loss. All other airways get the quadratic form below.
                        if (Airways[current].Type > 0 && Airways[current].Type != 10)
                        {
                            Airways[current].PressureLoss = Airways[current].Resistance;
                        }
                        else
                        {
                            // The loss is |Q| × R × Q scaled by the fixed factor, so it carries
                            // the sign of the flow. Example: Resistance 2 and FlowRate -1000 give
                            // 1000 × (2 × -1000) × 1e-10 = -0.0002.
                            Airways[current].PressureLoss = Math.Abs(Airways[current].FlowRate) * (Airways[current].Resistance * Airways[current].FlowRate) * 0.0000000001;
                        }
                        // The total keeps the signs, so airways with reversed flow lower the mean
                        // instead of adding to it.
                        pressureLoss = Airways[current].PressureLoss + pressureLoss;

                        ++current;
                    }

                    // With NumOfAirways equal to 0 this is 0.0 / 0 and yields NaN. The section 5
                    // comparison against it is then false, which leaves the headloss threshold at
                    // PressureDropWarningLimit.
                    meanPressureLoss = pressureLoss / NumOfAirways;

                    // The oscillation search runs only for the interval report when the iteration
                    // limit has been reached. Its results are halt, haltCount and counter, and
                    // only the non-convergence part of section 4 further down reads them.
                    if (iteration >= MaxDynamicIterations && section == 4)
                    {
                        for (current = 0; current < NumOfAirways; current++)
                        {
                            sum = 0;
                            // Each airway's IterAvgTemp must hold at least ten entries. Indices 0
                            // to 9 are read here and in the lag sums below.
                            for (pick = 0; pick < 10; pick++)
                            {
                                sum += Airways[current].IterAvgTemp[pick];
                            }

                            // sum now holds the mean of the ten values, which serves as the centre
                            // for the squared deviations.
                            sum /= 10;

                            C[current] = 0;
                            for (left = 0; left < 10; left++)
                            {
                                C[current] += Math.Pow(Airways[current].IterAvgTemp[left] - sum, 2);
                            }
                        }

                        // seedPasses counts passes of the seed search. The loop stops once seedPasses
                        // exceeds 3, which allows at most five seeds.
                        seedPasses = -1;
                        // entry counts the airways collected into halt across all seed passes,
                        // seeds and chain members alike. halt[0] through halt[entry - 1] are the
                        // valid slots.
                        entry = 0;
                        while (true)
                        {
                            // Each pass picks the unmarked airway with the largest C as the next
                            // seed. pick stays -1 when no airway has a positive Number.
                            pick = -1;
                            spread = 0;

                            current = 0;
                            while (current < NumOfAirways)
                            {
                                // Airways already collected have negative Numbers and are skipped
                                // here. So are airways whose Number is zero or negative to begin
                                // with.
                                if (Airways[current].Number > 0)
                                {
                                    candidateSpread = C[current];
                                    // The pick < 0 test makes the first positive-numbered airway
                                    // win even when its C is 0, so a candidate is found whenever
                                    // any airway is still unmarked.
                                    if (candidateSpread > spread || pick < 0)
                                    {
                                        spread = candidateSpread;
                                        pick = current;
                                    }
                                }
                                ++current;
                            }

                            // Ends the search once every eligible airway has been collected.
                            if (pick < 0) break;

                            // Later seeds must stand out. The break happens when C[pick] beats
                            // fewer than entry - 1 of the already collected airways, or when C[pick]
                            // is below 20. beaten starts at -1, so it ends up one less than the
                            // number of airways beaten.
                            if (entry > 0)
                            {
                                // With one collected airway, entry - 2 is -1 and beaten can never
                                // be below it. In that case only the C < 20 test can end the
                                // search.
                                beaten = -1;
                                right = 0;
                                while (right < entry)
                                {
                                    // The candidate is compared with every collected airway, chain
                                    // members included, not just earlier seeds.
                                    if (C[pick] > C[halt[right]])
                                    {
                                        ++beaten;
                                    }

                                    ++right;
                                }

                                // Example: three collected airways have C values of 30, 40 and 50.
                                // A candidate with C 45 beats two of them, so beaten = 1, which is
                                // not below entry - 2 = 1, and it becomes a seed. A candidate with
                                // C 35 beats one, so beaten = 0 < 1 and the search stops.
                                if (beaten < entry - 2 || C[pick] < 20)
                                    break;
                            }

                            // entry is incremented before the store, so halt[entry - 1] is the new
                            // last slot. Negating Number marks the seed; the averaging loop below
                            // undoes this with Math.Abs.
                            ++entry;
                            halt[entry - 1] = pick;
                            Airways[pick].Number = Airways[pick].Number * -1;

                            // Both ends of the seed start as frontier junctions, so the chain can
                            // grow in either direction.
                            left = Airways[pick].StartJunction;
                            right = Airways[pick].EndJunction;
                            // Walks outward from both ends of the seed. left and right are the
                            // current frontier junctions. Each accepted airway moves the frontier
                            // to its far end, and the scan restarts from airway 0 until no
                            // unmarked neighbour with C > 20 is left.
                            do
                            {
                                // chainExtended is cleared at the start of each scan, so a scan
                                // that accepts nothing ends the walk.
                                chainExtended = false;
                                index = 0;
                                while (index < NumOfAirways)
                                {
                                    if (Airways[index].Number > 0)
                                    {
                                        // A candidate qualifies when either of its ends touches
                                        // either frontier junction. The airway's own orientation
                                        // does not matter.
                                        if (Airways[index].StartJunction == left || Airways[index].EndJunction == left ||
                                            Airways[index].StartJunction == right || Airways[index].EndJunction == right)
                                        {

                                            // Chain members need C strictly above 20, while a seed
                                            // is rejected only below 20. An airway with C exactly
                                            // 20 can therefore start a chain but cannot join one.
                                            if (C[index] > 20)
                                            {
                                                ++entry;
                                                halt[entry - 1] = index;
                                                Airways[index].Number = Airways[index].Number * -1;
                                                // The frontier that matched moves to the airway's
                                                // other end. If the airway touches both frontiers,
                                                // the left tests run first and only left moves.
                                                if (Airways[index].StartJunction == left)
                                                {
                                                    left = Airways[index].EndJunction;
                                                }
                                                else if (Airways[index].EndJunction == left)
                                                {
                                                    left = Airways[index].StartJunction;
                                                }
                                                else if (Airways[index].StartJunction == right)
                                                {
                                                    right = Airways[index].EndJunction;
                                                }
                                                else
                                                {
                                                    right = Airways[index].StartJunction;
                                                }
                                                chainExtended = true;
                                                // Breaking restarts the scan from airway 0 with the
                                                // new frontier, so each scan accepts at most one
                                                // airway. The do-while ends after a scan that
                                                // accepts none.
                                                break;
                                            }
                                        }
                                    }
                                    ++index;
                                }
                            } while (chainExtended);

                            // A pass counts once however many airways its chain added. The number
                            // of collected airways can therefore be well above the number of
                            // seeds.
                            ++seedPasses;
                            if (seedPasses > 3)
                                break;
                        }

                        // The three totals accumulate over all collected airways. spread is reused
                        // here as the lag-4 total, so its value from the seed search is discarded.
                        lag2Spread = 0;
                        lag3Spread = 0;
                        spread = 0;
                        haltIndex = 0;
                        // For each collected airway, squared differences between temperatures
                        // stored two, three and four positions apart are averaged. The averages
                        // are added to the three running totals. A small total at some lag means
                        // the temperatures repeat with that period.
                        while (haltIndex < entry)
                        {
                            current = halt[haltIndex];
                            // Every marked airway is in halt, so this loop undoes all the Number
                            // negations made by the search before any output is written.
                            Airways[current].Number = Math.Abs(Airways[current].Number);

                            sum = 0;
                            sample = 9;

                            while (sample >= 2)
                            {
                                // Lag 2 uses samples 9 down to 2, which is eight differences,
                                // hence the factor 0.125. Lag 3 uses seven differences and lag 4
                                // uses six, matching the divisors below.
                                sum = Math.Pow(Airways[current].IterAvgTemp[sample] - Airways[current].IterAvgTemp[sample - 2], 2) + sum;
                                --sample;
                            }

                            lag2Spread = sum * 0.125 + lag2Spread;
                            sum = 0;
                            sample = 9;
                            while (sample >= 3)
                            {
                                sum = Math.Pow(Airways[current].IterAvgTemp[sample] - Airways[current].IterAvgTemp[sample - 3], 2) + sum;
                                --sample;
                            }

                            lag3Spread = sum / 7 + lag3Spread;
                            sum = 0;
                            slot = 9;
                            while (slot >= 4)
                            {
                                sum = Math.Pow(Airways[current].IterAvgTemp[slot] - Airways[current].IterAvgTemp[slot - 4], 2) + sum;
                                --slot;
                            }

                            // Example: temperatures alternating 10, 20, 10, 20 give zero for every
                            // lag-2 and lag-4 difference and 100 for every lag-3 difference. Such
                            // an airway adds 0, 100 and 0 to lag2Spread, lag3Spread and spread.
                            spread = sum / 6 + spread;
                            ++haltIndex;
                        }

                        // Averages over the collected airways, entry of them. If entry were 0 the divisions
                        // would give NaN. In practice entry is at least 1 whenever an unmarked
                        // airway existed.
                        figure = entry;
                        // figure first holds the airway count as the divisor. Below, it serves as
                        // a temporary for the maximum and minimum comparisons.
                        lag2Spread = lag2Spread / figure;
                        lag3Spread = lag3Spread / figure;
                        spread = spread / figure;
                        // largestSpread becomes the largest of the three lag averages and smallestSpread the
                        // smallest.
                        if (lag2Spread > lag3Spread)
                        {
                            figure = lag2Spread;
                        }
                        else
                        {
                            figure = lag3Spread;
                        }
                        if (figure > spread)
                        {
                            if (lag2Spread > lag3Spread)
                            {
                                extreme = lag2Spread;
                            }
                            else
                            {
                                extreme = lag3Spread;
                            }
                            largestSpread = extreme;
                        }
                        else
                        {
                            largestSpread = spread;
                        }

                        if (lag2Spread < lag3Spread)
                        {
                            figure = lag2Spread;
                        }
                        else
                        {
                            figure = lag3Spread;
                        }
                        if (figure < spread)
                        {
                            if (lag2Spread < lag3Spread)
                            {
                                extreme = lag2Spread;
                            }
                            else
                            {
                                extreme = lag3Spread;
                            }
                            smallestSpread = extreme;
                        }
                        else
                        {
                            smallestSpread = spread;
                        }
                        haltCount = entry;
                        // A cycle is reported only when the smallest lag average is at most a
                        // tenth of the largest. Lag 2 is the default. Lag 3 replaces it when it is
                        // below 95% of lag 2, and lag 4 replaces either when it is below 90% of
                        // lag 2 and below lag 3. Example: lag2Spread = 1.0, lag3Spread = 50, spread = 40 gives
                        // period 2.
                        if (smallestSpread * 10 <= largestSpread)
                        {
                            counter = 2;
                            if (lag3Spread < lag2Spread * 0.95)
                            {
                                counter = 3;
                            }

                            // Example: lag2Spread 10, lag3Spread 9, spread 0.5. The smallest, 0.5,
                            // times 10 is 5, not above the largest (10), so a cycle is reported. 9
                            // < 9.5 sets 3, and 0.5 is below both 9 and 10 × 0.9, giving 4. With
                            // the alternating example (0, 100, 0), lag2Spread is 0, neither test
                            // passes and period 2 stands.
                            if (spread < lag2Spread * 0.9 && spread < lag3Spread)
                            {
                                counter = 4;
                            }

                        }
                        else
                        {
                            counter = 0;
                        }
                    }
                }

                // The parts of the interval report are written in a fixed order, and several are
                // conditional. Omitted records appear only when OmittedAirwayIndex > 0 and heat
                // sources only when there are fires. Junctions appear only for nonzero
                // OutputDetail, and reversals only for negative OutputDetail or reversalReport 5.
                if (section == 4)
                {
                    if (OmittedAirwayIndex > 0)
                    {
                        COutput.OutMsg("THE FOLLOWING DATA RECORDS WERE OMITTED DUE TO ARRAY CAPACITIES.\r\n");
                        COutput.OutData("\"THE FOLLOWING DATA RECORDS WERE OMITTED DUE TO ARRAY CAPACITIES.\"\r\n");
                        COutput.OutMsg("AIRWAY         PARAMETERS AT STARTING JUNCTIONS IN THE CURRENT TIME INTERVAL \r\n");
                        COutput.OutMsg("\r\n                     JS       TEMPERATURE    FUME %         CH4 %\r\n");
                        COutput.OutData("\"AIRWAY\", \"JS\", \"TEMPERATURE\", \"FUME %\", \"CH4 %\"\r\n");

                        // This transaction brackets only the omitted-record loop. When CppSQL
                        // reports no open database, the loop runs with no transaction around it.
                        if (CppSQL.isOpenDB())
                        {
                            CppSQL.BeginTransaction();
                        }
                        for (current = 0; current < OmittedAirwayIndex; current++)
                        {
                            // AirwayNo is used directly as an index into Airways. The heat-source
                            // block instead finds its airway by comparing Fires[].AirwayNo with
                            // Airways[].Number.
                            omittedAirway = AirwaysOmitted[current].AirwayNo;
                            // Each record is written three ways: a right-justified text line with
                            // fixed decimals via RJ, and a data line in six-digit scientific
                            // notation. The third is a database row converted with VDSOutputUnits
                            // instead of OutputUnits. The tables below repeat this pattern.
                            COutput.OutMsg(RJ(Airways[omittedAirway].Number.ToString("0"), 5) + "             " + RJ(Airways[omittedAirway].StartJunction.ToString("0"), 5) + "       "
                                + RJ(ConvertOutputUnits(ConversionType.Temperature, AirwaysOmitted[current].Temperature, OutputUnits).ToString(".0"), 8) + "     "
                                + RJ(ConvertOutputUnits(ConversionType.Concentration, AirwaysOmitted[current].FumeConc, OutputUnits).ToString(".000"), 7) + "        "
                                + RJ(ConvertOutputUnits(ConversionType.Concentration, AirwaysOmitted[current].CH4Conc, OutputUnits).ToString(".000"), 7) + "\r\n");
                            COutput.OutData(Airways[omittedAirway].Number.ToString("0") + ", " + Airways[omittedAirway].StartJunction.ToString("0") + ", "
                                + ConvertOutputUnits(ConversionType.Temperature, AirwaysOmitted[current].Temperature, OutputUnits).ToString("0.000000E+00") + ", "
                                + ConvertOutputUnits(ConversionType.Concentration, AirwaysOmitted[current].FumeConc, OutputUnits).ToString("0.000000E+00") + ", "
                                + ConvertOutputUnits(ConversionType.Concentration, AirwaysOmitted[current].CH4Conc, OutputUnits).ToString("0.000000E+00") + "\r\n");
                            // WriteOMITTED receives the airway number, start junction and three
                            // converted values as one comma-joined string. These numbers use
                            // default ToString formatting, not the fixed formats of the text and
                            // data lines.
                            CppSQL.WriteOMITTED(Airways[omittedAirway].Number + ", " + Airways[omittedAirway].StartJunction + ", " + ConvertOutputUnits(ConversionType.Temperature, AirwaysOmitted[current].Temperature, VDSOutputUnits)
                                + ", " + ConvertOutputUnits(ConversionType.Concentration, AirwaysOmitted[current].FumeConc, VDSOutputUnits) + ", " + ConvertOutputUnits(ConversionType.Concentration, AirwaysOmitted[current].CH4Conc, VDSOutputUnits));
                        }

                        if (CppSQL.isOpenDB())
                        {
                            CppSQL.Commit();
                        }
                        // Resetting the count keeps these records out of later interval reports
                        // until the count is raised again.
                        OmittedAirwayIndex = 0;
                    }

                    COutput.OutMsg("\r\n\r\n\r\n\r\n                    TIME AT " + RJ(TimeAfterEvent.ToString("0.") + ".", 6) + " SEC. AFTER EVENT\r\n\r\n\r\n");

                    // The data stream gets a single ELAPSED TIME row ahead of this interval's
                    // tables.
                    COutput.OutData("\"ELAPSED TIME\", " + TimeAfterEvent.ToString("0.") + "\r\n");
                    // An iteration count at or above the limit selects the diagnostic block. The
                    // accuracy messages in the else branch are then not written.
                    if (iteration >= MaxDynamicIterations)
                    {
                        COutput.OutMsg("\r\n\r\n\r\n THE CALCULATION WAS NOT COMPLETED SINCE THE" + " NUMBER OF EXCHANGES BETWEEN" + "\r\n");
                        COutput.OutMsg(" NETWORK AND TEMPERATURE PARTS OF THE PROGRAM BECAME EXCESSIVE.\r\n");
                        if (OutputUnits == EngineeringUnits.Imperial)
                        {
                            // The Imperial line prints the NVP correction per mesh as stored. The
                            // metric line converts it with ConversionType.Pressure first.
                            COutput.OutMsg(" THRESHOLD IN NVP IS 0.0002 IN.W.G. PER MESH. THE NVP CORRECTION PER\r\n");
                            COutput.OutMsg(" MESH NOW EQUALS " + RJ((SumOfNVPCorrection / NumOfMeshes).ToString(".00000"), 7) + " IN.W.G.\r\n");
                        }
                        else
                        {
                            COutput.OutMsg(" THRESHOLD IN NVP IS 48.9 mPa PER MESH. THE NVP CORRECTION PER\r\n");
                            COutput.OutMsg(" MESH NOW EQUALS " + RJ(ConvertOutputUnits(ConversionType.Pressure, SumOfNVPCorrection / NumOfMeshes, OutputUnits).ToString(".00000"), 7) + " Pa\r\n");
                        }
                        listHeaderWritten = false;
                        for (position = 0; position < NumOfAirways; position++)
                        {
                            // An airway is listed when its reversal count reaches a third of the
                            // iteration limit, using integer division. Example: a limit of 50
                            // gives 16, so airways with 16 or more reversals are listed. The
                            // header appears just before the first of them.
                            reversals = Airways[position].SimulationReversals;
                            if (reversals < MaxDynamicIterations / 3)
                            {
                                continue;
                            }

                            if (!listHeaderWritten)
                            {
                                COutput.OutMsg("THE FOLLOWING UNSTABLE AIRWAYS MAY HAVE CAUSED THE INCOMPLETION\r\n" + " OF NETWORK BALANCING:\r\n");
                                listHeaderWritten = true;
                            }
                            // This loss goes into a local only, with its own test on Type, and is
                            // not stored back into PressureLoss.
                            if (Airways[position].Type == (int)AirwayType.FixedResistance)
                            {
                                pressureLoss = Airways[position].Resistance;
                            }
                            else
                            {
                                pressureLoss = Math.Abs(Airways[position].FlowRate) * (Airways[position].Resistance * Airways[position].FlowRate) * 0.0000000001;
                            }

                            switch (OutputUnits)
                            {
                                case EngineeringUnits.Imperial:
                                    {
                                        COutput.OutMsg("AIRWAY" + RJ(Airways[position].Number.ToString("0"), 5) + " OF AIRFLOW RATE" + RJ(Airways[position].FlowRate.ToString("0.") + ".", 7)
                                         + " (CFM) AND HEADLOSS OF " + RJ(pressureLoss.ToString(".000"), 7) + " IN W.G.\r\n");

                                        break;
                                    }
                                default:
                                    {
                                        COutput.OutMsg("AIRWAY" + RJ(Airways[position].Number.ToString("0"), 5) + " OF AIRFLOW RATE"
                                            + RJ(ConvertOutputUnits(ConversionType.Airflow, Airways[position].FlowRate, OutputUnits).ToString("0.") + ".", 7)
                                            + " (M3/S) AND HEADLOSS OF " + RJ(ConvertOutputUnits(ConversionType.Pressure, pressureLoss, OutputUnits).ToString(".000"), 7) + " PA\r\n");

                                        break;
                                    }
                            }
                            COutput.OutMsg(" HAD ITS AIRFLOW DIRECTION REVERSED " + RJ(reversals.ToString("0"), 3) + " TIMES IN" + RJ(iteration.ToString("0"), 3) + " ITERATIONS\r\n");
                        }

                        // position is the iteration number just before the last 10, so the column
                        // headers read limit-8 through limit+1.
                        position = MaxDynamicIterations - 9;
                        if (counter == 0)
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
                            for (index = 1; index <= 10; index += 1)
                            {
                                COutput.OutMsg(RJ((index + position).ToString("0"), 8));
                            }
                        }
                        else
                        {
                            COutput.OutMsg("\r\n\r\n\r\n THE FAILURE IN CONVERGING WAS CAUSED BY A CYCLIC PATTERN IN EVERY" + RJ(counter.ToString("0"), 3)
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
                            // The cyclic branch prints index + position for index 0 to 9, so its
                            // headers run from limit - 9 to limit, one lower than the other
                            // branch. Each column is a 4-character number plus a 3-space gap.
                            // Example: limit 50 gives 41 to 50 here and 42 to 51 in the other
                            // branch.
                            for (index = 0; index < 10; index++)
                            {
                                if (index > 0)
                                {
                                    COutput.OutMsg("   ");
                                }

                                COutput.OutMsg(RJ((index + position).ToString("0"), 4));
                            }
                        }
                        COutput.OutMsg("\r\n\r\n");
                        COutput.OutMsg(" H ");

                        // counter is reused as a loop counter here, so the detected cycle length is
                        // lost after this point.
                        counter = 0;
                        // The H row lists IterNVPVariation[0] through [9], converted as pressures,
                        // in 6-character fields separated by one space.
                        while (counter < 10)
                        {
                            if (counter > 0)
                            {
                                COutput.OutMsg(" ");
                            }
                            COutput.OutMsg(RJ(ConvertOutputUnits(ConversionType.Pressure, IterNVPVariation[counter], OutputUnits).ToString(".0000"), 6));
                            ++counter;
                        }
                        COutput.OutMsg("\r\n\r\n");
                        counter = 0;
                        // Loops over the airways collected by the oscillation analysis. haltCount is
                        // 0 when that analysis did not run, and then no airway tables are printed.
                        while (counter < haltCount)
                        {
                            item = halt[counter];
                            // When StartJunction still equals StartJunctionBkp, the current ends
                            // are printed as JS and JF. Otherwise they are swapped, so the printed
                            // direction follows the backed-up start.
                            if (Airways[item].StartJunctionBkp == Airways[item].StartJunction)
                            {
                                left = Airways[item].StartJunction;
                                right = Airways[item].EndJunction;
                            }
                            else
                            {
                                left = Airways[item].EndJunction;
                                right = Airways[item].StartJunction;
                            }

                            COutput.OutMsg(" AIRWAY: " + RJ(Math.Abs(Airways[item].Number).ToString("0"), 4) + "          JS:" + RJ(Math.Abs(left).ToString("0"), 4) + "      JF:" +
                                RJ(Math.Abs(right).ToString("0"), 4) + "\r\n");

                            COutput.OutMsg(" T");
                            for (index = 0; index < 10; index++)
                            {
                                COutput.OutMsg(" ");
                                // The T row prints the ten IterAvgTemp values in stored order,
                                // index 0 first, aligned under the ITR columns.
                                COutput.OutMsg(RJ(ConvertOutputUnits(ConversionType.Temperature, Airways[item].IterAvgTemp[index], OutputUnits).ToString(".0"), 6));
                            }

                            COutput.OutMsg("\r\n");
                            COutput.OutMsg(" Q");
                            for (index = 0; index < 10; index++)
                            {
                                COutput.OutMsg(" ");
                                // Flows are divided by 1000 before conversion, matching the
                                // thousands stated in the units line.
                                COutput.OutMsg(RJ(ConvertOutputUnits(ConversionType.Airflow, Airways[item].IterAvgFlowRate[index] / 1000d, OutputUnits).ToString(".0"), 6));
                            }

                            COutput.OutMsg("\r\n\r\n");
                            ++counter;
                        }
                    }
                    else
                    {
                        // The two tests use <= and > on the same ratio, so for any ordinary value
                        // they choose exactly one of the two accuracy messages.
                        if (SumOfNVPCorrection / NumOfMeshes <= 0.0002)
                        {
                            if (OutputUnits == EngineeringUnits.Imperial)
                            {
                                COutput.OutMsg("\r\n\r\n\r\n\r\n\r\n THRESHOLD IN ACCURACY (SUM OF NVP CORRECTIONS PER MESH < 2.E-4 IN.W.G.)\r\n");
                                COutput.OutMsg(" SATISFIED. CURRENT SUMFNV PER MESH" + RJ((SumOfNVPCorrection / NumOfMeshes).ToString(".000000"), 9) + " IN.W.G.,   ITERATIONS " + RJ(iteration.ToString("0"), 5)
                                    + "\r\n");
                            }
                            else
                            {
                                // The metric message converts the whole sum before dividing by the
                                // mesh count. Both tests compare the unconverted ratio against the
                                // threshold.
                                COutput.OutMsg("\r\n\r\n\r\n\r\n\r\n THRESHOLD IN ACCURACY (SUM OF NVP CORRECTIONS PER MESH < 49.8 mPa)\r\n");
                                COutput.OutMsg(" SATISFIED. CURRENT SUMFNV PER MESH"
                                    + RJ((ConvertOutputUnits(ConversionType.Pressure, SumOfNVPCorrection, OutputUnits) / NumOfMeshes).ToString(".000000"), 9) + " Pa,   ITERATIONS "
                                    + RJ(iteration.ToString("0"), 5) + "\r\n");
                            }
                        }

                        if (SumOfNVPCorrection / NumOfMeshes > 0.0002)
                        {
                            if (OutputUnits == EngineeringUnits.Imperial)
                            {
                                COutput.OutMsg("\r\n\r\n\r\n\r\n\r\n THRESHOLD IN ACCURACY (SUM OF NVP CORRECTIONS PER MESH<2.E-4 IN. W.G.)\r\n");
                                COutput.OutMsg(" NOT SATISFIED. CURRENT SUMFNV:" + RJ((SumOfNVPCorrection / NumOfMeshes).ToString(".000000"), 9) + " IN.W.G., ITER." + RJ(iteration.ToString("0"), 5) + "\r\n");
                            }
                            else
                            {
                                COutput.OutMsg("\r\n\r\n\r\n\r\n\r\n THRESHOLD IN ACCURACY (SUM OF NVP CORRECTIONS PER MESH<49.8 mPa)\r\n");
                                COutput.OutMsg(" NOT SATISFIED. CURRENT SUMFNV:"
                                    + RJ((ConvertOutputUnits(ConversionType.Pressure, SumOfNVPCorrection, OutputUnits) / NumOfMeshes).ToString(".000000"), 9) + " Pa, ITER."
                                    + RJ(iteration.ToString("0"), 5) + "\r\n");
                            }
                        }
                    }

                    // Each database row in this table starts with TimeAfterEvent and the
                    // ActivePhase name in quotes, followed by the same values as the text line.
                    COutput.OutMsg("\r\n\r\n\r\n       TEMP. AND CONCENTRA. AT AIRWAY ENDS, HEADLOSS IN AIRWAYS\r\n\r\n");
                    COutput.OutData("\"TEMP. AND CONCENTRA. AT AIRWAY ENDS, HEADLOSS IN AIRWAYS\"\r\n");
                    COutput.OutMsg(" AIRWAY FROM  TO  DELTA Q   AIRFLOW  AVE. T T AT END FUMES  CH4    HEADLOSS\r\n\r\n");
                    COutput.OutData("\"AIRWAY\", \"FROM\", \"TO\", \"DELTA Q\", \"AIRFLOW\", \"AVE.T\", \"T AT END\", \"FUMES\", \"CH4\", \"HEADLOSS\"\r\n");
                    if (CppSQL.isOpenDB())
                    {
                        CppSQL.BeginTransaction();
                    }
                    for (index = 0; index < NumOfAirways; index++)
                    {
                        // Only the steady case (TransientState None) has temperature columns. The
                        // transient branch keeps column positions by padding the text line with
                        // spaces and writing empty fields in the data and database rows.
                        if (TransientState == (int)MFireTransientState.None)
                        {
                            // Concentrations are converted and then multiplied by 100 to print as
                            // percentages. The airway number is signed, while both junctions go
                            // through Math.Abs.
                            COutput.OutMsg(RJ(Airways[index].Number.ToString("0"), 5) + RJ(Math.Abs(Airways[index].StartJunction).ToString("0"), 6)
                                + RJ(Math.Abs(Airways[index].EndJunction).ToString("0"), 5)
                                + RJ(ConvertOutputUnits(ConversionType.Airflow, Airways[index].FlowRateDelta, OutputUnits).ToString("0.") + ".", 8)
                                + RJ(ConvertOutputUnits(ConversionType.Airflow, Airways[index].FlowRate, OutputUnits).ToString("0.") + ".", 11)
                                + RJ(ConvertOutputUnits(ConversionType.Temperature, Airways[index].AverageTemperature, OutputUnits).ToString(".00"), 8)
                                + RJ(ConvertOutputUnits(ConversionType.Temperature, Airways[index].RoadEndTemperature, OutputUnits).ToString(".00"), 8)
                                + RJ((ConvertOutputUnits(ConversionType.Concentration, Airways[index].RoadEndContamConc, OutputUnits) * 100).ToString(".0000"), 8)
                                + RJ((ConvertOutputUnits(ConversionType.Concentration, Airways[index].RoadEndCH4Conc, OutputUnits) * 100).ToString(".00"), 6) + "  "
                                + RJ(ConvertOutputUnits(ConversionType.Pressure, Airways[index].PressureLoss, OutputUnits).ToString(".000"), 6) + "\r\n");

                            // The data line carries the same nine values unrounded in scientific
                            // notation, in the column order of the quoted header above.
                            COutput.OutData(Airways[index].Number.ToString("0") + ", " + Math.Abs(Airways[index].StartJunction).ToString("0") + ", "
                                + Math.Abs(Airways[index].EndJunction).ToString("0") + ", "
                                + ConvertOutputUnits(ConversionType.Airflow, Airways[index].FlowRateDelta, OutputUnits).ToString("0.000000E+00") + ", "
                                + ConvertOutputUnits(ConversionType.Airflow, Airways[index].FlowRate, OutputUnits).ToString("0.000000E+00") + ", "
                                + ConvertOutputUnits(ConversionType.Temperature, Airways[index].AverageTemperature, OutputUnits).ToString("0.000000E+00") + ", "
                                + ConvertOutputUnits(ConversionType.Temperature, Airways[index].RoadEndTemperature, OutputUnits).ToString("0.000000E+00") + ", "
                                + (ConvertOutputUnits(ConversionType.Concentration, Airways[index].RoadEndContamConc, OutputUnits) * 100).ToString("0.000000E+00") + ", "
                                + (ConvertOutputUnits(ConversionType.Concentration, Airways[index].RoadEndCH4Conc, OutputUnits) * 100).ToString("0.000000E+00") + ", "
                                + ConvertOutputUnits(ConversionType.Pressure, Airways[index].PressureLoss, OutputUnits).ToString("0.000000E+00") + "\r\n");
                            CppSQL.WriteTEMPANDCONCENTRAAIRWAY(TimeAfterEvent + ", '" + ActivePhase.ToString() + "', " + Airways[index].Number +
                                ", " + Math.Abs(Airways[index].StartJunction) + ", " + Math.Abs(Airways[index].EndJunction) + ", " + ConvertOutputUnits(ConversionType.Airflow, Airways[index].FlowRateDelta, VDSOutputUnits)
                                + ", " + ConvertOutputUnits(ConversionType.Airflow, Airways[index].FlowRate, VDSOutputUnits)
                                + ", " + ConvertOutputUnits(ConversionType.Temperature, Airways[index].AverageTemperature, VDSOutputUnits)
                                + ", " + ConvertOutputUnits(ConversionType.Temperature, Airways[index].RoadEndTemperature, VDSOutputUnits)
                                + ", " + ConvertOutputUnits(ConversionType.Concentration, Airways[index].RoadEndContamConc, VDSOutputUnits) * 100
                                + ", " + ConvertOutputUnits(ConversionType.Concentration, Airways[index].RoadEndCH4Conc, VDSOutputUnits) * 100
                                + ", " + ConvertOutputUnits(ConversionType.Pressure, Airways[index].PressureLoss, VDSOutputUnits));
                        }
                        else
                        {
                            COutput.OutMsg(RJ(Airways[index].Number.ToString("0"), 5) + " " + RJ(Math.Abs(Airways[index].StartJunction).ToString("0"), 6)
                                + RJ(Math.Abs(Airways[index].EndJunction).ToString("0"), 5)
                                + RJ(ConvertOutputUnits(ConversionType.Airflow, Airways[index].FlowRateDelta, OutputUnits).ToString("0."), 8) + "  "
                                + RJ(ConvertOutputUnits(ConversionType.Airflow, Airways[index].FlowRate, OutputUnits).ToString("0"), 9) + "                      "
                                + RJ(ConvertOutputUnits(ConversionType.Concentration, Airways[index].RoadEndContamConc * 100, OutputUnits).ToString(".0000"), 8)
                                + RJ((ConvertOutputUnits(ConversionType.Concentration, Airways[index].RoadEndCH4Conc, OutputUnits) * 100).ToString(".000"), 6) + "   "
                                + RJ(ConvertOutputUnits(ConversionType.Pressure, Airways[index].PressureLoss, OutputUnits).ToString(".000"), 6) + "\r\n");

                            COutput.OutData(Airways[index].Number.ToString("0") + ", " + Math.Abs(Airways[index].StartJunction).ToString("0") + ", "
                                + Math.Abs(Airways[index].EndJunction).ToString("0") + ", "
                                + ConvertOutputUnits(ConversionType.Airflow, Airways[index].FlowRateDelta, OutputUnits).ToString("0.000000E+00") + ", "
                                + ConvertOutputUnits(ConversionType.Airflow, Airways[index].FlowRate, OutputUnits).ToString("0.000000E+00") + ", " + ", , "
                                + (ConvertOutputUnits(ConversionType.Concentration, Airways[index].RoadEndContamConc, OutputUnits) * 100).ToString("0.000000E+00") + ", "
                                + (ConvertOutputUnits(ConversionType.Concentration, Airways[index].RoadEndCH4Conc, OutputUnits) * 100).ToString("0.000000E+00") + ", "
                                + ConvertOutputUnits(ConversionType.Pressure, Airways[index].PressureLoss, OutputUnits).ToString("0.000000E+00") + "\r\n");
                            // Transient database rows leave the two temperature fields empty
                            // between separators, so the remaining values keep their positions.
                            CppSQL.WriteTEMPANDCONCENTRAAIRWAY(TimeAfterEvent + ", '" + ActivePhase.ToString() + "', " + Airways[index].Number + ", " + Math.Abs(Airways[index].StartJunction) + ", " + Math.Abs(Airways[index].EndJunction)
                                + ", " + ConvertOutputUnits(ConversionType.Airflow, Airways[index].FlowRateDelta, VDSOutputUnits) + ", " + ConvertOutputUnits(ConversionType.Airflow, Airways[index].FlowRate, VDSOutputUnits)
                                + ", " + ", " + ", " + ConvertOutputUnits(ConversionType.Concentration, Airways[index].RoadEndContamConc, VDSOutputUnits) * 100
                                + ", " + ConvertOutputUnits(ConversionType.Concentration, Airways[index].RoadEndCH4Conc, VDSOutputUnits) * 100
                                + ", " + ConvertOutputUnits(ConversionType.Pressure, Airways[index].PressureLoss, VDSOutputUnits));
                        }
                    }
                    if (CppSQL.isOpenDB())
                    {
                        CppSQL.Commit();
                    }

                    // A fume-front row is written only for airways with ControlVolumeDataFlag 1
                    // whose first or second control-volume record holds a fume concentration of at
                    // least 0.0001. The header comes with the first such row, and nothing is
                    // printed if none qualify.
                    frontHeaderWritten = false;
                    if (CppSQL.isOpenDB())
                    {
                        CppSQL.BeginTransaction();
                    }

                    for (index = 0; index < NumOfAirways; index++)
                    {
                        if (Airways[index].ControlVolumeDataFlag != 1)
                        {
                            continue;
                        }
                        volumeIndex = Airways[index].ControlVolumeDataIndex;
                        slot = -1;

                        // slot picks the record to print: 0 if Iteration[0] qualifies, otherwise 1
                        // if Iteration[1] does, otherwise the airway is skipped. Example: FumeConc
                        // 0.00005 in record 0 and 0.0002 in record 1 gives slot 1.
                        if (ControlVolumes[volumeIndex].Iteration[1].FumeConc >= 0.0001)
                            slot = 1;
                        if (ControlVolumes[volumeIndex].Iteration[0].FumeConc >= 0.0001)
                        {
                            slot = 0;
                        }
                        else
                        {
                            if (slot < 0)
                                continue;
                        }

                        if (!frontHeaderWritten)
                        {
                            frontHeaderWritten = true;
                            COutput.OutMsg("\r\n\r\n\r\n                    DATA FOR THE FUME FRONT IN AIRWAYS" + "\r\n\r\n\r\n AIRWAY   POSITION  FROM            TEMPERATURE   FUME      METHANE\r\n\r\n");
                            COutput.OutData("\"DATA FOR THE FUME FRONT IN AIRWAYS\"\r\n" + "\"AIRWAY\", \"POSITION\", \"FROM\", \"TEMPERATURE\", \"FUME\", \"METHANE\"\r\n");
                        }

                        // Steady rows include the control-volume temperature. Transient rows
                        // replace it with spaces in the text line and with an empty field in the
                        // data and database rows.
                        if (TransientState == (int)MFireTransientState.None)
                        {
                            COutput.OutMsg(RJ(Airways[index].Number.ToString("0"), 6) + "    "
                                + RJ(ConvertOutputUnits(ConversionType.Length, ControlVolumes[volumeIndex].Iteration[slot].Length, OutputUnits).ToString(".00"), 7) + " "
                                + RJ(Airways[index].StartJunction.ToString("0"), 5) + "              "
                                + RJ(ConvertOutputUnits(ConversionType.Temperature, ControlVolumes[volumeIndex].Iteration[slot].Temperature, OutputUnits).ToString(".00"), 8) + "   "
                                + RJ((ControlVolumes[volumeIndex].Iteration[slot].FumeConc * 100).ToString(".0000"), 7) + "     "
                                + RJ((ControlVolumes[volumeIndex].Iteration[slot].CH4Conc * 100).ToString(".00"), 6) + "\r\n");
                            COutput.OutData(Airways[index].Number.ToString("0") + ", "
                                + ConvertOutputUnits(ConversionType.Length, ControlVolumes[volumeIndex].Iteration[slot].Length, OutputUnits).ToString("0.000000E+00") + ", "
                                + Airways[index].StartJunction.ToString("0") + ", "
                                + ConvertOutputUnits(ConversionType.Temperature, ControlVolumes[volumeIndex].Iteration[slot].Temperature, OutputUnits).ToString("0.000000E+00") + ", "
                                + (ConvertOutputUnits(ConversionType.Concentration, ControlVolumes[volumeIndex].Iteration[slot].FumeConc, OutputUnits) * 100).ToString("0.000000E+00")
                                + ", " + (ConvertOutputUnits(ConversionType.Concentration, ControlVolumes[volumeIndex].Iteration[slot].CH4Conc, OutputUnits) * 100).ToString("0.000000E+00")
                                + "\r\n");
                            CppSQL.WriteFUMEFRONT(TimeAfterEvent + ", " + Airways[index].Number + ", " + ConvertOutputUnits(ConversionType.Length, ControlVolumes[volumeIndex].Iteration[slot].Length, VDSOutputUnits)
                                + ", " + Airways[index].StartJunction + ", " + ConvertOutputUnits(ConversionType.Temperature, ControlVolumes[volumeIndex].Iteration[slot].Temperature, VDSOutputUnits)
                                + ", " + ConvertOutputUnits(ConversionType.Concentration, ControlVolumes[volumeIndex].Iteration[slot].FumeConc, VDSOutputUnits) * 100
                                + ", " + ConvertOutputUnits(ConversionType.Concentration, ControlVolumes[volumeIndex].Iteration[slot].CH4Conc, VDSOutputUnits) * 100);
                        }
                        else
                        {
                            COutput.OutMsg(RJ(Airways[index].Number.ToString("0"), 5) + "      "
                                + RJ(ConvertOutputUnits(ConversionType.Length, ControlVolumes[volumeIndex].Iteration[slot].Length, OutputUnits).ToString(".00"), 7) + " "
                                + RJ(Airways[index].StartJunction.ToString("0"), 5) + "                          "
                                + RJ((ConvertOutputUnits(ConversionType.Concentration, ControlVolumes[volumeIndex].Iteration[slot].FumeConc, OutputUnits) * 100).ToString(".0000"), 7)
                                + "     "
                                + RJ((ConvertOutputUnits(ConversionType.Concentration, ControlVolumes[volumeIndex].Iteration[slot].CH4Conc, OutputUnits) * 100).ToString(".00"), 6)
                                + "\r\n");
                            COutput.OutData(Airways[index].Number.ToString("0") + ", "
                                + ConvertOutputUnits(ConversionType.Length, ControlVolumes[volumeIndex].Iteration[slot].Length, OutputUnits).ToString("0.000000E+00") + ", "
                                + Airways[index].StartJunction.ToString("0") + ", , "
                                + (ConvertOutputUnits(ConversionType.Concentration, ControlVolumes[volumeIndex].Iteration[slot].FumeConc, OutputUnits) * 100).ToString("0.000000E+00")
                                + ", " + (ConvertOutputUnits(ConversionType.Concentration, ControlVolumes[volumeIndex].Iteration[slot].CH4Conc, OutputUnits) * 100).ToString("0.000000E+00")
                                + "\r\n");
                            CppSQL.WriteFUMEFRONT(TimeAfterEvent + ", " + Airways[index].Number + ", " + ConvertOutputUnits(ConversionType.Length, ControlVolumes[volumeIndex].Iteration[slot].Length, VDSOutputUnits) + ", " + Airways[index].StartJunction +
                                ", " + ", " + ConvertOutputUnits(ConversionType.Concentration, ControlVolumes[volumeIndex].Iteration[slot].FumeConc, VDSOutputUnits) * 100 + ", " + ConvertOutputUnits(ConversionType.Concentration, ControlVolumes[volumeIndex].Iteration[slot].CH4Conc, VDSOutputUnits) * 100);
                        }
                    }
                    if (CppSQL.isOpenDB())
                    {
                        CppSQL.Commit();
                    }

                    // Heat sources are listed in Fires order, each matched to the first airway
                    // whose Number equals its AirwayNo. A fire with no matching airway produces no
                    // row.
                    if (NumOfFires > 0)
                    {
                        COutput.OutMsg("\r\n\r\n\r\n                       DATA FOR HEAT SOURCES");
                        COutput.OutMsg("\r\n\r\n AIRWAY   AIRFLOW   TEMPERATURE     FUME          O2 LEFT   HEAT INPUT\r\n\r\n");
                        COutput.OutData("\"DATA FOR HEAT SOURCES\"\r\n" + 
                            "\"AIRWAY\", \"AIRFLOW\", \"TEMPERATURE\", \"FUME\", \"O2 LEFT\", \"HEAT INPUT\"\r\n");
                        for (counter = 0; counter < NumOfFires; counter++)
                        {
                            // A separate transaction is opened and committed for each fire.
                            if (CppSQL.isOpenDB())
                            {
                                CppSQL.BeginTransaction();
                            }

                            for (index = 0; index < NumOfAirways; index++)
                            {
                                if (Fires[counter].AirwayNo == Airways[index].Number)
                                {
                                    // These conversions use the two-argument ConvertOutputUnits
                                    // form without OutputUnits. The database row below passes
                                    // VDSOutputUnits.
                                    COutput.OutMsg(RJ(Airways[index].Number.ToString("0"), 5) + "  "
                                        + RJ(ConvertOutputUnits(ConversionType.Airflow, Airways[index].FlowRate).ToString("0.") + ".", 10) + "    "
                                        + RJ(ConvertOutputUnits(ConversionType.Temperature, Airways[index].RoadBegTemperature).ToString(".00"), 8) + "    "
                                        + RJ((ConvertOutputUnits(ConversionType.Concentration, Airways[index].RoadEndContamConc) * 100).ToString(".0000"), 7) + "         "
                                        + RJ(ConvertOutputUnits(ConversionType.Concentration, Fires[counter].O2BehindFire).ToString(".00"), 7) + "   "
                                        + RJ(ConvertOutputUnits(ConversionType.HeatInput, Fires[counter].ReducedHeatInput).ToString(".000E+00"), 10) + "\r\n");
                                    COutput.OutData(Airways[index].Number.ToString("0") + ", " + ConvertOutputUnits(ConversionType.Airflow, Airways[index].FlowRate).ToString("0.000000E+00") + ", "
                                        + ConvertOutputUnits(ConversionType.Temperature, Airways[index].RoadBegTemperature).ToString("0.000000E+00") + ", "
                                        + ConvertOutputUnits(ConversionType.Concentration, Airways[index].RoadEndContamConc * 100).ToString("0.000000E+00") + ", "
                                        + ConvertOutputUnits(ConversionType.Concentration, Fires[counter].O2BehindFire).ToString("0.000000E+00") + ", "
                                        + ConvertOutputUnits(ConversionType.HeatInput, Fires[counter].ReducedHeatInput).ToString("0.000000E+00") + "\r\n");
                                    // The heat-source database row puts time, then airway number,
                                    // then phase. The airway-ends row puts the phase before the
                                    // number.
                                    CppSQL.WriteHEATSOURCE(TimeAfterEvent + ", " + Airways[index].Number + ", '" + ActivePhase.ToString() + "', "
                                        + ConvertOutputUnits(ConversionType.Airflow, Airways[index].FlowRate, VDSOutputUnits) + ", " + ConvertOutputUnits(ConversionType.Temperature, Airways[index].RoadBegTemperature, VDSOutputUnits)
                                        + ", " + ConvertOutputUnits(ConversionType.Concentration, Airways[index].RoadEndContamConc * 100, VDSOutputUnits) + ", " + ConvertOutputUnits(ConversionType.Concentration, Fires[counter].O2BehindFire, VDSOutputUnits)
                                        + ", " + ConvertOutputUnits(ConversionType.HeatInput, Fires[counter].ReducedHeatInput, VDSOutputUnits));

                                    // The warning tests the stored RoadBegTemperature before any
                                    // conversion, so it fires on the same raw value whatever the
                                    // output units.
                                    if (Airways[index].RoadBegTemperature > 3200)
                                    {
                                        COutput.OutMsg("\r\n* WARNING *  AIR TEMP. IN BRANCH " + RJ(Airways[index].Number.ToString("0"), 5) + " IS ABNORMAL UNDER MINING CONDITIONS\r\n"
                                            + " THE POSSIBLE CAUSES ARE:\r\n" + " 1. \"QCENT\" WAS NOT SPECIFIED;\r\n" + " 2. \"QCENT\" DOES NOT MATCH \"HEAT\";\r\n"
                                            + " 3. \"HTPO2\" WAS TOO LARGE.\r\n");
                                    }

                                    break;
                                }
                            }
                            if (CppSQL.isOpenDB())
                            {
                                CppSQL.Commit();
                            }
                        }
                    }

                    // Junction parameters print only when OutputDetail is nonzero. The reversal
                    // list below has its own separate test.
                    if (OutputDetail != 0)
                    {
                        COutput.OutMsg("\r\n\r\n\r\n                   PARAMETERS OF AIR IN JUNCTIONS\r\n\r\n" + 
                            " JUNCTION   TEMP.  FUMES     METHANE    JUNCTION TEMP.     FUMES   METHANE\r\n\r\n");
                        COutput.OutData("\"PARAMETERS OF AIR IN JUNCTIONS\"\r\n" + 
                            "\"JUNCTION\", \"TEMP.\", \"FUMES\", \"METHANE\"\r\n");
                        lineOpen = false;
                        // The steady-state case writes junction rows to the database first, then
                        // prints two junctions per line. Odd indices end the line. lineOpen is true
                        // when a line was left half-filled, so a final newline is added below.
                        if (TransientState == (int)MFireTransientState.None)
                        {
                            // In the steady case every junction's database row is written first
                            // inside its own transaction, and the text table follows. This branch
                            // writes no per-junction OutData rows.
                            if (CppSQL.isOpenDB())
                            {
                                CppSQL.BeginTransaction();
                            }

                            for (entry = 0; entry < NumOfJunctions; entry++)
                            {
                                CppSQL.WriteToAIRINJUNCTIONS(TimeAfterEvent + "," + Junctions[entry].Number + ", " + ConvertOutputUnits(ConversionType.Temperature, Junctions[entry].Temperature, VDSOutputUnits) + ","
                                    + ConvertOutputUnits(ConversionType.Concentration, Junctions[entry].ContamConcentration, VDSOutputUnits) * 100 + ", " + ConvertOutputUnits(ConversionType.Concentration, Junctions[entry].CH4Concentration, VDSOutputUnits) * 100);
                            }

                            if (CppSQL.isOpenDB())
                            {
                                CppSQL.Commit();
                            }
                            for (entry = 0; entry < NumOfJunctions; entry++)
                            {
                                // Example: with five junctions, indices 0, 2 and 4 start lines and
                                // 1 and 3 end them. After index 4, lineOpen is true, and the
                                // closing newline below finishes that line.
                                if (entry % 2 != 0)
                                {
                                    COutput.OutMsg(RJ(Junctions[entry].Number.ToString("0"), 8)
                                        + RJ(ConvertOutputUnits(ConversionType.Temperature, Junctions[entry].Temperature).ToString(".00"), 9) + "    "
                                        + RJ((ConvertOutputUnits(ConversionType.Concentration, Junctions[entry].ContamConcentration) * 100).ToString(".0000"), 8)
                                        + RJ((ConvertOutputUnits(ConversionType.Concentration, Junctions[entry].CH4Concentration) * 100).ToString(".00"), 8));
                                    COutput.OutMsg("\r\n");
                                    lineOpen = false;
                                }
                                else
                                {
                                    COutput.OutMsg(RJ(Junctions[entry].Number.ToString("0"), 6)
                                        + RJ(ConvertOutputUnits(ConversionType.Temperature, Junctions[entry].Temperature).ToString(".00"), 8) + "     "
                                        + RJ((ConvertOutputUnits(ConversionType.Concentration, Junctions[entry].ContamConcentration) * 100).ToString(".0000"), 8) + "  "
                                        + RJ((ConvertOutputUnits(ConversionType.Concentration, Junctions[entry].CH4Concentration) * 100).ToString(".00"), 8));
                                    lineOpen = true;
                                }
                            }
                        }
                        else
                        {
                            // Transient database rows leave the temperature field empty by writing
                            // the separator twice.
                            for (counter = 0; counter < NumOfJunctions; counter++)
                            {
                                separator = ", ";
                                CppSQL.WriteToAIRINJUNCTIONS(TimeAfterEvent + "," + Junctions[counter].Number + separator + separator + ConvertOutputUnits(ConversionType.Concentration, 
                                    Junctions[counter].ContamConcentration, VDSOutputUnits) * 100 + ", " + ConvertOutputUnits(ConversionType.Concentration, 
                                    Junctions[counter].CH4Concentration, VDSOutputUnits) * 100);
                            }
                            if (CppSQL.isOpenDB())
                            {
                                CppSQL.BeginTransaction();
                            }

                            // Each transient text entry ends with two spaces so a second junction
                            // can follow on the same line.
                            for (item = 0; item < NumOfJunctions; item++)
                            {
                                COutput.OutMsg(RJ(Junctions[item].Number.ToString("0"), 6) + "              "
                                    + RJ((ConvertOutputUnits(ConversionType.Concentration, Junctions[item].ContamConcentration) * 100).ToString(".0000"), 8) + "  "
                                    + RJ((ConvertOutputUnits(ConversionType.Concentration, Junctions[item].CH4Concentration) * 100).ToString(".00"), 8) + "  ");

                                COutput.OutData(Junctions[item].Number.ToString("0") + ", , "
                                    + (ConvertOutputUnits(ConversionType.Concentration, Junctions[item].ContamConcentration) * 100).ToString("0.000000E+00") + ", "
                                    + (ConvertOutputUnits(ConversionType.Concentration, Junctions[item].CH4Concentration) * 100).ToString("0.000000E+00") + "\r\n");

                                // Odd indices end the line, as in the steady branch.
                                if (item % 2 != 0)
                                {
                                    COutput.OutMsg("\r\n");
                                    lineOpen = false;                                
                                }
                                else
                                {
                                    lineOpen = true;
                                }
                            }
                            if (CppSQL.isOpenDB())
                            {
                                CppSQL.Commit();
                            }
                        }
                        // Closes a half-filled line so the next part of the report starts on a
                        // fresh line.
                        if (lineOpen)
                        {
                            COutput.OutMsg("\r\n");
                        }
                    }
                    // The reversal list runs for negative OutputDetail or when the caller passes
                    // reversalReport 5, independently of the junction block above.
                    if (OutputDetail < 0 || reversalReport == 5)
                    {
                        listHeaderWritten = false;
                        if (CppSQL.isOpenDB())
                        {
                            CppSQL.BeginTransaction();
                        }

                        for (item = 0; item < NumOfAirways; item++)
                        {
                            reversals = Airways[item].SimulationReversals;
                            // Selects airways with an odd reversal count. C# integer division
                            // truncates toward zero, so negative odd counts pass as well. Example:
                            // 3 gives 2 ≠ 3 and is selected; 4 gives 4 and is skipped.
                            if ((reversals / 2) * 2 != reversals)
                            {
                                if (!listHeaderWritten)
                                {
                                    COutput.OutMsg("\r\n\r\n\r\n REVERSAL OF AIRFLOW HAS OCCURRED IN THE FOLLOWING PLACES\r\n");
                                    COutput.OutData("\"REVERSAL OF AIRFLOW HAS OCCURRED IN THE FOLLOWING PLACES\"\r\n");
                                    listHeaderWritten = true;
                                }

                                // Only airways with positive FlowRate get a row. An odd-count
                                // airway with zero or negative flow can still write the header
                                // without a row of its own, and it also suppresses the no-reversal
                                // message below.
                                if (Airways[item].FlowRate > 0)
                                {
                                    COutput.OutMsg("\r\n AIRWAY" + RJ(Airways[item].Number.ToString("0"), 6) + " IS NOW CARRYING AIR FROM"
                                        + RJ(Math.Abs(Airways[item].StartJunction).ToString("0"), 6) + " TO" + RJ(Math.Abs(Airways[item].EndJunction).ToString("0"), 6));
                                    COutput.OutData("\"AIRWAY" + RJ(Airways[item].Number.ToString("0"), 6) + " IS NOW CARRYING AIR FROM "
                                        + RJ(Math.Abs(Airways[item].StartJunction).ToString("0"), 6) + " TO " + RJ(Math.Abs(Airways[item].EndJunction).ToString("0"), 6) + "\"\r\n");

                                    // Unlike the other database writers, WriteAIRREVERSALS takes
                                    // separate arguments instead of one comma-joined string.
                                    CppSQL.WriteAIRREVERSALS(TimeAfterEvent, Airways[item].Number, Math.Abs(Airways[item].StartJunction), Math.Abs(Airways[item].EndJunction));
                                }
                            }
                        }
                        if (CppSQL.isOpenDB())
                        {
                            CppSQL.Commit();
                        }
                        if (!listHeaderWritten)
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
                    // Section 5 checks airway ends and then junctions against the warning limits.
                    // PressureDropWarningLimit is copied into headlossLimit for the threshold
                    // calculation.
                    headlossLimit = PressureDropWarningLimit;
                    // The combined test only checks that the four limits sum to more than zero.
                    // Each individual limit is still used even when it is zero. Example: with
                    // CH4WarningLimit 0 and another limit positive, every airway whose
                    // RoadEndCH4Conc × 100 is at least 0 is flagged.
                    if (CH4WarningLimit + headlossLimit + FumeWarningLimit + TemperatureLimit <= 0)
                    {
                        COutput.OutMsg("\r\n\r\n\r\n NO THRESHOLD FOR CRITICAL STATES WERE SPECIFIED.\r\n");
                        COutput.OutData("\"NO THRESHOLD FOR CRITICAL STATES WERE SPECIFIED.\"\r\n");
                    }
                    else
                    {
                        headerWritten = false;
                        // The headloss threshold is the configured limit unless 5% of the mean
                        // loss is no more than half of it. Example: limit 1.0 with mean 4 gives
                        // 0.2 ≤ 0.5, so the threshold is 0.2. With mean 20, 1.0 > 0.5 keeps 1.0.
                        headlossThreshold = headlossLimit;
                        meanThreshold = meanPressureLoss * 0.05;
                        if (meanThreshold <= headlossLimit * 0.5)
                        {
                            headlossThreshold = meanThreshold;
                        }
                        if (CppSQL.isOpenDB())
                        {
                            CppSQL.BeginTransaction();
                        }
                        // airway is reused here as the airway loop index.
                        for (airway = 0; airway < NumOfAirways; airway++)
                        {
                            // Four 0/1 flags per airway: entry for CH4, counter for fumes, index
                            // for temperature and position for headloss. Concentrations are
                            // multiplied by 100 before comparison, so the CH4 and fume limits are
                            // in percent. Temperature is compared without conversion.
                            entry = 0;
                            counter = 0;
                            index = 0;
                            position = 0;

                            if (Airways[airway].RoadEndCH4Conc * 100 >= CH4WarningLimit)
                                entry = 1;

                            if (Airways[airway].RoadEndContamConc * 100 >= FumeWarningLimit)
                                counter = 1;

                            if (Airways[airway].RoadEndTemperature >= TemperatureLimit)
                                index = 1;

                            // Headloss is flagged when it falls below the threshold, the opposite
                            // direction from the other three tests. Because PressureLoss keeps the
                            // flow's sign, airways with negative loss pass this test.
                            if (Airways[airway].PressureLoss < headlossThreshold)
                                position = 1;

                            if (position + index + counter + entry > 0)
                            {
                                // The header shows the converted limits and the computed headloss
                                // threshold. It is written once, just before the first flagged
                                // airway.
                                if (!headerWritten)
                                {
                                    COutput.OutMsg("\r\n\r\n\r\n         IN THE FOLLOWING AIRWAYS EXIST CRITICAL CONDITIONS\r\n\r\n"
                                        + " AIRWAY  FROM  TO    CH4 %      FUMES %     TEMPERATURE     HEADLOSS\r\n" + "                     >"
                                        + RJ(ConvertOutputUnits(ConversionType.Concentration, CH4WarningLimit).ToString(".000"), 5) + "     >"
                                        + RJ(ConvertOutputUnits(ConversionType.Concentration, FumeWarningLimit).ToString(".0000"), 7) + "     >"
                                        + RJ(ConvertOutputUnits(ConversionType.Temperature, TemperatureLimit).ToString("0."), 4) + ". F     <"
                                        + RJ(ConvertOutputUnits(ConversionType.Pressure, headlossThreshold).ToString(".000"), 6) + " IN.WG.\r\n\r\n");
                                    COutput.OutData("\"IN THE FOLLOWING AIRWAYS EXIST CRITICAL CONDITIONS\"\r\n"
                                        + "\"AIRWAY\", \"FROM\" , \"TO\", \"CH4 %\", \"FUMES %\", \"TEMPERATURE\", \"HEADLOSS\"\r\n" + 
                                        ", , , \">" + ConvertOutputUnits(ConversionType.Concentration, CH4WarningLimit).ToString("0.000000E+00") + "\", \">" + ConvertOutputUnits(ConversionType.Concentration, FumeWarningLimit).ToString("0.000000E+00")
                                        + "\", \">" + ConvertOutputUnits(ConversionType.Temperature, TemperatureLimit).ToString("0.000000E+00") + "\", \"<" + ConvertOutputUnits(ConversionType.Pressure, headlossThreshold).ToString("0.000000E+00") + "\"\r\n");
                                    headerWritten = true;
                                }
                                COutput.OutMsg(RJ(Airways[airway].Number.ToString("0"), 5) + RJ(Math.Abs(Airways[airway].StartJunction).ToString("0"), 7)
                                    + RJ(Math.Abs(Airways[airway].EndJunction).ToString("0"), 5) + "   " + RJ((Airways[airway].RoadEndCH4Conc * 100).ToString(".00"), 6) + "     "
                                    + RJ((Airways[airway].RoadEndContamConc * 100).ToString(".0000"), 8) + "     "
                                    + RJ(ConvertOutputUnits(ConversionType.Temperature, Airways[airway].RoadEndTemperature).ToString(".0"), 8) + "         "
                                    + RJ(ConvertOutputUnits(ConversionType.Pressure, Airways[airway].PressureLoss).ToString(".000"), 6) + "\r\n");
                                COutput.OutData(Airways[airway].Number.ToString("0") + ", " + Math.Abs(Airways[airway].StartJunction).ToString("0") + ", "
                                    + Math.Abs(Airways[airway].EndJunction).ToString("0") + ", "
                                    + (ConvertOutputUnits(ConversionType.Concentration, Airways[airway].RoadEndCH4Conc) * 100).ToString("0.000000E+00") + ", "
                                    + (ConvertOutputUnits(ConversionType.Concentration, Airways[airway].RoadEndContamConc) * 100).ToString("0.000000E+00") + ", "
                                    + ConvertOutputUnits(ConversionType.Temperature, Airways[airway].RoadEndTemperature).ToString("0.000000E+00") + ", "
                                    + ConvertOutputUnits(ConversionType.Pressure, Airways[airway].PressureLoss).ToString("0.000000E+00") + "\r\n");
                                // Each flagged airway gets one row in each of the three outputs.
                                // The database row converts with VDSOutputUnits and includes the
                                // quoted ActivePhase name.
                                CppSQL.WriteCRITICALAIRWAYS(TimeAfterEvent + ", " + Airways[airway].Number + ", '" + ActivePhase.ToString() + "', " + Math.Abs(Airways[airway].StartJunction) + ", " + Math.Abs(Airways[airway].EndJunction) +
                                    ", " + ConvertOutputUnits(ConversionType.Concentration, Airways[airway].RoadEndCH4Conc, VDSOutputUnits) * 100 + ", " + ConvertOutputUnits(ConversionType.Concentration, Airways[airway].RoadEndContamConc, VDSOutputUnits) * 100 +
                                    ", " + ConvertOutputUnits(ConversionType.Temperature, Airways[airway].RoadEndTemperature, VDSOutputUnits) + ", " + ConvertOutputUnits(ConversionType.Pressure, Airways[airway].PressureLoss, VDSOutputUnits));
                            }
                        }
                        if (CppSQL.isOpenDB())
                        {
                            CppSQL.Commit();
                        }

                        // headerWritten still being false means no airway was flagged. A single
                        // message then goes to both text streams.
                        if (!headerWritten)
                        {
                            COutput.OutMsg("\r\n\r\n\r\n NO CRITICAL CONDITIONS AT AIRWAY ENDS WERE DETECTED\r\n");
                            COutput.OutData("\"NO CRITICAL CONDITIONS AT AIRWAY ENDS WERE DETECTED\"\r\n");
                        }

                        headerWritten = false;
                        // Critical junctions are printed two per line. entry holds the index of a
                        // pending first junction (-1 when none). A pair is written when the second
                        // one arrives.
                        entry = -1;

                        // Junctions use three flags (index for CH4, position for fumes, current
                        // for temperature) with the same percent and raw-temperature comparisons
                        // as the airways. There is no headloss test for junctions.
                        for (counter = 0; counter < NumOfJunctions; counter++)
                        {
                            index = 0;
                            position = 0;
                            current = 0;
                            if (Junctions[counter].CH4Concentration * 100 >= CH4WarningLimit)
                            {
                                index = 1;
                            }

                            if (Junctions[counter].ContamConcentration * 100 >= FumeWarningLimit)
                            {
                                position = 1;
                            }

                            if (Junctions[counter].Temperature >= TemperatureLimit)
                            {
                                current = 1;
                            }

                            if (current + position + index > 0)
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
                                // Setting the flag for every flagged junction is harmless; it only
                                // needs to turn true once the header has been written.
                                headerWritten = true;
                                if (entry == -1)
                                {
                                    // The first junction of a pair is held until a second flagged
                                    // one arrives. Both then go on one text line and one combined
                                    // data line, plus two database rows.
                                    entry = counter;
                                }
                                else
                                {
                                    COutput.OutMsg(RJ(Junctions[entry].Number.ToString("0"), 6) + "    " + RJ((Junctions[entry].CH4Concentration * 100).ToString(".00"), 5) + " "
                                        + RJ((Junctions[entry].ContamConcentration * 100).ToString(".0000"), 8) + "  "
                                        + RJ(ConvertOutputUnits(ConversionType.Temperature, Junctions[entry].Temperature).ToString(".0"), 7) + "     "
                                        + RJ(Junctions[counter].Number.ToString("0"), 6) + "    " + RJ((Junctions[counter].CH4Concentration * 100).ToString(".00"), 5) + " "
                                        + RJ((Junctions[counter].ContamConcentration * 100).ToString(".0000"), 8) + "  "
                                        + RJ(ConvertOutputUnits(ConversionType.Temperature, Junctions[counter].Temperature).ToString(".0"), 7) + "\r\n");
                                    COutput.OutData(Junctions[entry].Number.ToString("0") + ", "
                                        + (ConvertOutputUnits(ConversionType.Concentration, Junctions[entry].CH4Concentration) * 100).ToString("0.000000E+00") + ", "
                                        + (ConvertOutputUnits(ConversionType.Concentration, Junctions[entry].ContamConcentration) * 100).ToString("0.000000E+00") + ", "
                                        + ConvertOutputUnits(ConversionType.Temperature, Junctions[entry].Temperature).ToString("0.000000E+00") + ", "
                                        + Junctions[counter].Number.ToString("0") + ", "
                                        + (ConvertOutputUnits(ConversionType.Concentration, Junctions[counter].CH4Concentration) * 100).ToString("0.000000E+00") + ", "
                                        + (ConvertOutputUnits(ConversionType.Concentration, Junctions[counter].ContamConcentration) * 100).ToString("0.000000E+00") + ", "
                                        + ConvertOutputUnits(ConversionType.Temperature, Junctions[counter].Temperature).ToString("0.000000E+00") + "\r\n");
                                    // Database rows for a pair; a final unpaired junction is
                                    // stored below.
                                    CppSQL.WriteCRITICALJUNCTIONS(TimeAfterEvent + ", " + Junctions[entry].Number + ", '" + ActivePhase.ToString() + "', " + ConvertOutputUnits(ConversionType.Concentration, Junctions[entry].CH4Concentration, VDSOutputUnits) * 100 + ", "
                                        + ConvertOutputUnits(ConversionType.Concentration, Junctions[entry].ContamConcentration, VDSOutputUnits) * 100 + ", " + ConvertOutputUnits(ConversionType.Temperature, Junctions[entry].Temperature, VDSOutputUnits));

                                    CppSQL.WriteCRITICALJUNCTIONS(TimeAfterEvent + ", " +
                                        Junctions[counter].Number + ", '" + ActivePhase.ToString() + "', " + ConvertOutputUnits(ConversionType.Concentration, Junctions[counter].CH4Concentration, VDSOutputUnits) * 100 + ", " + ConvertOutputUnits(ConversionType.Concentration, Junctions[counter].ContamConcentration, VDSOutputUnits) * 100 + ", " + ConvertOutputUnits(ConversionType.Temperature, Junctions[counter].Temperature, VDSOutputUnits));
                                    entry = -1;
                                }
                            }
                        }
                        // An odd number of flagged junctions leaves one pending, which is printed
                        // alone here. Its data line uses fixed-point formats and ends with a tab
                        // before the newline.
                        if (entry >= 0)
                        {
                            COutput.OutMsg(RJ(Junctions[entry].Number.ToString("0"), 6) + "    " + RJ((Junctions[entry].CH4Concentration * 100).ToString(".00"), 5) + " "
                                + RJ((Junctions[entry].ContamConcentration * 100).ToString(".0000"), 8) + "  "
                                + RJ(ConvertOutputUnits(ConversionType.Temperature, Junctions[entry].Temperature).ToString(".0"), 7) + "\r\n");

                            COutput.OutData(Junctions[entry].Number.ToString("0") + ", "
                                + (ConvertOutputUnits(ConversionType.Concentration, Junctions[entry].CH4Concentration) * 100).ToString("0.00") + ", "
                                + (ConvertOutputUnits(ConversionType.Concentration, Junctions[entry].ContamConcentration) * 100).ToString("0.0000") + ", "
                                + ConvertOutputUnits(ConversionType.Temperature, Junctions[entry].Temperature).ToString("0.0") + "\t\r\n");
                            CppSQL.WriteCRITICALJUNCTIONS(TimeAfterEvent + ", " + Junctions[entry].Number + ", '" + ActivePhase.ToString() + "', " + ConvertOutputUnits(ConversionType.Concentration, Junctions[entry].CH4Concentration, VDSOutputUnits) * 100 + ", "
                                + ConvertOutputUnits(ConversionType.Concentration, Junctions[entry].ContamConcentration, VDSOutputUnits) * 100 + ", " + ConvertOutputUnits(ConversionType.Temperature, Junctions[entry].Temperature, VDSOutputUnits));
                        }
                        // The no-critical-junctions message goes to the text stream only.
                        if (!headerWritten)
                        {
                            COutput.OutMsg("\r\n\r\n\r\n NO CRITICAL CONDITIONS IN JUNCTIONS WERE DETECTED.\r\n");
                        }
                    }
                }
                else if (section == 6)
                {
                    // Control-volume records print for any TransientState other than Transient.
                    // They go to the text stream only, with no data or database rows.
                    if (TransientState != (int)MFireTransientState.Transient)
                    {
                        headerWritten = false;
                        position = 0;

                        for (position = 0; position < NumOfAirways; position++)
                        {
                            // A negative ControlVolumeDataIndex means the airway has no record
                            // slot, and it is skipped without output. The header appears only once
                            // some airway has a slot.
                            entry = Airways[position].ControlVolumeDataIndex;
                            if (entry < 0)
                            {
                                continue;
                            }

                            if (!headerWritten)
                            {
                                COutput.OutMsg("\r\n\r\n\r\n                       DATA RECORD IN AIRWAYS\r\n\r\n" +
                                    " AIRWAY    DIST.  FROM   FRONT T    REAR T    FUME      CH4   AIR M (LB)\r\n\r\n");
                                headerWritten = true;
                            }
                            // ControlVolumeDataCount gives how many Iteration entries of the
                            // airway's record are filled.
                            counter = Airways[position].ControlVolumeDataCount;

                            if (counter > 0)
                            {
                                COutput.OutMsg(RJ(Airways[position].Number.ToString("0"), 6));
                                // Records print from the last filled one back to the first. The
                                // airway number shares the first line, and later lines are
                                // indented six spaces to stay aligned. Example: a count of 3
                                // prints items 2, 1 and 0.
                                index = counter - 1;
                                for (item = index; item >= 0; item -= 1)
                                {
                                    if (item < index)
                                    {
                                        COutput.OutMsg("      ");
                                    }
                                    // Each line shows the record's Length unconverted beside the
                                    // airway's start junction, then front and rear temperatures,
                                    // fume and CH4 as percentages, and converted air mass.
                                    COutput.OutMsg(RJ(ControlVolumes[entry].Iteration[item].Length.ToString(".00"), 10) + RJ(Airways[position].StartJunction.ToString("0"), 5) + "    "
                                        + RJ(ConvertOutputUnits(ConversionType.Temperature, ControlVolumes[entry].Iteration[item].Temperature).ToString(".00"), 7) + "  "
                                        + RJ(ConvertOutputUnits(ConversionType.Temperature, ControlVolumes[entry].AirTempRearSegment[item]).ToString(".00"), 8)
                                        + RJ((ControlVolumes[entry].Iteration[item].FumeConc * 100).ToString(".00"), 8) + "  "
                                        + RJ((ControlVolumes[entry].Iteration[item].CH4Conc * 100).ToString(".00"), 7)
                                        + RJ(ConvertOutputUnits(ConversionType.Mass, ControlVolumes[entry].Iteration[item].AirMass).ToString(".00"), 10) + "\r\n");
                                }
                                COutput.OutMsg("\r\n");
                                continue;
                            }

                            // An airway with a slot but a count of zero or less gets one summary
                            // line with its begin and end temperatures and end fume percentage.
                            COutput.OutMsg(RJ(Airways[position].Number.ToString("0"), 6) + "  " + "NO C.V. T(BGG)="
                                + RJ(ConvertOutputUnits(ConversionType.Temperature, Airways[position].RoadBegTemperature).ToString(".0"), 7) + ", T(END)="
                                + RJ(ConvertOutputUnits(ConversionType.Temperature, Airways[position].RoadEndTemperature).ToString(".0"), 7) + ",          FUME="
                                + RJ((ConvertOutputUnits(ConversionType.Concentration, Airways[position].RoadEndContamConc) * 100).ToString(".0000"), 8) + "%.\r\n\r\n");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The failure is logged with ERROR_MF severity before the same exception object is
                // thrown on to the caller.
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "\r\n CRITICAL PROBLEM IN MF2_OUTPUT. \r\n", true);
                throw e;
            }
        }
    }
}
