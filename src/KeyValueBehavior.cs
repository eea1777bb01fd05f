using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Named numbers an actor carries at run time (set by its abilities per level, read by results
/// and actions as damage and stat adjustments).
/// </summary>
public class KeyValueBehavior : BehaviorInstance
{
	protected Dictionary<string, float> m_values = new Dictionary<string, float>();

	public static KeyValueBehavior GetKeyValueBehavior(GameObject a_object)
	{
		return a_object != null ? a_object.GetComponentInChildren<KeyValueBehavior>() : null;
	}

	/// <summary>
	/// The value of a_key on a_object's KeyValueBehavior; zero when either is missing.
	/// </summary>
	public static float GetValueOrZero(GameObject a_object, string a_key)
	{
		KeyValueBehavior behavior = GetKeyValueBehavior(a_object);
		return behavior != null ? behavior.GetValueOrZero(a_key) : 0.0f;
	}

	public bool IsValidKey(string a_key)
	{
		return !string.IsNullOrEmpty(a_key) && m_values.ContainsKey(a_key);
	}

	public float GetValueOrZero(string a_key)
	{
		float value;
		if (!string.IsNullOrEmpty(a_key) && m_values.TryGetValue(a_key, out value))
		{
			return value;
		}
		return 0.0f;
	}

	public void SetValue(string a_key, float a_value)
	{
		if (!string.IsNullOrEmpty(a_key))
		{
			m_values[a_key] = a_value;
		}
	}
}
