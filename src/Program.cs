/*
 * A command-line entry point that loads a configuration into the engine, can switch the results to
 * a database, starts the run and polls the engine state until it stops, asking the user to press
 * Enter at each pause.
 */
namespace MELVANIA
{
    using System;
    using System.Globalization;
    using System.Threading;

    class Program
    {
        /// <summary>
        /// Runs a configuration: Program &lt;configuration file&gt; [&lt;result database&gt;]. Exits with
        /// 0 when the engine stops after phase 1B, 1 when loading fails or the run ends in error.
        /// </summary>
        static int Main(string[] args)
        {
            // Reports and SQL rows are built from numbers formatted by culture.
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
            // DefaultThreadCurrentCulture covers threads created later, and CurrentCulture covers
            // this thread.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            if (args.Length < 1)
            {
                Console.Error.WriteLine("Usage: MELVANIA <configuration file> [<result database>]");
                // With no configuration file given, the exit code is 2.
                return 2;
            }

            MFireEngine engine = new MFireEngine();
            engine.RegisterOutputCallback(message => Console.Write(message));
            engine.RegisterDataReportCallback(message => Console.Write(message));
            engine.RegisterLoggerCallback((severity, message) =>
            {
                // Only severities at or below WARNING in the enum's order reach stderr, and the
                // others are dropped.
                if (severity <= LogSeverityLevel.WARNING)
                {
                    Console.Error.WriteLine(severity + ": " + message);
                }
            });

            if (!engine.LoadConfig(args[0]))
            {
                return 1;
            }
            if (args.Length > 1)
            {
                // The second argument replaces the output database, with all three unit settings
                // Imperial.
                engine.GetConfig().setOutputDatabase(args[1], EngineeringUnits.Imperial, EngineeringUnits.Imperial, EngineeringUnits.Imperial);
            }

            engine.RunSimulation();
            EngineState state = engine.GetEngineState();
            while (state != EngineState.STOPPED && state != EngineState.FATAL_ERROR)
            {
                if (state == EngineState.PAUSED)
                {
                    Console.WriteLine("PAUSED AT " + engine.GetTime().ToString("0.00") + " MIN. PRESS ENTER TO CONTINUE.");
                    Console.ReadLine();
                    // After Enter, a continue event is queued at the current time, and the wait
                    // below keeps the same pause from being reported again.
                    engine.AddContinueEvent(engine.GetTime());
                    while (engine.GetEngineState() == EngineState.PAUSED)
                    {
                        Thread.Sleep(10);
                    }
                }
                Thread.Sleep(10);
                state = engine.GetEngineState();
            }
            engine.GetConfig().Dispose();
            return (state == EngineState.STOPPED) ? 0 : 1;
        }
    }
}
