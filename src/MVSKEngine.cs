using System.Collections.Generic;
using System.Runtime;
using System.Security;
using System.Runtime.ConstrainedExecution;
using CrtImplementationDetails;

namespace MELVANIA
{
    /// <summary>
    /// The state of the simulation engine
    /// </summary>
    public enum EngineState
    {
        /// <summary>Simulation is stopped</summary>
        STOPPED = 0,
        /// <summary>Simulation is running</summary>
        RUNNING = 1,
        /// <summary>Simulation is paused</summary>
        PAUSED = 2,
        /// <summary>Simulation completed</summary>
        COMPLETED = 3,
        /// <summary>Convergence failure: the simulation aborted.</summary>
        CONVERGENCE_FAILURE = 4,
        /// <summary>Fatal Error: the simulation aborted.</summary>
        FATAL_ERROR = 5
    }

    /// <summary>
    /// The event handler that fires when the engine is about to
    /// process a time step.
    /// </summary>
    /// <param name="currentTime">The time step that the Engine
    /// is about to process</param>
    public delegate void EngineTickHandler(double currentTime);

    /// <summary>
    /// The event handler that fires when the engine publishes its
    /// correct status.
    /// </summary>
    public delegate void EngineModelPublishedHandler(Dictionary<string, object> model);

    /// <summary>
    /// The event handler that fires when the engine publishes any monitored variables
    /// </summary>
    public delegate void EngineMonitorPublishedHandler(Dictionary<string, object> model);

    /// <summary>
    /// The event handler that fires when the Engine's
    /// State has changed.
    /// </summary>
    /// <param name="state">The Engine's new execution state</param>
    public delegate void EngineStateChangedHandler(EngineState state);

    /// <summary>
    /// The event handler that fires when an event request has been queued for processing.
    /// </summary>
    public delegate void EngineEventQueueChangedHandler();
}
