/*
 * Runs the program's entry point and the engine on examples/mine.txt and on temporary variants of
 * it, checking the phase order in the output, exit codes and error text for bad input, a pause
 * answered through standard input, saving after a pause, and whether events added through the API
 * act like events in the file. Variant, Run and FinalReport are the shared helpers. Variant writes
 * edited copies, Run swaps the console streams around the entry point and restores them, and
 * FinalReport keeps only the last data report.
 */
namespace MELVANIA.Tests
{
    using System;
    using System.IO;
    using System.Threading;
    using Xunit;

    /// <summary>
    /// The start and the engine's own events, run on examples/mine.txt as the program runs it.
    /// </summary>
    public class ProgramTests
    {
        static readonly string Example = Examples.Mine;

        /// <summary>
        /// Reads the example file with the given extension (.txt or .xml). If the example no longer
        /// contains oldText, the assertion fails instead of yielding an unedited copy. The result
        /// goes to a temp file with a unique name, so tests never write into the repository.
        /// </summary>
        static string Variant(string extension, string oldText, string newText)
        {
            string text = File.ReadAllText(Path.ChangeExtension(Example, extension));
            Assert.Contains(oldText, text);
            string file = Path.Combine(Path.GetTempPath(), "melvania-start-" + Guid.NewGuid().ToString("N") + extension);
            File.WriteAllText(file, text.Replace(oldText, newText));
            return file;
        }

        /// <summary>
        /// Runs the program's entry point with its console redirected
        /// </summary>
        static int Run(TextReader input, out string output, out string errors, params string[] args)
        {
            TextWriter oldOut = Console.Out, oldError = Console.Error;
            TextReader oldIn = Console.In;
            StringWriter outWriter = new StringWriter(), errorWriter = new StringWriter();
            // The writers are synchronized because the engine's run can write from a thread other
            // than the test's while the test waits.
            Console.SetOut(TextWriter.Synchronized(outWriter));
            Console.SetError(TextWriter.Synchronized(errorWriter));
            Console.SetIn(input);
            try
            {
                // The args array is wrapped in an object[] so it arrives as Main's single string[]
                // parameter. The cast requires Main to return an int exit code.
                return (int) typeof(MFireEngine).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                // The original streams are restored even if the entry point throws, so later tests
                // don't write into this test's writers. The outputs are read here, so they are
                // assigned on both paths.
                Console.SetOut(oldOut);
                Console.SetError(oldError);
                Console.SetIn(oldIn);
                output = outWriter.ToString();
                errors = errorWriter.ToString();
            }
        }

        [Fact]
        public void ExampleRunsToTheEndThroughAllPhases()
        {
            string output, errors;
            // An empty reader makes any ReadLine return null at once. The three phase headers must
            // appear in the order 1A, 2, 1B.
            Assert.Equal(0, Run(new StringReader(""), out output, out errors, Example));
            int phase1A = output.IndexOf("STEADY STATE SIMULATION OUTPUT (MFire1A)");
            int phase2 = output.IndexOf("NON-STEADY STATE SIMULATION OUTPUT");
            int phase1B = output.IndexOf("STEADY STATE SIMULATION OUTPUT (MFire1B)");
            Assert.True(phase1A >= 0 && phase2 > phase1A && phase1B > phase2, output);
        }

        [Fact]
        public void MissingOrInvalidConfigurationEndsWithItsErrorAndNonZeroExit()
        {
            string output, errors;
            Assert.NotEqual(0, Run(new StringReader(""), out output, out errors, Path.Combine(Path.GetTempPath(), "no-such-mine.txt")));
            // TimeEquillibrium 0 fails validation.
            string invalid = Variant(".txt", "\n1 60 1000 0.001", "\n1 60 0 0.001");
            // The validation message goes to standard error, not to the output.
            Assert.NotEqual(0, Run(new StringReader(""), out output, out errors, invalid));
            Assert.Contains("Configuration validation failed.", errors);
        }

        [Fact]
        public void PauseEventStopsTheRunUntilALineIsEntered()
        {
            string paused = Variant(".xml", "<SimulationEvents />",
                "<SimulationEvents><SimulationEvent><EventType>8</EventType><TS>3</TS></SimulationEvent></SimulationEvents>");
            // Lines counts the ReadLine calls, so asserting 1 checks that the pause asked for
            // input exactly once.
            PausedReader input = new PausedReader();
            string output, errors;
            Assert.Equal(0, Run(input, out output, out errors, paused));
            Assert.Equal(1, input.Lines);
            Assert.Contains("PAUSED AT 3.00 MIN.", output);
        }

        /// <summary>
        /// A run paused at 3 min is saved only once it has stopped: its clock runs on and the
        /// user's event is in the saved file once. A configuration whose file is gone counts as changed.
        /// </summary>
        [Fact]
        public void APausedRunIsSavedOnceItHasStopped()
        {
            // The test works on a copy because it deletes the file at the end.
            string file = Path.Combine(Path.GetTempPath(), "melvania-start-" + Guid.NewGuid().ToString("N") + ".txt");
            File.Copy(Example, file);
            string saved = Path.ChangeExtension(file, ".xml");
            MFireEngine engine = new MFireEngine();
            Assert.True(engine.LoadConfig(file));
            Assert.False(engine.ConfigChanged());
            engine.AddAirwayNormalEvent(5.0, 7, 100);
            engine.AddPauseEvent(3.0);
            engine.RunSimulation();
            // Waits up to 60 s for the pause at 3 min.
            Assert.True(SpinWait.SpinUntil(() => engine.GetEngineState() == EngineState.PAUSED, 60000));
            // Saving is refused while paused and succeeds only after EndSimulation.
            Assert.False(engine.SaveConfig(saved));
            Assert.True(engine.GetTime() >= 3.0);
            engine.EndSimulation();
            Assert.True(engine.SaveConfig(saved));
            MFireEngine reopened = new MFireEngine();
            Assert.True(reopened.LoadConfig(saved));
            // The event added through the API appears exactly once in the saved and reloaded file.
            Assert.Single(reopened.GetConfig().AirwayNormalEvents, e => e.AirwayNo == 7);
            File.Delete(saved);
            Assert.True(reopened.ConfigChanged());
            File.Delete(file);
        }

        /// <summary>
        /// Standard input that answers one line after a short wait
        /// </summary>
        class PausedReader : StringReader
        {
            public int Lines;

            public PausedReader() : base("")
            {
            }

            public override string ReadLine()
            {
                // The delay leaves the run paused for a moment before the answer lets it go on.
                Thread.Sleep(200);
                Lines++;
                return "";
            }
        }

        /// <summary>
        /// The data report of the last phase (1B) after a run of the file
        /// </summary>
        static string FinalReport(string file, Action<MFireEngine> beforeRun)
        {
            // Each callback call overwrites last, so after the run it holds the final report.
            string last = null;
            OutputEventHandler handler = message => last = message;
            MFireEngine engine = new MFireEngine();
            engine.RegisterDataReportCallback(handler);
            try
            {
                Assert.True(engine.LoadConfig(file));
                beforeRun(engine);
                Assert.Equal(EngineState.STOPPED, Examples.RunToEnd(engine));
            }
            finally
            {
                engine.UnregisterDataReportCallback(handler);
            }
            return last;
        }

        [Fact]
        public void EventAddedThroughTheEngineActsAsTheSameEventInTheFile()
        {
            // Replacing the line with "\n" drops the door event and leaves a blank line in its
            // place.
            string withoutDoor = Variant(".txt", "\n1 4.0 11 15", "\n");
            string fromFile = FinalReport(Example, engine => { });
            string fromApi = FinalReport(withoutDoor, engine => engine.AddAirwayNormalEvent(4.0, 11, 15));
            Assert.Equal(fromFile, fromApi);
            // Without the door event the report differs, so the equality above is not trivially
            // true.
            Assert.NotEqual(fromFile, FinalReport(withoutDoor, engine => { }));
        }

        [Fact]
        public void ChangedTimeIncrementParameterLeavesTheStepsInPaceWithTheClock()
        {
            // The parameter takes effect at the next load; the run's steps still reach 600 s.
            string report = FinalReport(Example, engine => engine.AddChangeParameterEvent(2.0, MELVANIA.Events.SimulationParameter.TimeIncrement, 30));
            // The report must end its elapsed-time line at 600 with CRLF.
            Assert.Contains("\"ELAPSED TIME\", 600\r\n", report);
        }
    }
}
