using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Platform.Analytics
{
	/// <summary>
	/// One analytics event: its type (a name from EventFormats), its data and when it happened.
	/// </summary>
	public class Event
	{
		public enum Source
		{
			InitialCreation,
			BackupFile
		}

		public const string TIME_FORMAT = "yyyy-MM-dd HH:mm:ss.fff";

		public string m_timeStamp;
		public string m_formatType;
		public JObject m_jsonData;
		public Source m_source;

		public Event(string a_type, JObject a_data, Source a_source)
		{
			m_timeStamp = DateTime.UtcNow.ToString(TIME_FORMAT, System.Globalization.CultureInfo.InvariantCulture);
			m_formatType = a_type;
			m_jsonData = (a_data != null) ? a_data : new JObject();
			m_source = a_source;
		}

		public string GetJsonDataString()
		{
			return m_jsonData.ToString(Formatting.None);
		}
	}
}
