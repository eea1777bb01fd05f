// Stand-in for the Unity engine: coroutines (Coroutine, YieldInstruction, WaitForSeconds, WaitForEndOfFrame,
// WaitForFixedUpdate) and the scheduler that resumes them in the frame loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A yielded object that keeps its coroutine waiting while KeepWaiting is true.</summary>
	internal interface IWaitable
	{
		bool KeepWaiting { get; }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float m_seconds;
		public WaitForSeconds(float seconds) { m_seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal string m_method;
		internal IEnumerator m_root;
		internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
		internal bool m_done;
		internal Scheduler.Phase m_phase;
		internal int m_resumeFrame;
		internal float m_resumeTime;
		internal object m_wait;

		internal Coroutine() { }
	}

	internal static class Scheduler
	{
		internal enum Phase { Update, EndOfFrame, Fixed }

		static readonly List<Coroutine> sm_running = new List<Coroutine>();
		internal static Phase sm_current = Phase.Update;

		internal static Coroutine Start(MonoBehaviour a_owner, IEnumerator a_routine, string a_method)
		{
			if (a_routine == null)
			{
				return null;
			}
			if (a_owner == null || !a_owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + (a_owner != null ? a_owner.name : "null") + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { m_owner = a_owner, m_method = a_method, m_root = a_routine };
			co.m_stack.Push(a_routine);
			sm_running.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine a_co)
		{
			while (!a_co.m_done)
			{
				IEnumerator top = a_co.m_stack.Peek();
				bool moved;
				try
				{
					moved = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					a_co.m_done = true;
					return;
				}
				if (a_co.m_done)
				{
					return;
				}
				if (!moved)
				{
					a_co.m_stack.Pop();
					if (a_co.m_stack.Count == 0)
					{
						a_co.m_done = true;
					}
					continue;
				}
				object y = top.Current;
				if (y is IEnumerator nested)
				{
					a_co.m_stack.Push(nested);
					continue;
				}
				SetWait(a_co, y);
				return;
			}
		}

		static void SetWait(Coroutine a_co, object a_yield)
		{
			a_co.m_wait = a_yield;
			a_co.m_phase = Phase.Update;
			a_co.m_resumeFrame = Time.frameCount + 1;
			a_co.m_resumeTime = 0f;
			if (a_yield is WaitForSeconds ws)
			{
				a_co.m_resumeTime = Time.time + ws.m_seconds;
			}
			else if (a_yield is WaitForEndOfFrame)
			{
				a_co.m_phase = Phase.EndOfFrame;
				a_co.m_resumeFrame = sm_current == Phase.EndOfFrame ? Time.frameCount + 1 : Time.frameCount;
			}
			else if (a_yield is WaitForFixedUpdate)
			{
				a_co.m_phase = Phase.Fixed;
			}
		}

		static bool Ready(Coroutine a_co, Phase a_phase)
		{
			if (a_co.m_phase != a_phase || Time.frameCount < a_co.m_resumeFrame || Time.time < a_co.m_resumeTime)
			{
				return false;
			}
			if (a_co.m_wait is Coroutine inner)
			{
				return inner.m_done;
			}
			if (a_co.m_wait is IWaitable w)
			{
				return !w.KeepWaiting;
			}
			return true;
		}

		/// <summary>Resumes every coroutine waiting for this phase of the frame.</summary>
		internal static void Run(Phase a_phase)
		{
			sm_current = a_phase;
			foreach (Coroutine co in sm_running.ToArray())
			{
				if (co.m_done)
				{
					continue;
				}
				if (co.m_owner == null)
				{
					co.m_done = true;
					continue;
				}
				bool ready;
				try
				{
					ready = Ready(co, a_phase);
				}
				catch (Exception e)
				{
					Debug.LogException(e);
					ready = true;
				}
				if (ready)
				{
					Step(co);
				}
			}
			sm_running.RemoveAll(c => c.m_done);
			sm_current = Phase.Update;
		}

		/// <summary>Stops the owner's coroutines: all of them, those started by a method name, or one routine.</summary>
		internal static void Stop(MonoBehaviour a_owner, string a_method, IEnumerator a_routine)
		{
			foreach (Coroutine co in sm_running)
			{
				if ((object)co.m_owner == a_owner && (a_method == null || co.m_method == a_method) && (a_routine == null || co.m_root == a_routine))
				{
					co.m_done = true;
				}
			}
		}

		internal static void Stop(Coroutine a_co)
		{
			if (a_co != null)
			{
				a_co.m_done = true;
			}
		}

		internal static void Clear() { sm_running.Clear(); }
	}
}
