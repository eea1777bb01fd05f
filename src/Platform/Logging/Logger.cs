/*
 * Static dispatcher that fans each log record out to a list of installed reactors.
 * GlobalTriggerLevel holds the lowest MinTriggerLevel of any installed reactor, so LogMessage can
 * skip building a record that no reactor would accept. It is recomputed whenever a reactor is
 * installed or removed and whenever any reactor's filters change. The static constructor installs
 * a debug reactor and a quit monitor on clients, or the server reactor otherwise. One lock guards
 * the reactor list, and each reactor's filter update re-enters that lock through
 * UpdateGlobalTriggerLevel.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Platform.Logging
{
	/// <summary>
	/// Static class that provides access to a set of configured log reactors
	/// and performs the common job of passing formatted log records to the 
	/// reactors.
	/// </summary>
	public static class Logger
	{
		static List<LogReactor> sm_reactors	= new List<LogReactor>();
		static object sm_syncObject					= new object();
		
		/// <summary>
		/// Static constructor initializes the logger, logging subsystem
		/// and a default log reactor.
		/// </summary>
		static Logger()
		{
			// Runs first so the threshold is defined even if no reactor installs; with an empty
			// list it is None.
			UpdateGlobalTriggerLevel();
			
			if (AssemblyContext.IsClient())
			{
				GameObject monitorObject = new GameObject("QuitMonitor");
				monitorObject.hideFlags = HideFlags.HideAndDontSave;
				MonoBehaviour.DontDestroyOnLoad(monitorObject);
				monitorObject.AddComponent<QuitMonitor>();

			    // install default log reactors
				InstallReactor(new LogDebugReactor("LogDebug", LogLevel.Status));
			}
			else
			{
				InstallReactor(new LogServerReactor());
			}
		}
		
		/// <summary>
		/// Calls to these four methods are dropped unless the VERBOSE_LOGGING symbol is defined
		/// where they are called, so their arguments are not evaluated either.
		/// </summary>
		[System.Diagnostics.Conditional("VERBOSE_LOGGING")]
		public static void LogTrace(string a_subsystem, object a_message)
		{
			LogMessage(a_subsystem, LogLevel.Trace, a_message);
		}
		
		[System.Diagnostics.Conditional("VERBOSE_LOGGING")]
		public static void LogDebugHigh(string a_subsystem, object a_message)
		{
			LogMessage(a_subsystem, LogLevel.DebugHigh, a_message);
		}
		
		[System.Diagnostics.Conditional("VERBOSE_LOGGING")]
		public static void LogDebugMed(string a_subsystem, object a_message)
		{
			LogMessage(a_subsystem, LogLevel.DebugMed, a_message);
		}
		
		[System.Diagnostics.Conditional("VERBOSE_LOGGING")]
		public static void LogDebugLow(string a_subsystem, object a_message)
		{
			LogMessage(a_subsystem, LogLevel.DebugLow, a_message);
		}
		
		public static void LogStatus(string a_subsystem, object a_message)
		{
			LogMessage(a_subsystem, LogLevel.Status, a_message);
		}
		
		public static void LogWarning(string a_subsystem, object a_message)
		{
			LogMessage(a_subsystem, LogLevel.Warning, a_message);
		}
		
		public static void LogError(string a_subsystem, object a_message)
		{
			LogMessage(a_subsystem, LogLevel.Error, a_message);
		}

		public static void LogCritical(string a_subsystem, object a_message)
		{
			LogMessage(a_subsystem, LogLevel.Critical, a_message);
		}

		public static void LogAbort(string a_subsystem, object a_message)
		{
			LogMessage(a_subsystem, LogLevel.Abort, a_message);
		}

		public static void LogMessage(string a_subsystem, LogLevel a_level, object a_message)
		{
			// The message is converted with ToString only after the threshold check, and it must
			// not be null.
			if (a_level >= GlobalTriggerLevel)
			{
				ProcessLog(new Platform.Logging.LogRecord(a_subsystem, a_level, a_message.ToString()));
			}
		}
		
		public static bool InstallReactor(LogReactor a_reactor)
		{
			// Duplicate names are rejected only in debug builds. In other builds a second reactor
			// with the same name is added, and UninstallReactor removes just the first match.
			if (UnityEngine.Debug.isDebugBuild)
			{
				if (FindReactor(a_reactor.Name) != null)
				{
					UnityEngine.Debug.LogError("Attempt to install duplicate LogReactor " + a_reactor.Name);
					return false;
				}
			}
			// A reactor whose Activate returns false, such as the server reactor on a client, is
			// never added.
			if (a_reactor.Activate())
			{
				lock (sm_syncObject)
				{
					sm_reactors.Add(a_reactor);
				}
				// Needed because the reactor's own filter updates ran before it was in the list,
				// so they were not counted.
				UpdateGlobalTriggerLevel();
				return true;
			}
			return false;
		}

		public static bool UninstallReactor(string a_name)
		{
			lock (sm_syncObject)
			{
				for (int i = 0; i < sm_reactors.Count; ++i)
				{
					if (sm_reactors[i].Name == a_name)
					{
						sm_reactors[i].Deactivate();						
						sm_reactors.RemoveAt(i);
						UpdateGlobalTriggerLevel();
						return true;
					}
				}
			}
			return false;
		}

		public static void UninstallAllReactors()
		{
			lock (sm_syncObject)
			{
				if (sm_reactors.Count > 0)
				{
					foreach(LogReactor reactor in sm_reactors)
					{
						reactor.Deactivate();
					}
					// Each reactor is deactivated first, which also destroys its coroutine
					// surrogate, and then the list is replaced.
					sm_reactors = new List<LogReactor>();
					UpdateGlobalTriggerLevel();
				}
			}
		}

		public static LogReactor FindReactor(string a_name)
		{
			lock (sm_syncObject)
			{
				foreach(LogReactor reactor in sm_reactors)
				{
					if (reactor.Name == a_name)
					{
						return reactor;
					}
				}
			}
			return null;
		}

		public static void AddFilterAll(string a_subsystem, LogLevel a_triggerLevel)
		{
			lock (sm_syncObject)
			{
				foreach(LogReactor reactor in sm_reactors)
				{
					reactor.AddFilter(a_subsystem, a_triggerLevel);
				}
			}
		}
		
		public static void RemoveFilterAll(string a_subsystem)
		{
			lock (sm_syncObject)
			{
				foreach(LogReactor reactor in sm_reactors)
				{
					reactor.RemoveFilter(a_subsystem);
				}
			}
		}
		
		/// <summary>
		/// The public setter's value is overwritten at the next recalculation.
		/// </summary>
		public static LogLevel GlobalTriggerLevel { get; set; }
	
		public static LogLevel UpdateGlobalTriggerLevel()
		{
			GlobalTriggerLevel = LogLevel.None;
			lock (sm_syncObject)
			{
				foreach(LogReactor reactor in sm_reactors)
				{
					if (reactor.MinTriggerLevel < GlobalTriggerLevel)
					{
						GlobalTriggerLevel = reactor.MinTriggerLevel;
					}
				}
			}			
			return GlobalTriggerLevel;
		}
	
		static void ProcessLog(LogRecord a_record)
		{
			lock (sm_syncObject)
			{
				foreach(LogReactor reactor in sm_reactors)
				{
					reactor.ProcessLog(a_record);
				}
			}
		}

	} // class Logger 
} // namespace Platform.Logging
