using System.Security;
using MELVANIA.Events;

namespace MELVANIA
{
    /// <summary>
    /// Event handler delegate for log output from the Simulation Kernel
    /// </summary>
    /// <param name="message">The log line</param>
    public delegate void OutputEventHandler(string message);

    /// <summary>
    /// Event handler delegate for log output from MFire
    /// </summary>
    /// <param name="severity">The message severity</param>
    /// <param name="message">The message</param>
    public delegate void LogEventHandler(LogSeverityLevel severity, string message);
}
