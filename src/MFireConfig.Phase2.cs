namespace MELVANIA
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Phase 2: time steps after the events
    /// </summary>
    public partial class MFireConfig
    {
        /// <summary>
        /// Seconds each fire has burned in phase 2, by airway number; sets the ramp over
        /// TransitionTime. Fires present at the first step burn at full rate from the start.
        /// </summary>
        private Dictionary<int, double> FireBurnTime;

        /// <summary>
        /// One time step of phase 2: the network and the temperature and gas part exchanged until
        /// the NVP correction per mesh is within 0.0002 in.w.g., the step committed into the *Bkp
        /// fields, then the reports that are due. False on an exception or a mesh error.
        /// </summary>
        internal unsafe bool DoMFire2(int start_time)
        {
            try
            {
                int t = Environment.TickCount;
                TimeAfterEvent += TimeSpanIncrement;
                DynamicIterationAccumulatedTime += TimeSpanIncrement;
                if (FireBurnTime == null)
                {
                    FireBurnTime = new Dictionary<int, double>();
                    for (int f = 0; f < NumOfFires; f++)
                    {
                        FireBurnTime[Fires[f].AirwayNo] = Fires[f].TransitionTime * 60.0;
                    }
                }

                if (MeshReformFlag == 1)
                {
                    if (!FormMeshes())
                    {
                        CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "MFire2: the meshes could not be formed again");
                        return false;
                    }

                    MeshReformFlag = 0;
                    WriteTiming(start_time, t, "2_FORMMESHES");
                }

                // A fixed pressure that an event gave a fan airway since the last step (one point,
                // so no curve) becomes the pressure that MF2_PARAM scales by temperature.
                for (int i = 0; i < NumOfAirways; i++)
                {
                    if (Airways[i].Type == (int)AirwayType.Fan && FanOfAirway(Airways[i].Number) < 0 && Airways[i].Resistance != Airways[i].ResistanceBkp)
                    {
                        Airways[i].StandardResistance = Airways[i].Resistance;
                    }
                }

                // Each airway gets a control volume while slots last; the others are omitted.
                for (int i = 0; i < NumOfAirways; i++)
                {
                    if (Airways[i].ControlVolumeDataIndex < 0 && LastControlVolumeIndex < ControlVolumes.Length)
                    {
                        ControlVolumeData d = ControlVolumes[LastControlVolumeIndex];
                        for (int k = 0; k < 10; k++)
                        {
                            d.Iteration[k] = new ControlVolumeIterationData();
                            d.IterationBkp[k] = new ControlVolumeIterationData();
                        }

                        d.AirTempFirstSegment = Airways[i].RoadBegTemperatureBkp;
                        d.AirTempFirstSegmentBkp = d.AirTempFirstSegment;
                        Airways[i].ControlVolumeDataIndex = LastControlVolumeIndex++;
                        Airways[i].ControlVolumeDataCount = 0;
                        Airways[i].ControlVolumeDataCountBkp = 0;
                    }
                }

                int[] start0 = new int[NumOfAirways];
                for (int i = 0; i < NumOfAirways; i++)
                {
                    start0[i] = Airways[i].StartJunction;
                }

                bool failed = false;
                for (DynamicIterationCounter = 1; ; DynamicIterationCounter++)
                {
                    if (DynamicIterationCounter > 1)
                    {
                        RestoreStep(start0);
                    }

                    if (TransientState != (int)MFireTransientState.Transient)
                    {
                        t = Environment.TickCount;
                        CorrectAirflows(DynamicIterationCounter == 1);
                        WriteTiming(start_time, t, "2_NETWORK");
                    }

                    t = Environment.TickCount;
                    BuildJunctionLists();
                    TransportStep(start0);
                    WriteTiming(start_time, t, "2_TRANSPORT");
                    if (TransientState == (int)MFireTransientState.Transient)
                    {
                        break;
                    }

                    // MF2_PARAM scales a Type 1 airway's StandardResistance as a fixed pressure: a
                    // fan with a curve keeps the pressure the network found on it.
                    t = Environment.TickCount;
                    double[] fanPressure = new double[NumOfAirways];
                    for (int i = 0; i < NumOfAirways; i++)
                    {
                        fanPressure[i] = Airways[i].Resistance;
                    }

                    MF2_PARAM();
                    for (int i = 0; i < NumOfAirways; i++)
                    {
                        if (Airways[i].Type == (int)AirwayType.Fan && FanOfAirway(Airways[i].Number) >= 0)
                        {
                            Airways[i].Resistance = fanPressure[i];
                        }
                    }

                    MF_NVP2();
                    WriteTiming(start_time, t, "2_PARAM");
                    for (int k = 0; k < 9; k++)
                    {
                        IterNVPVariation[k] = IterNVPVariation[k + 1];
                    }

                    IterNVPVariation[9] = NumOfMeshes > 0 ? SumOfNVPCorrection / NumOfMeshes : 0.0;
                    for (int i = 0; i < NumOfAirways; i++)
                    {
                        Array.Copy(Airways[i].IterAvgTemp, 1, Airways[i].IterAvgTemp, 0, 9);
                        Array.Copy(Airways[i].IterAvgFlowRate, 1, Airways[i].IterAvgFlowRate, 0, 9);
                        Airways[i].IterAvgTemp[9] = Airways[i].AverageTemperature;
                        Airways[i].IterAvgFlowRate[9] = Airways[i].FlowRate;
                    }

                    if (NumOfMeshes == 0 || SumOfNVPCorrection / NumOfMeshes <= 0.0002)
                    {
                        break;
                    }

                    if (DynamicIterationCounter >= MaxDynamicIterations)
                    {
                        failed = true;
                        break;
                    }
                }

                bool reversed = false;
                bool anyReversed = false;
                for (int i = 0; i < NumOfAirways; i++)
                {
                    reversed |= Airways[i].StartJunction != start0[i];
                    anyReversed |= Airways[i].StartJunction != Airways[i].StartJunctionBkp;
                }

                CommitStep(start0);
                Dictionary<int, double> burnTime = new Dictionary<int, double>();
                for (int f = 0; f < NumOfFires; f++)
                {
                    double burnt;
                    FireBurnTime.TryGetValue(Fires[f].AirwayNo, out burnt);
                    burnTime[Fires[f].AirwayNo] = burnt + TimeSpanIncrement;
                }

                FireBurnTime = burnTime;
                ShowDetailedData();

                t = Environment.TickCount;
                if (reversed)
                {
                    MF2_FWCTA();
                    for (int j = 0; j < NumOfJunctions; j++)
                    {
                        Junctions[j].Number = Math.Abs(Junctions[j].Number);
                    }

                    WriteTiming(start_time, t, "2_FWCTA");
                }

                double verboseSeconds = TimeIntervalForVerboseReport * 60.0;
                bool verbose = verboseSeconds > 0 && Math.Floor((TimeAfterEvent + 1e-6) / verboseSeconds) > Math.Floor((TimeAfterEvent - TimeSpanIncrement + 1e-6) / verboseSeconds);
                if (failed || TimeAfterEvent >= TimeSpan * 60.0 - 1e-6 || DynamicIterationAccumulatedTime >= TimeIntervalForReport * 60.0 - 1e-6)
                {
                    t = Environment.TickCount;
                    MF2_OUTPUT(4, (verbose || anyReversed) ? 5 : 0, DynamicIterationCounter);
                    MF2_OUTPUT(5, 0, DynamicIterationCounter);
                    DynamicIterationAccumulatedTime = 0.0;
                    WriteTiming(start_time, t, "2_OUTPUT");
                }

                if (verbose)
                {
                    MF2_OUTPUT(6, 0, DynamicIterationCounter);
                }

                return true;
            }
            catch (Exception ex)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "\r\n CRITICAL PROBLEM IN DoMFire2. \r\n" + ex.ToString(), true);
                return false;
            }
        }

        /// <summary>
        /// Puts back the start-of-step state from the *Bkp fields before another exchange of the
        /// same step. Airways keep the direction the network gave them (reversals are counted per
        /// exchange), so a turned airway starts from the negated airflow.
        /// </summary>
        private void RestoreStep(int[] start0)
        {
            for (int i = 0; i < NumOfAirways; i++)
            {
                Airway a = Airways[i];
                a.FlowRate = a.StartJunction == start0[i] ? a.FlowRateBkp : -a.FlowRateBkp;
                a.RoadBegTemperature = a.RoadBegTemperatureBkp;
                a.RoadEndTemperature = a.RoadEndTemperatureBkp;
                a.RoadEndContamConc = a.RoadEndContamConcBkp;
                a.RoadEndCH4Conc = a.RoadEndCH4ConcBkp;
                a.ControlVolumeDataFlag = a.ControlVolumeDataFlagBkp;
                a.ControlVolumeDataCount = a.ControlVolumeDataCountBkp;
                if (a.ControlVolumeDataIndex >= 0)
                {
                    ControlVolumeData d = ControlVolumes[a.ControlVolumeDataIndex];
                    for (int k = 0; k < 10; k++)
                    {
                        CopyRecord(d.IterationBkp[k], d.Iteration[k]);
                        d.AirTempRearSegment[k] = d.AirTempRearSegmentBkp[k];
                    }

                    d.AirTempFirstSegment = d.AirTempFirstSegmentBkp;
                }
            }

            for (int j = 0; j < NumOfJunctions; j++)
            {
                Junctions[j].Temperature = Junctions[j].TemperatureBkp;
                Junctions[j].ContamConcentration = Junctions[j].ContamConcentrationBkp;
                Junctions[j].CH4Concentration = Junctions[j].CH4ConcentrationBkp;
            }
        }

        /// <summary>
        /// Commits the step into the *Bkp fields; FlowRateDelta is the change of airflow over the
        /// step, counted in the step's starting direction.
        /// </summary>
        private void CommitStep(int[] start0)
        {
            for (int i = 0; i < NumOfAirways; i++)
            {
                Airway a = Airways[i];
                a.FlowRateDelta = a.StartJunction == start0[i] ? a.FlowRate - a.FlowRateBkp : a.FlowRate + a.FlowRateBkp;
                a.FlowRateBkp = a.FlowRate;
                a.RoadBegTemperatureBkp = a.RoadBegTemperature;
                a.RoadEndTemperatureBkp = a.RoadEndTemperature;
                a.RoadEndContamConcBkp = a.RoadEndContamConc;
                a.RoadEndCH4ConcBkp = a.RoadEndCH4Conc;
                a.ResistanceBkp = a.Resistance;
                a.AverageTemperatureBkp = a.AverageTemperature;
                a.ControlVolumeDataFlagBkp = a.ControlVolumeDataFlag;
                a.ControlVolumeDataCountBkp = a.ControlVolumeDataCount;
                if (a.ControlVolumeDataIndex >= 0)
                {
                    ControlVolumeData d = ControlVolumes[a.ControlVolumeDataIndex];
                    for (int k = 0; k < 10; k++)
                    {
                        CopyRecord(d.Iteration[k], d.IterationBkp[k]);
                        d.AirTempRearSegmentBkp[k] = d.AirTempRearSegment[k];
                    }

                    d.AirTempFirstSegmentBkp = d.AirTempFirstSegment;
                }
            }

            for (int j = 0; j < NumOfJunctions; j++)
            {
                Junctions[j].TemperatureBkp = Junctions[j].Temperature;
                Junctions[j].ContamConcentrationBkp = Junctions[j].ContamConcentration;
                Junctions[j].CH4ConcentrationBkp = Junctions[j].CH4Concentration;
            }
        }

        /// <summary>
        /// Copies one control-volume record.
        /// </summary>
        private static void CopyRecord(ControlVolumeIterationData from, ControlVolumeIterationData to)
        {
            to.Length = from.Length;
            to.Temperature = from.Temperature;
            to.FumeConc = from.FumeConc;
            to.CH4Conc = from.CH4Conc;
            to.AirMass = from.AirMass;
        }

        /// <summary>
        /// The temperature and gas part of one step: the airways in the order of the airflow (a
        /// junction is mixed once all the air entering it is known; in a recirculation loop the
        /// start-of-step values stand in), each moving its air over the step. StartJunction and the
        /// atmosphere junctions that no underground air reaches keep their values as boundaries.
        /// </summary>
        private unsafe void TransportStep(int[] start0)
        {
            Dictionary<int, int> junctionIdx = JunctionIndexes();

            // An airway turned round by the network starts again as one column: the air at its
            // old start is now at its end.
            for (int i = 0; i < NumOfAirways; i++)
            {
                Airway a = Airways[i];
                if (a.StartJunction != start0[i])
                {
                    int n = a.ControlVolumeDataCount;
                    if (n > 0)
                    {
                        ControlVolumeIterationData newest = ControlVolumes[a.ControlVolumeDataIndex].Iteration[n - 1];
                        a.RoadEndContamConc = newest.FumeConc;
                        a.RoadEndCH4Conc = newest.CH4Conc;
                    }

                    double temperature = a.RoadEndTemperature;
                    a.RoadEndTemperature = a.RoadBegTemperature;
                    a.RoadBegTemperature = temperature;
                    a.ControlVolumeDataCount = 0;
                    a.ControlVolumeDataFlag = 0;
                    if (a.ControlVolumeDataIndex >= 0)
                    {
                        ControlVolumes[a.ControlVolumeDataIndex].AirTempFirstSegment = temperature;
                    }
                }
            }

            int[] pending = new int[NumOfJunctions];
            bool[] done = new bool[NumOfAirways];
            int remaining = 0;
            for (int i = 0; i < NumOfAirways; i++)
            {
                if (Airways[i].FlowRate > 1e-6)
                {
                    pending[junctionIdx[Math.Abs(Airways[i].EndJunction)]]++;
                    remaining++;
                }
                else
                {
                    done[i] = true;
                }
            }

            while (remaining > 0)
            {
                int next = -1;
                for (int i = 0; i < NumOfAirways && next < 0; i++)
                {
                    if (!done[i] && pending[junctionIdx[Math.Abs(Airways[i].StartJunction)]] == 0)
                    {
                        next = i;
                    }
                }

                for (int i = 0; i < NumOfAirways && next < 0; i++)
                {
                    if (!done[i])
                    {
                        next = i;
                    }
                }

                done[next] = true;
                remaining--;
                AdvanceAirway(next, Junctions[junctionIdx[Math.Abs(Airways[next].StartJunction)]]);
                int end = junctionIdx[Math.Abs(Airways[next].EndJunction)];
                Junction jn = Junctions[end];
                // An atmosphere junction is an inlet unless air from underground reaches it, as in
                // the steady state.
                bool inlet = jn.IsInAtmosphere && jn.EnteringAirways.TrueForAll(e => Airways[e].FlowRate <= 1e-6 || Junctions[junctionIdx[Math.Abs(Airways[e].StartJunction)]].IsInAtmosphere);
                if (--pending[end] == 0 && Math.Abs(jn.Number) != StartJunction && !inlet)
                {
                    // The airway just moved brings air, so the mix is never empty.
                    MixJunction(jn, jn.EnteringAirways.FindAll(e => Airways[e].FlowRate > 1e-6));
                }
            }
        }

        /// <summary>
        /// Moves the air of one airway over the step. The air entering from the start junction
        /// (through the fire, if the airway holds one, and with the airway's CH4 emission) joins
        /// the newest record when it differs from it by less than the criteria, else starts a new
        /// record; the records then take the lengths MF2_COLUMN gives their air masses, cooling or
        /// warming toward the rock temperature on the way. The column ahead of the oldest record is
        /// the air at the end, which gives the RoadEnd values; records pushed past the end leave.
        /// </summary>
        private unsafe void AdvanceAirway(int i, Junction start)
        {
            Airway a = Airways[i];
            double q = a.FlowRate;
            double dt = TimeSpanIncrement;
            double tin = start.Temperature;
            double cin = start.ContamConcentration;
            double hin = start.CH4Concentration + a.CH4EmissionRateAirway / q;
            for (int f = 0; f < NumOfFires; f++)
            {
                if (Fires[f].AirwayNo == a.Number)
                {
                    BurnFire(Fires[f], q, dt, ref tin, ref cin, hin);
                    break;
                }
            }

            a.RoadBegTemperature = tin;
            a.FlowRateDamped = q;
            double ax1, ax2;
            MF2_KALPHA(TimeEquillibrium * 3600.0 + TimeAfterEvent, tin, &ax1, &ax2, i);
            a.CoeffOfAge = a.Biot * (1.0 - ax1);
            double absorp = -(a.Perimeter * a.Perimeter * a.ThermalConductivity * a.CoeffOfAge) /
                (a.CrossSectionalArea * q * ReferenceDensity * (a.AverageTemperature * 2.4E-05 + .2376) * 120.0);
            int cv = a.ControlVolumeDataIndex;
            if (cv < 0)
            {
                // No control volume is left for this airway: its air passes in one step.
                OmitRecord(i, tin, cin, hin);
                a.RoadEndTemperature = AlongAirway(a, absorp, tin, a.Length);
                a.RoadEndContamConc = cin;
                a.RoadEndCH4Conc = hin;
                return;
            }

            ControlVolumeData d = ControlVolumes[cv];
            int n = a.ControlVolumeDataCount;
            double massIn = q * ReferenceDensity * dt / 60.0;
            double tCrit = TemperatureCriteria > 0 ? TemperatureCriteria : 0.5;
            double fCrit = FumeCriteria > 0 ? FumeCriteria / 100.0 : 1e-5;
            double hCrit = CH4Criteria > 0 ? CH4Criteria / 100.0 : 1e-4;
            double[] oldRear = new double[10];
            for (int k = 0; k < n; k++)
            {
                oldRear[k] = d.Iteration[k + 1].Length;
            }

            double oldBaseRear = n > 0 ? d.Iteration[0].Length : 0.0;
            double rearT = n > 0 ? d.AirTempRearSegment[n - 1] : d.AirTempFirstSegment;
            double rearC = n > 0 ? d.Iteration[n - 1].FumeConc : a.RoadEndContamConc;
            double rearH = n > 0 ? d.Iteration[n - 1].CH4Conc : a.RoadEndCH4Conc;
            if (Math.Abs(tin - rearT) < tCrit && Math.Abs(cin - rearC) < fCrit && Math.Abs(hin - rearH) < hCrit)
            {
                if (n == 0)
                {
                    double mass = a.Length * a.CrossSectionalArea * ReferenceDensity;
                    double share = mass > massIn ? massIn / mass : 1.0;
                    d.AirTempFirstSegment = tin;
                    a.RoadEndContamConc += (cin - a.RoadEndContamConc) * share;
                    a.RoadEndCH4Conc += (hin - a.RoadEndCH4Conc) * share;
                }
                else
                {
                    ControlVolumeIterationData r = d.Iteration[n - 1];
                    r.FumeConc = (r.FumeConc * r.AirMass + cin * massIn) / (r.AirMass + massIn);
                    r.CH4Conc = (r.CH4Conc * r.AirMass + hin * massIn) / (r.AirMass + massIn);
                    r.AirMass += massIn;
                    d.AirTempRearSegment[n - 1] = tin;
                }
            }
            else
            {
                if (n == 9)
                {
                    // The arrays are full: the two neighbouring records closest to each other
                    // become one.
                    int m = 0;
                    double least = double.MaxValue;
                    for (int k = 0; k < n - 1; k++)
                    {
                        double gap = Math.Abs(d.Iteration[k].FumeConc - d.Iteration[k + 1].FumeConc) / fCrit +
                            Math.Abs(d.Iteration[k].CH4Conc - d.Iteration[k + 1].CH4Conc) / hCrit +
                            Math.Abs(d.Iteration[k].Temperature - d.Iteration[k + 1].Temperature) / tCrit;
                        if (gap < least)
                        {
                            least = gap;
                            m = k;
                        }
                    }

                    ControlVolumeIterationData r = d.Iteration[m];
                    ControlVolumeIterationData s = d.Iteration[m + 1];
                    OmitRecord(i, d.AirTempRearSegment[m + 1], s.FumeConc, s.CH4Conc);
                    r.FumeConc = (r.FumeConc * r.AirMass + s.FumeConc * s.AirMass) / (r.AirMass + s.AirMass);
                    r.CH4Conc = (r.CH4Conc * r.AirMass + s.CH4Conc * s.AirMass) / (r.AirMass + s.AirMass);
                    r.AirMass += s.AirMass;
                    d.AirTempRearSegment[m] = d.AirTempRearSegment[m + 1];
                    oldRear[m] = oldRear[m + 1];
                    for (int k = m + 1; k < n - 1; k++)
                    {
                        CopyRecord(d.Iteration[k + 1], d.Iteration[k]);
                        d.AirTempRearSegment[k] = d.AirTempRearSegment[k + 1];
                        oldRear[k] = oldRear[k + 1];
                    }

                    n--;
                }

                d.Iteration[n].AirMass = massIn;
                d.Iteration[n].FumeConc = cin;
                d.Iteration[n].CH4Conc = hin;
                d.AirTempRearSegment[n] = tin;
                oldRear[n] = 0.0;
                n++;
            }

            // Lengths from the start of the airway, newest record first.
            double pos = 0.0;
            double[] rear = new double[10];
            for (int k = n - 1; k >= 0; k--)
            {
                double length;
                double temperature = AlongAirway(a, absorp, d.AirTempRearSegment[k], pos - oldRear[k]);
                d.AirTempRearSegment[k] = temperature;
                rear[k] = pos;
                MF2_COLUMN(temperature, &length, i, cv, k);
                pos += length;
                d.Iteration[k].Length = pos;
                d.Iteration[k].Temperature = AlongAirway(a, absorp, temperature, length);
            }

            if (n == 0 || pos < a.Length)
            {
                d.AirTempFirstSegment = AlongAirway(a, absorp, d.AirTempFirstSegment, pos - oldBaseRear);
                a.RoadEndTemperature = AlongAirway(a, absorp, d.AirTempFirstSegment, a.Length - pos);
            }
            else
            {
                // The column ahead has left: the record now at the end becomes that column.
                int k = 0;
                while (rear[k] >= a.Length)
                {
                    k++;
                }

                d.AirTempFirstSegment = d.AirTempRearSegment[k];
                a.RoadEndTemperature = AlongAirway(a, absorp, d.AirTempRearSegment[k], a.Length - rear[k]);
                a.RoadEndContamConc = d.Iteration[k].FumeConc;
                a.RoadEndCH4Conc = d.Iteration[k].CH4Conc;
                for (int s = k + 1; s < n; s++)
                {
                    CopyRecord(d.Iteration[s], d.Iteration[s - k - 1]);
                    d.AirTempRearSegment[s - k - 1] = d.AirTempRearSegment[s];
                }

                n -= k + 1;
            }

            for (int k = n; k < 10; k++)
            {
                CopyRecord(new ControlVolumeIterationData(), d.Iteration[k]);
                d.AirTempRearSegment[k] = 0.0;
            }

            a.ControlVolumeDataCount = n;
            a.ControlVolumeDataFlag = n > 0 ? 1 : 0;
        }

        /// <summary>
        /// Temperature of air after the distance dx (ft) along airway a: exchange with the rock at
        /// the rate absorp (1/ft, as MF2_COLUMN's ABSORP) and the elevation term, the profile of the
        /// steady heat step.
        /// </summary>
        private double AlongAirway(Airway a, double absorp, double temperature, double dx)
        {
            double y = Math.Exp(absorp * dx);
            double p = a.ElevationDifference * dx / a.Length / ((temperature * 2.4E-05 + .2376) * 1556.52);
            return a.RockTemperature + (temperature - a.RockTemperature) * y - p * (1.0 + y);
        }

        /// <summary>
        /// The fire in an airway with airflow q (cfm): oxygen is consumed down to
        /// O2ConcLeavingFire, as far as the heat input asks (HeatInput / HeatPerCuFtO2) and the air
        /// reaching the fire carries; the heat and contaminant come from HeatPerCuFtO2 and
        /// ContamPerCuFtO2, or from the fixed HeatInput and ContamFlowRate (cfm) when those are
        /// zero. All ramp up over TransitionTime (min); the steady heat step passes a step long
        /// enough for the full rate. Sets O2BehindFire (%), ReducedHeatInput (BTU/min) and
        /// TemperatureBehindFire, and the air leaving the fire.
        /// </summary>
        private void BurnFire(Fire fire, double q, double dt, ref double temperature, ref double contam, double ch4)
        {
            double burnt = 0.0;
            FireBurnTime?.TryGetValue(fire.AirwayNo, out burnt);
            double ramp = fire.TransitionTime > 0 ? Math.Min(1.0, (burnt + dt) / (fire.TransitionTime * 60.0)) : 1.0;
            double o2In = 20.95 * Math.Max(0.0, 1.0 - contam - ch4);
            double o2Available = q * Math.Max(0.0, o2In - fire.O2ConcLeavingFire) / 100.0;
            double o2Used = 0.0;
            if (fire.HeatPerCuFtO2 > 0 && fire.HeatInput > 0)
            {
                o2Used = Math.Min(ramp * fire.HeatInput / fire.HeatPerCuFtO2, o2Available);
            }
            else if (fire.HeatPerCuFtO2 > 0 || fire.ContamPerCuFtO2 > 0)
            {
                o2Used = ramp * o2Available;
            }

            double heat = fire.HeatPerCuFtO2 > 0 ? o2Used * fire.HeatPerCuFtO2 : ramp * fire.HeatInput;
            double source = fire.ContamPerCuFtO2 > 0 ? o2Used * fire.ContamPerCuFtO2 : ramp * fire.ContamFlowRate;
            fire.O2BehindFire = o2In - 100.0 * o2Used / q;
            fire.ReducedHeatInput = heat;
            double rise = Math.Pow(temperature + 9900.0, 2) + 2.0 * heat / (q * ReferenceDensity * 24e-6);
            temperature = Math.Sqrt(Math.Max(rise, 9.4e+07)) - 9900.0;
            fire.TemperatureBehindFire = temperature;
            contam += source / q;
        }

        /// <summary>
        /// Lists a data record that found no room in the control-volume arrays (once per airway
        /// until the next report prints the list).
        /// </summary>
        private void OmitRecord(int i, double temperature, double contam, double ch4)
        {
            for (int k = 0; k < OmittedAirwayIndex; k++)
            {
                if (AirwaysOmitted[k].AirwayNo == i)
                {
                    return;
                }
            }

            if (OmittedAirwayIndex < AirwaysOmitted.Length)
            {
                AirwaysOmitted[OmittedAirwayIndex].AirwayNo = i;
                AirwaysOmitted[OmittedAirwayIndex].Temperature = temperature;
                AirwaysOmitted[OmittedAirwayIndex].FumeConc = contam;
                AirwaysOmitted[OmittedAirwayIndex].CH4Conc = ch4;
                OmittedAirwayIndex++;
            }
        }

        /// <summary>
        /// The detail of each airway flagged by a ShowDetailedJunctionOutput event, every step:
        /// its ends and records.
        /// </summary>
        private void ShowDetailedData()
        {
            for (int i = 0; i < NumOfAirways; i++)
            {
                Airway a = Airways[i];
                if (!a.CollectDetailedData)
                {
                    continue;
                }

                COutput.OutMsg("\r\n DETAIL AT " + RJ(TimeAfterEvent.ToString("0."), 6) + " SEC.  AIRWAY" + RJ(a.Number.ToString("0"), 6) + " FROM" + RJ(Math.Abs(a.StartJunction).ToString("0"), 6) +
                    " TO" + RJ(Math.Abs(a.EndJunction).ToString("0"), 6) + "  Q=" + RJ(ConvertOutputUnits(ConversionType.Airflow, a.FlowRate, OutputUnits).ToString("0."), 9) +
                    "  T(BEG)=" + RJ(ConvertOutputUnits(ConversionType.Temperature, a.RoadBegTemperature, OutputUnits).ToString(".00"), 8) +
                    "  T(END)=" + RJ(ConvertOutputUnits(ConversionType.Temperature, a.RoadEndTemperature, OutputUnits).ToString(".00"), 8) +
                    "  FUME=" + RJ((a.RoadEndContamConc * 100).ToString(".0000"), 8) + "%  CH4=" + RJ((a.RoadEndCH4Conc * 100).ToString(".00"), 6) + "%\r\n");
                for (int k = 0; k < a.ControlVolumeDataCount; k++)
                {
                    ControlVolumeIterationData r = ControlVolumes[a.ControlVolumeDataIndex].Iteration[k];
                    COutput.OutMsg("        RECORD" + RJ(k.ToString("0"), 3) + "  DIST.=" + RJ(ConvertOutputUnits(ConversionType.Length, r.Length, OutputUnits).ToString(".00"), 10) +
                        "  FRONT T=" + RJ(ConvertOutputUnits(ConversionType.Temperature, r.Temperature, OutputUnits).ToString(".00"), 8) +
                        "  FUME=" + RJ((r.FumeConc * 100).ToString(".0000"), 8) + "%  CH4=" + RJ((r.CH4Conc * 100).ToString(".00"), 6) + "%\r\n");
                }
            }
        }

    }
}
