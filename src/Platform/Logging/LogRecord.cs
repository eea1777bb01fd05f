using System;
using System.Collections.Generic;
using UnityEngine;

namespace Platform.Logging
{
	/// <summary>
	/// Class that represents a single recorded log entry and provides
	/// access to its constituent data members as well as reasonable
	/// formatted output strings.
	/// </summary>
	public class LogRecord
	{
		public LogRecord(string a_subsystem, LogLevel a_level, string a_message)
		{
			// Stored in UTC; TimeStampToString converts it for display.
			m_timeStamp = DateTime.UtcNow;
			m_level = a_level;
			m_message = a_message;
			m_subsystem = a_subsystem;
		}
	
		public DateTime TimeStamp
		{
			get { return m_timeStamp; }
		}

		public LogLevel Severity
		{
			get { return m_level; }
		}
		
		public string Message
		{
			get { return m_message; }
		}
		
		public string Subsystem
		{
			get { return m_subsystem; }
		}

		/// <summary>
		/// Returns a single-line string representation of the log entry
		/// </summary>
		public override string ToString()
		{
			// The date is 17 characters, so padding to 18 leaves one space. The subsystem is cut
			// to 15 characters and padded to 16, so "Net" gets 13 spaces and a 20-character name
			// keeps its first 15 plus one space.
			return	TimeStampToString(false).PadRight(18) +
					"[" + LogLevelToString() + "] " +
					Subsystem.PadRight(16).Remove(15).PadRight(16) +
					Message;
		}
		
		/// <summary>
		/// Returns a 4-character string representing the actual log level.
		/// </summary>
		public string LogLevelToString()
		{
			switch (m_level)
			{
				case LogLevel.Trace:
				case LogLevel.Status:
				case LogLevel.Warning:
				case LogLevel.Error:
				case LogLevel.Critical:
				case LogLevel.Abort:
					// The first four letters in upper case, e.g. Warning gives "WARN" and Critical
					// gives "CRIT". Every listed name is at least four characters, which Remove(4)
					// requires.
					return m_level.ToString().Remove(4).ToUpper();
				case LogLevel.DebugHigh:
					return "DBGH";
				case LogLevel.DebugMed:
					return "DBGM";
				case LogLevel.DebugLow:
					return "DBGL";
				default:
					// Any other value, such as None or All.
					return "????";
			}
		}
		
		/// <summary>
		/// Returns a MM/DD/YY HH:MM:SS string representation.
		/// </summary>
		public string TimeStampToString(bool a_utc)
		{
			// TimeStamp comes from UtcNow, so the UTC branch leaves it unchanged.
			DateTime ts = a_utc ? TimeStamp.ToUniversalTime() : TimeStamp.ToLocalTime();
			return ts.ToString("MM/dd/yy HH:mm:ss");
		}
	
		private DateTime m_timeStamp;
		private LogLevel m_level			= LogLevel.None;
		private string m_message			= string.Empty;
		private string m_subsystem		= string.Empty;
	} // class LogRecord
	
	/// <summary>
	/// Created by Logger on clients only. On quit it deactivates all reactors, then destroys its
	/// own object.
	/// </summary>
	public sealed class QuitMonitor : UnityEngine.MonoBehaviour
	{
		void OnApplicationQuit()
		{
			Logger.UninstallAllReactors();
			GameObject.DestroyImmediate(gameObject);
		}
	}
} // namespace Platform.Logging
