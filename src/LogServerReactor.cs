/*
 * Reactor that forwards records to a native log function. It installs only on a server, because
 * the result of OnActivate decides whether Logger keeps it.
 */
using System.Runtime.CompilerServices;	// For MethodImplAttribute
using UnityEngine;
using Platform.Logging;

public class LogServerReactor : LogReactor
{
	public LogServerReactor(
		string a_name = "LogServer",
		LogLevel a_defaultTriggerLevel = LogLevel.Status)
		: base(a_name, a_defaultTriggerLevel)
	{
	}

	protected override bool OnActivate() { return AssemblyContext.IsServer(); }
	
	protected override bool OnDeactivate() { return true; }

	// Calls through to the core log output function...
	protected override bool DoProcessLog(LogRecord a_record)
	{
		// Severity is passed to the runtime-implemented Log as its integer value.
		Log((int) a_record.Severity, a_record.Subsystem, a_record.Message);
		return true;
	}

	// Core log output function
	[MethodImpl(MethodImplOptions.InternalCall)]
	public extern static void Log(int a_nLevel, string a_sSubSystem, string a_sMessage);
};
