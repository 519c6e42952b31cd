/*
 * Applies timed simulation events to the live network state and sets the type-wide sizing limits
 * once, in the static constructor. Each event is cast from its numeric type to a concrete event
 * class, and the matching case edits the shared Airways, Fans and Fires lists. The case keeps the
 * NumOfFans and NumOfFires counters in step with those lists by hand, pairing each increment with
 * an Add and each decrement with a RemoveAt. Report text and MeshReformFlag changes happen only
 * when ActivePhase is MFire2. An event naming an unknown airway or junction is reported and
 * otherwise ignored. Dispose follows the standard pattern and hands the actual cleanup to
 * InternalCleanup.
 */
using System;
using System.Xml.Serialization;
using MELVANIA.Events;
using MELVANIA.Events.AirwayEvents;
using MELVANIA.Events.SettingEvents;

namespace MELVANIA
{
    public partial class MFireConfig : IDisposable
    {
        /// <summary>
        /// Runs once per type, before first use, so every instance shares these limits, the MyDB
        /// object and the flags.
        /// </summary>
        static MFireConfig()
        {
            MAXJUNCTIONNUMBER = 99999;
            MAXAIRWAYNUMBER = 99999;
            IMY = 40;
            IMX = 30;
            BIGMODEL = 2000;
            NMZ = 4000;
            // Shifting left by two multiplies by four, so NXX is 4000 * 4 = 16000.
            NXX = NMZ << 2;
            EncryptMe = true;
            MyDB = new CppSQL();
            DoTiming = false;
        }

        /// <summary>
        /// Only a call with disposing set to true reaches InternalCleanup. A call with false does
        /// nothing here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                this.InternalCleanup();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run, so the runtime is told it need not finalize this object as
            // well.
            GC.SuppressFinalize(this);
        }
        
        /// <summary>
        /// Each case casts e to the event class that matches its EventType. An event whose class
        /// does not match its type code throws InvalidCastException at that cast. The index
        /// variables are declared here because several cases share them.
        /// </summary>
        internal void ProcessLegacyEvent(SimulationEvent e)
        {
            int pointIdx, fireIdx, pointCount, airwayIdx;
            
            // A code with no case below falls to default and changes nothing.
            switch ((EventType)e.EventType)
            {
                case EventType.ChangeAirwayResistance:
                    AirwayNormalEvent ane = (AirwayNormalEvent)e;
                    // GetAirwayIndex yields -1 for an unknown airway number, and that is checked
                    // next.
                    int nIdx = GetAirwayIndex(ane.AirwayNo);
                    string msg = string.Empty;
                    if (nIdx == -1)
                    {
                        msg = "\r\n\r\n * ATTENTION *  AIRWAY " + ane.AirwayNo + " NOT FOUND, DATA IGNORED.";
                        COutput.OutMsg(msg);
                        break;
                    }

                    Airways[nIdx].StandardResistance = ane.StandardResistance;
                    // Both temperatures take the same +460 offset before pow. Worked: when
                    // AverageTemperature equals ReferenceTemperature, d equals dRef and Resistance
                    // equals StandardResistance.
                    double t = Airways[nIdx].AverageTemperature + 460;
                    double d = Module1.pow(t, 2);
                    t = ReferenceTemperature + 460;
                    double dRef = Module1.pow(t, 2);
                    // Worked: AverageTemperature 100 and ReferenceTemperature 60 give 560^2 =
                    // 313600 and 520^2 = 270400, so Resistance is about 1.16 times
                    // StandardResistance.
                    Airways[nIdx].Resistance = Airways[nIdx].StandardResistance * d / dRef;
                    // Type 0 is what the MFire2 report below calls an ordinary airway.
                    Airways[nIdx].Type = 0;
                    if (this.NumOfFans > 0)
                    {
                        int nFanIdx = -1;
                        // Only the first fan on this airway is found and removed.
                        for (int iTmp = 0; iTmp < NumOfFans; iTmp++)
                        {
                            if (Fans[iTmp].AirwayNo == ane.AirwayNo)
                            {
                                nFanIdx = iTmp;
                                break;
                            }
                        }

                        if (nFanIdx != -1)
                        {
                            // RemoveAt and the NumOfFans decrement go together, so the list count
                            // and the counter stay equal.
                            Fans.RemoveAt(nFanIdx);
                            if (ActivePhase == MFirePhase.MFire2)
                            {
                                // A change in fan count asks for a mesh rebuild, but only during
                                // MFire2.
                                MeshReformFlag = 1;
                            }
                            this.NumOfFans--;
                        }
                    }

                    if (ActivePhase == MFirePhase.MFire2)
                    {
                        int airwayNo = Airways[nIdx].Number;
                        msg = "\r\n\r\n * ATTENTION *  AIRWAY " + RJ(airwayNo.ToString("0"), 4) + " BECAME AN ORDINARY AIRWAY WITH\r\n";
                        COutput.OutMsg(msg);
                        // The stored standard resistance is converted into the configured output
                        // units only for printing.
                        double resistanceOut = ConvertOutputUnits(ConversionType.Resistance, Airways[nIdx].StandardResistance, this.OutputUnits);
                        msg = " R =" + RJ(resistanceOut.ToString(".000"), 9) + " AT" + RJ(e.TS.ToString(".0"), 6) + " MIN. AFTER EVENT.";
                        COutput.OutMsg(msg);
                    }
                    break;
                case EventType.EditFan:
                    // The point count picks one of three paths. A count of zero or less only
                    // prints a warning. A count of one makes a fixed-pressure fan. Any larger
                    // count stores a fan curve.
                    FanEvent fe = (FanEvent)e;
                    int nAirwayIdx = GetAirwayIndex(fe.AirwayNo);
                    if (nAirwayIdx == -1)
                    {
                        msg = "\r\n\r\n * ATTENTION *  AIRWAY " + fe.AirwayNo + " NOT FOUND, DATA IGNORED.)\r\n";
                        COutput.OutMsg(msg);
                        break;
                    }
                    // The scratch curves hold 40 points. pointCount is kept at 40 or less below, so
                    // indexing stays inside them.
                    double[] q = new double[40];
                    double[] p = new double[40];
                    int nFanSn = 0;
                    pointCount = fe.Count;
                    // Nothing in the network changes on this path. The switch reaches its break
                    // after the warning.
                    if (pointCount <= 0)
                    {
                        msg = "* WARNING *  INVALID NUMBER OF DATA POINTS FOR A FAN CURVE,\r\n";
                        COutput.OutMsg(msg);
                        int nMaxDataPoints = 40;
                        msg = "WHICH IN THE TIME TABLE IS 1 TO " + nMaxDataPoints.ToString() + ".\r\n";
                        COutput.OutMsg(msg);
                    }
                    else if (pointCount == 1)
                    {
                        // With a single point, only its pressure is used, and it becomes the fixed
                        // fan pressure.
                        double fixedPressure = fe.Data[0].PressureData;
                        if (NumOfFans > 0 )
                        {
                            for (int iTmp = 0; iTmp < NumOfFans; iTmp++)
                            {
                                if (Fans[iTmp].AirwayNo == fe.AirwayNo)
                                {
                                    // Every later fan's airway number, count, fitting method and
                                    // 40 points move down one slot (its fit is redone at the next
                                    // first sweep). The last list entry is then dropped, so the
                                    // list and NumOfFans shrink together.
                                    for (int j = iTmp; j < NumOfFans - 1; j++)
                                    {
                                        Fans[j].AirwayNo = Fans[j + 1].AirwayNo;
                                        Fans[j].DataCount = Fans[j + 1].DataCount;
                                        Fans[j].CurveFittingMethod = Fans[j + 1].CurveFittingMethod;

                                        for (int k = 0; k < 40; k++)
                                        {
                                            Fans[j].AirFlowData[k] = Fans[j + 1].AirFlowData[k];
                                            Fans[j].PressureData[k] = Fans[j + 1].PressureData[k];
                                        }
                                    }
                                    // The shift above has left the last slot as a duplicate, so
                                    // dropping that last entry removes one fan in total.
                                    NumOfFans--;
                                    Fans.RemoveAt(NumOfFans);
                                }                                
                            }
                        }
                        // For a fixed-pressure fan the Resistance field carries the pressure, not
                        // a resistance.
                        Airways[nAirwayIdx].Type = (int)AirwayType.Fan;
                        Airways[nAirwayIdx].Resistance = fixedPressure;
                        if (ActivePhase == MFirePhase.MFire2)
                        {
                            msg = "\r\n * ATTENTION *  AIRWAY " + fe.AirwayNo + " BECAME A FAN BRANCH WITH PRESSURE\r\n";
                            COutput.OutMsg(msg);
                        }
                    }
                    else
                    {
                        if (pointCount > 40)
                        {
                            msg = "* WARNING *  INVALID NUMBER OF DATA POINTS FOR A FAN CURVE\r\n";
                            COutput.OutMsg(msg);
                            int nMaxDataPoints = 40;
                            msg = "WHICH IN TIME TABLE IS 1 TO " + nMaxDataPoints.ToString() + ".\r\n";
                            COutput.OutMsg(msg);
                            // An oversized curve is cut down to its first 5 points instead of
                            // being rejected. Worked: a count of 50 reads only fe.Data[0] to
                            // fe.Data[4].
                            pointCount = 5;
                        }

                        // fe.Data must hold at least pointCount entries.
                        for (int iTmp = 0; iTmp < pointCount; iTmp++)
                        {
                            q[iTmp] = fe.Data[iTmp].AirFlowData;
                            p[iTmp] = fe.Data[iTmp].PressureData;
                        }

                        int nFanIdx = -1;
                        if (NumOfFans > 0)
                        {
                            for (int iTmp = 0; iTmp < NumOfFans; iTmp++)
                            {
                                // Fans are matched by airway number, so at most one curve is kept
                                // per airway.
                                if (Fans[iTmp].AirwayNo == Airways[nAirwayIdx].Number)
                                {
                                    nFanIdx = iTmp;
                                    break;
                                }                                
                            }
                        }

                        if (nFanIdx != -1)
                        {
                            nFanSn = nFanIdx;
                            // An existing fan is reused. Its first pointCount points are overwritten,
                            // and entries past pointCount keep their old values.
                            Fans[nFanIdx].DataCount = pointCount;
                            for (int iTmp = 0; iTmp < pointCount; iTmp++)
                            {
                                Fans[nFanIdx].AirFlowData[iTmp] = q[iTmp];
                                Fans[nFanIdx].PressureData[iTmp] = p[iTmp];
                            }
                        }
                        else
                        {
                            if (ActivePhase == MFirePhase.MFire2 && this.NumOfFans == 0)
                            {
                                this.MeshReformFlag = 1;
                            }
                            // The counter is raised before the limit test and rolled back if the
                            // test fails. Worked: with 30 fans, the 31st makes it 31 > 30, the
                            // counter drops back to 30, and that airway becomes a fixed-pressure
                            // fan using its first point's pressure.
                            this.NumOfFans++;
                            if (this.NumOfFans > 30)
                            {
                                if (ActivePhase == MFirePhase.MFire2)
                                {
                                    int nMaxFans = 30;
                                    msg = "* WARNING *  NUMBER OF FANS BECAME EXCESSIVE (MORE THAN " + nMaxFans.ToString() + "), FAN IN\r\n";
                                    msg += "BRANCH ";
                                    msg += Airways[nAirwayIdx].Number;
                                    msg += " IS TAKEN AS FIXED-P FAN OF " + string.Format("{0:0000.000}", p[0]);
                                    msg += " IN.W.G.\r\n";
                                    COutput.OutMsg(msg);
                                }
                                this.NumOfFans--;
                                Airways[nAirwayIdx].Type = (int)AirwayType.Fan;
                                Airways[nAirwayIdx].Resistance = p[0];
                                // This break leaves the whole switch, so no fan is created and the
                                // characteristics report is skipped.
                                break;
                            }

                            // Every per-fan array is allocated here at a fixed size, so later
                            // index loops up to 40 stay inside them.
                            Fan fan = new Fan();
                            fan.AirFlowData = new double[40];
                            fan.PressureData = new double[40];
                            fan.LeastSquareCoeff = new double[120];
                            fan.PolynomialCoeff = new double[40][];
                            for (int iDim = 0; iDim < 40; iDim++)
                            {
                                fan.PolynomialCoeff[iDim] = new double[4];
                                // The polynomial rows start at zero explicitly before any fitting
                                // fills them.
                                for (int jDim = 0; jDim < 4; jDim++)
                                {
                                    fan.PolynomialCoeff[iDim][jDim] = 0.0;
                                }
                            }
                            fan.SplineParm1 = new double[40];
                            fan.SplineParm2 = new double[40];
                            fan.SplineParm3 = new double[40];
                            fan.InterpolatedAirFlow = new double[40];
                            fan.FanCoefficient = new double[40];
                            // Appending after the increment makes the new fan sit at NumOfFans -
                            // 1. That holds only while Fans.Count matched NumOfFans before this
                            // event.
                            this.Fans.Add(fan);

                            Airways[nAirwayIdx].Type = (int)AirwayType.Fan;
                            Fans[NumOfFans-1].AirwayNo = Airways[nAirwayIdx].Number;
                            Fans[NumOfFans - 1].DataCount = pointCount;
                            
                            if (ActivePhase== MFirePhase.MFire2)
                            {
                                // In MFire2 the new fan is marked as not yet curve-fitted, and the
                                // airway index is stored in FanCharacteristic.
                                Fans[NumOfFans - 1].CurveFittingDone = 0;
                                Fans[NumOfFans - 1].FanCharacteristic = nAirwayIdx;
                            }
                            for (int iTmp = 0 ; iTmp < pointCount; iTmp++)
                            {

                                // Each point is passed to AddData and also written into the fixed
                                // arrays by index, so both forms hold the same points.
                                Fans[NumOfFans - 1].AddData(q[iTmp], p[iTmp]);

                                Fans[NumOfFans-1].AirFlowData[iTmp] = q[iTmp];
                                Fans[NumOfFans-1].PressureData[iTmp] = p[iTmp];                            
                            }
                            
                            if (ActivePhase== MFirePhase.MFire2)
                            {
                                this.MeshReformFlag = 1;
                                // nFanSn is only needed by the MFire2 report below, so it is set
                                // only in that phase.
                                nFanSn = NumOfFans - 1;
                            }
                        }

                        if (ActivePhase == MFirePhase.MFire2)
                        {
                            msg = "\r\n\r\n * ATTENTION *  THE FOLLOWING CHARACTERISTICS FOR FAN " + fe.AirwayNo + "\r\n";
                            msg += " ACTIVATED AT "+ RJ(e.TS.ToString(".00"),7)+" MIN. AFTER EVENT.\r\n";
                            msg += "  Q/1000   PF";
                            COutput.OutMsg(msg);
                            if (pointCount > 1)
                            {
                                // The heading repeats once per point so the columns line up with
                                // the values printed below.
                                for (int iTmp = 0; iTmp < pointCount - 1; iTmp++)
                                {
                                    COutput.OutMsg("    Q/1000   PF");
                                }
                            }
                            COutput.OutMsg("\r\n");

                            pointIdx = 0;
                            // The guard keeps the do-while from printing a row when there are no
                            // points.
                            if (pointIdx < pointCount)
                            {
                                do
                                {
                                    
                                    double pressureOut = ConvertOutputUnits(ConversionType.Pressure, Fans[nFanSn].PressureData[pointIdx], this.OutputUnits);
                                    double airflowOut = ConvertOutputUnits(ConversionType.Airflow, Fans[nFanSn].AirFlowData[pointIdx], this.OutputUnits);

                                    // Each row shows airflow as a whole number followed by a dot,
                                    // then the pressure, both in output units.
                                    msg = RJ(airflowOut.ToString("0"), 7);
                                    msg += ".";
                                    msg += RJ(pressureOut.ToString(".00"), 7);
                                    COutput.OutMsg(msg);
                                    pointIdx++;
                                } while (pointIdx < pointCount);
                            }
                        }
                    }                   
                    break;
                case EventType.AddFire:
                    // All parameters are copied out first, so the update and create paths below
                    // write the same values.
                    FireSourceEvent fse = (FireSourceEvent)e;
                    int idx = GetAirwayIndex(fse.AirwayNo);
                    int fiSn = 0;
                    bool bNewFireSource = true;
                    double cff = fse.ContamFlowRate;
                    double cc = fse.ContamConcentration;
                    double hi = fse.HeatInput;
                    double oc = fse.O2ConcLeavingFire;
                    double col = fse.ContamPerCuFtO2;
                    double hopc = fse.HeatPerCuFtO2;
                    double saf = fse.StandardAirFlow;
                    double tt = fse.TransitionTime;
                    if (idx == -1)
                    {
                        msg = "\r\n * ATTENTION *  AIRWAY " + fse.AirwayNo + " NOT FOUND, DATA IGNORED.\r\n";
                        COutput.OutMsg(msg);
                        break;
                    }
                    if (ActivePhase == MFirePhase.MFire2 || ActivePhase == MFirePhase.MFire1B)
                    {
                        // In MFire2 and MFire1B a transition time below 0.00001, including zero or
                        // a negative value, is raised to 1e-5. Other phases keep the value given.
                        if (tt < 0.00001)
                        {
                            tt = 1e-5;
                        }
                    }
                    if (this.NumOfFires > 0)
                    {
                        // The loop does not stop at a match, so every fire on this airway receives
                        // the new parameters.
                        for (fireIdx = 0; fireIdx < this.NumOfFires; fireIdx++)
                        {
                            if (Fires[fireIdx].AirwayNo == fse.AirwayNo)
                            {
                                Fires[fireIdx].ContamFlowRate = cff;
                                Fires[fireIdx].ContamConcentration = cc;
                                Fires[fireIdx].HeatInput = hi;
                                Fires[fireIdx].O2ConcLeavingFire = oc;
                                Fires[fireIdx].ContamPerCuFtO2 = col;
                                Fires[fireIdx].HeatPerCuFtO2 = hopc;
                                Fires[fireIdx].StandardAirFlow = saf;
                                Fires[fireIdx].TransitionTime = tt;
                                // Outside MFire2, fiSn stays 0. Inside it, fiSn points at the last
                                // matching fire, which the report reads.
                                fiSn = ((ActivePhase != MFirePhase.MFire2) ? fiSn : fireIdx);
                                bNewFireSource = false;
                            }
                        }
                        if (!bNewFireSource && ActivePhase == MFirePhase.MFire2)
                        {
                            msg = "\r\n * ATTENTION *  AIRWAY " + Airways[idx].Number + " ALREADY CONTAINS A FIRE SOURCE\r\n";
                            msg += " EXISTING FIRE SOURCE UPDATED WITH NEW PARAMETERS\r\n";
                            COutput.OutMsg(msg);
                            CLogger.LogMsg(LogSeverityLevel.WARNING, "Airway " + Airways[idx].Number + " already has a fire defined");
                        }
                    }
                    
                    if (bNewFireSource)
                    {
                        // The same increment, test and roll back pattern as for fans applies here.
                        // A 31st fire is dropped, and the break skips the airway type change and
                        // the report.
                        this.NumOfFires++;
                        if (this.NumOfFires > 30)
                        {
                            if (ActivePhase == MFirePhase.MFire2)
                            {
                                msg = "* WARNING *  NUMBER OF FIRE SOURCES BECAME EXCESSIVE.  SPECIFIED\r\n";
                                COutput.OutMsg(msg);
                                msg = "CONDITION CHANGE IN TIME TABLE IGNORED.\r\n";
                                COutput.OutMsg(msg);
                            }
                            this.NumOfFires--;
                            break;
                        }

                        Fire fr = new Fire();
                        fr.AirwayNo = fse.AirwayNo;
                        fr.ContamFlowRate = cff;
                        fr.ContamConcentration = cc;
                        fr.HeatInput = hi;
                        fr.O2ConcLeavingFire = oc;
                        fr.ContamPerCuFtO2 = col;
                        fr.HeatPerCuFtO2 = hopc;
                        fr.StandardAirFlow = saf;
                        fr.TransitionTime = tt;
                        this.Fires.Add(fr);

                        // The new fire was appended last, so its index is NumOfFires - 1 while the
                        // list and the counter agree.
                        fiSn = (ActivePhase==MFirePhase.MFire2)?NumOfFires-1: fiSn;
                    }

                    if (ActivePhase == MFirePhase.MFire2)
                    {
                        // The airway type is changed only during MFire2. In other phases the
                        // airway keeps its type.
                        Airways[idx].Type = 10;
                    }
                    for (airwayIdx = 0; airwayIdx < this.NumOfAirways; airwayIdx++)
                    {
                        // The length test compares the stored length with 30 before any unit
                        // conversion. The advice is printed only in MFire2.
                        if (Airways[airwayIdx].Number == fse.AirwayNo && Airways[airwayIdx].Length > 30 && ActivePhase == MFirePhase.MFire2)
                        {
                            if (this.OutputUnits == EngineeringUnits.Imperial)
                            {
                                double lengthOut = this.ConvertOutputUnits(ConversionType.Length, Airways[airwayIdx].Length, this.OutputUnits);
                                msg = "\r\n\r\n * ATTENTION *  AIRWAY" + RJ(Airways[airwayIdx].Number.ToString("0"), 5) + " OF LENGTH " + RJ(lengthOut.ToString("0") + ".", 8) + " FT CONTAINS A\r\n";
                                msg += " HEAT/CONTAMINANT SOURCE AT" + RJ(fse.TS.ToString(".00"), 7) + " MIN. AFTER EVENT.\r\n";
                                msg += " IT IS ADVISED TO DIVIDE THE AIRWAY INTO TWO AND LOCATE THE\r\n";
                                msg += " FIRE SOURCE IN THE ONE SHORTER THAN 30 FT.";
                                COutput.OutMsg(msg);
                            }
                            else
                            {
                                // The limit of 30 is converted so the metric message states it in
                                // output units.
                                double lengthLimit = ConvertOutputUnits(ConversionType.Length, 30, this.OutputUnits);
                                double lengthOut = this.ConvertOutputUnits(ConversionType.Length, Airways[airwayIdx].Length, this.OutputUnits);
                                msg = "\r\n\r\n * ATTENTION *  AIRWAY" + RJ(Airways[airwayIdx].Number.ToString("0"), 5) + " OF LENGTH " + RJ(lengthOut.ToString("0") + ".", 8) + " M CONTAINS A\r\n";
                                msg += " HEAT/CONTAMINANT SOURCE AT" + RJ(fse.TS.ToString(".00"), 7) + " MIN. AFTER EVENT.\r\n";
                                msg += " IT IS ADVISED TO DIVIDE THE AIRWAY INTO TWO AND LOCATE THE\r\n";
                                msg += " FIRE SOURCE IN THE ONE SHORTER THAN " + RJ(lengthLimit.ToString("0.00"), 1) + " M.";
                                COutput.OutMsg(msg);
                            }
                        }
                    }

                    if (ActivePhase == MFirePhase.MFire2)
                    {
                        msg = "\r\n\r\n * ATTENTION *  BRANCH" + RJ(fse.AirwayNo.ToString("0"), 5) + " CAUGHT IN FIRE AT" + RJ(fse.TS.ToString(".00"), 7) + " MIN.\r\n";
                        COutput.OutMsg(msg);
                        // fiSn selects the fire just updated or just created, so the report shows
                        // the values now in effect.
                        msg = " LEADING TIME: " + RJ(Fires[fiSn].TransitionTime.ToString(".0"), 5) + "  PARAMETERS AS FOLLOWS:\r\n\r\n";
                        COutput.OutMsg(msg);
                        COutput.OutMsg("      FIXED-HEAT-INPUT       OXYGEN-RICH       FUEL-RICH\r\n");
                        COutput.OutMsg(" FLOWRATE    CONC.    HEAT       (%)      FUME P O2  HEAT PO2    REF. Q\r\n\r\n");
                        double airflowOut = this.ConvertOutputUnits(ConversionType.Airflow, Fires[fiSn].StandardAirFlow, this.OutputUnits);
                        double heatPerO2Out = this.ConvertOutputUnits(ConversionType.HeatPerCuFtO2, Fires[fiSn].HeatPerCuFtO2, this.OutputUnits);
                        double contamPerO2Out = this.ConvertOutputUnits(ConversionType.ContamPerCuFtO2, Fires[fiSn].ContamPerCuFtO2, this.OutputUnits);
                        double o2ConcOut = this.ConvertOutputUnits(ConversionType.Concentration, Fires[fiSn].O2ConcLeavingFire, this.OutputUnits);
                        double heatInputOut = this.ConvertOutputUnits(ConversionType.HeatInput, Fires[fiSn].HeatInput, this.OutputUnits);
                        double contamConcOut = this.ConvertOutputUnits(ConversionType.Concentration, Fires[fiSn].ContamConcentration, this.OutputUnits);
                        double contamFlowOut = this.ConvertOutputUnits(ConversionType.ContamPerCuFtO2, Fires[fiSn].ContamFlowRate, this.OutputUnits);
                        msg = " " + RJ(contamFlowOut.ToString("0.")+".", 8) + " " + RJ(contamConcOut.ToString(".00"), 8) + "  ";
                        msg += RJ(heatInputOut.ToString(".000E+00"), 8) + " " + RJ(o2ConcOut.ToString(".00"), 7) + "      ";
                        msg += RJ(contamPerO2Out.ToString(".00"), 7) + "   " + RJ(heatPerO2Out.ToString(".00"), 7) + "   ";
                        msg += RJ(airflowOut.ToString("0.")+".", 9);
                        COutput.OutMsg(msg);
                    }
                    break;
                case EventType.RemoveFire:
                    ClearFireEvent cfe = (ClearFireEvent)e;
                    // The airway must exist before any fire is looked up. A missing airway is
                    // reported, and the switch ends.
                    airwayIdx = GetAirwayIndex(cfe.AirwayNo);
                    if (airwayIdx == -1)
                    {
                        msg = "\r\n * ATTENTION *  AIRWAY " + cfe.AirwayNo + " NOT FOUND, DATA IGNORED.  (CDCH)\r\n";
                        COutput.OutMsg(msg);
                        break;
                    }

                    if (this.NumOfFires > 0)
                    {
                        int iDel = -1;
                        for (int iTmp = 0; iTmp < this.NumOfFires; iTmp++)
                        {
                            if (Fires[iTmp].AirwayNo == cfe.AirwayNo)
                            {
                                iDel = iTmp;
                                // Only the first matching fire is removed. Later fires move down
                                // one slot field by field, and the inner break stops the search.
                                for (fireIdx = iDel; fireIdx < this.NumOfFires - 1; fireIdx++)
                                {
                                    Fires[fireIdx].AirwayNo = Fires[fireIdx + 1].AirwayNo;
                                    Fires[fireIdx].ContamFlowRate = Fires[fireIdx + 1].ContamFlowRate;
                                    Fires[fireIdx].ContamConcentration = Fires[fireIdx + 1].ContamConcentration;
                                    Fires[fireIdx].HeatInput = Fires[fireIdx + 1].HeatInput;
                                    Fires[fireIdx].O2ConcLeavingFire = Fires[fireIdx + 1].O2ConcLeavingFire;
                                    Fires[fireIdx].ContamPerCuFtO2 = Fires[fireIdx + 1].ContamPerCuFtO2;
                                    Fires[fireIdx].HeatPerCuFtO2 = Fires[fireIdx + 1].HeatPerCuFtO2;
                                    Fires[fireIdx].StandardAirFlow = Fires[fireIdx + 1].StandardAirFlow;
                                    Fires[fireIdx].TransitionTime = Fires[fireIdx + 1].TransitionTime;
                                }

                                break;
                            }
                        }
                        // No fire on this airway means nothing is changed, and no message is
                        // printed.
                        if (iDel == -1)
                        {
                            break;
                        }
                        NumOfFires--;
                        // After the shift the last slot is a duplicate, so removing it leaves the
                        // list one shorter, matching the decremented counter.
                        Fires.RemoveAt(NumOfFires);
                        // Clearing the fire turns the airway back to type 0 in every phase, even
                        // though only MFire2 set it to 10.
                        Airways[airwayIdx].Type = 0;
                        if (ActivePhase == MFirePhase.MFire2)
                        {
                            msg = "\r\n * ATTENTION *  FIRE " + cfe.AirwayNo + " CEESED AT " + string.Format("{0:0000.00}", cfe.TS) + " MIN.\r\n";
                            COutput.OutMsg(msg);
                        }
                    }
                    
                    break;
                case EventType.ChangeTimeIncrement:
                    double newIncrement = ((ChangeTimeIncrementEvent)e).TimeIncrement;
                    // The new step must exceed 0.001 and must fit in the remaining time. Worked:
                    // TimeSpan 2 and TimeAfterEvent 30 allow up to 2 * 60 - 30 = 90. A step of 0.5
                    // is accepted, and 100 is rejected with a warning in MFire2.
                    if (newIncrement > 0.001 && newIncrement <= (this.TimeSpan * 60) - this.TimeAfterEvent)
                    {
                        if (ActivePhase == MFirePhase.MFire2)
                        {
                            msg = " * ATTENTION *  SIMULATION STEP WAS CHANGED FROM ";
                            msg += string.Format("{0:0000.00}", this.TimeSpanIncrement) + " TO ";
                            msg += string.Format("{0:0000.00}", newIncrement) + " AT ";
                            msg += string.Format("{0:0000.00}", e.TS) + " MINS. AFTER EVENT.\r\n";
                            COutput.OutMsg(msg);
                        }
                        // Both step fields take the same value, so code that reads either one
                        // stays consistent.
                        this.TimeIncrement = newIncrement;
                        this.TimeSpanIncrement = newIncrement;
                        break;
                    }
                    if (ActivePhase == MFirePhase.MFire2)
                    {
                        msg = "* WARNING *  INVALID SIMULATION STEP (" + string.Format("{0:0000.00}", newIncrement);
                        msg += ") IGNORED\r\n";
                        COutput.OutMsg(msg);
                    }
                    break;
                case EventType.ChangeOutputTimeInterval:
                    double reportInterval = ((ChangeOutputTimeIntervalEvent)e).TimeIntervalForReport;
                    // Zero, negative or tiny intervals would be unusable, so any value below
                    // 0.00001 becomes 1.0.
                    if (reportInterval < 0.00001)
                    {
                        reportInterval = 1.0;
                    }
                    this.TimeIntervalForReport = reportInterval;
                    // The normal and verbose report intervals are always set together to the same
                    // value.
                    this.TimeIntervalForVerboseReport = reportInterval;
                    break;
                case EventType.ShowDetailedJunctionOutput:
                    ShowDetailedJunctionOutputEvent sdjoe = (ShowDetailedJunctionOutputEvent)e;
                    // The airways that meet the junction give their detail at every step.
                    if (Junctions.FindIndex(jn => jn.Number == sdjoe.JunctionNo) == -1)
                    {
                        msg = "\r\n * ATTENTION *  JUNCTION " + sdjoe.JunctionNo + " NOT FOUND, DATA IGNORED.\r\n";
                        COutput.OutMsg(msg);
                        break;
                    }
                    for (airwayIdx = 0; airwayIdx < this.NumOfAirways; airwayIdx++)
                    {
                        // Junction numbers are compared by absolute value, so a stored sign does
                        // not stop a match at either end.
                        if (Math.Abs(Airways[airwayIdx].StartJunction) == sdjoe.JunctionNo || Math.Abs(Airways[airwayIdx].EndJunction) == sdjoe.JunctionNo)
                        {
                            // This flag is only set here and is never cleared by this method.
                            Airways[airwayIdx].CollectDetailedData = true;
                        }
                    }
                    break;
                default:
                    break;
                
            }
        }
    }
}
