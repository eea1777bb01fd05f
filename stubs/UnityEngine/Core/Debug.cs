// Stand-in for the Unity engine: UnityEngine.Debug (log lines to standard output, errors to standard error)
// and LogType. There is deliberately no UnityEngine.Logger: the game has its own Platform.Logging.Logger.
using System;

namespace UnityEngine
{
	public enum LogType
	{
		Error = 0,
		Assert = 1,
		Warning = 2,
		Log = 3,
		Exception = 4,
	}

	public static class Debug
	{
		/// <summary>
		/// Always true here, while Unity returns false in player builds that are not development
		/// builds.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		public static void Log(object message) { Write(LogType.Log, message, null); }
		/// <summary>
		/// The context argument is ignored by these overloads, while Unity uses it to link the
		/// message to that object in the editor console.
		/// </summary>
		public static void Log(object message, Object context) { Write(LogType.Log, message, null); }
		public static void LogWarning(object message) { Write(LogType.Warning, message, null); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message, null); }
		public static void LogError(object message) { Write(LogType.Error, message, null); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message, null); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }

		static void Write(LogType a_type, object a_message, string a_stack)
		{
			string text = a_message != null ? a_message.ToString() : "Null";
			if (a_type == LogType.Log)
			{
				Console.Out.WriteLine(text);
			}
			else if (a_type == LogType.Warning)
			{
				Console.Out.WriteLine("Warning: " + text);
			}
			else
			{
				Console.Error.WriteLine((a_type == LogType.Exception ? "Exception: " : "Error: ") + text + (a_stack != null ? Environment.NewLine + a_stack : ""));
			}
			Application.RaiseLog(text, a_stack ?? "", a_type);
		}
	}
}
