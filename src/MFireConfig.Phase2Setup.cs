/*
 * Detects air recirculation loops in an airway network and prints each loop as airway and junction
 * pairs. It sweeps junctions forward and backward from a start junction, then walks only the
 * airways neither sweep reached. The other routines work on the same network. One copies working
 * temperatures, concentrations, flows and resistances into their Bkp fields and resets per-run
 * values. One computes an airway's Q/Q0 ratio and Biot number from error-function series, and one
 * rebuilds airway flow rates from mesh lists. All of them change the shared Airways and Junctions
 * collections in place, and the detection routine borrows junction signs as visited flags.
 */
using System;
using System.Linq;

using System.Xml.Serialization;



namespace MELVANIA
{
    public partial class MFireConfig : IDisposable
    {
        /// <summary>
        /// Finds air recirculation paths and reports them to the output. Junction numbers are made
        /// negative to mark visited junctions, and every junction number is made positive again
        /// before return, also on the early exit when BaseStartJunctions fills up.
        /// </summary>
        private void MF2_FWCTA()
        {
            string MSG = "";
            int ISTART;
            int[] KTRAV;
            int[] TAVi;
            int IAVi;
            int J;

            int PTR1;
            int I4, L5, j = 0, K, IP, L = 0, KN, L1;
            int I;
            int NAWY;

            int IBJ;
            int K5, J5, U = 0, D = 0, KC, K4, LPOS = 0;
            int outcome;

            ISTART = 0;

            // KTRAV holds one mark per airway. 0 means no sweep reached it, 100 means a sweep
            // marked it or it was dropped as a repeated loop, and 1 means it lies on a
            // recirculation path already kept.
            KTRAV = new int[NumOfAirways];
            // TAVi takes a path as (airway, end junction) pairs, two entries an airway.
            TAVi = new int[NumOfAirways * 2];
            // Only the first NumOfAirways entries of TAVi are cleared here; the rest start at zero
            // from allocation.
            for (IAVi = 0; IAVi < NumOfAirways; IAVi++)
            {
                KTRAV[IAVi] = 0;
                TAVi[IAVi] = 0;
            }

            // Locate the start junction (1-based) in the sorted junction list.
            for (J = 1; J <= NumOfJunctions; J++)
            {
                // ISTART is a 1-based position in SortedJunctionsNo, and it is used directly as an
                // index into Junctions below, so both lists are expected in the same order; if
                // StartJunction is absent ISTART stays 0.
                if (SortedJunctionsNo[J - 1] == StartJunction)
                {
                    ISTART = J;

                    break;
                }
            }

            for (IAVi = 0; IAVi < NumOfAirways; IAVi++)
                KTRAV[IAVi] = 0;

            // BaseEndJunctions collects the airway indices of all kept paths back to back, and
            // BaseAirways[n].AirwayIndex records where path n+1 ends in it; -1 marks unused slots.
            for (IAVi = 0; IAVi < NXX; IAVi++)
            {
                BaseEndJunctions[IAVi] = -1;
                BaseAirways[IAVi].AirwayIndex = -1;
            }

            I = 0;
            KN = ISTART;

            for (J = 0; J < NumOfJunctions; J++)
            {
                if (Junctions[J].Number == StartJunction)
                {
                    // A negative Number marks a junction as visited for both sweeps and for the
                    // later search for a new walk start.
                    Junctions[J].Number = -Junctions[J].Number;

                    break;
                }
            }

            // Forward sweep from the start junction.
            while (true)
            {
                // Each round marks every airway leaving the current junction, then looks for the
                // next junction to enter.
                PTR1 = Junctions[KN - 1].ExitingAirways.Count;

                for (J = 0; J < PTR1; J++)
                {
                    I4 = (Junctions[KN - 1].ExitingAirways[J]) + 1;
                    KTRAV[I4 - 1] = 100;
                }

                L5 = 1;

                J = 0;
                // The scan takes the first unvisited junction in list order whose entering airways
                // are all marked, and a junction with no entering airways qualifies at once. L5 is
                // its 1-based index in Junctions and j its position in SortedJunctionsNo.
                while (L5 <= NumOfJunctions)
                {
                    if (Junctions[J].Number > 0)
                    {
                        j = -1;

                        for (int KPOS = 1; KPOS <= NumOfJunctions; KPOS++)
                        {
                            if (Math.Abs(SortedJunctionsNo[KPOS - 1]) == Math.Abs(Junctions[J].Number))
                            {
                                j = KPOS;

                                break;
                            }
                        }

                        if (j == -1)
                        {
                            MSG = "FWCTA ERRROR 117";

                            CLogger.LogMsg(LogSeverityLevel.WARNING, MSG);

                            j = NumOfJunctions + 1;
                        }

                        L1 = Junctions[J].EnteringAirways.Count;

                        K = 0;

                        for (int LIN = 0; LIN < L1; LIN++)
                        {
                            I4 = Junctions[J].EnteringAirways[LIN] + 1;
                            // K becomes 1 as soon as any entering airway is still unmarked, which
                            // rules this junction out.
                            K = KTRAV[I4 - 1] > 0 ? K : 1;
                        }

                        if (K == 0)
                            break;
                    }

                    L5++;
                    J++;
                }

                // When no junction qualifies the forward sweep ends, leaving unvisited any
                // junction whose inflow comes only through a loop.
                if (L5 > NumOfJunctions)
                    break;

                // The chosen junction is marked visited and becomes current, named by its sorted
                // position so that KN - 1 indexes Junctions.
                J = L5 - 1;
                Junctions[J].Number = -Junctions[J].Number;
                KN = j;
            }

            // Backward sweep from the start junction.
            J = ISTART;

            // The backward sweep mirrors the forward one: it marks airways entering the current
            // junction and moves to an unvisited junction whose exiting airways are all marked;
            // junctions visited forward stay negative and are skipped.
            while (true)
            {
                PTR1 = Junctions[J - 1].EnteringAirways.Count;

                for (IAVi = 0; IAVi < PTR1; IAVi++)
                {
                    I4 = (Junctions[J - 1].EnteringAirways[IAVi]) + 1;
                    KTRAV[I4 - 1] = 100;
                }

                // J is reset so that, when no junction qualifies, it holds the sorted position of
                // the last unvisited junction seen with an unmarked exiting airway, or 0 if there
                // is none; the loop walk starts there.
                J = 0;

                K = 1;

                I4 = 0;
                while (K <= NumOfJunctions)
                {
                    if (Junctions[I4].Number > 0)
                    {
                        LPOS = -1;

                        for (IP = 1; IP <= NumOfJunctions; IP++)
                        {
                            if (Math.Abs(SortedJunctionsNo[IP - 1]) == Math.Abs(Junctions[I4].Number))
                            {
                                LPOS = IP;

                                break;
                            }
                        }

                        if (LPOS == -1)
                        {
                            MSG = "FWCTA ERROR 1170";

                            CLogger.LogMsg(LogSeverityLevel.WARNING, MSG);

                            LPOS = NumOfJunctions + 1;
                        }

                        L = Junctions[I4].ExitingAirways.Count;

                        K5 = 0;

                        for (J5 = 0; J5 < L; J5++)
                        {
                            IBJ = (Junctions[I4].ExitingAirways[J5]) + 1;
                            if (KTRAV[IBJ - 1] <= 0)
                            {
                                K5 = 1;

                                J = LPOS;
                            }
                        }

                        if (K5 == 0)
                            break;
                    }

                    K++;
                    I4++;
                }

                if (K > NumOfJunctions)
                    break;

                IP = K - 1;
                Junctions[IP].Number = -Junctions[IP].Number;
                J = LPOS;
            }

            // BaseStartJunctions holds the current walk as a stack of 0-based airway indices, one
            // per step.
            for (K5 = 0; K5 < NXX; K5++)
            {
                BaseStartJunctions[K5] = -1;
            }

            if (J > 0)
            {
                K = 0;

                K5 = 0;

                IAVi = -1;

                while (true)
                {
                    PTR1 = Junctions[J - 1].ExitingAirways.Count;

                    outcome = 0;

                    // Pass J5 = 0 tries airways no sweep reached, then pass J5 = 1 allows airways
                    // already on a kept path; airways marked 100 are never followed. The first
                    // airway that closes a loop or leads to a listed junction ends both loops.
                    for (J5 = 0; J5 <= 1 && outcome == 0; J5++)
                    {
                        for (NAWY = 1; NAWY <= PTR1; NAWY++)
                        {
                            IBJ = (Junctions[J - 1].ExitingAirways[NAWY - 1]) + 1;

                            if (KTRAV[IBJ - 1] != J5)
                                continue;

                            K5 = K5 + 1;

                            IP = K5 - 1;

                            // A walk longer than BaseStartJunctions stops the whole detection with
                            // a warning, before anything is printed.
                            if (K5 > BaseStartJunctions.Length)
                            {
                                MSG = "FWCTA MF2 EXCEED ";

                                // RECIRCULATION IS GOING ON. . .
                                // BASESTARTJUNCTIONS IS FULL
                                CLogger.LogMsg(LogSeverityLevel.WARNING, MSG);
                                Junctions.ForEach(jn => jn.Number = Math.Abs(jn.Number));
                                return;
                            }
                            BaseStartJunctions[IP] = IBJ - 1;

                            // Detection of a cyclic airway sequence.
                            if (K5 >= 2)
                            {
                                // A loop closes when an earlier airway in the walk starts where
                                // this one ends, leaving L at that airway's 1-based position.
                                // Example: walking airways a, b, c, d where d ends at b's start
                                // gives L = 2 and the loop b, c, d.
                                for (L = 1; L <= IP; L++)
                                {
                                    D = (BaseStartJunctions[L - 1]) + 1;

                                    if (Airways[D - 1].StartJunction == Airways[IBJ - 1].EndJunction)
                                    {
                                        outcome = 1;

                                        break;
                                    }
                                }

                                if (outcome != 0)
                                    break;
                            }

                            // Otherwise the walk continues from the end junction's sorted position
                            // D; if that junction is not listed, an error is logged and the next
                            // exiting airway is tried with this one still on the stack.
                            for (D = 1; D <= NumOfJunctions; D++)
                            {
                                if (Math.Abs(SortedJunctionsNo[D - 1]) == Math.Abs(Airways[IBJ - 1].EndJunction))
                                    break;
                            }

                            if (D <= NumOfJunctions)
                            {
                                outcome = 2;

                                break;
                            }

                            MSG = "FWCTA ERROR 165";

                            CLogger.LogMsg(LogSeverityLevel.ERROR_MF, MSG);
                        }
                    }

                    // outcome 0 means no exiting airway was usable, which ends the whole walk.
                    if (outcome == 0)
                        break;

                    if (outcome == 2)
                    {
                        J = D;
                        continue;
                    }

                    // There was a segment(/a) that did not go anywhere.
                    // suppress it!   mod  10-05-90
                    I = I + 1;

                    D = 0;

                    for (IP = L; IP <= K5; IP++)
                    {
                        D = KTRAV[BaseStartJunctions[IP - 1]] > 0 ? D : 1;
                    }

                    // A loop made only of airways already kept repeats an earlier path, so the
                    // count is undone and its airways set to 100 so no later walk follows them.
                    if (D == 0)
                        I = I - 1;

                    for (IP = L - 1; IP < K5; IP++)
                    {
                        if (D == 0)
                        {
                            KTRAV[BaseStartJunctions[IP]] = 100;
                        }
                        else
                        {
                            // A new loop is appended to BaseEndJunctions after the previous path
                            // and its airways marked 1; airways walked before position L stay
                            // unmarked and may start a later walk.
                            K = K + 1;
                            // The kept paths share BaseEndJunctions: when they outgrow it the
                            // detection stops as it does for a long walk.
                            if (K > BaseEndJunctions.Length)
                            {
                                CLogger.LogMsg(LogSeverityLevel.WARNING, "FWCTA MF2 EXCEED ");
                                Junctions.ForEach(jn => jn.Number = Math.Abs(jn.Number));
                                return;
                            }
                            BaseEndJunctions[K - 1] = BaseStartJunctions[IP];
                            KTRAV[BaseStartJunctions[IP]] = 1;
                        }
                    }

                    if (D >= 1)
                    {
                        BaseAirways[I - 1].AirwayIndex = K - 1;
                    }

                    // Reset those current segments to null for the next pass.
                    for (J5 = 0; J5 < K5; J5++)
                    {
                        BaseStartJunctions[J5] = -1;
                    }

                    K5 = 0;

                    // The next walk starts from the first airway still at 0 whose start junction
                    // is unvisited, since only positive Numbers can match; U is that junction's
                    // 1-based index in Junctions and becomes the new J.
                    for (J5 = 1; J5 <= NumOfAirways; J5++)
                    {
                        if (KTRAV[J5 - 1] <= 0)
                        {
                            NAWY = Airways[J5 - 1].StartJunction;

                            for (U = 1; U <= NumOfJunctions; U++)
                            {
                                if (NAWY == Junctions[U - 1].Number)
                                    break;
                            }

                            if (U <= NumOfJunctions)
                                break;
                        }
                    }

                    // With no such airway left the detection is done.
                    if (J5 > NumOfAirways)
                        break;

                    IAVi++;

                    // TAVi here only records each walk's first 1-based airway index; the printing
                    // below overwrites it.
                    TAVi[IAVi] = J5;
                    J = U;
                }
            }

            if (I > 0)
            {
                COutput.OutMsg("\r\n\r\n THE FOLLOWING AIR RECIRCULATION PATH(S) WERE DETECTED:\r\n\r\n");

                K = 0;

                // Each path fills TAVi with airway number and end junction pairs, so L ends at
                // twice the path's airway count.
                for (J = 1; J <= I; J++)
                {
                    KC = BaseAirways[J - 1].AirwayIndex;
                    L = 0;
                    IAVi = -1;

                    for (K4 = K; K4 <= KC; K4++)
                    {
                        // K is reused: on entry it is the path's first index in BaseEndJunctions,
                        // inside the loop it holds the current airway index.
                        K = BaseEndJunctions[K4];
                        L = L + 1;
                        IAVi = IAVi + 1;
                        TAVi[IAVi] = Math.Abs(Airways[K].Number);
                        L = L + 1;
                        IAVi = IAVi + 1;
                        TAVi[IAVi] = Airways[K].EndJunction;
                    }

                    COutput.OutMsg("\r\n RECIRCULATION PATH " + RJ(J.ToString("##0"), 3) + "  \"AIRWAY -> (JUNCTION)->\"\r\n");

                    COutput.OutData("\"RECIRCULATION PATH " + RJ(J.ToString("##0"), 3) + "  \"\"AIRWAY -> (JUNCTION)->\"\"\r\n");

                    MSG = " ";
                    K = 0;

                    // Four airway->(junction) pairs go on each line. Six airways print as one line
                    // of four and one of two, while exactly four leave K at 0 and add only a blank
                    // line to OutMsg.
                    for (PTR1 = 1; PTR1 <= L; PTR1 += 2)
                    {
                        J5 = TAVi[PTR1];
                        K4 = TAVi[PTR1 - 1];

                        MSG = MSG + RJ(K4.ToString("####0"), 5) + "->(" + RJ(J5.ToString("##0"), 3) + ")" + "->";
                        K = K + 1;

                        if (K >= 4)
                        {
                            COutput.OutMsg(MSG + "\r\n");

                            COutput.OutData("\"" + MSG + "\"\r\n");

                            MSG = " ";
                            K = 0;
                        }
                    }

                    if (K > 0)
                    {
                        COutput.OutMsg(MSG + "\r\n");

                        COutput.OutData("\"" + MSG + "\"\r\n");
                    }
                    else
                        COutput.OutMsg("\r\n");

                    // Sets the next path's start index in BaseEndJunctions.
                    K = KC + 1;
                }
            }
            else
            {
                COutput.OutMsg("\r\n\r\n NO AIR RECIRCULATION WAS DETECTED IN THE SYSTEM.\r\n");

                COutput.OutData("\"NO AIR RECIRCULATION WAS DETECTED IN THE SYSTEM.\"\r\n");
            }

            // Marks go back to 0 and the Base arrays to -1, so the next call starts from the same
            // state as this one.
            for (ISTART = 0; ISTART < NumOfAirways; ISTART++)
            {
                TAVi[ISTART] = 0;
                KTRAV[ISTART] = 0;
            }

            for (ISTART = 0; ISTART < NXX; ISTART++)
            {
                BaseAirways[ISTART].AirwayIndex = -1;
                BaseStartJunctions[ISTART] = -1;
                BaseEndJunctions[ISTART] = -1;
            }

            for (ISTART = 0; ISTART < NumOfJunctions; ISTART++)
            {
                if (Junctions[ISTART].Number < 0)
                {
                    Junctions[ISTART].Number = -Junctions[ISTART].Number;
                }
            }

        }

		/// <summary>
		/// Saves the starting values in the Bkp fields before a run. When initMode is 1 it also
		/// makes airway end junction numbers positive and marks each airway that holds a fire as
		/// Type 10.
		/// </summary>
		private void MF2_INIT(int initMode)
		{
			int L3;
            int I;
			int J;
			int K;
			int INV;
			int M;
			int L2;
			int L1;

			try
			{

				if (initMode == 1)
				{

					I = 0;
					while (I < NumOfAirways)
					{

						// FLOAT THE BASE AIRWAYS DATA:

						L1 = Airways[I].StartJunction; //Airway contains StartJunction & EndJunction as a part of initialization.

						if (L1 < 0) //NOTE: I don't see how this could ever happen.
						{
							INV = -L1;
							Airways[I].StartJunction = INV;
						}
						L2 = Airways[I].EndJunction;
						//Airway contains StartJunction & EndJunction as a part of initialization.

						if (L2 < 0) //NOTE: I don't see how this could ever happen.
						{
							INV = -L2;
							Airways[I].EndJunction = INV;
						}
						
						// Resistance and average temperature backups are taken only in mode 1,
						// together with the junction sign changes.
						Airways[I].ResistanceBkp = Airways[I].Resistance;
						Airways[I].AverageTemperatureBkp = Airways[I].AverageTemperature;
						I++;
					}

					K = 0;
					// Each fire marks at most one airway, the first whose absolute Number equals
					// the fire's AirwayNo; a fire with no match changes nothing.
					while (K < NumOfFires)
					{

						J = 0;
						while (J < NumOfAirways)
						{

							L3 = Math.Abs(Airways[J].Number);

							if (Fires[K].AirwayNo == L3)
							{
								Airways[J].Type = 10;
								break;
							}

							J++;
						}

						K++;
					}
				}

				// Junction temperature and concentration backups are taken in every mode.
				J = 0;
				while (J < NumOfJunctions)
				{

					Junctions[J].TemperatureBkp = Junctions[J].Temperature;
					Junctions[J].ContamConcentrationBkp = Junctions[J].ContamConcentration;
					Junctions[J].CH4ConcentrationBkp = Junctions[J].CH4Concentration;
					J++;
				}

				J = 0;

				while (J < NMZ)
				{
					ControlVolumes[J].AirMassFirstSegment = -1;
					J++;
				}

				M = 0;
				while (M < NumOfFires)
				{
					Fires[M].ReducedHeatInput = 0;
					M++;
				}

				//This section is important because we have time periods
				//that have 1 entry each and then the last 50 are reversals
				//this logic below determines wether to start reversing on an even
				//or uneven time step.

				//For instance if CH-TK has 54 time periods, 50 of which are reversals
				//and the initial entry is different (0 vs to the 49 others)

				//Then that airway will start with it's initial value of zero and we will
				//calculate that independently, this is IntervalReversal.

				//The remaining 50 reversals will be numbered as overall reversals 0 through 50
				//in the FlowRate variable.

				J = 0;
				while (J < NumOfAirways)
				{

					// Integer division rounds down to even: 43 / 2 * 2 = 42, which differs from 43
					// and gives IntervalReversals = 1, while 42 stays 42 and gives 0.
					L3 = (Airways[J].SimulationReversals / 2) * 2;

					//Check if the simulation has an odd number of reversals.
					if (Airways[J].SimulationReversals == L3)
					{
						//There is an even number of simulation reversals like SPCP
						// with 42.
						Airways[J].IntervalReversals = 0;
					}
					else
					{
						//There is an odd number of simulation reversals like SPCP
						// with 43.
						Airways[J].IntervalReversals = 1;
					}

					Airways[J].RoadBegTemperatureBkp = Airways[J].RoadBegTemperature;
					Airways[J].RoadEndTemperatureBkp = Airways[J].RoadEndTemperature;
					Airways[J].RoadEndContamConcBkp = Airways[J].RoadEndContamConc;
					Airways[J].RoadEndCH4ConcBkp = Airways[J].RoadEndCH4Conc;
					// The damped flow, the backup and the flow at the last reversal all start from
					// the current FlowRate.
					Airways[J].FlowRateDamped = Airways[J].FlowRate;
					Airways[J].FlowRateBkp = Airways[J].FlowRate;
					Airways[J].AvgFlowRateAtReversal = Airways[J].FlowRate;

					// Transient runs also seed the Inter fields from the values just saved.
					if (TransientState == (int)MFireTransientState.Transient) //For dynamic simulation
					{
						Airways[J].RoadBegTemperatureInter = Airways[J].RoadBegTemperatureBkp;
						Airways[J].RoadEndTemperatureInter = Airways[J].RoadEndTemperatureBkp;
						Airways[J].FlowRateInter = Airways[J].FlowRateDamped;
						Airways[J].FlowRateBkp = Airways[J].FlowRate;
						Airways[J].AvgFlowRateAtReversal = Airways[J].FlowRate;
					}

					J++;
				}
			}

			catch (Exception ex)
			{
                // Logs and rethrows so the caller still sees the failure.
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "\r\n CRITICAL PROBLEM IN MF2_INIT. \r\n", true);
                throw ex;
			}
		}


		/// <summary>
		/// Computes the Q/Q0 ratio for airway NA into *AX1, writes 0.24 into *AX2 and stores the
		/// airway's Biot number. TIJ is a time in seconds, turned into hours, and BFT the initial
		/// air temperature in °F. Both pointers must be valid for writing.
		/// </summary>
		private unsafe void MF2_KALPHA(double TIJ, double BFT, double *AX1, double *AX2, int NA)
		{
			double PI;
			int N;
			double DX;
			double WS;

			double BTM;
			double XBJ;
			double XRH;
			double XXF;
			double V;
			double VT;
			double DXT;
			double BI;

			double TDF;
			double C;
			double PRI;
			double BIG;
			double A1;
			double A2;

			try
			{

				PI = 3.1415926;
				*AX2 = 0.24; //Leave this alone in case of stochastic simulation.

				XBJ = BFT; // The initial air temp 
				XXF = Airways[NA].FlowRateDamped;
				XRH = TIJ / 3600; //TIJ IN ANOTHER VARIABLE. THE INITIAL AIRWAY TEMP IN TIME INCRE
				// Adding 460 turns °F into Rankine, so density falls in proportion to absolute
				// temperature; 492 in the two power laws is 32 °F in Rankine.
				DXT = (ReferenceTemperature + 460) * ReferenceDensity / (XBJ + 460); //DENS IN DENT. R. TEMP IN RANKINE.                                 
				DX = System.Math.Pow((XBJ + 460) / 492, 1.75) * .145E-03; //APPROXIMATE VISCOSITY OF AIR AT TEMP DX IN POUNDS_FORCE*SEC/FOOT**2
				WS = Math.Pow((XBJ + 460) / 492, .81) * .14E-01; //APPROXIMATE THERMAL CONDUCTIVITY OF AIR IN BTU/FT**2_FT/HR_DEG_
																 //Reynolds Number
				BTM = ReferenceDensity * XXF / (Airways[NA].Perimeter * (DXT * 15) * DX);
				// BTM holds the Reynolds number from the damped flow, perimeter and viscosity; VT
				// and V are power-law terms in it that shape the friction-based factor XXF used in
				// the convective coefficient.
				VT = .221 / Math.Pow(BTM, .237) + .32E-02;
				V = Math.Pow(100 / BTM, .125);
				XXF = Math.Pow((Airways[NA].FrictionFactor * 75E-03) / (ReferenceDensity * 809 * VT), V);
				DXT = Airways[NA].Perimeter * (WS * 5E-03) * Math.Pow(BTM, .8) * XXF; //CONSTANT HEAT FLUX CONVECTIVE HEAT TRANSFER COEFFICIENT
				DX = DXT / Airways[NA].CrossSectionalArea; //BTU/HR_FT2_DEG. F_
				VT = Airways[NA].ThermalDefusivity * XRH; //CONS THERM. DIFF, HOURS 
														  //BETA SQUARED
				WS = Airways[NA].Perimeter * VT; //USEFUL INTERMEDIATE VARIABLE
				V = Airways[NA].Perimeter * WS; //CSA*BETA SQUARED
				XXF = Airways[NA].CrossSectionalArea * 4;
				// BTM is reused here: it now holds P²·α·t / (4·A²), the dimensionless time whose
				// square root scales the argument below.
				BTM = V / (Airways[NA].CrossSectionalArea * XXF);
												 //BIOT NUMBER
				DXT = Airways[NA].CrossSectionalArea * (DX * 2);
				Airways[NA].Biot = DXT / (Airways[NA].Perimeter * Airways[NA].ThermalConductivity);
				// XBJ is the argument x of the error-function forms below: (Biot + 0.375) times
				// the square root of that dimensionless time.
				XBJ = (Airways[NA].Biot + .375D) * System.Math.Sqrt(BTM);

				// Below 2.5 the power series for erf converges quickly. Above it the asymptotic
				// series for e^(x²)·erfc(x) is used, since e^(x²) grows fast while 1 - erf(x)
				// shrinks.
				if (XBJ < 2.5)
				{
					N = 0;

					BI = 0;

					PRI = XBJ;

					do
					{
						BI =  PRI + BI;
						N = N + 1;

						XRH = N;
						A2 = XRH * 2;

						// Each term is the previous one times -x²(2n-1)/((2n+1)n), giving (-1)^n
						// x^(2n+1)/(n!(2n+1)), so (2/√π)·BI approximates erf(x). The loop stops
						// once the next term is below 1e-5, and *AX1 becomes 1 - erfc(x)·e^(x²).
						PRI =  -(PRI * XBJ * XBJ * (A2 - 1) / ((A2 + 1) * XRH));

					} while (Module1.abs(PRI) >= 1e-05);

					*AX1 = 1 - (1 - ((2 / Math.Sqrt(PI)) * BI)) * Math.Exp(XBJ * XBJ); //Q/Q0
				}
				else
				{
					N = 0;
					BI = 0;

					C = 1;

					BI = 1 + 0;
					N = 1;
					TDF = 1;

                    // BIG is 2x²; for x = 3 it is 18, so the first correction C is -1/18 and the
                    // next is -3·C/18, about 0.0093.
                    BIG = XBJ * 2 * XBJ;

					C = -(1 / BIG);

                    if (Module1.abs(C) >= 1E-05)
                    {
                        do
                        {
                            BI += C;
                            N = N + 1;
                            TDF = C;


                            // Terms follow (-1)^n (2n-1)!!/(2x²)^n. The loop stops when a term
                            // falls below 1e-5 or stops shrinking, since this asymptotic series
                            // diverges past its smallest term, and the term that ended it is not
                            // added; *AX1 is then 1 - BI/(√π·x).
                            C = -((N * 2 - 1) * C / BIG); 


                            if (Module1.abs(C) < 1E-05)
                                break;
                            
                            A1 = Module1.abs(TDF);
                            
                        } while (A1 > Module1.abs(C));
                    }

					*AX1 = 1 - (BI / (Math.Sqrt(PI) * XBJ)); //Q/Q0

				}

			}
			catch (Exception ex)
			{
				CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "\r\n CRITICAL PROBLEM IN MF2_KALPHA. \r\n", true);
                throw ex;
			}
		}


		/// <summary>
		/// Rebuilds airway flows from mesh lists. Each non-first member gets FlowDirection times
		/// the flow of its mesh's first airway, summed over every mesh it appears in. The first
		/// airway's flow is read as it stands when that mesh is reached.
		/// </summary>
		private void MF2_MBLNC()
        {

            int I1;
            int IPOS;
            int I;
            int NAW;
            double SOCW;
            double QFD;
            double AW2FLOWRATE;

			try
			{

                // All members but the first are zeroed for every mesh before any adding, so an
                // airway shared by meshes collects each mesh's share.
                for (I1 = 0; I1 < NumOfMeshes; I1++)
                {
                    I = Meshes[I1].MeshListCount;

                    // Start in 2 here because we do not want to set the initial
                    // flow to zero. 
                    IPOS = 1;
                    while (IPOS < I)
                    {

                        NAW = Meshes[I1].MeshList[IPOS].AirwayIndex;

                        Airways[NAW].FlowRate = 0;
                        IPOS = IPOS + 1;
                    }
                }


                for (I1 = 0; I1 < NumOfMeshes; I1++)
                {
                    I = Meshes[I1].MeshListCount;

                    NAW = Meshes[I1].MeshList[0].AirwayIndex;

                    SOCW = Airways[NAW].FlowRate;

                    for (IPOS = 1; IPOS < I; IPOS++)
                    {
       
                        NAW = Meshes[I1].MeshList[IPOS].AirwayIndex;

                        QFD = Meshes[I1].MeshList[IPOS].FlowDirection;

                       // Example: a first airway at 30 and a member with FlowDirection -1 add -30
                       // to that member.
                       AW2FLOWRATE = Airways[NAW].FlowRate + (QFD * SOCW);

                       Airways[NAW].FlowRate = AW2FLOWRATE;
                    }
                }

			}

			catch (Exception ex)
			{
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "\r\n CRITICAL PROBLEM IN MF2_MBLNC. \r\n", true);
                throw ex;
			}
		}

	}
}
