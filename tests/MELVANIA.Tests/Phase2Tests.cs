using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using MELVANIA;
using MELVANIA.Events;
using MELVANIA.Events.AirwayEvents;
using Xunit;

namespace MELVANIA.Tests
{
    /// <summary>
    /// Phase 2 (DoMFire2): examples/mine.txt and variants of it run through the engine.
    /// </summary>
    public class Phase2Tests
    {
        static readonly string Example = Examples.Mine;

        public Phase2Tests()
        {
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        /// <summary>The example with lines replaced (old, new pairs; a null new drops the line) and lines added.</summary>
        static string Variant(string[] replace, params string[] added)
        {
            List<string> lines = new List<string>(File.ReadAllLines(Example));
            for (int k = 0; k < replace.Length; k += 2)
            {
                int index = lines.IndexOf(replace[k]);
                Assert.True(index >= 0, replace[k]);
                if (replace[k + 1] == null)
                {
                    lines.RemoveAt(index);
                }
                else
                {
                    lines[index] = replace[k + 1];
                }
            }
            lines.AddRange(added);
            string file = Path.Combine(Path.GetTempPath(), "melvania-phase2-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(file, lines);
            return file;
        }

        /// <summary>Runs a configuration to its end; returns the printed output, the phase-2 and the 1B configuration.</summary>
        static string Run(string file, out EngineState state, out MFireConfig config, out MFireConfig config1B)
        {
            MFireEngine engine = new MFireEngine();
            StringBuilder text = new StringBuilder();
            OutputEventHandler handler = s => { lock (text) { text.Append(s); } };
            engine.RegisterOutputCallback(handler);
            try
            {
                Assert.True(engine.LoadConfig(file));
                config = engine.GetConfig();
                state = Examples.RunToEnd(engine);
                config1B = engine.GetConfig();
            }
            finally
            {
                engine.UnregisterOutputCallback(handler);
            }
            lock (text)
            {
                return text.ToString();
            }
        }

        /// <summary>The phase-2 interval reports by time (s): the text from "TIME AT" to the next one.</summary>
        static Dictionary<double, string> Reports(string output)
        {
            Dictionary<double, string> reports = new Dictionary<double, string>();
            int start = output.IndexOf("NON-STEADY STATE SIMULATION OUTPUT");
            int end = output.IndexOf("STEADY STATE SIMULATION OUTPUT (MFire1B)");
            string[] parts = Regex.Split(output.Substring(start, end - start), @"TIME AT +");
            for (int k = 1; k < parts.Length; k++)
            {
                Match m = Regex.Match(parts[k], @"^(\d+)\. SEC");
                reports[double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)] = parts[k];
            }
            return reports;
        }

        /// <summary>A column of an airway's row in the airway-ends table: 4 airflow, 6 T at end, 7 fumes (%).</summary>
        static double Row(string report, int airway, int column)
        {
            int table = report.IndexOf("TEMP. AND CONCENTRA.");
            Match m = Regex.Match(report.Substring(table), @"\n +" + airway + @" +\d+ +\d+ .*");
            Assert.True(m.Success, "airway " + airway);
            string[] cells = m.Value.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            return double.Parse(cells[column], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The job: the example's fire (1 min), door opening (4 min) and ClearFire (6 min) over 10 min
        /// with 15 s steps and reports every 2 min.
        /// </summary>
        [Fact]
        public void ExampleRunsFireAndEventsWithReportsAtEachInterval()
        {
            EngineState state;
            MFireConfig config, config1B;
            string output = Run(Example, out state, out config, out config1B);
            Assert.Equal(EngineState.STOPPED, state);
            Dictionary<double, string> reports = Reports(output);
            Assert.Equal(new[] { 120.0, 240.0, 360.0, 480.0, 600.0 }, reports.Keys);

            // Fumes leave the fire airway once the fire ramps up: 100 cfm in its airflow.
            double flow = Row(reports[240], 12, 4);
            Assert.True(Row(reports[120], 12, 7) > 0);
            Assert.Equal(100.0 * 100.0 / flow, Row(reports[240], 12, 7), 3);
            Assert.True(Row(reports[240], 12, 6) > 100.0);
            // The fire was put out at 6 min: the source stops and its airway clears.
            Assert.Equal(0.0, Row(reports[480], 12, 7), 4);
            Assert.True(Row(reports[480], 12, 6) < 70.0);
            // The door (airway 11) opened at 4 min takes more air from then on.
            Assert.True(Row(reports[360], 11, 4) > 2 * Row(reports[240], 11, 4));
            Assert.Contains("DATA FOR HEAT SOURCES", reports[240]);
            Assert.Contains("DATA RECORD IN AIRWAYS", reports[600]);
        }

        /// <summary>
        /// Without the door opening and the ClearFire, over 20 min: the fumes reach junction 6 through airway 6 after
        /// about length x area / airflow, temperatures fall toward the rock along the airway, and
        /// the return settles where the steady state after the events (1B) has it: the source
        /// divided by its airflow.
        /// </summary>
        [Fact]
        public void FumesTravelAtTheAirflowAndSettleAtTheMixingBalance()
        {
            string file = Variant(new[]
            {
                "12 1 0 9 0 0  60 10 10 0 15 10  0 0 2 10 0  0 0.0762 2 1 1", "12 1 0 9 0 0  60 10 10 0 15 20  0 0 10 20 0  0 0.0762 2 1 1",
                "4 6.0 12", null, "1 4.0 11 15", null,
            }, "7 0.0 6");
            EngineState state;
            MFireConfig config, config1B;
            string output = Run(file, out state, out config, out config1B);
            Assert.Equal(EngineState.STOPPED, state);

            double arrival = -1, flow = 0;
            foreach (Match m in Regex.Matches(output, @"DETAIL AT +(\d+) SEC\.  AIRWAY +6 .*Q= +(\d+) .*FUME= +([.\d]+)%"))
            {
                if (double.Parse(m.Groups[3].Value, CultureInfo.InvariantCulture) > 0)
                {
                    arrival = double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture);
                    flow = double.Parse(m.Groups[2].Value, CultureInfo.InvariantCulture);
                    break;
                }
            }
            // The fumes are at junction 4 from the step after the fire (75 s); warm air is lighter.
            double travel = 1200.0 * 100.0 / flow * 60.0;
            Assert.InRange(arrival - 75.0, 0.8 * travel, 1.1 * travel);

            Airway airway6 = config.Airways.Find(a => a.Number == 6);
            Assert.True(airway6.RoadBegTemperature > airway6.RoadEndTemperature);
            Assert.True(airway6.RoadEndTemperature > airway6.RockTemperature);
            Airway airway9 = config.Airways.Find(a => a.Number == 9);
            Assert.InRange(airway9.RoadEndContamConc * airway9.FlowRate / 100.0, 0.99, 1.01);
            Assert.InRange(airway9.RoadEndContamConc / config1B.Airways.Find(a => a.Number == 9).RoadEndContamConc, 0.99, 1.01);
            File.Delete(file);
        }

        /// <summary>
        /// Closing airway 7 at 2 min turns airway 5 round: the reversal is reported and the
        /// recirculation check runs. A detail event for an unknown junction is ignored with a notice.
        /// </summary>
        [Fact]
        public void ReversalIsReportedAndUnknownJunctionIgnored()
        {
            string file = Variant(new string[0], "1 2.0 7 5000", "7 0.5 99");
            EngineState state;
            MFireConfig config, config1B;
            string output = Run(file, out state, out config, out config1B);
            Assert.Equal(EngineState.STOPPED, state);
            Assert.Contains("JUNCTION 99 NOT FOUND, DATA IGNORED.", output);
            Assert.Contains("AIRWAY     5 IS NOW CARRYING AIR FROM     5 TO     4", Reports(output)[240]);
            Assert.Contains("RECIRCULATION", output);
            Assert.Equal(1, config.Airways.Find(a => a.Number == 5).SimulationReversals % 2);
            File.Delete(file);
        }

        /// <summary>
        /// Fan events: one point makes a fixed-pressure fan at that point's pressure; a new fan with
        /// six points runs through the spline in phase 2.
        /// </summary>
        [Fact]
        public void FanEventsTakeTheirPressureAndCurve()
        {
            MFireEngine engine = new MFireEngine();
            Assert.True(engine.LoadConfig(Example));
            MFireConfig config = engine.GetConfig();
            FanEvent single = new FanEvent { AirwayNo = 11, Count = 1, EventType = (int)EventType.EditFan };
            single.AddData(0.0, 2.5);
            config.ProcessLegacyEvent(single);
            Airway airway11 = config.Airways.Find(a => a.Number == 11);
            Assert.Equal(1, airway11.Type);
            Assert.Equal(2.5, airway11.Resistance);

            string file = Variant(new string[0], "2 2.0 8 6 40000 1.2 60000 1.1 80000 0.9 100000 0.6 120000 0.3 140000 0.1");
            EngineState state;
            MFireConfig config1B;
            string output = Run(file, out state, out config, out config1B);
            Assert.Equal(EngineState.STOPPED, state);
            Assert.Contains("THE FOLLOWING CHARACTERISTICS FOR FAN 8", output);
            File.Delete(file);
        }

        /// <summary>
        /// A curve fan given one point at 3 min keeps that pressure (temperature-corrected) at every
        /// later step, with an airflow near the steady state after the events.
        /// </summary>
        [Fact]
        public void OnePointFanEventKeepsItsPressureInLaterSteps()
        {
            string file = Variant(new string[0], "2 3.0 10 1 80000 2.0");
            EngineState state;
            MFireConfig config, config1B;
            Dictionary<double, string> reports = Reports(Run(file, out state, out config, out config1B));
            Assert.Equal(EngineState.STOPPED, state);
            foreach (double time in new[] { 240.0, 360.0, 480.0, 600.0 })
            {
                Assert.InRange(Row(reports[time], 10, 9), 1.95, 2.05);
            }
            Assert.InRange(Row(reports[600], 10, 4) / config1B.Airways.Find(a => a.Number == 10).FlowRate, 0.9, 1.05);
            File.Delete(file);
        }

        /// <summary>A fan taken out by a one-point event leaves the next fan its own fitting method and all its points.</summary>
        [Fact]
        public void OnePointFanEventKeepsTheFittingMethodOfTheFanBehind()
        {
            MFireEngine engine = new MFireEngine();
            Assert.True(engine.LoadConfig(Example));
            MFireConfig config = engine.GetConfig();
            FanEvent curve = new FanEvent { AirwayNo = 11, Count = 35, EventType = (int)EventType.EditFan };
            for (int k = 0; k < 35; k++)
            {
                curve.AddData(10000 + k * 1000, 2.0 - k * 0.05);
            }
            config.ProcessLegacyEvent(curve);
            config.Fans[1].CurveFittingMethod = 1;
            FanEvent single = new FanEvent { AirwayNo = 10, Count = 1, EventType = (int)EventType.EditFan };
            single.AddData(0.0, 3.0);
            config.ProcessLegacyEvent(single);
            Assert.Equal(11, config.Fans[0].AirwayNo);
            Assert.Equal(1, config.Fans[0].CurveFittingMethod);
            Assert.Equal(44000, config.Fans[0].AirFlowData[34]);
        }

        /// <summary>A time-step change at 2 min: the steps keep pace with the engine's clock.</summary>
        [Fact]
        public void ChangedTimeStepKeepsPaceWithTheEngine()
        {
            string file = Variant(new string[0], "5 2.0 30");
            EngineState state;
            MFireConfig config, config1B;
            string output = Run(file, out state, out config, out config1B);
            Assert.Equal(EngineState.STOPPED, state);
            Assert.Contains("SIMULATION STEP WAS CHANGED FROM 0015.00 TO 0030.00", output);
            Assert.Equal(new[] { 120.0, 240.0, 360.0, 480.0, 600.0 }, Reports(output).Keys);
            File.Delete(file);
        }

        /// <summary>An exception inside a step makes DoMFire2 return false (the engine then ends in FATAL_ERROR).</summary>
        [Fact]
        public void StepFailsOnException()
        {
            MFireEngine engine = new MFireEngine();
            Assert.True(engine.LoadConfig(Example));
            MFireConfig config = engine.GetConfig();
            config.Airways[0].StartJunction = 999;
            Assert.False(config.DoMFire2(Environment.TickCount));
        }
    }
}
