namespace Platform.Logging
{
	public class LoggingConstants
	{
		/// <summary>
		/// Every reactor filters this subsystem at None by default, so its messages reach only
		/// reactors that re-enable it.
		/// </summary>
		public static readonly string	DEBUGGING_SUBSYSTEM				= "DEBUG_LOGGING";
	} // class LoggingConstants
} // namespace Platform.Logging
