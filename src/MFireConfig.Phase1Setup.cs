using System;
using System.Xml.Serialization;
using System.Runtime;

namespace MELVANIA
{
    public partial class MFireConfig : IDisposable
    {
        /// <summary>
        /// Fills invalid airway data with averages, forces each length to be at least the elevation
        /// difference, and estimates rock temperature where none usable was given.
        /// </summary>
        private unsafe void MF1_CCDATA(Int32 printLevel, Int32* count )
        {//C*******************************************************************C
            //C                         SUBROUTINE CCDATA                    C
            //C                                                              C
            //C   CHANGES THE LARGE NUMBER OR ZERO IF NOT INITIALIZED BY      C
            //C   USER FOR                                                    C
            //C      1)  THERMAL DIFFUSIVITY OF ROCK                          C
            //C      2)  CONDUCTIVITY OF ROCK                                 C
            //C      3)  FRICTION FACTOR                                      C
            //C      4)  AIRWAY LENGTH                                        C
            //C      5)  AIRWAY CROSS-SECTIONAL AREA                          C
            //C      6)  PERIMETER                                            C
            //C      7)  ROCK TEMPERATURE                                     C
            //C                                                              C
            //C   INPUT: NAIR,NJUNC,AIRWAY,JUNC,AVE,NAV,TE,NOUT,DATAFILEX     C
            //C  OUTPUT: NAIR,JUNC,NE,AIRWAY,OUT                              C
            //C*******************************************************************C

            int I, K, L, Q;
            double IN=0, IS=0, JE=0, JS=0, TH;
            int[] IL = new int[ NumOfAirways ];

            try {
            // The average-value banner is printed only when printLevel <= 0. The same flag gates the
            // other user messages below.
            if ( printLevel <= 0 ) {
                if ( AvgValueDataPresent <= 0 && OutputDetail < 0)
                    COutput.OutMsg( "\r\n\r\n"+
                                    " AVE.-VALUE CARD WAS OMITTED BY USER (NAV=0)"+
                                    "\r\n" );
                if ( OutputUnits == EngineeringUnits.Imperial ) {
                    COutput.OutMsg( "\r\n\r\n\r\n THE FOLLOWING AVERAGE VALUES WILL BE USED TO FILL ANY MISSING DATA:"+
                                    "\r\n" );
                    COutput.OutMsg( "\r\n THERMAL DIFFUSIVITY OF ROCK " + RJ( AverageDiffusivity.ToString( "#.000" ), 9 ) + "    FT2/HR" );

                    COutput.OutMsg( "\r\n ROCK THERMAL CONDUCTIVITY   " + RJ( AverageConductivity.ToString( "#.000" ), 9 ) + "    BTU/(HR*FT*F)" );

                    COutput.OutMsg( "\r\n FRICTION FACTOR             " + RJ( AverageFrictionFactor.ToString( "0" ), 9 ) + "    1.E-10 LBF*MIN2/FT4" );

                    COutput.OutMsg( "\r\n AIRWAY LENGTH               " + RJ( AverageLength.ToString( "0" ), 9 ) + "    FT" );

                    COutput.OutMsg( "\r\n SECTIONAL AREA              " + RJ( AverageCrossSection.ToString( "#.000" ), 9 ) + "    FT2" );

                    COutput.OutMsg( "\r\n PERIMETER                   " + RJ( AveragePerimiter.ToString( "#.000" ), 9 ) + "    FT" + "\r\n\r\n" );
                }

                else {
                    COutput.OutMsg( "\r\n\r\n\r\n THE FOLLOWING AVERAGE VALUES WILL BE USED TO FILL ANY MISSING DATA:"+
                                    "\r\n" );
                    COutput.OutMsg( "\r\n THERMAL DIFFUSIVITY OF ROCK  " + RJ( ConvertOutputUnits( ConversionType.ThermalDiffusivity, AverageDiffusivity, OutputUnits ).ToString( "#.000" ), 9 ) + " M2/SEC" );

                    COutput.OutMsg( "\r\n ROCK THERMAL CONDUCTIVITY    " + RJ( ConvertOutputUnits( ConversionType.ThermalConductivity, AverageConductivity, OutputUnits ).ToString( "#.000" ), 9 ) + " W/M*DEG.C" );

                    COutput.OutMsg( "\r\n FRICTION FACTOR              " + RJ( ConvertOutputUnits( ConversionType.FrictionFactor, AverageFrictionFactor, OutputUnits ).ToString( "0" ), 9 ) + " 1.E-10 KG/M3" );

                    COutput.OutMsg( "\r\n AIRWAY LENGTH                " + RJ( ConvertOutputUnits( ConversionType.Length, AverageLength, OutputUnits ).ToString( "0" ), 9 ) + " M" );

                    COutput.OutMsg( "\r\n SECTIONAL AREA               " + RJ( ConvertOutputUnits( ConversionType.Area, AverageCrossSection, OutputUnits ).ToString( "#.000" ), 9 ) + " M2" );

                    COutput.OutMsg( "\r\n PERIMETER                    " + RJ( ConvertOutputUnits( ConversionType.Length, AveragePerimiter, OutputUnits ).ToString( "#.000" ), 9 ) + " M" + "\r\n\r\n" );
                }
            } 

            // Out-of-range or unset airway properties are replaced by the averages before the rock
            // temperature step, which depends on Length, Perimeter and CrossSectionalArea being
            // positive.
            for ( int R = 0; R < NumOfAirways; R++ ) {
                if ( Airways[ R ].ThermalDefusivity <= 1e-20 || Airways[ R ].ThermalDefusivity > 50 )
                    Airways[ R ].ThermalDefusivity = AverageDiffusivity;
                if ( Airways[ R ].ThermalConductivity <= 1e-20 || Airways[ R ].ThermalConductivity > 100 )
                    Airways[ R ].ThermalConductivity = AverageConductivity;
                if ( Airways[ R ].FrictionFactor <= 0 || Airways[ R ].FrictionFactor > 2000 )
                    Airways[ R ].FrictionFactor = AverageFrictionFactor;
                if ( Airways[ R ].Length <= 0.00001 || Airways[ R ].Length > 100000 )
                    Airways[ R ].Length = AverageLength;
                if ( Airways[ R ].CrossSectionalArea <= 0.001 || Airways[ R ].CrossSectionalArea > 100000 )
                    Airways[ R ].CrossSectionalArea = AverageCrossSection;
                if ( Airways[ R ].Perimeter <= 0.001 || Airways[ R ].Perimeter > 10000 )
                    Airways[ R ].Perimeter = AveragePerimiter;
            }
            L = 0;
            I = 0;
            while ( I < NumOfAirways ) {
                Int32 Q1 = 0, Q2 = 0;
                // Airway numbers are made positive here, so a negative number on input never
                // reaches the later steps.
                if ( Airways[ I ].Number <= 0 )
                    Airways[ I ].Number = -Airways[ I ].Number;
                for ( K = 0; K < NumOfJunctions; K++ ) {
                    if ( Airways[ I ].StartJunction == Junctions[ K ].Number ) {
                        IN = Junctions[ K ].Elevation;
                        JS = Junctions[ K ].Temperature;
                        Q1 = 1;
                    } else if ( Airways[ I ].EndJunction == Junctions[ K ].Number ) {
                        IS = Junctions[ K ].Elevation;
                        JE = Junctions[ K ].Temperature;
                        Q2 = 1;
                    } //if-else

                    // Both ends must be matched before the elevation difference is taken. IN/JS
                    // come from the start junction and IS/JE from the end junction.
                    if ( Q2 + Q1 == 2 ) {
                        // With reversed flow the two junction temperatures are swapped, so JS is
                        // always the upstream end and JE the downstream end in the rock
                        // temperature formula.
                        if ( Airways[ I ].FlowRate < 0 ) {
                            TH = JE;
                            JE = JS;
                            JS = TH;
                        } //if
                        Airways[ I ].ElevationDifference = IS - IN;
                        // An airway can never be shorter than the vertical distance between its
                        // ends, so the length is raised to |ElevationDifference|. The message is
                        // printed only when printLevel <= 0.
                        if ( Airways[ I ].Length < Module1.abs( Airways[ I ].ElevationDifference ) ) {
                            double TL = Module1.abs( Airways[ I ].ElevationDifference );
                            Airways[ I ].Length = TL;
                            if ( printLevel <= 0 ) {
                                COutput.OutMsg( "\r\n * ATTENTION *  THE LENGTH OF AIRWAY " + RJ( Airways[ I ].Number.ToString( "0" ), 5 ) + " WAS LESS THAN ITS ELEVATION" );
                                if ( OutputUnits == EngineeringUnits.Imperial ) {
                                    double TDLENGTH = ConvertOutputUnits( ConversionType.Length, Airways[ I ].Length, OutputUnits );
                                    COutput.OutMsg( "\r\n  DIFFERENCE. THEY ARE NOW TAKEN EQUAL TO EACH OTHER AS: " + RJ( TDLENGTH.ToString( "#.0" ), 9 ) + " FT\r\n" );

                                    CLogger.LogMsg( LogSeverityLevel.WARNING, "\r\n * ATTENTION *  THE LENGTH OF AIRWAY " + RJ( Airways[ I ].Number.ToString( "0" ), 5 ) +
                                                                              " WAS LESS THAN ITS ELEVATION DIFFERENCE. THEY ARE NOW TAKEN EQUAL TO EACH OTHER AS: " +
                                                                              RJ( TDLENGTH.ToString( "#.0" ), 9 ) + " FT\r\n" );
                                }
                                else {
                                    double TDLENGTH = ConvertOutputUnits( ConversionType.Length, Airways[ I ].Length, OutputUnits );
                                    COutput.OutMsg( "\r\n  DIFFERENCE. THEY ARE NOW TAKEN EQUAL TO EACH OTHER AS: " + RJ( TDLENGTH.ToString( "#.0" ), 9 ) + " M\r\n" );

                                    CLogger.LogMsg( LogSeverityLevel.WARNING, "\r\n * ATTENTION *  THE LENGTH OF AIRWAY " + RJ( Airways[ I ].Number.ToString( "0" ), 5 ) +
                                                                              " WAS LESS THAN ITS ELEVATION DIFFERENCE. THEY ARE NOW TAKEN EQUAL TO EACH OTHER AS: " +
                                                                              RJ( TDLENGTH.ToString( "#.0" ), 9 ) + " M\r\n" );
                                }
                            }
                            if ( Airways[ I ].Length > 5000 && printLevel <= 0 ) {
                                COutput.OutMsg( "\r\n * WARNING *  THE ELEVATION DIFFERENCE OF AIRWAY " + RJ( Airways[ I ].Number.ToString( "0" ), 5 ) + " IS UNLIKELY LARGE.\r\n" );
                                CLogger.LogMsg( LogSeverityLevel.WARNING, "\r\n * WARNING *  THE ELEVATION DIFFERENCE OF AIRWAY " + RJ( Airways[ I ].Number.ToString( "0" ), 5 ) + " IS UNLIKELY LARGE.\r\n" );
                            }
                        }
                        if ( Airways[ I ].EndJunction == StartJunction ) {
                            JE = JS;
                        } //if
                        if ( Airways[ I ].RockTemperature > 150 && printLevel <= 0 ) {
                            if ( OutputUnits == EngineeringUnits.Imperial ) {
                                COutput.OutMsg( "\r\n * ATTENTION *  THE UNLIKELY INPUT VALUE OF ROCK  TEMPERATURE (" + RJ( Airways[ I ].RockTemperature.ToString( "0." ), 6 ) + " F)" );
                                COutput.OutMsg( "\r\n FOR AIRWAY " + RJ( Airways[ I ].Number.ToString( "0" ), 5 ) + " IS IGNORED.\r\n" );
                                CLogger.LogMsg( LogSeverityLevel.WARNING, "\r\n * ATTENTION *  THE UNLIKELY INPUT VALUE OF ROCK  TEMPERATURE (" + RJ( Airways[ I ].RockTemperature.ToString( "0." ), 6 ) +
                                    " F)" + " FOR AIRWAY " + RJ( Airways[ I ].Number.ToString( "0" ), 5 ) + " IS IGNORED.\r\n" );
                            }
                            else {
                                double TDROCKTEMP = ConvertOutputUnits( ConversionType.Temperature, Airways[ I ].RockTemperature, OutputUnits );
                                COutput.OutMsg( "\r\n * ATTENTION *  THE UNLIKELY INPUT VALUE OF ROCK  TEMPERATURE (" + RJ( TDROCKTEMP.ToString( "0." ), 6 ) + " C)" );
                                COutput.OutMsg( "\r\n FOR AIRWAY " + RJ( Airways[ I ].Number.ToString( "0" ), 5 ) + " IS IGNORED.\r\n" );

                                CLogger.LogMsg( LogSeverityLevel.WARNING, "\r\n * ATTENTION *  THE UNLIKELY INPUT VALUE OF ROCK  TEMPERATURE (" + RJ( TDROCKTEMP.ToString( "0." ), 6 ) +
                                    " C)" + " FOR AIRWAY " + RJ( Airways[ I ].Number.ToString( "0" ), 5 ) + " IS IGNORED.\r\n" );
                            }
                        } //if
                        // A user rock temperature between 0.001 and 150 is kept. The break stops
                        // the junction scan for this airway once both of its junctions have been
                        // handled.
                        if ( !( Airways[ I ].RockTemperature < 0.001 ) && !( Airways[ I ].RockTemperature > 150 ) )
                            break;
                        //C-------FILL ROCK TEMPERATURE USING user INFO-----------------!
                        double EN = Airways[ I ].Perimeter * 0.014;
                        // With zero flow PERHR is 0, so CVVST becomes infinite and EXP2 becomes 0.
                        // RTEMP then reduces to ElevationDifference/374 + JE, with no division by
                        // zero in the double arithmetic.
                        double PERHR = Math.Pow( Module1.abs( Airways[ I ].FlowRate ), 0.2 );
                        double CVVST = EN / ( Math.Pow( Airways[ I ].CrossSectionalArea, 0.8 ) * PERHR );
                        // The rock temperature is solved from the exponential approach of air
                        // temperature to rock temperature along the airway, with the upstream
                        // junction temperature JS, the downstream one JE and a gravity term of
                        // ElevationDifference/374. For example, with Perimeter 40, Area 100,
                        // |FlowRate| 10000, Length 1000 and no elevation change: EN=0.56,
                        // PERHR≈6.31, CVVST≈0.00223 and EXP2≈0.1075. Then JS=60 and JE=70 give
                        // RTEMP≈(70-6.45)/0.8925≈71.2.
                        double EXP2 = Math.Exp( Airways[ I ].Length * ( CVVST * -1 ) );
                        double RTEMP = ( Airways[ I ].ElevationDifference * ( EXP2 + 1 ) / 374 + ( JE - EXP2 * JS ) ) / ( 1 - EXP2 );
                        Airways[ I ].RockTemperature = RTEMP;
                        break;
                    } //if Q1+Q2=2
                } //K
                // Any rock temperature still outside 0..150, whether computed or given, is
                // replaced by the downstream junction temperature. The airway number is recorded
                // in IL for the report. L can never exceed NumOfAirways, which is the size of IL.
                if ( Airways[ I ].RockTemperature > 150 || Airways[ I ].RockTemperature < 0 ) {
                    IL[ L ] = Airways[ I ].Number;
                    L = L + 1;
                    Airways[ I ].RockTemperature = JE;
                }
                I += 1;
            } //I
            if ( L > 0 && ( printLevel <= 0 || OutputDetail <= -2 ) ) {
                //C--------THE MODIFIED VALUES ARE SHOW IN TABULAR ARRARY.
                string JKK = "";
                Q = 0;
                COutput.OutMsg( "\r\n * ATTENTION *  UNLIKELY VALUES OF ROCK TEMPERATURE WERE OBTAINED IN THE" );
                COutput.OutMsg( "\r\n FOLLOWING  AIRWAY(S) BASED ON USER SPECIFIED HEAT TRANSFER PARAMETERS.\r\n" );
                // Numbers are written 12 to a line, 6 characters each. The check after the loop
                // flushes a final partial line.
                for ( K = 0; K < L; K++ ) {
                    if ( Q >= 12 ) {
                        COutput.OutMsg( JKK + "\r\n" );
                        Q = 0; JKK = "";
                    }
                    JKK = JKK + RJ( IL[ K ].ToString( "0" ), 6 );
                    Q = Q + 1;
                } //for K

                if ( Q > 0 ) {
                    COutput.OutMsg( JKK + "\r\n" );
                }

                COutput.OutMsg( " THEY WERE MODEFIED AND SHOWN IN FOLLOWING TABLE(S)." );
            } //if
            } catch ( Exception ex ) {
                CLogger.LogMsg( LogSeverityLevel.ERROR_MF, "\r\n CRITICAL PROBLEM IN MF1_CCDATA. \r\n", true );
                throw ex;
            }
            IL = null;
        }//MF1CCDATA
        /// <summary>
        /// For each airway without a positive airway emission rate, the rate is derived first from
        /// the wall rate times Length times Perimeter. If that is still not positive, it is derived
        /// from the initial CH4 concentrations at the two junctions.
        /// </summary>
        private void MF1_CH4EVA()
        {
            //C********************************************************************c
            //C                        SUBROUTINE CH4EVA                           C
            //C                                                                    C
            //C   CONVERTS THE SPECIFIED RATES OF CH4 EMITTING FROM WALL TO THE    C
            //C   VOLUME RATES (CUBIC FEET PER MINUTE AT STANDARD CONDITIONS).     C
            //C   IF THE USER INPUT THE VOLUME RATES AS THE EMITTING RATES, THERE C
            //C   IS NO NEED TO MODIFY THE INPUT.                                 C
            //C   INPUT:  NAIR,NJUNC,AIRWAY,TE,CDATE                              C
            //C  OUTPUT:  NAIR,AIRWAY                                             C
            //C********************************************************************c
            double CH4_RATE_SQFT, CH4_RATE_AIR, CQA, CQS, CH4START = 0, CH4END = 0;
            bool QA = true, QE = true;
            try {
            for ( int K = 0; K < NumOfAirways; K++ ) {
                if ( Airways[ K ].CH4EmissionRateAirway > 0 )
                {
                }
                else
                {
                    CH4_RATE_SQFT = Airways[ K ].CH4EmissionRateSurfArea;
                    CH4_RATE_AIR = CH4_RATE_SQFT * Airways[ K ].Length;
                    Airways[ K ].CH4EmissionRateAirway = Airways[ K ].Perimeter * CH4_RATE_AIR;
                    // A positive surface-derived rate is final; only zero or negative results fall
                    // through to the concentration method.
                    if ( Airways[ K ].CH4EmissionRateAirway > 0 ) continue;
                    //C---------USING INITIAL CONCENTRATION OF CH4 AT INLET AND OUTLET-----C
                    QA = false;
                    QE = false;
                    for ( int KK = 0; KK < NumOfJunctions; KK++ ) {
                        if ( Airways[ K ].StartJunction == Junctions[ KK ].Number ) {
                            CH4START = Junctions[ KK ].CH4InitialConc;
                            QA = true;
                        } //if

                        if ( Airways[ K ].EndJunction == Junctions[ KK ].Number ) {
                            CH4END = Junctions[ KK ].CH4InitialConc;
                            QE = true;
                        } //if

                        if ( QA == false || QE == false )
                            continue;
                        // Concentrations are percentages, hence the /100. A rate is set only when
                        // CH4 rises in the direction of flow. With negative flow, both the
                        // difference and the flow are negative, so the rate stays positive. Every
                        // other case gives 0.
                        if ( CH4END > CH4START && Airways[ K ].FlowRate > 0 ) {
                            CQA = Airways[ K ].FlowRate * ( CH4END - CH4START ) / 100;
                            Airways[ K ].CH4EmissionRateAirway = CQA;
                        } else if ( CH4END < CH4START && Airways[ K ].FlowRate < 0 ) {
                            CQS = Airways[ K ].FlowRate * ( CH4END - CH4START ) / 100;
                            Airways[ K ].CH4EmissionRateAirway = CQS;
                        } else {
                            Airways[ K ].CH4EmissionRateAirway = 0;
                        } //if-else THIS
                        break;
                    } //for KK
                } //if-else
            } //K
            } catch ( Exception ex ) {
                CLogger.LogMsg( LogSeverityLevel.ERROR_MF, "\r\n CRITICAL PROBLEM IN MF1_CH4EVA. \r\n", true );
                throw ex;
            }
        }
        /// <summary>
        /// maxAirwayNumber receives the largest airway number and grows by one per fire split.
        /// errorFlag is set to 1 on an error. count receives a count used by the caller.
        /// </summary>
        private unsafe void MF1_CHECK1(Int32* errorFlag, Int32* maxAirwayNumber, Int32* count )
        {//C********************************************************************c
            //C                         SUBROUTINE CHECK1                          C
            //C   CHECKS SYNTAX OF INPUT DATA STREAM AND WRITES ERROR              C
            //C   MESSAGES, KEEPS TRACK OF USER'S MISTAKES.                        C
            //C   DETERMINES THE MAXIMUM JUNCTION NUMBER.                          C
            //C   INPUT:  NAIR,NJUNC,AIRWAY                                        C
            //C  OUTPUT: NAIR,MXJU,errorFlag                                       C
            //C********************************************************************c
            try {
            Int32 I;
            for ( I = 0; I < NumOfAirways; I++ ) {
                if ( Airways[ I ].Number > *maxAirwayNumber ) *maxAirwayNumber = Airways[ I ].Number;
                // A type-0 airway without resistance gets one computed from friction factor,
                // length, perimeter and area, scaled by ReferenceDensity/0.075. Without a positive
                // area and length, the error flag is raised instead.
                if ( Airways[ I ].Type == 0 && Airways[ I ].Resistance <= 0 ) {
                    if ( Airways[ I ].CrossSectionalArea > 0 && Airways[ I ].Length > 0 ) {
                        var SRQ = Module1.pow( Airways[ I ].CrossSectionalArea, 3 );
                        double TRQ = Airways[ I ].Length * Airways[ I ].FrictionFactor;
                        double TRESTO = Airways[ I ].Perimeter * TRQ / ( SRQ * 5.2 ) * ReferenceDensity / 0.075;
                        Airways[ I ].Resistance = TRESTO;
                        CLogger.LogMsg( LogSeverityLevel.WARNING, "\r\n * WARNING *  NO RESISTANCE AND DIMENSION (OR KF) WERE STATED FOR AIRWAY " + Airways[ I ].Number.ToString( "0" ) + "\r\n" );
                    } else {
                        *count = NumOfAirways;
                        *errorFlag = 1;
                    } //if-else
                } //if

                // The start junction and resistance are copied before any fire split below changes
                // them. This keeps the values as entered.
                Airways[ I ].StartJunctionBkp = Airways[ I ].StartJunction;
                Airways[ I ].StandardResistance = Airways[ I ].Resistance;
            } //for I

            MaxJunctionNumber = 0;
            for ( I = 0; I < NumOfAirways; I++ ) {
                // An airway that starts and ends at the same junction raises the error flag.
                if ( Airways[ I ].StartJunction == Airways[ I ].EndJunction ) {
                    *count = NumOfAirways;
                    *errorFlag = 1;
                } //if

                Airways[ I ].IntervalReversals = 0;
                if ( OmitJunctions <= 0 ) {
                    //It only detects number of junctions to read JUNCTION network conditions, which will be used in quality checking of the input.
                    *count = NumOfJunctions;
                    for ( Int32 K = 0; K < NumOfJunctions; K++ ) {
                        // MaxJunctionNumber is taken only in the first pass of the outer loop, and
                        // only when OmitJunctions <= 0. New fire junctions are numbered above it.
                        if ( Junctions[ K ].Number > MaxJunctionNumber && I == 0 )
                            MaxJunctionNumber = Junctions[ K ].Number;
                    } //for K
                } //if
            } //for I
            MFirePhase Phase = ActivePhase;
            // Only in the MFire1A and MFire1B phases is each fire airway split in two: a short
            // fire segment ending at a new junction, followed by a copy that runs from that
            // junction to the old end.
            if ( Phase == MFirePhase.MFire1A || Phase == MFirePhase.MFire1B ) {
                //Adjust heat source airways and add new airway and junction
                if ( NumOfFires > 0 ) {
                    for ( var h = 0; h < NumOfFires; h++ ) {
                        int Q1 = -1;
                        int Q2 = -1;
                        for ( int AW = 0; AW < NumOfAirways; AW++ ) {
                            if ( Airways[ AW ].Number == Fires[ h ].AirwayNo ) {
                                Q1 = AW;
                                break;
                            } //if
                        } //I................................NAIR

                        for ( int J = 0; Q1 != -1 && J < NumOfJunctions; J++ ) {
                            if ( Airways[ Q1 ].StartJunction == Junctions[ J ].Number ) {
                                Q2 = J;
                                break;
                            } //if
                        } //JJ..................................NJUNC

                        // A fire whose airway or start junction is not found has its AirwayNo set
                        // to 0. That fire is skipped without changing the network.
                        if ( Q1 == -1 ) {
                            //C---DIAGONISTIC MESSAGE NO FRE SOURCE NAMED AIRWAY IN THE LIST-----
                            COutput.OutMsg( "\r\n * WARNING *  HEAT SOURCE " + RJ( Fires[ h ].AirwayNo.ToString( "0" ), 4 ) + " DOES NOT MATCH ANY AIRWAY IN THE NETWORK, DATA IGNORED.\r\n" );
                            CLogger.LogMsg( LogSeverityLevel.WARNING, "\r\n * WARNING *  HEAT SOURCE " + RJ( Fires[ h ].AirwayNo.ToString( "0" ), 4 ) + " DOES NOT MATCH ANY AIRWAY IN THE NETWORK, DATA IGNORED.\r\n" );
                            Fires[ h ].AirwayNo = 0;
                        } else if ( Q2 == -1 ) {
                            //C---DIAGONISTIC MESSAGE NO FRE SOURCE LOCATED JUNCTION IN THE LIST-----
                            COutput.OutMsg( "\r\n * WARNING *  AIRWAY OR STARTING JUNCTION NUMBER OF HEAT SOURCE " + RJ( Fires[ h ].AirwayNo.ToString( "0" ), 4 ) + " IS NOT ON THE LIST. DATA IGNORED.\r\n" );
                            CLogger.LogMsg( LogSeverityLevel.WARNING, "\r\n * WARNING *  AIRWAY OR STARTING JUNCTION NUMBER OF HEAT SOURCE " + RJ( Fires[ h ].AirwayNo.ToString( "0" ), 4 ) + " IS NOT ON THE LIST. DATA IGNORED.\r\n" );
                            Fires[ h ].AirwayNo = 0;
                        } else {
                            var MyAirway = CreateAirway( Airways[ Q1 ] );
                            var MyJunction = CreateJunction();
                            //************ATTENTION AIRWAY NUMBER FOR NEW AIRWAY
                            MyAirway.Number = ( Airways[ Q1 ].Number > 9995 ) ? *maxAirwayNumber + 1 : *maxAirwayNumber + 1001;
                            int NEWJUNCTION = MaxJunctionNumber + 1;
                            MyAirway.StartJunction = NEWJUNCTION;
                            MyAirway.StartJunctionBkp = NEWJUNCTION;
                            Airways[ Q1 ].EndJunction = NEWJUNCTION;
                            // The fire segment becomes type 10 with length 0.1. Its resistance is
                            // one tenth of the old value divided by the old length, capped at
                            // 0.001, and its methane emission is cleared so the copy carries it.
                            Airways[ Q1 ].Type = 10;
                            MyAirway.StandardResistance = MyAirway.Resistance;
                            double TARES = Airways[ Q1 ].Resistance * 0.1;
                            double TARES2 = TARES / Airways[ Q1 ].Length;
                            Airways[ Q1 ].Resistance = TARES2;
                            if ( Airways[ Q1 ].Resistance > 0.001 ) Airways[ Q1 ].Resistance = 0.001;

                            Airways[ Q1 ].StandardResistance = Airways[ Q1 ].Resistance;
                            Airways[ Q1 ].Length = 0.1;
                            Airways[ Q1 ].CH4EmissionRateAirway = 0;
                            Airways[ Q1 ].CH4EmissionRateSurfArea = 0;
                            MyJunction.Number = MaxJunctionNumber + 1;
                            // The new junction takes the temperature, elevation and CH4
                            // concentration of the fire airway's start junction, because the fire
                            // segment is very short.
                            MyJunction.Temperature = Junctions[ Q2 ].Temperature;
                            MyJunction.Elevation = Junctions[ Q2 ].Elevation;
                            MyJunction.CH4InitialConc = Junctions[ Q2 ].CH4InitialConc;
                            // The copy is placed directly after its fire segment, so the two stay
                            // adjacent in Airways.
                            if ( Q1 < NumOfAirways - 1 ) {
                                Airways.Insert( Q1 + 1, MyAirway );
                            } else {
                                Airways.Add( MyAirway );
                            }
                            Junctions.Add( MyJunction );
                            // The counts, maxAirwayNumber and MaxJunctionNumber are raised each time, so a
                            // second fire gets distinct airway and junction numbers.
                            NumOfAirways = NumOfAirways + 1;
                            NumOfJunctions = NumOfJunctions + 1;
                            *maxAirwayNumber = *maxAirwayNumber + 1;
                            MaxJunctionNumber = MaxJunctionNumber + 1;
                        } //if-else Q1,Q2
                    } //II.............................NFIRE
                } //if
            } // Not MFire2

            // C-----DETERMINE DIMENSION FOR VARIABLES---NOTE*****
            int NZZ1 = NumOfAirways;
            // These arrays are sized after the splits, so they include the added airways and
            // junctions.
            AirwaysSortedByRQ = new int[ NZZ1 ];
            RecircAirways = new int[ NZZ1 ];
            Estimates = new Estimate[ NZZ1 ];
            for ( I = 0; I < Estimates.Length; I++ ) {
                Estimates[ I ] = new Estimate();
            } //I
            int NZZ = NumOfJunctions;
            SortedJunctionsNo = new int[ NZZ ];
            SortedJunctionsIx = new int[ NZZ ];
            } catch ( Exception ex ) {
                CLogger.LogMsg( LogSeverityLevel.ERROR_MF, "\r\n CRITICAL PROBLEM IN MF1_CHECK1. \r\n", true );
                throw ex;
            }
        }//MF1CHECK1
        /// <summary>
        /// airTemperature is in degrees F, made absolute by +460. heatRatio receives a rock heat
        /// transfer factor, and specificHeat always receives 0.24. airwayIndex selects the airway.
        /// </summary>
        private unsafe void MF1_KALPHA(Double airTemperature, Double* heatRatio, Double* specificHeat, Int32 airwayIndex)
        {//C*******************************************************************C
            //C                       SUBROUTINE KALPHA                      C
            //C                                                              C
            //C   DETERMINES THE HEAT TRANSFER THROUGH ROCK (TKA) USING      C
            //C   EMPIRICAL METHOD , WALL FRICTION FACTOR, HEAT TRANSFER     C
            //C   COEFFICIENT AND CORRELATIVE PARAMETERS.                    C
            //C   INPUT:  OUT,TIME,RFLOR,ATMP,NAIR,AIRWAY                    C
            //C  OUTPUT:  TKA,FW,TK                                          C
            //C*******************************************************************C
            *specificHeat = 0.24;
            double YN, TD, X2, XT2, XSY, VSC, RF, RR, PX, TM, DEN, DIT;

            //_* don't need to calculate density, it is set in RFAIR.
            double DENSITY = ReferenceDensity;

            //*****NON-DIMENSIONAL PAPAMETERS.
            X2 = airTemperature + 460;
            XT2 = ( ReferenceTemperature + 460 ) * ReferenceDensity / X2;
            XSY = X2 / 492;
            // TM scales the airway's mass flow by its perimeter with a temperature-dependent
            // viscosity term. It drives both the friction correlation and the heat transfer
            // coefficient RR.
            TM = DENSITY * Airways[ airwayIndex ].FlowRate / ( Airways[ airwayIndex ].Perimeter * ( XT2 * 15 ) * ( Math.Pow( XSY, 1.75 ) * 0.000145 ) );

            VSC = Airways[ airwayIndex ].FrictionFactor * 0.075 / ( ( 0.221 / Math.Pow( TM, 0.237 ) + 0.0032 ) * ( ReferenceDensity * 809 ) );
            DEN = Math.Pow( VSC, ( Math.Pow( 100 / TM, 0.125 ) ) );
            DIT = Airways[ airwayIndex ].Perimeter * ( Math.Pow( XSY, 0.81 ) * 0.014 * 0.005 ) * Math.Pow( TM, 0.8 ) * ( DEN );
            RR = DIT / Airways[ airwayIndex ].CrossSectionalArea;

            double DUN1 = Airways[ airwayIndex ].CrossSectionalArea;
            double DUN2 = Module1.pow( DUN1, 2 );
            double DUN3 = Math.Pow( Airways[ airwayIndex ].Perimeter, 2 );
            // TRQ is a dimensionless time: diffusivity times TimeEquillibrium over the square of
            // 2*Area/Perimeter. PX is the corresponding Biot number.
            double TRQ = Airways[ airwayIndex ].ThermalDefusivity * TimeEquillibrium * DUN3 / ( DUN2 * 4 );
            PX = Airways[ airwayIndex ].CrossSectionalArea * ( RR * 2 ) / ( Airways[ airwayIndex ].Perimeter * Airways[ airwayIndex ].ThermalConductivity );
            Airways[ airwayIndex ].Biot = PX;
            YN = ( Airways[ airwayIndex ].Biot + 0.375 ) * Math.Sqrt( TRQ );
            // Below 2.5, exp(y²)·erfc(y) is built from the power series of erf. Above it, the
            // asymptotic series is used, stopped when terms fall under 1e-5 or stop shrinking.
            // Both branches return 1 - exp(y²)·erfc(y).
            if ( YN < 2.5 ) { //*** CHANGE OF SERIES SOLUTION CONV. FOR ERF(YN)
                double ADDC = 0, TR1 = 0;
                double VERF = YN;
                int I = 0;
                TD = Math.Pow( YN, 2 );
                do {
                    TR1 = VERF + TR1;
                    I = I + 1;
                    RF = I;
                    VERF = ( ( RF * 2 - 1 ) * ( VERF * -1 * TD ) / ( ( RF * 2 + 1 ) * RF ) );
                } while ( Math.Abs( VERF ) >= 0.00001 );
                *heatRatio = 1 - ( 1 - 2 / Math.Sqrt( 3.1415926 ) * TR1 ) * Math.Exp( TD );
            } else {
                int I = 0;
                double TR1 = 0;
                double TRQ1 = 1;
                double TRET = YN * 2 * YN;
                double TPREV = 0;
                double TQW2 = 0;
                do {
                    TR1 = TRQ1 + TR1;
                    I = I + 1;
                    TPREV = TRQ1;
                    TRQ1 = ( I * 2 - 1 ) * ( TRQ1 * -1 ) / TRET;
                    TQW2 = Math.Abs( TRQ1 );
                } while ( !( TQW2 < 0.00001 || Math.Abs( TPREV ) <= TQW2 ) );
                *heatRatio = 1 - TR1 / ( Math.Sqrt( 3.1415926 ) * YN );
            } //if-else
        }
        /// <summary>
        /// Sets each recirculation airway's flow from the fresh flow of the first airway in its
        /// mesh, signed by FlowDirection.
        /// </summary>
        private void MF1_MBLNC()
        {//C*******************************************************************C
            //C                        SUBROUTINE MBLNC                      C
            //C   CALCULATES ALL RECIRCULATION BRANCHES TO                   C
            //C   SATISFY MASS CONSERVATION BY ASSIGNING THE FRESH FLOW AT   C
            //C   THE BEGINNING TO THIS BRANCH.                              C
            //C   INPUT:  NAXIW,NAIR,NAIRF,NJUNC,SINK,JUNC,ML,MS             C
            //C  OUTPUT:  IREV                                               C
            //C*******************************************************************C

            try {
            //INITIALIZE FLOW RATES AT AIRWAY IN RECIRCULATION BRANCH.
            for ( int MINE = 0; MINE < NumOfMeshes; MINE++ ) {
                // Index 0 of each mesh list is the feeding airway and is not reset. The others are
                // zeroed first because an airway in several meshes accumulates a contribution from
                // each.
                for ( int MESH = 1; MESH < Meshes[ MINE ].MeshListCount; MESH++ ) {
                    int Q = Meshes[ MINE ].MeshList[ MESH ].AirwayIndex;
                    Airways[ Q ].FlowRate = 0;
                } //for MESH
            } //for MINE

            //C--CALCULATE FLOW RATES AT AIRWAYS IN MESHS.
            for ( int MINE = 0; MINE < NumOfMeshes; MINE++ ) {
                int IPN = Meshes[ MINE ].MeshList[ 0 ].AirwayIndex;
                double FR = Airways[ IPN ].FlowRate;
                for ( int MESH = 1; MESH < Meshes[ MINE ].MeshListCount; MESH++ ) {
                    IPN = Meshes[ MINE ].MeshList[ MESH ].AirwayIndex;
                    double TQ = Meshes[ MINE ].MeshList[ MESH ].FlowDirection * FR;
                    double TQ2 = Airways[ IPN ].FlowRate + TQ;
                    Airways[ IPN ].FlowRate = TQ2;
                } //for MESH
            } //for MINE
            } catch ( Exception ex ) {
                CLogger.LogMsg( LogSeverityLevel.ERROR_MF, "\r\n CRITICAL PROBLEM IN MF1_MBLNC. \r\n", true );
                throw ex;
            }
        }
        /// <summary>
        /// Clears earlier negative end-junction marks, then counts in exceededCount the recirculation
        /// estimates that moved past their criteria. After that it stores the new values and marks
        /// those airways again by negating EndJunction.
        /// </summary>
        private unsafe void MF1_PREP(Int32 estimateCount, Int32* exceededCount )
        {//C********************************************************************c
            //C                        SUBROUTINE PREP                           C
            //C                                                                  C
            //C   PREPARE THE INFORMATION TO OUTPUT.........                     C
            //C   TO IDENTIFY AIRWAY WHOSE DIRECTION OF AIRFLOW IS OPPOSITE TO   C
            //C   THE DIRECTION PREVIOUS CALCULATED AND OUTPUT NEGATIVE          C
            //C   AIRWAY NUMBER IN OUTPUT VARIABLE                               C
            //C   INPUT:  NTYPE,NAIR,NJUNC,ETJ,STJ,TETJ,TSTJ,TF,RF,AIRWAY        C
            //C  OUTPUT:  NTYPE,NJUNC,AIRWAY,IREV,TO(I,J)                        C
            //C********************************************************************c
            try {
            int I;
            // These Math.Abs steps must run before the marking loop, or marks from the previous
            // call would be flipped back to positive.
            for ( I = 0; I < NumOfAirways; I++ ) {
                Airways[ I ].EndJunction = Math.Abs( Airways[ I ].EndJunction );
            } //I

            for ( int K = 0; K < NumOfJunctions; K++ ) {
                Junctions[ K ].Number = Math.Abs( Junctions[ K ].Number );
            } //for K...............................NJUNC

            //C-------ADJUST SOME PARAMETERS BASED ON AVERAGE RECIRCULATION AIRSHOCK
            if ( estimateCount != 0 ) {
                for ( int J = 0; J < estimateCount; J++ ) {
                    var J1 = Estimates[ J ];
                    var N = J1.AirwayNo;
                    var TEXP1 = J1.EstimatedRecircConc - Airways[ N ].RoadEndContamConc;
                    var TEXP2 = Estimates[ J ].EstimatedCH4Conc - Airways[ N ].RoadEndCH4Conc;
                    var TEXP = Estimates[ J ].EstimatedTemperature - Airways[ N ].RoadEndTemperature;

                    // The fume and CH4 criteria are given in percent, hence /100. The temperature
                    // criterion is compared directly. One estimate can add up to 3 to exceededCount.
                    if ( Module1.abs( TEXP1 ) >= FumeCriteria / 100 ) *exceededCount = *exceededCount + 1;
                    if ( Module1.abs( TEXP2 ) >= CH4Criteria / 100 ) *exceededCount = *exceededCount + 1;
                    if ( Module1.abs( TEXP ) >= TemperatureCriteria ) *exceededCount = *exceededCount + 1;

                    Estimates[ J ].EstimatedRecircConc = Airways[ N ].RoadEndContamConc;
                    Estimates[ J ].EstimatedCH4Conc = Airways[ N ].RoadEndCH4Conc;
                    Estimates[ J ].EstimatedTemperature = Airways[ N ].RoadEndTemperature;
                    // A negative EndJunction marks airway N as a recirculation airway for the
                    // output. It is undone by the Math.Abs loop on the next call.
                    Airways[ N ].EndJunction = -Airways[ N ].EndJunction;
                } //J
            } //if
            } catch ( Exception ex ) {
                CLogger.LogMsg( LogSeverityLevel.ERROR_MF, "\r\n CRITICAL PROBLEM IN MF1_PREP. \r\n", true );
                throw ex;
            }
        }
              
    }//MFire
}//namespace
