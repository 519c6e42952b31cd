namespace MELVANIA.Tests
{
    using System;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// The repository's examples/ folder, and running a loaded engine to its end
    /// </summary>
    internal static class Examples
    {
        public static readonly string Root = FindRoot();
        public static readonly string Mine = Path.Combine(Root, "examples", "mine.txt");

        static string FindRoot()
        {
            string dir = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(dir, "examples", "mine.txt")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }

        /// <summary>
        /// Runs the loaded configuration and waits (at most 3 minutes) until the engine has
        /// stopped or failed; returns its state
        /// </summary>
        public static EngineState RunToEnd(MFireEngine engine)
        {
            engine.RunSimulation();
            DateTime limit = DateTime.Now.AddMinutes(3);
            while (engine.GetEngineState() != EngineState.STOPPED && engine.GetEngineState() != EngineState.FATAL_ERROR && DateTime.Now < limit)
            {
                Thread.Sleep(10);
            }
            return engine.GetEngineState();
        }
    }
}
