using Platform.Logging;

/// <summary>
/// Shorthand error logging for game code, through the game's Logger under the "Utility"
/// subsystem.
/// </summary>
public static class Utility
{
	private const string SUBSYSTEM = "Utility";

	public static void LogError(string a_message)
	{
		Logger.LogError(SUBSYSTEM, a_message);
	}

	/// <summary>
	/// a_format is filled with a_args as string.Format does.
	/// </summary>
	public static void LogErrorFormat(string a_format, params object[] a_args)
	{
		Logger.LogError(SUBSYSTEM, (a_args == null || a_args.Length == 0) ? a_format : string.Format(a_format, a_args));
	}
}
