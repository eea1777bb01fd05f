// Stand-in for the Unity engine: UnityEngine.Events (the game only imports the namespace).
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();

	public class UnityEvent
	{
		readonly List<UnityAction> m_listeners = new List<UnityAction>();

		public void AddListener(UnityAction call) { m_listeners.Add(call); }
		public void RemoveListener(UnityAction call) { m_listeners.Remove(call); }
		public void Invoke() { foreach (UnityAction a in m_listeners.ToArray()) a(); }
	}
}
