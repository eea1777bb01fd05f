using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Runs coroutines for objects that are not MonoBehaviours, on a hidden object that lives across scenes.
/// Coroutines run under a name can be stopped together by that name.
/// </summary>
public class Runnable : MonoBehaviour
{
	private static Runnable sm_host;
	private static readonly Dictionary<string, List<Handle>> sm_named = new Dictionary<string, List<Handle>>();

	private class Handle
	{
		public bool m_stopped;
	}

	private static Runnable Host
	{
		get
		{
			if (sm_host == null)
			{
				GameObject pObject = new GameObject("Runnable");
				Object.DontDestroyOnLoad(pObject);
				sm_host = pObject.AddComponent<Runnable>();
			}
			return sm_host;
		}
	}

	/// <summary>
	/// Starts the coroutine; the result can be yielded to wait for it.
	/// </summary>
	public static Coroutine Run(IEnumerator a_routine, string a_name = null)
	{
		Handle pHandle = new Handle();
		if (!string.IsNullOrEmpty(a_name))
		{
			List<Handle> aHandles;
			if (!sm_named.TryGetValue(a_name, out aHandles))
			{
				aHandles = new List<Handle>();
				sm_named[a_name] = aHandles;
			}
			aHandles.Add(pHandle);
		}
		return Host.StartCoroutine(Wrap(a_routine, pHandle, a_name));
	}

	/// <summary>
	/// Stops every coroutine run under that name (each ends at its next step).
	/// </summary>
	public static void Stop(string a_name)
	{
		List<Handle> aHandles;
		if (a_name != null && sm_named.TryGetValue(a_name, out aHandles))
		{
			foreach (Handle pHandle in aHandles) { pHandle.m_stopped = true; }
			sm_named.Remove(a_name);
		}
	}

	private static IEnumerator Wrap(IEnumerator a_routine, Handle a_handle, string a_name)
	{
		while (!a_handle.m_stopped && a_routine.MoveNext())
		{
			yield return a_routine.Current;
		}
		List<Handle> aHandles;
		if (a_name != null && sm_named.TryGetValue(a_name, out aHandles))
		{
			aHandles.Remove(a_handle);
			if (aHandles.Count == 0) { sm_named.Remove(a_name); }
		}
	}
}
