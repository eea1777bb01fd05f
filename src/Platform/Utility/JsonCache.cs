using System;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Platform.Utility
{
	/// <summary>
	/// Keeps a value per player (CID) as a JSON file in the persistent data folder: &lt;prefix&gt;&lt;cid&gt;.json.
	/// </summary>
	public static class JsonCache<T>
	{
		private static string FilePath(string a_prefix, string a_cid)
		{
			string sName = a_prefix + a_cid;
			foreach (char c in Path.GetInvalidFileNameChars()) { sName = sName.Replace(c, '_'); }
			return Path.Combine(Application.persistentDataPath, sName + ".json");
		}

		/// <summary>
		/// The stored value, or default(T) when there is none or it cannot be read.
		/// </summary>
		public static T GetFromCID(string a_prefix, string a_cid)
		{
			try
			{
				string sPath = FilePath(a_prefix, a_cid);
				return File.Exists(sPath) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(sPath)) : default(T);
			}
			catch (Exception e)
			{
				Platform.Logging.Logger.LogError("JsonCache", "Unable to read " + a_prefix + a_cid + ": " + e.Message);
				return default(T);
			}
		}

		public static bool SaveToStorage(T a_value, string a_prefix, string a_cid)
		{
			try
			{
				Directory.CreateDirectory(Application.persistentDataPath);
				File.WriteAllText(FilePath(a_prefix, a_cid), JsonConvert.SerializeObject(a_value));
				return true;
			}
			catch (Exception e)
			{
				Platform.Logging.Logger.LogError("JsonCache", "Unable to write " + a_prefix + a_cid + ": " + e.Message);
				return false;
			}
		}
	}
}
