/*
 * Orders airways for the network solution, picks the spanning tree that this order gives, and
 * supports the fan and mesh steps that follow. MF_ARR fills AirwaysSortedByRQ with the non-fan
 * airways it keeps in index order first, then the rest by rising |Resistance × FlowRate|, and
 * negative-Type and fan airways at the back. MF_BASE_SJPROCESS then takes tree branches from the
 * front of that order, so airways near the back tend to become chords. WriteArrays and WriteBack
 * copy airway and junction fields out to parallel arrays and back again, and WriteBaseMemory dumps
 * such arrays to a text file. SJ_FANFIT and SJ_CONSTANTPRESSURE give a fan's pressure for a flow
 * and log it, and MF_NVP2 recomputes each mesh's AccumulatedNVP.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace MELVANIA
{
    public partial class MFireConfig : IDisposable
    {
        /// <summary>
        /// Fills AirwaysSortedByRQ from both ends and uses airway Type as scratch: candidates for
        /// the middle are marked 2 and reset to 0 once placed, and fire airways are marked 10 at
        /// the end. Example with JWFANBYTOPO true: airways 0 (Type 0, |RQ| 4), 1 (Type -1), 2 (Type
        /// 0, |RQ| 1), 3 (Type 1), 4 (Type 1, named by a fan) give [3, 2, 0, 4, 1].
        /// </summary>
        private void MF_ARR(int NumOfFires, bool JWFANBYTOPO)
        {
            int SortedAirwayIndex;
            int i;
            int FirstIndexOfPotential;
            bool CandidateFound;
            bool IsFanAirway;
            int j;
            int SmallestAirway = 0;
            SortedAirwayIndex = 0;
            // Back cursor: entries are written from the last slot downward, while
            // SortedAirwayIndex fills from slot 0 upward.
            FirstIndexOfPotential = this.NumOfAirways - 1;
            try
            {
                for (i = 0; i < this.NumOfAirways; i++)
                {
                    // Negative-Type airways go straight to the back, in the order they are met.
                    if (this.Airways[i].Type < 0)
                    {
                        this.AirwaysSortedByRQ[FirstIndexOfPotential] = i;
                        FirstIndexOfPotential -= 1;
                    }
                    else if (this.Airways[i].Type != 0 && this.Airways[i].Type != 10)
                    {
                        // An airway counts as a fan airway when some fan names its Number and
                        // either JWFANBYTOPO is set or its Type is AirwayType.Fan; fan airways are
                        // left for the fan pass below, and the others go to the front in index
                        // order.
                        IsFanAirway = false;
                        for (j = 0; j < NumOfFans; j++)
                        {
                            if (this.Fans[j].AirwayNo == this.Airways[i].Number
                                && (JWFANBYTOPO || this.Airways[i].Type == (int)AirwayType.Fan))
                            {
                                IsFanAirway = true;
                                break;
                            }
                        }
                        if (!IsFanAirway)
                        {
                            AirwaysSortedByRQ[SortedAirwayIndex] = i;
                            SortedAirwayIndex += 1;
                        }
                    }
                    else
                    {
                        // Type 0 and Type 10 airways get |Resistance × FlowRate| stored as their
                        // sort key and are marked with Type 2, which the selection loop below
                        // looks for.
                        this.Airways[i].ResistanceXFlowRate = Module1.abs(this.Airways[i].Resistance * this.Airways[i].FlowRate);
                        this.Airways[i].Type = 2;
                    }
                }
                // Second pass puts fan airways at the back, after the negative-Type ones, resets
                // each matching fan's Slope and CharacteristicsExceeded and points its
                // FanCharacteristic at the airway index; because of the break, only the first
                // matching fan per airway is updated.
                if (NumOfFans > 0)
                {
                    i = 0;
                    while (i < NumOfAirways)
                    {
                        j = 0;
                        while (j < NumOfFans)
                        {
                            if (this.Fans[j].AirwayNo == this.Airways[i].Number)
                            {
                                if (JWFANBYTOPO || this.Airways[i].Type == (int)AirwayType.Fan)
                                {
                                    this.Fans[j].Slope = 0.0;
                                    this.Fans[j].CharacteristicsExceeded = 0;
                                    this.Fans[j].FanCharacteristic = i;
                                    this.AirwaysSortedByRQ[FirstIndexOfPotential] = i;
                                    FirstIndexOfPotential -= 1;
                                    break;
                                }
                            }
                            j += 1;
                        }
                        i += 1;
                    }
                }
                // Fills the slots between the two cursors by selection: each round scans all
                // airways for the Type >= 2 one with the smallest ResistanceXFlowRate (the first
                // one wins a tie) and puts it at the front cursor, until SortedAirwayIndex passes
                // FirstIndexOfPotential.
                if (FirstIndexOfPotential > SortedAirwayIndex - 1)
                {
                    do
                    {
                        CandidateFound = false;
                        for (i = 0; i < this.NumOfAirways; i++)
                        {
                            if (this.Airways[i].Type >= 2)
                            {
                                if (!CandidateFound)
                                {
                                    SmallestAirway = i;
                                    CandidateFound = true;
                                }
                                if (this.Airways[SmallestAirway].ResistanceXFlowRate
                                    > this.Airways[i].ResistanceXFlowRate)
                                {
                                    SmallestAirway = i;
                                }
                            }
                        }
                        this.AirwaysSortedByRQ[SortedAirwayIndex] = SmallestAirway;
                        SortedAirwayIndex += 1;
                        // Setting Type to 0 drops the placed airway out of later rounds, which is
                        // why the airways placed here leave this method with Type 0 rather than 2.
                        this.Airways[SmallestAirway].Type = 0;
                    } while (FirstIndexOfPotential + 1 > SortedAirwayIndex);
                }
                // Fire airways are marked Type 10 after sorting, so on the next call they go
                // through the same branch as Type 0 airways; for each fire, only the first airway
                // with a matching Number is marked.
                if (NumOfFires > 0)
                {
                    for (j = 0; j < this.NumOfFires; j++)
                    {
                        for (i = 0; i < NumOfAirways; i++)
                        {
                            if (this.Fires[j].AirwayNo == this.Airways[i].Number)
                            {
                                this.Airways[i].Type = 10;
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The error is logged here and the exception is thrown again to the caller.
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "\r\n CRITICAL PROBLEM in MF_ARR. \r\n", true);
                throw ex;
            }
        }
        /// <summary>
        /// Writes each array as a section: a header line with the name and element count, then one
        /// line per element holding its zero-based index, one-based index and value, three spaces
        /// apart. The airway sections (start and end junction, type, number, resistance) take their
        /// count from tAirwaysStartJunction.Length, so those arrays must be at least that long,
        /// while the other sections use their own length. Resistance is written with three
        /// decimals, e.g. 0.12345 becomes 0.123.
        /// </summary>
        private void WriteBaseMemory(string filename, int[] tAirwaysSortedByRQ, int[] tAirwaysStartJunction, int[] tAirwaysEndJunction,
            int[] tBaseStartJunctions, int[] tBaseEndJunctions, int[] tBaseAirways, int[] tBaseFlowDirection,
            int[] tAirwaysType, int[] tAirwaysNumber, double[] tAirwaysResistance)
        {
            int NumberOfAirways;
            // This StreamWriter constructor creates the file or overwrites an existing one.
            StreamWriter BaseMemoryStreamWriter = new StreamWriter(filename);
            NumberOfAirways = tAirwaysStartJunction.Length;
            BaseMemoryStreamWriter.WriteLine("AirwaysSortedByRQ   " + tAirwaysSortedByRQ.Length);
            if (tAirwaysSortedByRQ.Length > 0)
            {
                int k = 0;
                do
                {
                    String space = "   ";
                    BaseMemoryStreamWriter.WriteLine("AirwaysSortedByRQ   " + k + space + (k + 1) + space + tAirwaysSortedByRQ[k]);
                    k = k + 1;
                } while (k < tAirwaysSortedByRQ.Length);
            }
            BaseMemoryStreamWriter.WriteLine("AirwaysStartJunction   " + NumberOfAirways);
            int i = 0;
            if (i < NumberOfAirways)
            {
                do
                {
                    String space = "   ";
                    BaseMemoryStreamWriter.WriteLine("AirwaysStartJunction   " + i + space + (i + 1) + space + tAirwaysStartJunction[i]);
                    i = i + 1;
                } while (i < NumberOfAirways);
            }
            BaseMemoryStreamWriter.WriteLine("AirwaysEndJunction   " + NumberOfAirways);
            i = 0;
            if (i < NumberOfAirways)
            {
                do
                {
                    String space = "   ";
                    BaseMemoryStreamWriter.WriteLine("AirwaysEndJunction   " + i + space + (i + 1) + space + tAirwaysEndJunction[i]);
                    i = i + 1;
                } while (i < NumberOfAirways);
            }
            BaseMemoryStreamWriter.WriteLine("BaseStartJunctions   " + tBaseStartJunctions.Length);
            if (tBaseStartJunctions.Length > 0)
            {
                int k = 0;
                do
                {
                    String space = "   ";
                    BaseMemoryStreamWriter.WriteLine("BaseStartJunctions   " + k + space + (k + 1) + space + tBaseStartJunctions[k]);
                    k = k + 1;
                } while (k < tBaseStartJunctions.Length);
            }
            BaseMemoryStreamWriter.WriteLine("BaseEndJunctions   " + tBaseEndJunctions.Length);
            if (tBaseEndJunctions.Length > 0)
            {
                int k = 0;
                do
                {
                    String space = "   ";
                    BaseMemoryStreamWriter.WriteLine("BaseEndJunctions   " + k + space + (k + 1) + space + tBaseEndJunctions[k]);
                    k = k + 1;
                } while (k < tBaseEndJunctions.Length);
            }
            BaseMemoryStreamWriter.WriteLine("BaseAirways   AirwayIndex   " + tBaseAirways.Length);
            if (tBaseAirways.Length > 0)
            {
                int k = 0;
                do
                {
                    String space = "   ";
                    BaseMemoryStreamWriter.WriteLine("BaseAirways   AirwayIndex   " + k + space + (k + 1) + space + tBaseAirways[k]);
                    k = k + 1;
                } while (k < tBaseAirways.Length);
            }
            BaseMemoryStreamWriter.WriteLine("BaseAirways   FlowDirection   " + tBaseFlowDirection.Length);
            if (tBaseFlowDirection.Length > 0)
            {
                int k = 0;
                do
                {
                    String space = "   ";
                    BaseMemoryStreamWriter.WriteLine("BaseAirways   FlowDirection   " + k + space + (k + 1) + space + tBaseFlowDirection[k]);
                    k = k + 1;
                } while (k < tBaseFlowDirection.Length);
            }
            BaseMemoryStreamWriter.WriteLine("Airways   Type   " + NumberOfAirways);
            i = 0;
            if (i < NumberOfAirways)
            {
                do
                {
                    String space = "   ";
                    BaseMemoryStreamWriter.WriteLine("Airways   Type   " + i + space + (i + 1) + space + tAirwaysType[i]);
                    i = i + 1;
                } while (i < NumberOfAirways);
            }
            BaseMemoryStreamWriter.WriteLine("Airways   Number   " + NumberOfAirways);
            i = 0;
            if (i < NumberOfAirways)
            {
                do
                {
                    String space = "   ";
                    BaseMemoryStreamWriter.WriteLine("Airways   Number   " + i + space + (i + 1) + space + tAirwaysNumber[i]);
                    i = i + 1;
                } while (i < NumberOfAirways);
            }
            BaseMemoryStreamWriter.WriteLine("Airways   Resistance   " + NumberOfAirways);
            i = 0;
            if (i < NumberOfAirways)
            {
                do
                {
                    String space = "   ";
                    BaseMemoryStreamWriter.WriteLine("Airways   Resistance   " + i + space + (i + 1) + space + tAirwaysResistance[i].ToString("F3"));
                    i = i + 1;
                } while (i < NumberOfAirways);
            }
            // Close flushes the buffered lines to the file.
            BaseMemoryStreamWriter.Close();
            Console.WriteLine("Done Writing " + filename);
        }

        /// <summary>
        /// Copies each airway's StartJunction, StartJunctionBkp, Type, Resistance and FlowRate, and
        /// each junction's Number and Temperature, into the given arrays at the same index. Only
        /// elements are written and the arrays themselves are not replaced, so each array must be
        /// at least as long as its count. WriteBack does the reverse copy.
        /// </summary>
        private void WriteArrays(ref int[] AirwaysStartJunction, ref int[] AirwaysStartJunctionBkp,
           ref int[] AirwaysType, ref double[] AirwaysResistance, ref double[] AirwaysFlowRate,
           ref int[] JunctionNumber, ref double[] JunctionTemperature)
        {
            int i;
            int MaxIndex;
            i = 0;
            while (true)
            {
                int NumOfTemporaryAirways = NumOfAirways;
                int NumOfTemporaryJunctions = NumOfJunctions;
                // One loop serves both groups: with 7 airways and 5 junctions, indexes 0–4 copy
                // both and indexes 5–6 copy airways only.
                if (NumOfTemporaryAirways > NumOfTemporaryJunctions)
                {
                    MaxIndex = NumOfTemporaryAirways;
                }
                else
                {
                    MaxIndex = NumOfTemporaryJunctions;
                }
                if (i >= MaxIndex)
                {
                    break;
                }
                if (i < NumOfTemporaryAirways)
                {
                    AirwaysStartJunction[i] = Airways[i].StartJunction;
                    AirwaysStartJunctionBkp[i] = Airways[i].StartJunctionBkp;
                    AirwaysType[i] = Airways[i].Type;
                    AirwaysResistance[i] = Airways[i].Resistance;
                    AirwaysFlowRate[i] = Airways[i].FlowRate;
                }
                if (i < NumOfTemporaryJunctions)
                {
                    JunctionNumber[i] = Junctions[i].Number;
                    JunctionTemperature[i] = Junctions[i].Temperature;
                }
                i += 1;
            }
        }
        /// <summary>
        /// Reverse of WriteArrays: stores the array values back into Airways and Junctions index
        /// for index, with the same shared loop and count guards. A WriteArrays followed by a
        /// WriteBack with unchanged arrays leaves these fields as they were.
        /// </summary>
        private void WriteBack(int[] AirwaysStartJunction, int[] AirwaysStartJunctionBkp,
            int[] AirwaysType, double[] AirwaysResistance, double[] AirwaysFlowRate,
            int[] JunctionNumber, double[] JunctionTemperature)
        {
            int i;
            int MaxIndex;
            i = 0;
            while (true)
            {
                int NumOfTemporaryAirways = this.NumOfAirways;
                int NumOfTemporaryJunctions = this.NumOfJunctions;
                if (NumOfTemporaryAirways > NumOfTemporaryJunctions)
                {
                    MaxIndex = NumOfTemporaryAirways;
                }
                else
                {
                    MaxIndex = NumOfTemporaryJunctions;
                }
                if (i >= MaxIndex)
                {
                    break;
                }
                if (i < NumOfTemporaryAirways)
                {
                    this.Airways[i].StartJunction = AirwaysStartJunction[i];
                    this.Airways[i].StartJunctionBkp = AirwaysStartJunctionBkp[i];
                    this.Airways[i].Type = AirwaysType[i];
                    this.Airways[i].Resistance = AirwaysResistance[i];
                    this.Airways[i].FlowRate = AirwaysFlowRate[i];
                }
                if (i < NumOfTemporaryJunctions)
                {
                    this.Junctions[i].Number = JunctionNumber[i];
                    this.Junctions[i].Temperature = JunctionTemperature[i];
                }
                i += 1;
            }
        }


        /// <summary>
        /// Takes the spanning tree from the front of AirwaysSortedByRQ: an airway joins the tree
        /// when it links two parts of the network not yet joined, until NumOfJunctions - 1
        /// branches are found; every other airway is a chord. The tree is then walked from the
        /// first junction. Branch k goes to AirwayIndexes[k] and FlowDirection[k] (+1 when the
        /// airway points from the parent junction to the child), to BaseAirways[k], and its parent
        /// and child junction numbers to BaseStartJunctions[k] and BaseEndJunctions[k]; the rest of
        /// the Base arrays is set to -1. ErrorFlag is set to 1 when the network is not connected,
        /// or when a fixed-flow airway or a fan airway with a curve would have to stand in the tree.
        /// </summary>
        private unsafe void MF_BASE_SJPROCESS(int* ErrorFlag,
            ref int[] AirwaysStartJunction, ref int[] AirwaysEndJunction,
            ref int[] AirwayIndexes, ref int[] FlowDirection, ref int[] AirwaysType)
        {
            // Maps each junction's absolute Number to its position in Junctions. If two junctions
            // share an absolute Number, the later one wins, and an airway end whose number is not
            // in the map makes the indexer below throw KeyNotFoundException.
            System.Collections.Generic.Dictionary<int, int> JunctionIndex = new System.Collections.Generic.Dictionary<int, int>();
            for (int j = 0; j < NumOfJunctions; j++)
            {
                JunctionIndex[Math.Abs(Junctions[j].Number)] = j;
            }
            // StartIndex and EndIndex hold junction positions for each airway, so the rest of the
            // method works on positions rather than numbers.
            int[] StartIndex = new int[NumOfAirways];
            int[] EndIndex = new int[NumOfAirways];
            for (int i = 0; i < NumOfAirways; i++)
            {
                StartIndex[i] = JunctionIndex[Math.Abs(AirwaysStartJunction[i])];
                EndIndex[i] = JunctionIndex[Math.Abs(AirwaysEndJunction[i])];
            }

            // Each junction points to another of its part; the root of a part points to itself.
            int[] Part = new int[NumOfJunctions];
            for (int j = 0; j < NumOfJunctions; j++)
            {
                Part[j] = j;
            }
            bool[] InTree = new bool[NumOfAirways];
            int Branches = 0;
            // Airways are offered in AirwaysSortedByRQ order, so earlier entries win tree places,
            // and the loop stops once NumOfJunctions - 1 branches are found. Example: junctions A,
            // B, C and the order a1 A→B, a2 B→C, a3 A→C: a1 and a2 each join two parts and become
            // branches, and a3 is never looked at.
            for (int s = 0; s < NumOfAirways && Branches < NumOfJunctions - 1; s++)
            {
                int i = AirwaysSortedByRQ[s];
                int p = StartIndex[i];
                // Each end is followed up to the root of its part; paths are not shortened, so a
                // walk can be as long as the part.
                while (Part[p] != p)
                {
                    p = Part[p];
                }
                int q = EndIndex[i];
                while (Part[q] != q)
                {
                    q = Part[q];
                }
                // Both ends are already in one part, so the airway would close a loop and stays a
                // chord.
                if (p == q)
                {
                    continue;
                }
                // Joins the two parts by hanging root p under root q.
                Part[p] = q;
                InTree[i] = true;
                Branches += 1;
                bool IsCurveFan = false;
                // The fan check only runs when the airway's Type is AirwayType.Fan; any fan whose
                // AirwayNo equals the airway Number makes it a curve fan.
                for (int f = 0; f < NumOfFans && AirwaysType[i] == (int)AirwayType.Fan; f++)
                {
                    if (Fans[f].AirwayNo == Airways[i].Number)
                    {
                        IsCurveFan = true;
                    }
                }
                // The offending airway still stays in the tree and the loop goes on, so every such
                // airway gets its own log line. ErrorFlag is only ever set to 1 here, so it keeps
                // the caller's value when nothing is wrong.
                if (AirwaysType[i] < 0 || IsCurveFan)
                {
                    CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "\r\n * ERROR *  FIXED-FLOW OR FAN AIRWAY " + Airways[i].Number.ToString("0") + " CANNOT CLOSE A MESH.\r\n", true);
                    *ErrorFlag = 1;
                }
            }
            // Fewer than NumOfJunctions - 1 branches means that some junctions are in a part that
            // no airway links to the rest.
            if (Branches < NumOfJunctions - 1)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "\r\n * ERROR *  THE NETWORK IS NOT CONNECTED.\r\n", true);
                *ErrorFlag = 1;
            }

            // The tree is walked breadth first, so a parent is always listed before its children.
            bool[] Reached = new bool[NumOfJunctions];
            int[] Queue = new int[NumOfJunctions];
            int Head = 0;
            int Tail = 0;
            int k = 0;
            // The walk starts at the junction at position 0, and junctions not reached from it get
            // no branch entry.
            if (NumOfJunctions > 0)
            {
                Reached[0] = true;
                Queue[Tail++] = 0;
            }
            while (Head < Tail)
            {
                int u = Queue[Head++];
                // Each junction taken from the queue scans every airway for tree airways that
                // touch it, so the walk costs junctions × airways steps.
                for (int i = 0; i < NumOfAirways; i++)
                {
                    if (!InTree[i] || (StartIndex[i] != u && EndIndex[i] != u))
                    {
                        continue;
                    }
                    // v is the far end of the airway from u, whichever way the airway points.
                    int v = (StartIndex[i] == u) ? EndIndex[i] : StartIndex[i];
                    // Each tree airway is seen again from its child, and skipping reached
                    // junctions keeps it from being listed twice.
                    if (Reached[v])
                    {
                        continue;
                    }
                    Reached[v] = true;
                    Queue[Tail++] = v;
                    AirwayIndexes[k] = i;
                    // For example, a1 runs A→B and A is the parent, so the direction is +1; a tree
                    // airway C→B reached from B would give -1.
                    FlowDirection[k] = (StartIndex[i] == u) ? 1 : -1;
                    BaseAirways[k].AirwayIndex = i;
                    BaseAirways[k].FlowDirection = FlowDirection[k];
                    // Junction numbers are written as stored, sign included, not as the absolute
                    // values used for the lookup.
                    BaseStartJunctions[k] = Junctions[u].Number;
                    BaseEndJunctions[k] = Junctions[v].Number;
                    k += 1;
                }
            }
            // Entries from k up to NXX are padded with -1 for indexes, junctions and BaseAirways
            // direction, and with 0 in FlowDirection, so the output arrays must be at least NXX
            // long. In a connected network k equals NumOfJunctions - 1 at this point.
            for (; k < NXX; k++)
            {
                AirwayIndexes[k] = -1;
                FlowDirection[k] = 0;
                BaseAirways[k].AirwayIndex = -1;
                BaseAirways[k].FlowDirection = -1;
                BaseStartJunctions[k] = -1;
                BaseEndJunctions[k] = -1;
            }
        }

        /// <summary>
        /// Gets the fan pressure for AirFlow from the fan's regression, writes it through
        /// FanPressure[0] and adds a row to the fan calculation log. Flows beyond the curve are
        /// clamped: above Regression.YIntercept the regression is read at YIntercept, and below
        /// Regression.XIntercept it is read at XIntercept. If that value is not positive, the first
        /// PressureData point is used instead. Each clamp prints a message.
        /// </summary>
        private unsafe void SJ_FANFIT(int FanIndex, double AirFlow, double* FanPressure,
           double NodeTemperature, bool BarometricAlgorithm)
        {
            int OperationPoint;
            string CommaStr;
            double FanPres;

            // Slope is set to this small positive value on every call, whatever the flow.
            this.Fans[FanIndex].Slope = 0.0000001;
            if (AirFlow > Regression.YIntercept)
            {
                FanPres = Fans[FanIndex].FanRegression.RegVal(Regression.YIntercept);
                COutput.OutMsg("\r\n The input flow rate of " + AirFlow.ToString(" #.0000000E+00") + " is beyond the Y intercept of the fan curve for fan in airway "
                    + Fans[FanIndex].AirwayNo + " reverting to the value of " + FanPres.ToString(" #.0000000E+00") + " \r\n");
            }
            else if (AirFlow < Regression.XIntercept)
            {
                FanPres = Fans[FanIndex].FanRegression.RegVal(Regression.XIntercept);
                if (FanPres <= 0.0)
                {
                    FanPres = Fans[FanIndex].PressureData[0];
                    COutput.OutMsg("\r\n The input flow rate of " + AirFlow.ToString(" #.0000000E+00") + " is beyond the fan curve for fan in airway "
                        + Fans[FanIndex].AirwayNo + " reverting to the first input value of " + FanPres.ToString(" #.0000000E+00") + " please check this fan data \r\n");
                }
                else
                {
                    COutput.OutMsg("\r\n The input flow rate of " + AirFlow.ToString(" #.0000000E+00") + " is beyond the drop of the fan curve for fan in airway "
                        + Fans[FanIndex].AirwayNo + " reverting to the value of " + FanPres.ToString(" #.0000000E+00") + " \r\n");
                }
            }
            else
            {
                FanPres = Fans[FanIndex].FanRegression.RegVal(AirFlow);
            }

            FanPressure[0] = FanPres;

            // Without BarometricAlgorithm the pressure is scaled by (ReferenceTemperature + 460) /
            // (NodeTemperature + 460). Example: ReferenceTemperature 60, NodeTemperature 100 and
            // 10 from the curve give 10 × 520 / 560 ≈ 9.286.
            if (!BarometricAlgorithm)
            {
                FanPressure[0] = (ReferenceTemperature + 460.0) * FanPres / (NodeTemperature + 460.0);
            }
            // OperationPoint records which algorithm was used: 1 for barometric, 0 otherwise.
            if (BarometricAlgorithm)
            {
                OperationPoint = 1;
            }
            else
            {
                OperationPoint = 0;
            }
            CommaStr = ",";
            // The logged row holds the time and the fan's airway number, then the flow, the final
            // (scaled) pressure and the temperature in output units, then the fixed values -5 and
            // -1, and OperationPoint.
            CppSQL.WriteFANCALCS(
                    this.TimeAfterEvent + "," +
                   Fans[FanIndex].AirwayNo + "," +
                   ConvertOutputUnits(ConversionType.Airflow, AirFlow, this.VDSOutputUnits) + "," +
                   ConvertOutputUnits(ConversionType.Pressure, FanPressure[0], this.VDSOutputUnits) + "," +
                   ConvertOutputUnits(ConversionType.Temperature, NodeTemperature, this.VDSOutputUnits) + CommaStr +
                   (-5) + CommaStr +
                   (-1) + CommaStr +
                   OperationPoint);
        }

        /// <summary>
        /// Treats the fan as giving a constant pressure: the first PressureData point is used for
        /// any AirFlow, then scaled and logged as in SJ_FANFIT, with -6 in place of -5 in the
        /// logged row.
        /// </summary>
        private unsafe void SJ_CONSTANTPRESSURE(int FanIndex, double AirFlow, double* FanPressure,
          double NodeTemperature, bool BarometricAlgorithm)
        {
            int OperationPoint;
            string CommaStr;

            FanPressure[0] = Fans[FanIndex].PressureData[0];

            this.Fans[FanIndex].Slope = 0.0000001;
            if (!BarometricAlgorithm)
            {
                FanPressure[0] = (this.ReferenceTemperature + 460.0) * FanPressure[0] / (NodeTemperature + 460.0);
            }
            if (BarometricAlgorithm)
            {
                OperationPoint = 1;
            }
            else
            {
                OperationPoint = 0;
            }
            CommaStr = ",";

            CppSQL.WriteFANCALCS(
                    this.TimeAfterEvent + "," +
                   Fans[FanIndex].AirwayNo + "," +
                   ConvertOutputUnits(ConversionType.Airflow, AirFlow, this.VDSOutputUnits) + "," +
                   ConvertOutputUnits(ConversionType.Pressure, FanPressure[0], this.VDSOutputUnits) + "," +
                   ConvertOutputUnits(ConversionType.Temperature, NodeTemperature, this.VDSOutputUnits) + CommaStr +
                   (-6) + CommaStr +
                   (-1) + CommaStr +
                   OperationPoint);
        }


        /// <summary>
        /// For each mesh, adds up the TemperatureByElevation of its airways, each signed by the
        /// airway's FlowDirection in the mesh, and stores -sum / 5.2 as AccumulatedNVP. Example:
        /// airways with 10 (direction +1) and 4 (direction -1) sum to 6, giving ≈ -1.154; an old
        /// value of -1.0 then adds ≈ 0.154 to SumOfNVPCorrection.
        /// </summary>
        private void MF_NVP2()
        {
            try
            {
                double OldNVP;
                double tNVP;

                // SumOfNVPCorrection is reset first because the loop only adds to it; it ends as
                // the total absolute change over all meshes, so it is 0 when a pass changes
                // nothing.
                this.SumOfNVPCorrection = 0.0;
                for (int i = 0; i < NumOfMeshes; i++)
                {
                    OldNVP = Meshes[i].AccumulatedNVP;
                    tNVP = 0.0;
                    for (int j = 0; j < Meshes[i].MeshListCount; j++)
                    {
                        // Only the absolute value of the stored index is used to find the airway,
                        // and the sign of the term comes from FlowDirection.
                        int AirwayIndex = System.Math.Abs(Meshes[i].MeshList[j].AirwayIndex);
                        double tFlowDirection = Meshes[i].MeshList[j].FlowDirection;

                        tNVP = (Airways[AirwayIndex].TemperatureByElevation * tFlowDirection) + tNVP;
                    }
                    Meshes[i].AccumulatedNVP = tNVP * -1.0 / 5.2;
                    this.SumOfNVPCorrection = Module1.abs(OldNVP - Meshes[i].AccumulatedNVP) + this.SumOfNVPCorrection;
                }
            }
            catch (Exception ex)
            {
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "\r\n CRITICAL PROBLEM IN MF_NVP2. \r\n", true);
                throw ex;
            }
        }
    }
}
