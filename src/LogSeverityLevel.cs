namespace MELVANIA
{
    /// <summary>
    /// MFire log severity level
    /// </summary>
    public enum LogSeverityLevel
    {
        /// <summary>Fatal</summary>
        FATAL = 0,
        /// <summary>Error</summary>
        ERROR_MF = 1,
        /// <summary>Warning</summary>
        WARNING = 2,
        /// <summary>Information</summary>
        INFO = 3,
        /// <summary>Debug</summary>
        DEBUG = 4,
        /// <summary>Timing</summary>
        TIMING = 5
    }
}
