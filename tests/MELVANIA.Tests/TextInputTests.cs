/*
 * Tests that the legacy text input loads into the engine's configuration, converts between
 * imperial and metric units, refuses malformed or inconsistent records and round-trips through
 * XML. Each test reads the shared example file, or a temporary copy made by Variant with one line
 * swapped or lines appended. AssertSame walks two configurations field by field, so whole networks
 * can be compared without listing every value. Tests that write temporary files delete them in a
 * finally block or right after loading.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using MELVANIA;
using MELVANIA.Events;
using MELVANIA.Events.AirwayEvents;
using MELVANIA.Events.SettingEvents;
using Xunit;

namespace MELVANIA.Tests
{
    /// <summary>
    /// The legacy text format: examples/mine.txt and variants of it, loaded the way the engine does.
    /// </summary>
    public class TextInputTests
    {
        static readonly string Root = Examples.Root;
        static readonly string Example = Examples.Mine;
        static readonly string Metric = Path.Combine(Root, "tests", "MELVANIA.Tests", "Data", "mine-metric.txt");

        public TextInputTests()
        {
            // Fixing both the default and the current culture to invariant keeps numbers such as
            // "8.0" parsing, and values formatting, the same on machines whose locale uses a comma
            // as the decimal separator.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        }

        static MFireConfig Load(string file, EngineeringUnits units)
        {
            MFireEngine engine = new MFireEngine();
            engine.SetInputUnits(units);
            // A failed load fails the test here, so callers always receive a configuration.
            Assert.True(engine.LoadConfig(file));
            return engine.GetConfig();
        }

        /// <summary>A copy of the example with one line replaced (or null for none) and lines added.</summary>
        static string Variant(string oldLine, string newLine, params string[] added)
        {
            List<string> lines = new List<string>(File.ReadAllLines(Example));
            if (oldLine != null)
            {
                // IndexOf needs an exact whole-line match, spacing included, and replaces only the
                // first occurrence.
                int index = lines.IndexOf(oldLine);
                Assert.True(index >= 0, oldLine);
                // An empty newLine leaves a blank line in place rather than removing it, so the
                // records after it keep their positions.
                lines[index] = newLine;
            }
            lines.AddRange(added);
            // The GUID in "N" form makes each copy unique, so parallel tests never share a file;
            // the caller owns it and must delete it.
            string file = Path.Combine(Path.GetTempPath(), "melvania-text-" + Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllLines(file, lines);
            return file;
        }

        /// <summary>Compares public fields (numbers to a relative 1e-6) through lists and nested objects.</summary>
        static void AssertSame(object expected, object actual, string path)
        {
            if (expected is double e)
            {
                // The tolerance is relative above magnitude 1 and absolute below it: 30000 allows
                // 0.03, while 0.5 allows 1e-6.
                Assert.True(Math.Abs(e - (double)actual) <= 1e-6 * Math.Max(1.0, Math.Abs(e)), path + ": " + e + " != " + actual);
            }
            else if (expected is IList list)
            {
                IList other = (IList)actual;
                // Counts are checked first so the loop below never indexes past the shorter list.
                Assert.True(list.Count == other.Count, path + ".Count");
                for (int i = 0; i < list.Count; i++)
                {
                    AssertSame(list[i], other[i], path + "[" + i + "]");
                }
            }
            else if (expected != null && expected.GetType().Namespace.StartsWith("MELVANIA"))
            {
                Assert.Equal(expected.GetType(), actual.GetType());
                // Only public instance fields are walked, so properties and private state are not
                // compared.
                foreach (FieldInfo field in expected.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                {
                    AssertSame(field.GetValue(expected), field.GetValue(actual), path + "." + field.Name);
                }
            }
            else
            {
                // Anything outside the MELVANIA namespace, and null, falls back to Equals.
                Assert.True(Equals(expected, actual), path + ": " + expected + " != " + actual);
            }
        }

        [Fact]
        public void ExampleLoadsThroughTheEngine()
        {
            MFireConfig config = Load(Example, EngineeringUnits.Imperial);

            Assert.True(config.LegacyFormatLoadSuccessful);
            Assert.True(config.ValidationSuccessful);
            Assert.Equal(12, config.Airways.Count);
            Assert.Equal(9, config.Junctions.Count);
            Assert.Equal(-1, config.Airways[5].Type);
            Assert.Equal(1500.0, config.Junctions[0].Elevation);
            Assert.True(config.Junctions[0].IsInAtmosphere && config.Junctions[7].IsInAtmosphere);
            Assert.False(config.Junctions[1].IsInAtmosphere);
            Fan fan = Assert.Single(config.Fans);
            Assert.Equal(10, fan.AirwayNo);
            Assert.Equal(5, fan.DataCount);
            Assert.Equal(3.4, fan.Data[2].PressureData);
            Assert.Empty(config.Fires);
            Assert.Equal(1, config.StartJunction);
            Assert.Equal(2.0, config.TimeIntervalForReport);
            // Events are in type order (1, 3, 4), while their times (4, 1, 6) show they are not
            // sorted by time.
            Assert.Equal(new[] { 1, 3, 4 }, config.Events.ConvertAll(e => e.EventType));
            Assert.Equal(new[] { 4.0, 1.0, 6.0 }, config.Events.ConvertAll(e => e.TS));
            Assert.Equal(30000.0, config.FireSourceEvents[0].HeatInput);
            Assert.Equal(15.0, config.AirwayNormalEvents[0].StandardResistance);
        }

        [Fact]
        public void MetricVariantLoadsToTheSameNetworkInImperialUnits()
        {
            MFireConfig imperial = Load(Example, EngineeringUnits.Imperial);
            MFireConfig metric = Load(Metric, EngineeringUnits.Metric);

            // Loading the metric file converts it, so the result reports imperial units and must
            // equal the imperial load field for field.
            Assert.Equal(EngineeringUnits.Imperial, metric.InputUnits);
            AssertSame(imperial, metric, "config");
        }

        [Fact]
        public void ConvertMFireConvertsTheTextFileBetweenUnitSystems()
        {
            // The third argument is the target system and becomes InputUnits; the same-system
            // calls give references to compare the converted results against.
            MFireConfig toMetric = MFireConfig.ConvertMFire(Example, EngineeringUnits.Imperial, EngineeringUnits.Metric);
            MFireConfig metric = MFireConfig.ConvertMFire(Metric, EngineeringUnits.Metric, EngineeringUnits.Metric);
            MFireConfig toImperial = MFireConfig.ConvertMFire(Metric, EngineeringUnits.Metric, EngineeringUnits.Imperial);
            MFireConfig imperial = MFireConfig.ConvertMFire(Example, EngineeringUnits.Imperial, EngineeringUnits.Imperial);

            Assert.Equal(EngineeringUnits.Metric, toMetric.InputUnits);
            // 1500 in the imperial example times 0.3048 gives 457.2, checked to six decimal
            // places.
            Assert.Equal(457.2, toMetric.Junctions[0].Elevation, 6);
            AssertSame(metric, toMetric, "metric");
            AssertSame(imperial, toImperial, "imperial");
        }

        [Fact]
        public void AirwayNamingAnUndefinedJunctionIsRefused()
        {
            // The third field of this airway record changes from 5 to 99, a junction that is not
            // defined, which the log message below names as the end junction.
            string file = Variant(" 5  4  5  0   8.0   20000  50   300   80  36  0.04  1.5   0  0  70",
                                  " 5  4  99  0   8.0   20000  50   300   80  36  0.04  1.5   0  0  70");
            List<string> log = new List<string>();
            LogEventHandler handler = (severity, message) => log.Add(message);
            // The logger is a shared instance, so the handler is removed in finally to keep
            // messages from reaching this list after the test.
            CLogger.Instance().OnLogReceived += handler;
            try
            {
                Assert.False(new MFireEngine().LoadConfig(file));
            }
            finally
            {
                CLogger.Instance().OnLogReceived -= handler;
                File.Delete(file);
            }
            // The load result alone does not show why it failed; the captured message ties the
            // refusal to the bad junction.
            Assert.Contains(log, m => m.Contains("AIRWAY END JUNCTION 99 IS NOT DEFINED"));
        }

        [Theory]
        [InlineData("1  60  1500  0", "1  60  1500")]                                  // a junction field missing
        [InlineData("1  60  1500  0", "1  60  1500  0  0")]                            // one field too many
        [InlineData("1 1", "1 x")]                                                     // a field that is no number
        [InlineData("1 1", "1.5 1")]                                                   // a junction number that is no whole number
        [InlineData("3 1.0 12 100 10 30000 0 0 0 50000 2", "8 1.0 12")]                // no time table 8
        [InlineData("3 1.0 12 100 10 30000 0 0 0 50000 2", "3 1.0 12 100 10 30000")]   // a short fire event
        [InlineData("1 60 1000 0.001 0.001 0.01 0.2 0.01 1.0 100", "")]                // control card II and the averages shifted
        [InlineData("8 1", "18 1")]                                                    // an atmosphere junction that is not listed
        public void MalformedRecordIsRefused(string oldLine, string newLine)
        {
            string file = Variant(oldLine, newLine);
            EngineeringUnits units = EngineeringUnits.Imperial;
            try
            {
                // Refusal here means LoadMFire returns null rather than throwing.
                Assert.Null(MFireConfig.LoadMFire(file, EngineeringUnits.Imperial, ref units));
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void TimeTableRecordsOfEveryTableAreRead()
        {
            // The four appended records add events of types 2, 5, 6 and 7; "6,3.0,1.5" shows
            // commas are accepted as separators.
            string file = Variant(null, null, "2 5.0 10 2 60000 4.0 120000 2.0", "5 2.0 30", "6,3.0,1.5", "7 8.0 6");
            EngineeringUnits units = EngineeringUnits.Imperial;
            MFireConfig config = MFireConfig.LoadMFire(file, EngineeringUnits.Imperial, ref units);
            File.Delete(file);

            Assert.True(config.ValidationSuccessful);
            // Ordering by type places the appended type 2 event between the original types 1 and 3
            // instead of at the end.
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, config.Events.ConvertAll(e => e.EventType));
            FanEvent fe = config.FanEvents[0];
            // The fan record's pairs (60000, 4.0) and (120000, 2.0) are read as flow then
            // pressure, so the second pair gives 120000 and 2.0.
            Assert.Equal(2, fe.Count);
            Assert.Equal(120000.0, fe.Data[1].AirFlowData);
            Assert.Equal(2.0, fe.Data[1].PressureData);
            Assert.Equal(30.0, config.ChangeTimeIncrementEvents[0].TimeIncrement);
            Assert.Equal(1.5, config.ChangeOutputTimeIntervalEvents[0].TimeIntervalForReport);
            Assert.Equal(6, config.ShowDetailedJunctionOutputEvents[0].JunctionNo);
            // In "7 8.0 6" the second field is the event time and the third the junction.
            Assert.Equal(8.0, config.ShowDetailedJunctionOutputEvents[0].TS);
        }

        [Fact]
        public void SavedXmlLoadsBackToTheSameConfiguration()
        {
            string xml = Path.Combine(Path.GetTempPath(), "melvania-text-" + Guid.NewGuid().ToString("N") + ".xml");
            // ChangeExtension turns "name.xml" into "name.again.xml", so both files share the
            // temporary name and are deleted together.
            string again = Path.ChangeExtension(xml, ".again.xml");
            try
            {
                MFireEngine engine = new MFireEngine();
                Assert.True(engine.LoadConfig(Example));
                Assert.True(engine.SaveConfig(xml));
                MFireEngine reloaded = new MFireEngine();
                Assert.True(reloaded.LoadConfig(xml));

                AssertSame(engine.GetConfig(), reloaded.GetConfig(), "config");
                Assert.True(reloaded.GetConfig().Save(again, true));
                // Saving the reloaded configuration must give the same text, so a save and load
                // cycle loses and reorders nothing.
                Assert.Equal(File.ReadAllText(xml), File.ReadAllText(again));
                // The checked-in mine.xml must also match what the text example loads to.
                AssertSame(engine.GetConfig(), Load(Path.Combine(Root, "examples", "mine.xml"), EngineeringUnits.Imperial), "mine.xml");
            }
            finally
            {
                File.Delete(xml);
                File.Delete(again);
            }
        }
    }
}
