using UnityEngine;
using Platform.Logging;

/// <summary>
/// Writes log records to the engine's console: warnings and errors through their own calls.
/// </summary>
public class LogDebugReactor : LogReactor
{
	public LogDebugReactor(string a_name = "LogDebug", LogLevel a_defaultTriggerLevel = LogLevel.Status)
		: base(a_name, a_defaultTriggerLevel)
	{
	}

	protected override bool OnActivate() { return true; }

	protected override bool OnDeactivate() { return true; }

	protected override bool DoProcessLog(LogRecord a_record)
	{
		string line = a_record.ToString();
		if (a_record.Severity >= LogLevel.Error)
		{
			Debug.LogError(line);
		}
		else if (a_record.Severity >= LogLevel.Warning)
		{
			Debug.LogWarning(line);
		}
		else
		{
			Debug.Log(line);
		}
		return true;
	}
}
