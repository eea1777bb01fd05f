/*
 * Static logging helpers whose Conditional attributes make the compiler drop every call site
 * unless UNITY_EDITOR (or HARD_COPY for HcWriteLine) is defined. The formatted Write overload
 * builds a message and caller stack trace and hands them to HandleLog, which matches Unity's
 * log-callback signature.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using System.Text;

public static class LogSpy
{
	public delegate void HandleLogHandler(string logString, string trace, LogType type);
	public static event HandleLogHandler OnHandleLog;

	/// <summary>
	/// NaN means no timer listing has happened yet; WritePerfTimerEntries replaces it with
	/// Time.time.
	/// </summary>
	private static float sm_lastEntryListingTime = float.NaN;

	[Conditional("UNITY_EDITOR")]
	public static void Write(object o)
	{
	}
	
	[Conditional("UNITY_EDITOR")]
	public static void Write(LogType type, object o)
	{
	}
	
	[Conditional("UNITY_EDITOR")]
	public static void Write(string text, params object[] args)
	{
	}
	
	[Conditional("UNITY_EDITOR")]
	public static void Write(LogType type, string text, params object[] args)
	{
		if (args.Length > 0)
		{
			// Formatting only when arguments exist lets argument-free text contain literal braces
			// without string.Format throwing.
			text = string.Format(text, args);
		}
		
		// Skipping one frame starts the trace at Write's caller; true requests file and line info.
		HandleLog(text, new StackTrace(1, true).ToString(), type);
	}

	[Conditional("UNITY_EDITOR")]
	public static void Log(string text, params object[] args)
	{
	}

	[Conditional("UNITY_EDITOR")]
	public static void Log(object obj)
	{
	}

	[Conditional("UNITY_EDITOR")]
	public static void LogWarning(string text, params object[] args)
	{
	}

	[Conditional("UNITY_EDITOR")]
	public static void LogWarning(object obj)
	{
	}

	[Conditional("UNITY_EDITOR")]
	public static void LogError(string text, params object[] args)
	{
	}

	[Conditional("UNITY_EDITOR")]
	public static void LogError(object obj)
	{
	}
	[Conditional("UNITY_EDITOR")]
	public static void LogException(Exception ex)
	{
	}


	[Conditional("UNITY_EDITOR")]
	public static void WritePerfTimerEntries(float a_sinceLast = 0f)
	{
		if (float.IsNaN(sm_lastEntryListingTime))
		{
			sm_lastEntryListingTime = Time.time;
		}
		else
		{
			// Throttle: with last listing at 10 and a_sinceLast 2, a call at 11 returns; one at 12
			// records 12.
			if ((sm_lastEntryListingTime + a_sinceLast) > Time.time)
				return;

			sm_lastEntryListingTime = Time.time;
		}
	}
    
	public static void HandleLog(string logString, string trace, LogType type)
	{ 
	}

	[Conditional("UNITY_EDITOR")]
	public static void WriteStack(string text, LogType type = LogType.Error)
	{
		StackTrace st = new StackTrace(1, true);
	}
	 	
	public static string FormatStack(string stack)
	{
		StringBuilder sb = new StringBuilder();
		
		string[] stackLines = stack.Split(new char[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);
		
		foreach (string line in stackLines)
		{
			// Empty lines are dropped, so "a\nb\n" becomes "--> a\0--> b\0"; a trailing '\r' would
			// stay on each line.
			sb.Append("--> ").Append(line).Append('\0');
		}
		
		return sb.ToString();
	}

    [Conditional("HARD_COPY")]
    static void HcWriteLine(string trace, string format, params object[] args)
    {
    }
}
