/*
 * Keeps three monetization settings per CID and persists them as JSON in the app's persistent data
 * folder. A static cache keyed by CID is filled by both SaveToStorage and LoadFromStorage, and
 * GetFromCID consults it before going to disk. FromResponse builds an instance from a response
 * object without caching it, so a caller must save it before GetFromCID will return it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class MonetizationData
{
	[JsonObject]
	private class InternalData
	{
		public bool paidUser;
		public bool showAds = true;
		public int adInterval = 1;
	}

	private InternalData m_internal = new InternalData();

	/// <summary>
	/// Entries are added on each save or load and never removed, so they live for the whole
	/// process.
	/// </summary>
	private static Dictionary<string, MonetizationData> m_cache = new Dictionary<string, MonetizationData>();

	private const string PREFIX = "Monetization_";

	public bool PaidUser
	{
		get
		{
			return m_internal.paidUser;
		}
		set
		{
			m_internal.paidUser = value;
		}
	}

	public bool ShowAds
	{
		get
		{
			return m_internal.showAds;
		}
		set
		{
			m_internal.showAds = value;
		}
	}

	public int AdInterval
	{
		get
		{
			return m_internal.adInterval;
		}
		set
		{
			m_internal.adInterval = value;
		}
	}

	/// <summary>
	/// For CID "abc" this yields persistentDataPath/Monetization_abc.json.
	/// </summary>
	private static string FileFromCID(string a_CID)
	{
		string fileName = PREFIX + a_CID + ".json";
		return Path.Combine(Application.persistentDataPath, fileName);
	}

	public bool SaveToStorage(string a_CID)
	{
		string path = FileFromCID(a_CID);
		// Only IOException is caught; other exceptions reach the caller, and the cache is updated
		// only after a successful write.
		try
		{
			File.WriteAllText(path, JsonConvert.SerializeObject(m_internal));
		}
		catch (IOException ex)
		{
			Logger.LogError("Marketing", "Could not save file! - " + ex.Message);
			return false;
		}
		m_cache[a_CID] = this;
		return true;
	}

	public static MonetizationData LoadFromStorage(string a_CID)
	{
		string text = FileFromCID(a_CID);
		if (!File.Exists(text))
		{
			return null;
		}
		MonetizationData monetizationData = new MonetizationData();
		string value = File.ReadAllText(text);
		// Unknown JSON members are skipped, and members absent from the file keep the initializer
		// defaults (ShowAds true, AdInterval 1).
		JsonSerializerSettings settings = new JsonSerializerSettings
		{
			MissingMemberHandling = MissingMemberHandling.Ignore
		};
		monetizationData.m_internal = JsonConvert.DeserializeObject<InternalData>(value, settings);
		m_cache[a_CID] = monetizationData;
		return monetizationData;
	}

	public static MonetizationData GetFromCID(string a_CID)
	{
		MonetizationData value;
		if (m_cache.TryGetValue(a_CID, out value))
		{
			return value;
		}
		// A cache miss with no file on disk yields null.
		return LoadFromStorage(a_CID);
	}

	public static MonetizationData FromResponse(JObject a_response)
	{
		// Any lookup or conversion failure below is logged and turns into a null result.
		try
		{
			JObject val = a_response.Value<JObject>("monetization");
			if (val == null)
			{
				return null;
			}
			MonetizationData monetizationData = new MonetizationData();
			monetizationData.PaidUser = val.Value<bool>("paidUser");
			monetizationData.ShowAds = val.Value<bool>("showAds");
			monetizationData.AdInterval = val.Value<int>("adInterval");
			return monetizationData;
		}
		catch (Exception ex)
		{
			Logger.LogError("Marketing", "MonetizationData parsing failed! - " + ex.Message);
		}
		return null;
	}
}
