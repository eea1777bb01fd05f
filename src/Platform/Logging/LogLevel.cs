namespace Platform.Logging {
    /// <summary>
    /// Defines the verbosity of Platform logging,
    /// from very chatty to rarely heard.
    /// </summary>
    public enum LogLevel : byte {
        /// <summary>
        /// Log all messages.
        /// </summary>
        All = 0,
        /// <summary>
        /// Report virtually everything.
        /// </summary>
        Trace = 20,
        /// <summary>
        /// Lots of info for Platform server engineers.
        /// </summary>
        DebugHigh = 40,
        /// <summary>
        /// General astute info.
        /// </summary>
        DebugMed = 60,
        /// <summary>
        /// Concise debugging info.
        /// </summary>
        DebugLow = 80,
        /// <summary>
        /// General things of interest.
        /// </summary>
        Status = 100,
        /// <summary>
        /// Something bad might have happened.
        /// Helpful if something doesn't work.
        /// </summary>
        Warning = 120,
        /// <summary>
        /// Yes, something bad happened.
        /// </summary>
        Error = 140,
        /// <summary>
        /// Whoah, something really bad happened.
        /// System may be unstable.
        /// </summary>
        Critical = 160,
        /// <summary>
        /// Oh crap. The code has "broken".
        /// </summary>
        Abort = 180,
        /// <summary>
        /// Don't log anything.
        /// </summary>
        None = 255
    }
}
