using UnityEngine;

public static class GameObject_Extension
{
	/// <summary>
	/// The first T in a_object or its children whose object is named a_name, or null.
	/// </summary>
	public static T GetComponentWithName<T>(this GameObject a_object, string a_name, bool a_includeInactive = true) where T : Component
	{
		if (a_object == null)
		{
			return null;
		}
		foreach (T component in a_object.GetComponentsInChildren<T>(a_includeInactive))
		{
			if (component.gameObject.name == a_name)
			{
				return component;
			}
		}
		return null;
	}

	public static T GetOrAddComponent<T>(this GameObject a_object) where T : Component
	{
		T component = a_object.GetComponent<T>();
		if (component == null)
		{
			component = a_object.AddComponent<T>();
		}
		return component;
	}
}
