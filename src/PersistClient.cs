using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform.Logging;
using Logger = Platform.Logging.Logger;

/// <summary>
/// The player's stored objects for the current account. Each change is written at once to the
/// account's file under persistentDataPath (Persist_&lt;cid&gt;.json) and marked for the persistence
/// server ("PersistURL" in ClientConfig: saveObject / deleteObject), which FlushWeb sends it to
/// while remote storage is on. The account and its starting objects are set by the
/// PersistenceManager at login.
/// </summary>
public class PersistClient
{
	private const string SUBSYSTEM = "Persistence";
	private const string FILE_PREFIX = "Persist_";
	private const int STATUS_NOT_FOUND = 2;
	private const int STATUS_VERSION_CONFLICT = 9;

	/// <summary>
	/// An account's objects and the names still to be deleted on the server.
	/// </summary>
	public class Document
	{
		public Dictionary<string, PersistObjectWrap> Objects = new Dictionary<string, PersistObjectWrap>();
		public HashSet<string> Deleted = new HashSet<string>();
	}

	private Document m_document = new Document();
	private string m_cid = string.Empty;
	private readonly HashSet<string> m_sending = new HashSet<string>();
	private bool m_flushAgain;

	public static PersistClient Instance()
	{
		return Singleton<PersistClient>.Instance();
	}

	public string CID { get { return m_cid; } }
	public bool RemoteEnabled { get; set; }

	//=========================================================================================================================
	// Objects
	//=========================================================================================================================
	/// <summary>
	/// A fresh copy of the object saved under a_key, or null. a_cid null means the current
	/// account; another account is read from its file.
	/// </summary>
	public object GetObject(string a_key, string a_cid)
	{
		PersistObjectWrap wrap;
		Document document = IsCurrent(a_cid) ? m_document : ReadLocal(a_cid);
		return document.Objects.TryGetValue(a_key, out wrap) ? wrap.Object : null;
	}

	public void SaveObject(object a_object, string a_key, string a_cid, Action<bool> a_callback)
	{
		bool success = false;
		if (a_object != null && IsCurrent(a_cid))
		{
			try
			{
				JObject data = SerializerJSON.SaveJObject(a_object);
				PersistObjectWrap wrap;
				if (!m_document.Objects.TryGetValue(a_key, out wrap))
				{
					wrap = new PersistObjectWrap(a_key, data);
					m_document.Objects[a_key] = wrap;
				}
				wrap.Data = data;
				wrap.Dirty = true;
				m_document.Deleted.Remove(a_key);
				success = WriteLocal();
			}
			catch (Exception e)
			{
				Logger.LogError(SUBSYSTEM, "Unable to save " + a_key + ": " + e);
			}
		}
		if (a_callback != null)
		{
			a_callback(success);
		}
	}

	public void DeleteObject(string a_key, string a_cid, Action<bool> a_callback)
	{
		PersistObjectWrap wrap;
		bool success = IsCurrent(a_cid) && m_document.Objects.TryGetValue(a_key, out wrap);
		if (success)
		{
			m_document.Objects.Remove(a_key);
			m_document.Deleted.Add(a_key);
			success = WriteLocal();
		}
		if (a_callback != null)
		{
			a_callback(success);
		}
	}

	public List<PersistObjectWrap> GetAllObjects()
	{
		return new List<PersistObjectWrap>(m_document.Objects.Values);
	}

	/// <summary>
	/// Sends each object changed since it was last sent, and each deletion, to the persistence
	/// server while remote storage is on.
	/// </summary>
	public void FlushWeb()
	{
		if (!RemoteEnabled || string.IsNullOrEmpty(m_cid))
		{
			return;
		}
		// Objects already on their way are sent again once their reply is in.
		m_flushAgain = false;
		foreach (PersistObjectWrap wrap in GetAllObjects())
		{
			if (wrap.Dirty && wrap.Data != null)
			{
				if (m_sending.Contains(wrap.Key))
				{
					m_flushAgain = true;
				}
				else
				{
					SendSave(wrap, true);
				}
			}
		}
		foreach (string name in new List<string>(m_document.Deleted))
		{
			if (m_sending.Contains(name))
			{
				m_flushAgain = true;
			}
			else
			{
				SendDelete(name);
			}
		}
	}

	private void SendSave(PersistObjectWrap a_wrap, bool a_retryConflict)
	{
		string cid = m_cid;
		WWWForm form = new WWWForm();
		form.AddField("cid", cid);
		form.AddField("name", a_wrap.Key);
		form.AddField("data", a_wrap.Data.ToString(Formatting.None));
		form.AddField("baseVersion", a_wrap.Version.ToString());
		a_wrap.Dirty = false;
		Send("saveObject", a_wrap.Key, form, delegate(int a_status, JObject a_result)
		{
			if (a_result != null && (a_status == 0 || a_status == STATUS_VERSION_CONFLICT))
			{
				a_wrap.Version = a_result.Value<long?>("version") ?? a_wrap.Version;
				a_wrap.Updated = a_result.Value<long?>("updated") ?? a_wrap.Updated;
			}
			if (a_status != 0)
			{
				a_wrap.Dirty = true;
				if (a_status == STATUS_VERSION_CONFLICT && a_retryConflict)
				{
					Logger.LogWarning(SUBSYSTEM, a_wrap.Key + " changed on the server; this device's copy replaces it");
					SendSave(a_wrap, false);
				}
			}
		});
	}

	private void SendDelete(string a_name)
	{
		WWWForm form = new WWWForm();
		form.AddField("cid", m_cid);
		form.AddField("name", a_name);
		Send("deleteObject", a_name, form, delegate(int a_status, JObject a_result)
		{
			if (a_status == 0 || a_status == STATUS_NOT_FOUND)
			{
				m_document.Deleted.Remove(a_name);
			}
		});
	}

	/// <summary>
	/// Posts one object request; a_done gets the envelope status (-1 when nothing usable came
	/// back) and its result, and only while the account is still the current one.
	/// </summary>
	private void Send(string a_command, string a_name, WWWForm a_form, Action<int, JObject> a_done)
	{
		string cid = m_cid;
		m_sending.Add(a_name);
		KIWWW.Request request = KIWWW.RequestContentsWithTransaction(ClientConfig.Instance().Get<string>("PersistURL") + a_command, cid, a_form);
		request.OnDone = delegate(KIWWW.Request a_request)
		{
			if (cid != m_cid)
			{
				return;
			}
			m_sending.Remove(a_name);
			JObject reply = a_request.json;
			int status = (a_request.Status == KIWWW.Status.Success && reply != null) ? (reply.Value<int?>("status") ?? -1) : -1;
			if (status != 0)
			{
				Logger.LogWarning(SUBSYSTEM, string.Format("{0} {1} failed: {2} {3}", a_command, a_name, a_request, a_request.text));
			}
			a_done(status, (reply != null) ? reply["result"] as JObject : null);
			WriteLocal();
			if (m_flushAgain && status == 0)
			{
				FlushWeb();
			}
		};
		if (request.isDone)
		{
			request.OnDone(request);
		}
	}

	//=========================================================================================================================
	// Accounts (PersistenceManager)
	//=========================================================================================================================
	/// <summary>
	/// Makes a_cid the current account, starting from a_document.
	/// </summary>
	public void Use(string a_cid, Document a_document)
	{
		m_cid = a_cid ?? string.Empty;
		m_document = a_document;
		m_sending.Clear();
		WriteLocal();
	}

	public Document ReadLocal(string a_cid)
	{
		Document document = new Document();
		string path = FilePath(a_cid);
		if (!File.Exists(path))
		{
			return document;
		}
		try
		{
			JObject json = JObject.Parse(File.ReadAllText(path));
			JObject objects = json["objects"] as JObject;
			if (objects != null)
			{
				foreach (JProperty property in objects.Properties())
				{
					document.Objects[property.Name] = PersistObjectWrap.FromJson(property.Name, (JObject)property.Value);
				}
			}
			JArray deleted = json["deleted"] as JArray;
			if (deleted != null)
			{
				foreach (JToken name in deleted)
				{
					document.Deleted.Add((string)name);
				}
			}
		}
		catch (Exception e)
		{
			Logger.LogError(SUBSYSTEM, "Unable to read " + path + ": " + e.Message);
		}
		return document;
	}

	private bool IsCurrent(string a_cid)
	{
		return string.IsNullOrEmpty(a_cid) || a_cid == m_cid;
	}

	private bool WriteLocal()
	{
		JObject objects = new JObject();
		foreach (PersistObjectWrap wrap in m_document.Objects.Values)
		{
			objects[wrap.Key] = wrap.ToJson();
		}
		JObject json = new JObject(new JProperty("objects", objects), new JProperty("deleted", new JArray(m_document.Deleted)));
		string path = FilePath(m_cid);
		try
		{
			File.WriteAllText(path, json.ToString(Formatting.None));
			return true;
		}
		catch (Exception e)
		{
			Logger.LogError(SUBSYSTEM, "Unable to write " + path + ": " + e.Message);
			return false;
		}
	}

	private static string FilePath(string a_cid)
	{
		return Path.Combine(Application.persistentDataPath, FILE_PREFIX + (string.IsNullOrEmpty(a_cid) ? "local" : a_cid) + ".json");
	}
}
