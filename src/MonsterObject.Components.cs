using UnityEngine;
using Logger = Platform.Logging.Logger;

public partial class MonsterObject
{
	/// <summary>
	/// The T on the monster's object; logs an error when there is none.
	/// </summary>
	private T GetRequiredComponent<T>() where T : Component
	{
		T component = gameObject.GetComponent<T>();
		if (component == null)
		{
			Logger.LogError("MonsterObject", string.Format("{0} has no {1}", gameObject.name, typeof(T).Name));
		}
		return component;
	}
}
