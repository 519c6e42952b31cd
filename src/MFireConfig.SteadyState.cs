namespace MELVANIA
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// Steady state: the airflow network, fans, temperatures and gases (phases 1A and 1B)
    /// </summary>
    public partial class MFireConfig
    {
        /// <summary>
        /// Largest number of Hardy Cross sweeps in one call of CorrectAirflows
        /// </summary>
        private const int MaxNetworkSweeps = 500;

        /// <summary>
        /// A call of CorrectAirflows ends when no mesh is out of balance by more than this (in.w.g.)
        /// </summary>
        private const double NetworkTolerance = 0.00001;

        /// <summary>
        /// Below this airflow (cfm) an airway is taken as still air: no wall heat exchange is
        /// worked out and no source is added to it
        /// </summary>
        private const double StillAirFlow = 0.001;

        /// <summary>
        /// Phase 1A: the steady state before the events. False when validation or a step failed.
        /// </summary>
        internal bool DoMFire1a()
        {
            return SteadyState("1a_");
        }

        /// <summary>
        /// Phase 1B: the run's events are replayed on the second configuration, then the steady
        /// state is worked out again for the network after the events.
        /// </summary>
        internal void DoMFire1b(MFireEngine engine)
        {
            engine.ProcessCurrentEvents();
            MARKY = 1;
            if (!SteadyState("1b_"))
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "MFire1b was unsuccessful");
            }
        }

        /// <summary>
        /// The steady-state sequence shared by phases 1A and 1B; Prefix names the timing rows.
        /// </summary>
        private unsafe bool SteadyState(string Prefix)
        {
            int BaseStartTime = Environment.TickCount;
            int StepStartTime;
            if (!ValidationSuccessful)
            {
                return false;
            }
            try
            {
                int ErrorFlag = 0;
                int MaxAirwayNumber = 0;
                int Count = 0;
                StepStartTime = Environment.TickCount;
                MF1_CHECK1(&ErrorFlag, &MaxAirwayNumber, &Count);
                WriteTiming(BaseStartTime, StepStartTime, Prefix + "CHECK1");
                if (ErrorFlag != 0)
                {
                    CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "\r\n * ERROR *  AN AIRWAY HAS NO RESISTANCE AND NO DIMENSIONS, OR STARTS AND ENDS AT THE SAME JUNCTION.\r\n", true);
                    return false;
                }

                StepStartTime = Environment.TickCount;
                MF1_CCDATA(MARKY, &Count);
                MF1_CH4EVA();
                WriteTiming(BaseStartTime, StepStartTime, Prefix + "CCDATA");

                StepStartTime = Environment.TickCount;
                BuildJunctionLists();
                if (!FormMeshes())
                {
                    return false;
                }
                MF1_MBLNC();
                if (MARKY <= 0)
                {
                    ListMesh();
                }
                WriteTiming(BaseStartTime, StepStartTime, Prefix + "MESHES");

                int Iterations = 0;
                bool Converged = false;
                while (Iterations < MaxTemperatureIterations && !Converged)
                {
                    StepStartTime = Environment.TickCount;
                    CorrectAirflows(Iterations == 0);
                    WriteTiming(BaseStartTime, StepStartTime, Prefix + "NETWORK");

                    StepStartTime = Environment.TickCount;
                    SteadyHeatStep();
                    MF1_TEVAL();
                    MF_NVP2();
                    WriteTiming(BaseStartTime, StepStartTime, Prefix + "TEMPERATURE");

                    for (int k = 0; k < 9; k++)
                    {
                        IterNVPVariation[k] = IterNVPVariation[k + 1];
                    }
                    IterNVPVariation[9] = (NumOfMeshes > 0) ? SumOfNVPCorrection / NumOfMeshes : 0.0;
                    Iterations += 1;
                    Converged = (NumOfMeshes == 0 || SumOfNVPCorrection / NumOfMeshes <= 0.0002);
                }

                // The last round changed resistances and NVP: the network is balanced once more
                // with them, and the temperatures and gases follow the final airflows.
                StepStartTime = Environment.TickCount;
                CorrectAirflows(Iterations == 0);
                SteadyHeatStep();
                MF1_RGLT(MARKY);
                Count = 0;
                MF1_PREP(0, &Count);
                WriteTiming(BaseStartTime, StepStartTime, Prefix + "RGLT");

                StepStartTime = Environment.TickCount;
                ListJunctionAndAirways();
                COutput.OutMsg("\r\n\r\n\r\n\r\n                  STEADY STATE SIMULATION OUTPUT (" + ActivePhase.ToString() + ")\r\n");
                COutput.OutData("\"STEADY STATE SIMULATION OUTPUT\"\r\n");
                // MF2_OUTPUT reports a failure when the count reaches MaxDynamicIterations.
                int ReportedIterations = Converged ? Math.Min(Iterations, MaxDynamicIterations - 1) : Math.Max(Iterations, MaxDynamicIterations);
                MF2_OUTPUT(4, 0, ReportedIterations);
                MF2_OUTPUT(5, 0, ReportedIterations);
                WriteTiming(BaseStartTime, StepStartTime, Prefix + "OUTPUT");
                return true;
            }
            catch (Exception ex)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "\r\n CRITICAL PROBLEM IN THE STEADY STATE. \r\n" + ex.ToString(), true);
                return false;
            }
        }

        /// <summary>
        /// Forms the meshes: MF_ARR orders the airways, MF_BASE_SJPROCESS takes the spanning tree
        /// from the front of that order, and each chord makes one Mesh: MeshList[0] the chord (+1),
        /// then the tree path from its end junction back to its start junction, +1 where the airway
        /// points along the loop. The Base arrays and NXX follow the junction count. Each mesh's
        /// AccumulatedNVP starts from the current TemperatureByElevation. False on a mesh error.
        /// </summary>
        internal unsafe bool FormMeshes()
        {
            NXX = NumOfJunctions;
            if (BaseAirways == null || BaseAirways.Length != NumOfJunctions)
            {
                BaseStartJunctions = new int[NXX];
                BaseEndJunctions = new int[NXX];
                BaseAirways = new MeshEntry[NXX];
                for (int k = 0; k < NXX; k++)
                {
                    BaseAirways[k] = new MeshEntry();
                }
            }
            MF_ARR(this.NumOfFires, false);

            int[] AirwaysStartJunction = new int[NumOfAirways];
            int[] AirwaysStartJunctionBkp = new int[NumOfAirways];
            int[] AirwaysEndJunction = new int[NumOfAirways];
            int[] AirwaysType = new int[NumOfAirways];
            double[] AirwaysResistance = new double[NumOfAirways];
            double[] AirwaysFlowRate = new double[NumOfAirways];
            int[] JunctionNumber = new int[NumOfJunctions];
            double[] JunctionTemperature = new double[NumOfJunctions];
            int[] AirwayIndexes = new int[NXX];
            int[] FlowDirection = new int[NXX];
            WriteArrays(ref AirwaysStartJunction, ref AirwaysStartJunctionBkp, ref AirwaysType, ref AirwaysResistance,
                ref AirwaysFlowRate, ref JunctionNumber, ref JunctionTemperature);
            for (int i = 0; i < NumOfAirways; i++)
            {
                AirwaysEndJunction[i] = Airways[i].EndJunction;
            }
            int ErrorFlag = 0;
            MF_BASE_SJPROCESS(&ErrorFlag, ref AirwaysStartJunction, ref AirwaysEndJunction, ref AirwayIndexes, ref FlowDirection, ref AirwaysType);
            WriteBack(AirwaysStartJunction, AirwaysStartJunctionBkp, AirwaysType, AirwaysResistance, AirwaysFlowRate,
                JunctionNumber, JunctionTemperature);
            if (ErrorFlag != 0)
            {
                return false;
            }

            Dictionary<int, int> JunctionIndex = JunctionIndexes();
            // ParentBranch[j] is the tree branch from junction j towards the first junction.
            int[] ParentBranch = new int[NumOfJunctions];
            int[] Depth = new int[NumOfJunctions];
            bool[] InTree = new bool[NumOfAirways];
            for (int j = 0; j < NumOfJunctions; j++)
            {
                ParentBranch[j] = -1;
            }
            for (int k = 0; k < NumOfJunctions - 1; k++)
            {
                int Child = JunctionIndex[Math.Abs(BaseEndJunctions[k])];
                ParentBranch[Child] = k;
                Depth[Child] = Depth[JunctionIndex[Math.Abs(BaseStartJunctions[k])]] + 1;
                InTree[AirwayIndexes[k]] = true;
            }

            for (int m = 0; m < Meshes.Count; m++)
            {
                Meshes[m].Dispose();
            }
            Meshes.Clear();
            for (int c = 0; c < NumOfAirways; c++)
            {
                if (InTree[c])
                {
                    continue;
                }
                Mesh NewMesh = new Mesh();
                NewMesh.Number = Meshes.Count + 1;
                NewMesh.MeshList.Add(new MeshEntry { AirwayIndex = c, FlowDirection = 1 });
                int Up = JunctionIndex[Math.Abs(Airways[c].EndJunction)];
                int Down = JunctionIndex[Math.Abs(Airways[c].StartJunction)];
                List<MeshEntry> DownPath = new List<MeshEntry>();
                // Both ends climb towards the first junction until they meet; the loop runs up
                // from the chord's end and down to its start.
                while (Up != Down)
                {
                    if (Depth[Up] >= Depth[Down])
                    {
                        int k = ParentBranch[Up];
                        int a = BaseAirways[k].AirwayIndex;
                        NewMesh.MeshList.Add(new MeshEntry { AirwayIndex = a, FlowDirection = (Math.Abs(Airways[a].StartJunction) == Math.Abs(Junctions[Up].Number)) ? 1 : -1 });
                        Up = JunctionIndex[Math.Abs(BaseStartJunctions[k])];
                    }
                    else
                    {
                        int k = ParentBranch[Down];
                        int a = BaseAirways[k].AirwayIndex;
                        DownPath.Insert(0, new MeshEntry { AirwayIndex = a, FlowDirection = (Math.Abs(Airways[a].EndJunction) == Math.Abs(Junctions[Down].Number)) ? 1 : -1 });
                        Down = JunctionIndex[Math.Abs(BaseStartJunctions[k])];
                    }
                }
                NewMesh.MeshList.AddRange(DownPath);
                NewMesh.MeshListCount = NewMesh.MeshList.Count;
                double NVP = 0.0;
                for (int j = 0; j < NewMesh.MeshListCount; j++)
                {
                    NVP += Airways[NewMesh.MeshList[j].AirwayIndex].TemperatureByElevation * NewMesh.MeshList[j].FlowDirection;
                }
                NewMesh.AccumulatedNVP = NVP * -1.0 / 5.2;
                Meshes.Add(NewMesh);
            }
            NumOfMeshes = Meshes.Count;
            return true;
        }

        /// <summary>
        /// Fills each junction's EnteringAirways and ExitingAirways (airway indexes) with their
        /// counts, and SortedJunctionsNo / SortedJunctionsIx in list order.
        /// </summary>
        internal void BuildJunctionLists()
        {
            Dictionary<int, int> JunctionIndex = JunctionIndexes();
            for (int j = 0; j < NumOfJunctions; j++)
            {
                Junctions[j].EnteringAirways = new List<int>();
                Junctions[j].ExitingAirways = new List<int>();
            }
            for (int i = 0; i < NumOfAirways; i++)
            {
                Junctions[JunctionIndex[Math.Abs(Airways[i].StartJunction)]].ExitingAirways.Add(i);
                Junctions[JunctionIndex[Math.Abs(Airways[i].EndJunction)]].EnteringAirways.Add(i);
            }
            if (SortedJunctionsNo == null || SortedJunctionsNo.Length != NumOfJunctions)
            {
                SortedJunctionsNo = new int[NumOfJunctions];
                SortedJunctionsIx = new int[NumOfJunctions];
            }
            for (int j = 0; j < NumOfJunctions; j++)
            {
                Junctions[j].EnteringAirwayCount = Junctions[j].EnteringAirways.Count;
                Junctions[j].ExitingAirwayCount = Junctions[j].ExitingAirways.Count;
                SortedJunctionsNo[j] = Junctions[j].Number;
                SortedJunctionsIx[j] = j;
            }
        }

        /// <summary>
        /// Hardy Cross sweeps over the meshes: F = sum of dir*h - AccumulatedNVP, with h =
        /// R*Q*|Q|*1e-10, or -Resistance (the fan pressure) for a Type 1 airway; the chord and the
        /// mesh take dQ = -F / (sum of 2*R*|Q|*1e-10 - fan slopes). Fixed-flow chords keep their
        /// flow. Each sweep first puts the fans' pressures at their airflows into Resistance and
        /// ends with MF1_MBLNC. Afterwards an airway whose flow turned negative is re-oriented (not
        /// a fan airway, whose direction is the fan's) and counted in its reversal fields.
        /// FirstCall fits the fan curves again (iteration 0 of MF_SPLINE).
        /// </summary>
        internal unsafe void CorrectAirflows(bool FirstCall)
        {
            for (int Sweep = 0; Sweep < MaxNetworkSweeps; Sweep++)
            {
                SetFanPressures(FirstCall && Sweep == 0, Sweep + 1);
                double Worst = 0.0;
                for (int m = 0; m < NumOfMeshes; m++)
                {
                    Mesh ThisMesh = Meshes[m];
                    if (Airways[ThisMesh.MeshList[0].AirwayIndex].Type < 0)
                    {
                        continue;
                    }
                    double F = -ThisMesh.AccumulatedNVP;
                    double D = 0.0;
                    for (int j = 0; j < ThisMesh.MeshListCount; j++)
                    {
                        Airway ThisAirway = Airways[ThisMesh.MeshList[j].AirwayIndex];
                        if (ThisAirway.Type == (int)AirwayType.FixedResistance)
                        {
                            F -= ThisMesh.MeshList[j].FlowDirection * ThisAirway.Resistance;
                            int f = FanOfAirway(ThisAirway.Number);
                            if (f >= 0)
                            {
                                D -= Fans[f].Slope;
                            }
                        }
                        else
                        {
                            double Q = ThisAirway.FlowRate;
                            F += ThisMesh.MeshList[j].FlowDirection * ThisAirway.Resistance * Q * Math.Abs(Q) * 1.0E-10;
                            D += 2.0 * ThisAirway.Resistance * Math.Max(Math.Abs(Q), 1.0) * 1.0E-10;
                        }
                    }
                    Worst = Math.Max(Worst, Math.Abs(F));
                    if (D <= 0.0)
                    {
                        continue;
                    }
                    double DeltaQ = -F / D;
                    for (int j = 0; j < ThisMesh.MeshListCount; j++)
                    {
                        Airways[ThisMesh.MeshList[j].AirwayIndex].FlowRate += ThisMesh.MeshList[j].FlowDirection * DeltaQ;
                    }
                }
                MF1_MBLNC();
                if (Worst <= NetworkTolerance)
                {
                    break;
                }
            }

            bool Reversed = false;
            for (int i = 0; i < NumOfAirways; i++)
            {
                if (Airways[i].FlowRate >= 0.0 || Airways[i].Type == (int)AirwayType.Fan)
                {
                    continue;
                }
                int Junction = Airways[i].StartJunction;
                Airways[i].StartJunction = Airways[i].EndJunction;
                Airways[i].EndJunction = Junction;
                Airways[i].FlowRate = -Airways[i].FlowRate;
                Airways[i].ElevationDifference = -Airways[i].ElevationDifference;
                Airways[i].TemperatureByElevation = -Airways[i].TemperatureByElevation;
                Airways[i].SimulationReversals += 1;
                Airways[i].IntervalReversals += 1;
                for (int m = 0; m < NumOfMeshes; m++)
                {
                    for (int j = 0; j < Meshes[m].MeshListCount; j++)
                    {
                        if (Meshes[m].MeshList[j].AirwayIndex == i)
                        {
                            Meshes[m].MeshList[j].FlowDirection = -Meshes[m].MeshList[j].FlowDirection;
                        }
                    }
                }
                Reversed = true;
            }
            if (Reversed)
            {
                // A reversed chord turns its whole loop round, so that MeshList[0] keeps +1.
                for (int m = 0; m < NumOfMeshes; m++)
                {
                    if (Meshes[m].MeshList[0].FlowDirection < 0)
                    {
                        for (int j = 0; j < Meshes[m].MeshListCount; j++)
                        {
                            Meshes[m].MeshList[j].FlowDirection = -Meshes[m].MeshList[j].FlowDirection;
                        }
                        Meshes[m].AccumulatedNVP = -Meshes[m].AccumulatedNVP;
                    }
                }
                BuildJunctionLists();
            }
        }

        /// <summary>
        /// Puts each fan's pressure at its airway's airflow into the airway's Resistance: one data
        /// point through SJ_CONSTANTPRESSURE, CurveFittingMethod 0 through MF_SPLINE (Iteration, or
        /// 0 to fit the spline), any other method through SJ_FANFIT with a fitted Regression. The
        /// pressure is corrected to the temperature at the fan's inlet junction.
        /// </summary>
        private unsafe void SetFanPressures(bool Fit, int Iteration)
        {
            Dictionary<int, int> JunctionIndex = JunctionIndexes();
            for (int f = 0; f < NumOfFans; f++)
            {
                int i = GetAirwayIndex(Fans[f].AirwayNo);
                if (i < 0 || Airways[i].Type != (int)AirwayType.Fan)
                {
                    continue;
                }
                double Q = Airways[i].FlowRate;
                double T = Junctions[JunctionIndex[Math.Abs(Airways[i].StartJunction)]].Temperature;
                double Pressure = 0.0;
                if (Fans[f].DataCount == 1)
                {
                    SJ_CONSTANTPRESSURE(f, Q, &Pressure, T, false);
                }
                else if (Fans[f].CurveFittingMethod == 0)
                {
                    MF_SPLINE(f, Q, &Pressure, T, (Fit || Fans[f].CurveFittingDone == 0) ? 0 : Iteration, false);
                }
                else
                {
                    if (Fit || Fans[f].FanRegression == null)
                    {
                        Fans[f].FanRegression = new Regression(Fans[f]);
                    }
                    Regression.XIntercept = Fans[f].AirFlowData[0];
                    Regression.YIntercept = Fans[f].AirFlowData[Fans[f].DataCount - 1];
                    SJ_FANFIT(f, Q, &Pressure, T, false);
                    // SJ_FANFIT leaves a token slope; the curve's own (at the nearest end outside
                    // the curve) lets Hardy Cross settle on it, as the spline's does.
                    double QOnCurve = Math.Min(Math.Max(Q, Regression.XIntercept), Regression.YIntercept);
                    Fans[f].Slope = (Fans[f].FanRegression.RegVal(QOnCurve + 1.0) - Fans[f].FanRegression.RegVal(QOnCurve - 1.0)) / 2.0;
                }
                Airways[i].Resistance = Pressure;
            }
        }

        /// <summary>
        /// The steady heat and gas step. Junctions are taken in the order the air reaches them;
        /// each mixes the air of its entering airways weighted by airflow (TotalAirFlow,
        /// TotalHeat, TotalContaminant, TotalCH4). StartJunction (at StartJunctionTemperature)
        /// and the atmosphere junctions where air enters (no air from underground reaches them)
        /// are boundaries holding fresh air at their own temperature. Each airway takes its
        /// RoadBegTemperature from the junction the air comes from; the wall heat exchange with
        /// MF1_KALPHA's ratio sets TemperatureExponent, and the exit temperature follows the
        /// profile that MF1_TEVAL averages. CH4EmissionRateAirway and a fire's HeatInput and
        /// ContamFlowRate are added; the RoadEnd values are what leaves the airway. Where air
        /// recirculates the sweep is repeated until the values settle.
        /// </summary>
        internal unsafe void SteadyHeatStep()
        {
            Dictionary<int, int> JunctionIndex = JunctionIndexes();
            // The airways that carry air out of and into each junction, by the sign of the flow.
            int[] From = new int[NumOfAirways];
            int[] To = new int[NumOfAirways];
            List<int>[] Leaving = new List<int>[NumOfJunctions];
            List<int>[] Entering = new List<int>[NumOfJunctions];
            bool[] Boundary = new bool[NumOfJunctions];
            for (int j = 0; j < NumOfJunctions; j++)
            {
                Leaving[j] = new List<int>();
                Entering[j] = new List<int>();
            }
            for (int i = 0; i < NumOfAirways; i++)
            {
                int S = JunctionIndex[Math.Abs(Airways[i].StartJunction)];
                int E = JunctionIndex[Math.Abs(Airways[i].EndJunction)];
                From[i] = (Airways[i].FlowRate >= 0.0) ? S : E;
                To[i] = (Airways[i].FlowRate >= 0.0) ? E : S;
                Leaving[From[i]].Add(i);
                if (Math.Abs(Airways[i].FlowRate) > StillAirFlow)
                {
                    Entering[To[i]].Add(i);
                }
            }
            for (int j = 0; j < NumOfJunctions; j++)
            {
                // An atmosphere junction is an inlet unless air from underground reaches it.
                Boundary[j] = Math.Abs(Junctions[j].Number) == StartJunction || Junctions[j].IsInAtmosphere;
                for (int k = 0; k < Entering[j].Count && Boundary[j] && Math.Abs(Junctions[j].Number) != StartJunction; k++)
                {
                    Boundary[j] = Junctions[From[Entering[j][k]]].IsInAtmosphere;
                }
                if (Boundary[j])
                {
                    if (Math.Abs(Junctions[j].Number) == StartJunction)
                    {
                        Junctions[j].Temperature = StartJunctionTemperature;
                    }
                    Junctions[j].ContamConcentration = 0.0;
                    Junctions[j].CH4Concentration = Junctions[j].CH4InitialConc / 100.0;
                }
            }

            for (int Pass = 0; Pass < 100; Pass++)
            {
                int[] Waiting = new int[NumOfJunctions];
                for (int j = 0; j < NumOfJunctions; j++)
                {
                    Waiting[j] = Boundary[j] ? 0 : Entering[j].Count;
                }
                bool[] Done = new bool[NumOfJunctions];
                Queue<int> Ready = new Queue<int>();
                for (int j = 0; j < NumOfJunctions; j++)
                {
                    if (Waiting[j] == 0)
                    {
                        Ready.Enqueue(j);
                    }
                }
                bool Recirculation = false;
                double Change = 0.0;
                for (int n = 0; n < NumOfJunctions; n++)
                {
                    int J = -1;
                    while (Ready.Count > 0 && J < 0)
                    {
                        J = Ready.Dequeue();
                        if (Done[J])
                        {
                            J = -1;
                        }
                    }
                    if (J < 0)
                    {
                        // Air recirculates: the loop is entered at the first junction left, with
                        // the values its airways had at the end of the last pass.
                        Recirculation = true;
                        for (J = 0; Done[J]; J++)
                        {
                        }
                    }
                    Done[J] = true;
                    if (!Boundary[J])
                    {
                        Change = Math.Max(Change, MixJunction(Junctions[J], Entering[J]));
                    }
                    foreach (int i in Leaving[J])
                    {
                        SteadyAirway(i, Junctions[J]);
                        if (Math.Abs(Airways[i].FlowRate) > StillAirFlow && !Boundary[To[i]])
                        {
                            Waiting[To[i]] -= 1;
                            if (Waiting[To[i]] == 0)
                            {
                                Ready.Enqueue(To[i]);
                            }
                        }
                    }
                }
                if (!Recirculation || Change < 1.0E-7)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Mixes the air of the Entering airways by airflow; a junction no air enters keeps its
        /// temperature and its initial CH4. Returns how far the values moved.
        /// </summary>
        private double MixJunction(Junction ThisJunction, List<int> Entering)
        {
            ThisJunction.TotalAirFlow = 0.0;
            ThisJunction.TotalHeat = 0.0;
            ThisJunction.TotalContaminant = 0.0;
            ThisJunction.TotalCH4 = 0.0;
            foreach (int i in Entering)
            {
                double Q = Math.Abs(Airways[i].FlowRate);
                ThisJunction.TotalAirFlow += Q;
                ThisJunction.TotalHeat += Q * Airways[i].RoadEndTemperature;
                ThisJunction.TotalContaminant += Q * Airways[i].RoadEndContamConc;
                ThisJunction.TotalCH4 += Q * Airways[i].RoadEndCH4Conc;
            }
            double Old = ThisJunction.Temperature + ThisJunction.ContamConcentration + ThisJunction.CH4Concentration;
            if (ThisJunction.TotalAirFlow > 0.0)
            {
                ThisJunction.Temperature = ThisJunction.TotalHeat / ThisJunction.TotalAirFlow;
                ThisJunction.ContamConcentration = ThisJunction.TotalContaminant / ThisJunction.TotalAirFlow;
                ThisJunction.CH4Concentration = ThisJunction.TotalCH4 / ThisJunction.TotalAirFlow;
            }
            else
            {
                ThisJunction.ContamConcentration = 0.0;
                ThisJunction.CH4Concentration = ThisJunction.CH4InitialConc / 100.0;
            }
            return Math.Abs(ThisJunction.Temperature + ThisJunction.ContamConcentration + ThisJunction.CH4Concentration - Old);
        }

        /// <summary>
        /// Temperature, contaminant and CH4 along airway I for the air coming from junction
        /// Inlet. The exit temperature is Tr + (T0 - Tr)*Y - P*(1 + Y), with Y = exp(-R), R =
        /// TemperatureExponent*Length/cp and P = dZ/(cp*1556.52): the profile whose mean is
        /// MF1_TEVAL's AverageTemperature. A fire burns as in phase 2 at its full rate (BurnFire);
        /// the air behind it is the RoadBegTemperature that the heat-source report shows.
        /// </summary>
        private unsafe void SteadyAirway(int I, Junction Inlet)
        {
            Airway ThisAirway = Airways[I];
            double Q = Math.Abs(ThisAirway.FlowRate);
            double T0 = Inlet.Temperature;
            double Ratio = 0.0;
            double SpecificHeat = 0.24;
            ThisAirway.RoadBegTemperature = T0;
            ThisAirway.RoadEndContamConc = Inlet.ContamConcentration;
            ThisAirway.RoadEndCH4Conc = Inlet.CH4Concentration;
            if (Q > StillAirFlow)
            {
                // MF1_KALPHA reads the airflow from the airway and needs it positive.
                double FlowRate = ThisAirway.FlowRate;
                ThisAirway.FlowRate = Q;
                MF1_KALPHA(T0, &Ratio, &SpecificHeat, I);
                ThisAirway.FlowRate = FlowRate;
                // Heat transfer coefficient (BTU/ft2/h/F) from the Biot number; the rock's share
                // left after the wall has cooled is 1 - Ratio. Per pound of air and foot.
                double Coefficient = ThisAirway.Biot * ThisAirway.ThermalConductivity * ThisAirway.Perimeter / (ThisAirway.CrossSectionalArea * 2.0);
                ThisAirway.TemperatureExponent = Coefficient * (1.0 - Ratio) * ThisAirway.Perimeter / (ReferenceDensity * Q * 60.0);
                ThisAirway.RoadEndCH4Conc += ThisAirway.CH4EmissionRateAirway / Q;
            }
            else
            {
                // Still air takes the rock temperature.
                ThisAirway.TemperatureExponent = SpecificHeat * 25.0 / ThisAirway.Length;
            }
            double Rise = (ThisAirway.FlowRate >= 0.0) ? ThisAirway.ElevationDifference : -ThisAirway.ElevationDifference;
            double T1 = T0;
            for (int k = 0; k < 3; k++)
            {
                double Cp = (T0 + T1) * 1.2E-05 + 0.2376;
                double R = ThisAirway.TemperatureExponent * ThisAirway.Length / Cp;
                double Y = (R >= 25.0) ? 0.0 : Math.Exp(-R);
                double P = Rise / (Cp * 1556.52);
                T1 = ThisAirway.RockTemperature + (T0 - ThisAirway.RockTemperature) * Y - P * (1.0 + Y);
            }
            for (int f = 0; f < NumOfFires; f++)
            {
                if (Fires[f].AirwayNo == 0 || Fires[f].AirwayNo != ThisAirway.Number || Q <= StillAirFlow)
                {
                    continue;
                }
                double Contam = ThisAirway.RoadEndContamConc;
                BurnFire(Fires[f], Q, double.MaxValue, ref T1, ref Contam, ThisAirway.RoadEndCH4Conc);
                ThisAirway.RoadEndContamConc = Contam;
                ThisAirway.RoadBegTemperature = T1;
            }
            ThisAirway.RoadEndTemperature = T1;
        }

        /// <summary>
        /// Junction list index by junction number
        /// </summary>
        private Dictionary<int, int> JunctionIndexes()
        {
            Dictionary<int, int> JunctionIndex = new Dictionary<int, int>();
            for (int j = 0; j < NumOfJunctions; j++)
            {
                JunctionIndex[Math.Abs(Junctions[j].Number)] = j;
            }
            return JunctionIndex;
        }

        /// <summary>
        /// Index of the fan on the airway of this number, -1 when there is none
        /// </summary>
        private int FanOfAirway(int AirwayNumber)
        {
            for (int f = 0; f < NumOfFans; f++)
            {
                if (Fans[f].AirwayNo == AirwayNumber)
                {
                    return f;
                }
            }
            return -1;
        }
    }
}
