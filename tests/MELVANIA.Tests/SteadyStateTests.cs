/*
 * Runs steady-state phases 1A and 1B of MFireConfig on a five-junction network from Network, which
 * a callback may alter before an XML round trip through LoadMFire. Capture subscribes to the
 * shared COutput instance around an action and returns all the text it printed; Run1A calls
 * InitMFire1A then DoMFire1a inside it. The tests check flow balance at junctions, pressure
 * closure of meshes, fan pressure on its curve at inlet temperature, contaminant and methane
 * mixing, fires, recirculation, fixed-flow airways, reversed airways and exact report wording. The
 * private MF2_FWCTA and MF2_OUTPUT are reached by reflection.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using MELVANIA;
using MELVANIA.Events.AirwayEvents;
using Xunit;

namespace MELVANIA.Tests
{
    /// <summary>
    /// Phases 1A and 1B on a small closed network: surface junction 1 (the start junction,
    /// 1000 ft up), intake shaft 1-2, the ways 2-3-4 and 2-4 underground, return shaft 4-5 and
    /// the fan airway 5-1 on the surface. The fan curve is a straight line, P = 6 - 4e-5 Q, which
    /// the spline and the regression both follow exactly.
    /// </summary>
    public class SteadyStateTests
    {
        /// <summary>
        /// The change runs after the defaults and before saving, so the altered network goes
        /// through the same load and validation.
        /// </summary>
        private static MFireConfig Network(Action<MFireConfig> change = null)
        {
            // Report strings compared below, e.g. ToString("#.000"), need '.' as the decimal
            // separator.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            MFireConfig c = new MFireConfig();
            c.ReferenceTemperature = 60; c.ReferenceDensity = 0.075;
            c.MaxTemperatureIterations = 30; c.MaxDynamicIterations = 50;
            c.TimeIncrement = 60; c.TimeSpan = 10; c.OutputDetail = 1; c.TimeIntervalForReport = 5;
            c.TimeIntervalForVerboseReport = 5; c.FanCurveBoundry = 1; c.StartJunction = 1;
            c.StartJunctionTemperature = 60; c.TimeEquillibrium = 8760; c.FumeCriteria = 0.001;
            c.CH4Criteria = 0.001; c.TemperatureCriteria = 0.01; c.PressureDropWarningLimit = 0.01;
            c.FumeWarningLimit = 0.5; c.CH4WarningLimit = 1; c.TemperatureLimit = 120;
            // Junctions 1 and 5 stand 1000 ft up and 2 to 4 at 0 ft, so the two shafts carry a
            // natural ventilation pressure.
            double[] elevation = { 1000, 0, 0, 0, 1000 };
            for (int j = 0; j < 5; j++)
            {
                c.Junctions.Add(new Junction { Number = j + 1, Temperature = 60, Elevation = elevation[j] });
            }
            int[,] ends = { { 1, 2 }, { 2, 3 }, { 3, 4 }, { 2, 4 }, { 4, 5 }, { 5, 1 } };
            // Airway 6 (5 to 1) is the fan, with Type 1 and resistance 0; the others have 10, 20,
            // 20, 30 and 10.
            double[] resistance = { 10, 20, 20, 30, 10, 0 };
            for (int i = 0; i < 6; i++)
            {
                c.Airways.Add(new Airway
                {
                    Number = i + 1, StartJunction = ends[i, 0], EndJunction = ends[i, 1], Type = (i == 5) ? 1 : 0,
                    Resistance = resistance[i], FlowRate = 50000, FrictionFactor = 50, Length = 1000,
                    CrossSectionalArea = 100, Perimeter = 40, ThermalDefusivity = 0.04, ThermalConductivity = 1.5,
                    RockTemperature = 80
                });
            }
            // DataCount is left to the load (PerformLegacyInit counts the points).
            Fan fan = new Fan { AirwayNo = 6 };
            for (int k = 0; k < 4; k++)
            {
                // Points (0, 6), (50000, 4), (100000, 2) and (150000, 0) lie on P = 6 - 4e-5 Q.
                fan.AddData(k * 50000, 6 - k * 2);
            }
            c.Fans.Add(fan);
            change?.Invoke(c);
            // A unique temp name; the file is deleted right after loading.
            string file = Path.Combine(Path.GetTempPath(), "steady-" + Guid.NewGuid().ToString("N") + ".xml");
            c.Save(file, true);
            EngineeringUnits units = EngineeringUnits.Imperial;
            MFireConfig loaded = MFireConfig.LoadMFire(file, EngineeringUnits.Imperial, ref units);
            File.Delete(file);
            Assert.True(loaded.ValidationSuccessful);
            return loaded;
        }

        private static string Capture(Action run)
        {
            StringBuilder text = new StringBuilder();
            OutputEventHandler collect = s => text.Append(s);
            COutput.Instance().OnOutputReceived += collect;
            try
            {
                run();
            }
            finally
            {
                // Removed in a finally so the shared COutput never keeps appending to this builder
                // after a failed run.
                COutput.Instance().OnOutputReceived -= collect;
            }
            return text.ToString();
        }

        private static string Run1A(MFireConfig c)
        {
            return Capture(() =>
            {
                c.InitMFire1A();
                Assert.True(c.DoMFire1a());
            });
        }

        /// <summary>
        /// An airway of 500 ft added to the network, starting at 10000 cfm
        /// </summary>
        private static Airway Way(int number, int from, int to, int type, double resistance) => new Airway
        {
            Number = number, StartJunction = from, EndJunction = to, Type = type, Resistance = resistance, FlowRate = 10000, FrictionFactor = 50,
            Length = 500, CrossSectionalArea = 100, Perimeter = 40, ThermalDefusivity = 0.04, ThermalConductivity = 1.5, RockTemperature = 80
        };

        /// <summary>
        /// First throws when no airway has that number, failing the test.
        /// </summary>
        private static Airway No(MFireConfig c, int number) => c.Airways.First(a => a.Number == number);

        private static Junction Junction(MFireConfig c, int number) => c.Junctions.First(j => j.Number == number);

        /// <summary>
        /// Pressure the straight fan curve gives at the fan airway's flow, at its inlet temperature
        /// </summary>
        private static double CurvePressure(MFireConfig c, Airway fan)
        {
            double inlet = Junction(c, fan.StartJunction).Temperature;
            // The curve pressure is scaled by 520 / (T + 460) in Rankine, with 520 R being the 60
            // F reference: Q = 50000 at 60 F gives 4 * 520 / 520 = 4 in. w.g.
            return (6 - 4e-5 * fan.FlowRate) * 520 / (inlet + 460);
        }

        /// <summary>
        /// Every mesh's headlosses (a fan's pressure against them) add up to its natural ventilation pressure
        /// </summary>
        private static void MeshesClose(MFireConfig c)
        {
            foreach (Mesh m in c.Meshes)
            {
                // Each airway's loss counts with the mesh's flow direction, and a fan airway's is
                // negated because it adds pressure; the total must be within 0.0002 of the mesh's
                // AccumulatedNVP.
                double sum = m.MeshList.Sum(e => e.FlowDirection * c.Airways[e.AirwayIndex].PressureLoss * (c.Airways[e.AirwayIndex].Type == 1 ? -1 : 1));
                Assert.True(Math.Abs(sum - m.AccumulatedNVP) <= 0.0002);
            }
        }

        [Fact]
        public void Phase1ABalancesTheNetworkAndReportsIt()
        {
            MFireConfig c = Network();
            string report = Run1A(c);

            foreach (Junction j in c.Junctions)
            {
                double inflow = c.Airways.Where(a => a.EndJunction == j.Number).Sum(a => a.FlowRate);
                double outflow = c.Airways.Where(a => a.StartJunction == j.Number).Sum(a => a.FlowRate);
                // Inflow equals outflow at every junction to three decimals.
                Assert.Equal(inflow, outflow, 3);
            }
            MeshesClose(c);
            Airway fan = No(c, 6);
            // After phase 1A the fan airway's Resistance holds its pressure, which must lie on the
            // curve.
            Assert.Equal(CurvePressure(c, fan), fan.Resistance, 4);
            // Cold intake air goes down (compressed, warmed) and the rock at 80 F warms it further.
            Airway level = No(c, 2);
            Assert.True(level.RoadEndTemperature > level.RoadBegTemperature && level.RoadEndTemperature < level.RockTemperature);
            Assert.Contains("STEADY STATE SIMULATION OUTPUT (MFire1A)", report);
            Assert.Contains("TIME AT     0. SEC. AFTER EVENT", report);
            Assert.Contains("SATISFIED.", report);
            // The junction table lists fan airway 6 as entering junction 1, with CRLF line ends.
            Assert.Contains(" JUNC.     AIRWAYS\r\n    1      IN:      6", report);
        }
        [Theory]
        [InlineData(15000, 0)]
        [InlineData(60000, 1)]
        public void AFixedFlowAirwayKeepsItsFlowAndGetsARegulatorOrAFan(double flow, int type)
        {
            // Airway 4 (2 to 4) becomes fixed-flow; the low flow is expected to give a regulator
            // (Type 0) and the high one a fan (Type 1).
            MFireConfig c = Network(n => { n.Airways[3].Type = -1; n.Airways[3].FlowRate = flow; });
            string report = Run1A(c);

            Airway fixedQ = No(c, 4);
            Assert.Equal(flow, fixedQ.FlowRate, 6);
            Assert.Equal(type, fixedQ.Type);
            // The mesh that starts with the fixed airway; its other members give the pressure the
            // fixed airway must balance.
            Mesh mesh = c.Meshes.First(m => m.MeshList[0].AirwayIndex == c.Airways.IndexOf(fixedQ));
            double others = mesh.MeshList.Skip(1).Sum(e => e.FlowDirection * c.Airways[e.AirwayIndex].PressureLoss);
            if (type == 0)
            {
                // A regulator: the square law over the fixed flow balances the rest of the mesh.
                Assert.Equal(-others + mesh.AccumulatedNVP, fixedQ.Resistance * flow * flow * 1e-10, 6);
                Assert.Contains("IS PROVIDED IN PREVIOUSLY FIXED-Q AIRWAY     4", report);
            }
            else
            {
                // A booster fan: its pressure is printed, not the headloss of phase 1 (0).
                Assert.True(fixedQ.Resistance > 0.1);
                // "#.000" then PadLeft(6): a pressure of 1.5 prints as " 1.500".
                Assert.Contains("A CONSTANT PRESSURE FAN OF " + fixedQ.Resistance.ToString("#.000").PadLeft(6) + " IN.W.G.", report);
            }
        }

        [Fact]
        public void SourcesReachDownstreamJunctionsDividedByTheMixedAirflow()
        {
            // Two fires: CHECK1 adds a junction for each, beyond the arrays sized at load.
            MFireConfig c = Network(n =>
            {
                // Contaminant rates 100 and 50 in airways 2 and 3, methane 40 from airway 4, and
                // junction 5 turned into an atmosphere junction.
                n.Fires.Add(new Fire { AirwayNo = 2, ContamFlowRate = 100, HeatInput = 20000, TransitionTime = 1 });
                n.Fires.Add(new Fire { AirwayNo = 3, ContamFlowRate = 50, TransitionTime = 1 });
                n.Airways[3].CH4EmissionRateAirway = 40;
                n.Junctions[4].IsInAtmosphere = true;
            });
            Run1A(c);

            // Six airways plus one per fire make 8, and five junctions plus one per fire make 7.
            Assert.Equal(8, c.Airways.Count);
            Assert.Equal(7, c.Junctions.Count);
            Airway fire = No(c, 2);
            // The fire airway is expected to end up with Type 10.
            Assert.Equal(10, fire.Type);
            Assert.True(fire.RoadEndTemperature > Junction(c, 2).Temperature + 5);
            double returnFlow = No(c, 5).FlowRate;
            // All 150 units of contaminant reach junction 4 and leave by airway 5, so its
            // concentration is 150 over that flow; methane is 40 over the same flow.
            Assert.Equal(150 / returnFlow, Junction(c, 4).ContamConcentration, 9);
            Assert.Equal(40 / returnFlow, Junction(c, 4).CH4Concentration, 9);
            // Junction 5 is an atmosphere junction the return air reaches: mixed, not fresh air.
            Assert.Equal(150 / returnFlow, Junction(c, 5).ContamConcentration, 9);
            // The start junction is expected to stay at zero contaminant.
            Assert.Equal(0, Junction(c, 1).ContamConcentration);
        }

        [Fact]
        public void AFireGivenByTheOxygenItUsesBurnsInTheSteadyState()
        {
            MFireConfig c = Network(n => n.Fires.Add(new Fire { AirwayNo = 2, O2ConcLeavingFire = 15, ContamPerCuFtO2 = 0.5, HeatPerCuFtO2 = 100, TransitionTime = 1 }));
            Run1A(c);

            Fire fire = c.Fires[0];
            Airway burning = No(c, 2);
            // Oxygen used is flow times (20.95 - 15) / 100: 40000 cfm gives 2380 cfm of O2, hence
            // heat 238000 and contaminant 1190 over the flow.
            double oxygen = burning.FlowRate * (20.95 - 15) / 100;
            Assert.Equal(15, fire.O2BehindFire, 6);
            Assert.Equal(oxygen * 100, fire.ReducedHeatInput, 3);
            Assert.Equal(oxygen * 0.5 / burning.FlowRate, burning.RoadEndContamConc, 9);
            // The fire airway's start temperature is the temperature behind the fire.
            Assert.Equal(fire.TemperatureBehindFire, burning.RoadBegTemperature);
        }

        [Fact]
        public void RecirculatedAirLeavesWithTheSourceOverTheReturnFlow()
        {
            // A booster of fixed pressure (Type 1, no curve) pushes air from 4 back to 2.
            MFireConfig c = Network(n =>
            {
                // With Type 1 and no curve, the value 3 in the resistance slot acts as the
                // booster's fixed pressure.
                n.Airways.Add(Way(7, 4, 2, 1, 3));
                n.Fires.Add(new Fire { AirwayNo = 2, ContamFlowRate = 100, TransitionTime = 1 });
            });
            Run1A(c);

            // The booster must carry real flow, which brings contaminant back to junction 2, while
            // junction 4 still shows only the source over the return flow.
            Assert.True(No(c, 7).FlowRate > 1000);
            Assert.True(Junction(c, 2).ContamConcentration > 0);
            Assert.Equal(100 / No(c, 5).FlowRate, Junction(c, 4).ContamConcentration, 7);
        }

        [Fact]
        public void RecirculationPathsLongerThanTheJunctionCountAreNotFatal()
        {
            // Three loops through the booster 4-2 keep more airways than there are junctions.
            MFireConfig c = Network(n =>
            {
                int[,] ends = { { 4, 2 }, { 3, 4 }, { 2, 3 } };
                for (int i = 0; i < 3; i++)
                {
                    // The booster 4 to 2 plus parallels 3 to 4 and 2 to 3 (resistance 20) make
                    // three loops through it.
                    n.Airways.Add(Way(7 + i, ends[i, 0], ends[i, 1], (i == 0) ? 1 : 0, (i == 0) ? 3 : 20));
                }
            });
            Run1A(c);
            // Invoke wraps any exception in TargetInvocationException; Record.Exception returning
            // null means none was thrown.
            MethodInfo fwcta = typeof(MFireConfig).GetMethod("MF2_FWCTA", BindingFlags.NonPublic | BindingFlags.Instance);
            Assert.Null(Record.Exception(() => fwcta.Invoke(c, null)));
            // The walk that outgrew its arrays still gives every junction its number back.
            Assert.All(c.Junctions, j => Assert.True(j.Number > 0));
        }

        [Fact]
        public void ARecirculationPathThroughMostAirwaysIsReported()
        {
            // Without the way 2-4, a booster 5-2 closes the loop 2-3-4-5-2: four of the six airways.
            MFireConfig c = Network(n =>
            {
                // Index 3 is airway 4, the way from 2 to 4.
                n.Airways.RemoveAt(3);
                n.Airways.Add(Way(7, 5, 2, 1, 3));
            });
            Run1A(c);
            MethodInfo fwcta = typeof(MFireConfig).GetMethod("MF2_FWCTA", BindingFlags.NonPublic | BindingFlags.Instance);
            string report = Capture(() => fwcta.Invoke(c, null));
            // The reported path alternates airway numbers and junctions in brackets, starting from
            // booster 7.
            Assert.Contains("7->(  2)->    2->(  3)->    3->(  4)->    5->(  5)->", report);
        }

        [Fact]
        public void APhaseWithoutTheFireAfterOneWithItFormsItsMeshes()
        {
            // 1A splits the fire airway (one junction more); a 1B whose fire was put out has the
            // junctions of the load again.
            MFireConfig fire = Network(n => n.Fires.Add(new Fire { AirwayNo = 2, ContamFlowRate = 100, TransitionTime = 1 }));
            MFireConfig c = Network();
            // The fire run goes first so any state it leaves behind would show in the clean run.
            Run1A(fire);
            Run1A(c);
            // Six airways, five junctions: 6 - 5 + 1 = 2 independent meshes.
            Assert.Equal(2, c.Meshes.Count);
        }

        [Theory]
        [InlineData(1, 1)]
        [InlineData(4, 2)]
        public void FansWithOnePointOrARegressionWorkOnTheirCurve(int points, int method)
        {
            MFireConfig c = Network(n =>
            {
                n.Fans[0].CurveFittingMethod = method;
                // With one point only (0, 6) remains, a flat curve of 6; with four points the
                // regression fits the exact line.
                n.Fans[0].Data.RemoveRange(points, 4 - points);
            });
            Run1A(c);

            Airway fan = No(c, 6);
            double inlet = Junction(c, 5).Temperature;
            // The one-point fan gives 6 scaled to the inlet temperature whatever the flow.
            double expected = points == 1 ? 6 * 520 / (inlet + 460) : CurvePressure(c, fan);
            Assert.Equal(expected, fan.Resistance, 4);
        }

        [Fact]
        public void ASplineFanPastItsLastPointFollowsItsLastSegment()
        {
            // Boundary mode 0 leaves a flow past the curve (0 to 30000 cfm) to the spline.
            MFireConfig c = Network(n =>
            {
                n.FanCurveBoundry = 0;
                n.Fans[0].Data.Clear();
                for (int k = 0; k < 4; k++)
                {
                    // Points (0, 6) to (30000, 4.8) keep the slope -4e-5, so continuing the last
                    // segment still matches CurvePressure.
                    n.Fans[0].AddData(k * 10000, 6 - k * 0.4);
                }
            });
            Run1A(c);

            Airway fan = No(c, 6);
            // The working flow must lie past the last point.
            Assert.True(fan.FlowRate > 30000);
            Assert.Equal(CurvePressure(c, fan), fan.Resistance, 4);
        }

        [Fact]
        public void AnUnstableAirwayIsReportedInMetricUnits()
        {
            MFireConfig c = Network();
            Run1A(c);
            c.OutputUnits = EngineeringUnits.Metric;
            Airway level = No(c, 2);
            // Setting the reversals to the iteration limit makes the output treat airway 2 as
            // unstable.
            level.SimulationReversals = c.MaxDynamicIterations;
            MethodInfo output = typeof(MFireConfig).GetMethod("MF2_OUTPUT", BindingFlags.NonPublic | BindingFlags.Instance);
            string report = Capture(() => output.Invoke(c, new object[] { 4, 0, c.MaxDynamicIterations }));
            // The headloss in pascals is R Q² * 1e-10 in inches of water gauge divided by the
            // conversion factor, printed with ".000" and padded to 7.
            double pascals = level.Resistance * level.FlowRate * level.FlowRate * 1e-10 / MFireConvert.PASCALS_TO_INCH_WATER_GAUGE;
            Assert.Contains(" (M3/S) AND HEADLOSS OF " + pascals.ToString(".000").PadLeft(7) + " PA", report);
        }

        [Fact]
        public void ALeastSquaresFanAsSteepAsTheNetworkSettlesOnItsCurve()
        {
            // P = 128.8 - 1e-3 Q falls about as fast as the resistance of the fan's mesh rises.
            MFireConfig c = Network(n =>
            {
                n.Fans[0].CurveFittingMethod = 1;
                n.Fans[0].Data.Clear();
                for (int k = 0; k < 4; k++)
                {
                    // Points (30000, 98.8) to (120000, 8.8) have slope -1e-3 and meet P = 128.8 at
                    // zero flow.
                    n.Fans[0].AddData(30000 + k * 30000, 98.8 - k * 30);
                }
            });
            Run1A(c);

            Airway fan = No(c, 6);
            double inlet = Junction(c, 5).Temperature;
            Assert.Equal((128.8 - 1e-3 * fan.FlowRate) * 520 / (inlet + 460), fan.Resistance, 4);
            MeshesClose(c);
        }

        [Fact]
        public void AnAirwayRunningAgainstItsDirectionIsTurnedRoundAndCounted()
        {
            // Airway 4 is entered from 4 to 2 against the flow from 2 to 4, so phase 1A must
            // reverse it.
            MFireConfig c = Network(n => { n.Airways[3].StartJunction = 4; n.Airways[3].EndJunction = 2; });
            Run1A(c);

            Airway turned = No(c, 4);
            Assert.Equal(2, turned.StartJunction);
            Assert.Equal(4, turned.EndJunction);
            // StartJunctionBkp keeps the start junction as loaded.
            Assert.Equal(4, turned.StartJunctionBkp);
            Assert.True(turned.FlowRate > 0);
            Assert.Equal(1, turned.SimulationReversals);
            // After the turn, junction 2 (index 1) lists the airway among its exiting airways.
            Assert.Contains(c.Junctions[1].ExitingAirways, i => i == c.Airways.IndexOf(turned));
        }

        [Fact]
        public void AFixedFlowAirwayThatMustStandInTheTreeFailsThePhase()
        {
            MFireConfig c = Network(n =>
            {
                // Loop 6-7-6 hangs on the network by the fixed-flow airway 3-6 alone.
                n.Junctions.Add(new Junction { Number = 6, Temperature = 60 });
                n.Junctions.Add(new Junction { Number = 7, Temperature = 60 });
                int[,] ends = { { 3, 6 }, { 6, 7 }, { 7, 6 } };
                for (int i = 0; i < 3; i++)
                {
                    // Airway 7 (3 to 6) is fixed-flow and airways 8 and 9 form the loop 6-7-6,
                    // reachable only through airway 7.
                    n.Airways.Add(new Airway { Number = 7 + i, StartJunction = ends[i, 0], EndJunction = ends[i, 1], Type = (i == 0) ? -1 : 0, FlowRate = 100, Resistance = 1, Length = 100, CrossSectionalArea = 100, Perimeter = 40, FrictionFactor = 50 });
                }
            });
            string report = Capture(() =>
            {
                c.InitMFire1A();
                Assert.False(c.DoMFire1a());
            });
            Assert.Contains("FIXED-FLOW OR FAN AIRWAY 7 CANNOT CLOSE A MESH", report);
        }

        [Fact]
        public void Phase1BShowsTheNetworkAfterTheEvents()
        {
            // An event at TS 0 raises airway 4's resistance to 3000 before phase 1B.
            MFireConfig c = Network(n => n.AirwayNormalEvents.Add(new AirwayNormalEvent { EventType = 1, TS = 0, AirwayNo = 4, StandardResistance = 3000 }));
            MFireEngine engine = new MFireEngine();
            Assert.True(engine.LoadConfig(c, c));
            c.InitMFire1B();
            string report = Capture(() => c.DoMFire1b(engine));

            // Intake and return shafts carry the same flow.
            Assert.Equal(No(c, 5).FlowRate, No(c, 1).FlowRate, 3);
            // With its raised resistance, airway 4 carries under a fifth of airway 2's flow.
            Assert.True(No(c, 4).FlowRate < 0.2 * No(c, 2).FlowRate);
            Assert.Contains("STEADY STATE SIMULATION OUTPUT (MFire1B)", report);
            // The 1B report has no mesh FNVP table.
            Assert.DoesNotContain(" MESH         FNVP", report);
        }

        [Fact]
        public void ValidateKeepsAReportIntervalLongerThanTheTimeStep()
        {
            Assert.Equal(5, Network().TimeIntervalForReport);
            // An interval of 0.1 is expected to come back as 1, while 5 is kept.
            Assert.Equal(1, Network(n => n.TimeIntervalForReport = 0.1).TimeIntervalForReport);
        }
    }
}
