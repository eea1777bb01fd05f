using System.Collections.Generic;
using UnityEngine;
using Logger = Platform.Logging.Logger;

namespace Platform.Analytics
{
	/// <summary>
	/// The game's analytics front: LogEvent queues an event of a type EventFormats knows, and the
	/// Queue sends them in batches to the analytics server ("AnalyticsURL" in ClientConfig) for
	/// the account given to Init. Events logged before Init wait and are queued by it. Init also
	/// installs the LogNetwork reactor, which sends log records the same way.
	/// </summary>
	public class Analytics
	{
		public const string Category = "Analytics";

		private EventFormats m_formats;
		private Queue m_queue;
		private List<KeyValuePair<string, object[]>> m_early = new List<KeyValuePair<string, object[]>>();

		public static Analytics Instance()
		{
			return Singleton<Analytics>.Instance();
		}

		private string m_cid;

		/// <summary>
		/// Starts (or, for another account, restarts) submission for a_cid.
		/// </summary>
		public void Init(string a_cid)
		{
			if (m_queue != null)
			{
				if (m_cid == a_cid)
				{
					return;
				}
				m_queue.Shutdown();
				Object.Destroy(m_queue.gameObject);
			}
			m_cid = a_cid;
			if (m_formats == null)
			{
				m_formats = EventFormats.Load();
			}

			GameObject host = new GameObject("AnalyticsQueue");
			Object.DontDestroyOnLoad(host);
			m_queue = host.AddComponent<Queue>();
			m_queue.InitFormats(m_formats);

			ClientConfig config = ClientConfig.Instance();
			string url = config.Get<string>("AnalyticsURL");
			ServerConnection connection = string.IsNullOrEmpty(url) ? null
				: new ServerConnection(url, a_cid, config.Get<string>("AppID"), config.Get<string>("AppVersion"));
			m_queue.InitConnection(connection);
			Logger.LogStatus(Category, "Analytics started for " + a_cid);
			if (Platform.Logging.Logger.FindReactor("LogNetwork") == null)
			{
				Platform.Logging.Logger.InstallReactor(new LogNetworkReactor());
			}

			foreach (KeyValuePair<string, object[]> early in m_early)
			{
				m_queue.AddEvent(early.Key, early.Value);
			}
			m_early.Clear();
		}

		public void LogEvent(string a_type, params object[] a_params)
		{
			if (m_queue == null)
			{
				m_early.Add(new KeyValuePair<string, object[]>(a_type, a_params));
				return;
			}
			m_queue.AddEvent(a_type, a_params);
		}
	}
}
