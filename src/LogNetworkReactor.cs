using System;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform.Logging;

/// <summary>
/// Sends log records to the game's servers as LOGMESSAGE analytics events. It sends nothing until
/// levels are switched on remotely (mailbox "logLevel" attachments: {"subsystem": name or "*",
/// "level": LogLevel name}); those levels are kept in PlayerPrefs and apply again at the next
/// start.
/// </summary>
public class LogNetworkReactor : LogReactor
{
	public const string EVENT_TYPE = "LOGMESSAGE";
	private const string PREF_LEVELS = "LogNetworkLevels";

	private bool m_sending;

	public LogNetworkReactor(string a_name = "LogNetwork", LogLevel a_defaultTriggerLevel = LogLevel.None)
		: base(a_name, a_defaultTriggerLevel)
	{
		// Analytics logs about its own sending; those records must not come back to it.
		AddFilter(Platform.Analytics.Analytics.Category, LogLevel.None);
		JArray levels = ReadLevels();
		foreach (JObject element in levels.Children<JObject>())
		{
			ApplyLevel(element);
		}
	}

	protected override bool OnActivate() { return true; }

	protected override bool OnDeactivate() { return true; }

	/// <summary>
	/// Applies one remote level setting and keeps it for later starts.
	/// </summary>
	public void AddPersistedLogLevel(JObject a_element)
	{
		if (!ApplyLevel(a_element))
		{
			return;
		}
		JArray levels = ReadLevels();
		levels.Add(a_element);
		PlayerPrefs.SetString(PREF_LEVELS, levels.ToString(Formatting.None));
		PlayerPrefs.Save();
	}

	private bool ApplyLevel(JObject a_element)
	{
		LogLevel level;
		string subsystem = a_element.Value<string>("subsystem");
		if (!Enum.TryParse<LogLevel>(a_element.Value<string>("level") ?? string.Empty, true, out level))
		{
			return false;
		}
		if (string.IsNullOrEmpty(subsystem) || subsystem == "*")
		{
			DefaultTriggerLevel = level;
		}
		else
		{
			AddFilter(subsystem, level);
		}
		return true;
	}

	private static JArray ReadLevels()
	{
		try
		{
			return JArray.Parse(PlayerPrefs.GetString(PREF_LEVELS, "[]"));
		}
		catch (JsonException)
		{
			return new JArray();
		}
	}

	protected override bool DoProcessLog(LogRecord a_record)
	{
		if (m_sending)
		{
			return false;
		}
		m_sending = true;
		try
		{
			Platform.Analytics.Analytics.Instance().LogEvent(EVENT_TYPE, a_record.Subsystem, a_record.Severity.ToString(), a_record.Message);
		}
		finally
		{
			m_sending = false;
		}
		return true;
	}
}
