/*
 * Saves analytics events to a local file and reads them back. Save checks the size against
 * MAX_FILE_SIZE, then appends one compact JSON object per event. Load parses every line back into
 * an Event marked as coming from the backup file, then deletes the file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Logger = Platform.Logging.Logger;

namespace Platform.Analytics
{
	/// <summary>
	/// Events that could not be sent, kept one JSON object a line under persistentDataPath until
	/// the next load, which reads and deletes the file.
	/// </summary>
	public class BackupFile
	{
		const long MAX_FILE_SIZE = 1024 * 1024;
		const string BACKUP_FILENAME = "BackupAnalytics";

		private static string BackupFilePath
		{
			get { return Path.Combine(Application.persistentDataPath, BACKUP_FILENAME); }
		}

		public bool Save(List<Event> a_events)
		{
			StringBuilder builder = new StringBuilder();
			foreach (Event evt in a_events)
			{
				JObject line = new JObject(
					new JProperty("timestamp", evt.m_timeStamp),
					new JProperty("eventType", evt.m_formatType),
					new JProperty("eventData", evt.m_jsonData));
				builder.AppendLine(line.ToString(Formatting.None));
			}
			string path = BackupFilePath;
			string text = builder.ToString();
			// The check counts the existing file plus the new text in UTF-8 bytes, and a batch
			// that would reach 1 MiB is dropped whole. For example, 1,000,000 bytes on disk plus
			// 50,000 new gives 1,050,000, which is at least 1,048,576, so nothing is written.
			long size = Encoding.UTF8.GetByteCount(text) + (File.Exists(path) ? new FileInfo(path).Length : 0);
			if (size >= MAX_FILE_SIZE)
			{
				Logger.LogWarning("Analytics", "Backup file full; dropping " + a_events.Count + " events");
				return false;
			}
			try
			{
				File.AppendAllText(path, text, Encoding.UTF8);
			}
			catch (IOException e)
			{
				Logger.LogWarning("Analytics", e);
				return false;
			}
			return true;
		}

		public List<Event> Load()
		{
			string path = BackupFilePath;
			if (!File.Exists(path))
			{
				// Null means there is no file. An empty list means a file whose lines were all
				// blank or unreadable.
				return null;
			}
			List<Event> events = new List<Event>();
			try
			{
				foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
				{
					if (string.IsNullOrEmpty(line))
					{
						continue;
					}
					try
					{
						JObject obj = JObject.Parse(line);
						Event evt = new Event(obj.Value<string>("eventType"), obj["eventData"] as JObject, Event.Source.BackupFile);
						evt.m_timeStamp = obj.Value<string>("timestamp");
						events.Add(evt);
					}
					catch (JsonException)
					{
						Logger.LogWarning("Analytics", "Skipping bad backup line: " + line);
					}
				}
				// Deleted after the loop, so skipped lines are gone as well.
				File.Delete(path);
			}
			catch (IOException e)
			{
				Logger.LogWarning("Analytics", e);
			}
			return events;
		}
	}
}
