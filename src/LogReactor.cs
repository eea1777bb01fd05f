/*
 * Base for log sinks that decide per subsystem which severities to act on. Each reactor keeps a
 * map from subsystem to trigger level plus a default level, and every change to either recomputes
 * MinTriggerLevel and then asks Logger to recompute its global threshold. Logger calls ProcessLog
 * for each record, which picks the subsystem's level or the default and hands passing records to
 * DoProcessLog. Because a reactor is not a component, its coroutines run on a hidden surrogate
 * object that is created on first use and destroyed by Deactivate.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;

/// <summary>
/// Abstract base class for classes that react to logged messages.
/// </summary>
public abstract class LogReactor
{
	public LogReactor(string a_name, LogLevel a_defaultTriggerLevel = LogLevel.All)
	{
		// m_name must be set before the filters below, because AddFilter(Name, ...) reads it.
		m_name = a_name;
		DefaultTriggerLevel = a_defaultTriggerLevel;
		
		// By default the LogReactor will filter itself (prevent accidental infinite loops) and 
		// our special debugging subsystem.
		// Subsystems can override this by calling AddFilter with any trigger level.
		AddFilter(Name, LogLevel.None);
		AddFilter(LoggingConstants.DEBUGGING_SUBSYSTEM, LogLevel.None);
	}
	
	public LogLevel DefaultTriggerLevel
	{
		get { return m_defaultTriggerLevel; }
		set { m_defaultTriggerLevel = value; UpdateLogLevel(); }
	}

	public LogLevel MinTriggerLevel			{ get; private set; }
	public string Name						{ get { return m_name; } }

	public void AddFilter(string a_subsystem, LogLevel a_triggerLevel)
	{
		m_filters[a_subsystem] = a_triggerLevel;
		UpdateLogLevel();
	}

	public void AddFilterList(string a_subsystems, LogLevel a_triggerLevel)
	{
		string[] subsystems = ParseFilterList(a_subsystems);
		foreach(var subsystem in subsystems)
		{
			m_filters[subsystem] = a_triggerLevel;
		}
		UpdateLogLevel();
	}
	
	/// <summary>
	/// Splits on commas, semicolons, pipes and spaces and drops empty pieces, so "Net, Audio;;UI"
	/// gives Net, Audio and UI.
	/// </summary>
	protected string[] ParseFilterList(string a_subsystems)
	{
		char[] kListDelimiters = {',', ';', '|', ' '};
		return a_subsystems.Split(kListDelimiters, StringSplitOptions.RemoveEmptyEntries);
	}

	/// <summary>
	/// This also drops the self and debugging-subsystem filters that the constructor installs.
	/// </summary>
	public void RemoveAllFilters()
	{
		m_filters = new Dictionary<string, LogLevel>();
		UpdateLogLevel();
	}

	public void RemoveFilter(string a_subsystem)
	{
		m_filters.Remove(a_subsystem);
		UpdateLogLevel();
	}

	public void RemoveFilterList(string a_subsystems)
	{
		string[] subsystems = ParseFilterList(a_subsystems);
		foreach(var subsystem in subsystems)
		{
			m_filters.Remove(subsystem);
		}
		UpdateLogLevel();
	}

	public bool Activate()
	{
		return OnActivate();
	}

	public bool Deactivate()
	{
		StopAllCoroutines(true);
		return OnDeactivate();
	}

	/// <summary>
	/// The surrogate survives scene loads and is hidden and never saved. It is reused until
	/// StopAllCoroutines(true) destroys it.
	/// </summary>
	protected Coroutine StartCoroutine(System.Collections.IEnumerator a_routine)
	{
		if (m_surrogate == null)
		{
			GameObject surrogateObject = new GameObject(Name);
			surrogateObject.hideFlags = HideFlags.HideAndDontSave;
			MonoBehaviour.DontDestroyOnLoad(surrogateObject);
			m_surrogate = surrogateObject.AddComponent<CoroutineSurrogate>();
		}
		return m_surrogate.StartCoroutine(a_routine);
	}
	
	protected void StopAllCoroutines(bool a_destroy)
	{
		if (m_surrogate != null)
		{
			m_surrogate.StopAllCoroutines();
			if (a_destroy)
			{
				GameObject.DestroyImmediate(m_surrogate.gameObject);
				m_surrogate = null;
			}
		}
	}

	/// <summary>
	/// A matching filter replaces the default rather than combining with it, and DoProcessLog runs
	/// only when the severity passes.
	/// </summary>
	public bool ProcessLog(LogRecord a_record)
	{
		LogLevel triggerLevel = DefaultTriggerLevel;
		if (m_filters.ContainsKey(a_record.Subsystem))
		{
			triggerLevel = m_filters[a_record.Subsystem];
		}
		return (a_record.Severity >= triggerLevel && DoProcessLog(a_record));
	}

	protected void UpdateLogLevel()
	{
		MinTriggerLevel = DefaultTriggerLevel;
		foreach(LogLevel triggerLevel in m_filters.Values)
		{
			if (triggerLevel < MinTriggerLevel)
			{
				MinTriggerLevel = triggerLevel;
			}
		}
		
		// Recalculate global
		Logger.UpdateGlobalTriggerLevel();
	}
	
	protected abstract bool OnActivate();
	protected abstract bool OnDeactivate();
	protected abstract bool DoProcessLog(LogRecord a_record);

	private Dictionary<string, LogLevel> m_filters	= new Dictionary<string, LogLevel>();
	private string m_name							= string.Empty;
	private LogLevel m_defaultTriggerLevel;
	private MonoBehaviour m_surrogate;

	private class CoroutineSurrogate : MonoBehaviour
	{
	}
};
