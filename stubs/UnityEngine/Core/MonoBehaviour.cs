// Stand-in for the Unity engine: UnityEngine.MonoBehaviour (life cycle state, Invoke, coroutines, print).
using System.Collections;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_enableCalled;
		internal bool m_started;

		public static void print(object message) { Debug.Log(message); }

		//--- Invoke -----------------------------------------------------------

		public void Invoke(string methodName, float time) { World.AddInvoke(this, methodName, time, -1f); }

		public void InvokeRepeating(string methodName, float time, float repeatRate) { World.AddInvoke(this, methodName, time, repeatRate); }

		public void CancelInvoke() { World.CancelInvoke(this, null); }

		public void CancelInvoke(string methodName) { World.CancelInvoke(this, methodName); }

		public bool IsInvoking() { return World.IsInvoking(this, null); }

		public bool IsInvoking(string methodName) { return World.IsInvoking(this, methodName); }

		//--- coroutines -------------------------------------------------------

		public Coroutine StartCoroutine(IEnumerator routine) { return Scheduler.Start(this, routine, null); }

		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }

		public Coroutine StartCoroutine(string methodName, object value)
		{
			IEnumerator routine = World.CallByName(this, methodName, value) as IEnumerator;
			if (routine == null)
			{
				Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
				return null;
			}
			return Scheduler.Start(this, routine, methodName);
		}

		public void StopCoroutine(string methodName) { Scheduler.Stop(this, methodName, null); }

		public void StopCoroutine(IEnumerator routine) { Scheduler.Stop(this, null, routine); }

		public void StopCoroutine(Coroutine routine) { Scheduler.Stop(routine); }

		public void StopAllCoroutines() { Scheduler.Stop(this, null, null); }
	}
}
