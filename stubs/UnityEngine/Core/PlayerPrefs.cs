// Stand-in for the Unity engine: UnityEngine.PlayerPrefs, kept in PlayerPrefs.json under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> sm_values;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }

		static Dictionary<string, object> Values
		{
			get
			{
				if (sm_values == null)
				{
					sm_values = new Dictionary<string, object>();
					try
					{
						if (File.Exists(FilePath))
						{
							sm_values = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? sm_values;
						}
					}
					catch (Exception e)
					{
						Debug.LogWarning("PlayerPrefs: unreadable file " + FilePath + ": " + e.Message);
					}
				}
				return sm_values;
			}
		}

		static void Set(string a_key, object a_value)
		{
			Values[a_key] = a_value;
			// Every change is written to the file at once here, while Unity keeps changes in
			// memory until Save is called or the application quits.
			Save();
		}

		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && v is string s ? s : defaultValue;
		}
		public static void SetString(string key, string value) { Set(key, value ?? ""); }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && (v is long || v is int) ? Convert.ToInt32(v) : defaultValue;
		}
		public static void SetInt(string key, int value) { Set(key, value); }

		public static float GetFloat(string key) { return GetFloat(key, 0f); }
		public static float GetFloat(string key, float defaultValue)
		{
			object v;
			return Values.TryGetValue(key, out v) && (v is double || v is float || v is long) ? Convert.ToSingle(v) : defaultValue;
		}
		public static void SetFloat(string key, float value) { Set(key, (double)value); }

		public static bool HasKey(string key) { return Values.ContainsKey(key); }

		public static void DeleteKey(string key)
		{
			if (Values.Remove(key))
			{
				Save();
			}
		}

		public static void DeleteAll()
		{
			Values.Clear();
			Save();
		}

		public static void Save()
		{
			if (string.IsNullOrEmpty(Application.persistentDataPath))
			{
				return;
			}
			try
			{
				Directory.CreateDirectory(Application.persistentDataPath);
				File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
			}
			catch (Exception e)
			{
				Debug.LogWarning("PlayerPrefs: can't write " + FilePath + ": " + e.Message);
			}
		}

		/// <summary>Forgets the values in memory; they are read again from the file on next use.</summary>
		internal static void Unload() { sm_values = null; }
	}
}
