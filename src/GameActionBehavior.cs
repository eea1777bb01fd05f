/*
 * Runs an object's game actions as GameActionContext objects that move through three collections.
 * StartAction puts contexts in a queue, and RunUpdate starts them into the running list up to
 * m_nMaxActions and ticks them. Finished or stopped contexts go to a reaper set, which is flushed
 * at the start of the next RunUpdate. RunUpdate is driven either by a shared static
 * GameActionScheduler, which the behavior registers with while it has work, or by a per-frame
 * coroutine when the template sets bypass.
 */
using UnityEngine;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Platform;

public class GameActionBehavior : BehaviorInstance
{
	protected List<GameActionContext> m_currentContextList = new List<GameActionContext>();
	private LinkedList<GameActionContext> m_queuedContextList = new LinkedList<GameActionContext>();
	/// <summary>
	/// Contexts to drop on the next RunUpdate; being a set, each context is counted at most once.
	/// </summary>
	protected HashSet<GameActionContext> m_reaperList = new HashSet<GameActionContext>();
	protected int m_nMaxActions = 1; // Usually 1 -- no mutliple unless behavior has been customized.
	/// <summary>
	/// Running contexts already in the reaper set, so capacity checks can ignore them before
	/// removal; reset to 0 when the set is flushed.
	/// </summary>
	protected int m_currentBeingRemoved;

	protected static GameActionScheduler Scheduler;
	protected bool m_bBypassScheduler = false;

	public override void OnAddToWorld()
	{
		base.OnAddToWorld();

		GameActionBehaviorTemplate template = m_pTemplate as GameActionBehaviorTemplate;

		if (template)
		{
			m_nMaxActions = template.MaxActions;
			m_bBypassScheduler = template.m_bBypassScheduler;
			// A bypassing behavior is ticked by its own coroutine, so it is taken off the
			// scheduler.
			if (m_bBypassScheduler && Scheduler.IsRegistered(this))
			{
				Scheduler.UnregisterBehavior(this);
			}

			if (m_bBypassScheduler)
			{
				StartCoroutine(CoroutineUpdate());
			}
		}
	}

	void OnEnable()
	{	
		// The scheduler is created once, on a hidden object that survives scene loads, and is
		// shared by all instances.
		if(Scheduler == null)
        {
			// Scheduler is currently a static member.
            GameObject obj = new GameObject("GameActionScheduler"); 
            obj.hideFlags = HideFlags.HideAndDontSave;
            Scheduler = obj.AddComponent<GameActionScheduler>();
            DontDestroyOnLoad(obj);
        }

		// Registers only when work is pending; RunUpdate unregisters again once both lists are
		// empty.
		if (!m_bBypassScheduler
			&& (m_currentContextList.Count > 0 || m_queuedContextList.Count > 0))
		{
			Scheduler.RegisterBehavior(this);
		}
		else if (m_bBypassScheduler)
		{
			StartCoroutine(CoroutineUpdate());
		}
	}

	void OnDisable()
	{

		if (Scheduler && !m_bBypassScheduler)
		{
			// no actions to do, so don't spend any update cycles.
			Scheduler.UnregisterBehavior(this);
		}

		StopAllCoroutines();
	}

	void OnApplicationQuit()
	{
		foreach (GameActionContext context in m_currentContextList)
		{
			context.Stop();
			context.ClearExtendedData();
		}

		m_currentContextList.Clear();

		foreach (GameActionContext context in m_queuedContextList)
		{
			context.Stop();
			context.ClearExtendedData();
		}

		m_queuedContextList.Clear();

		m_reaperList.Clear();

		// Clearing the static reference lets a later OnEnable create a fresh scheduler.
		if (Scheduler != null)
		{
			if (Scheduler.gameObject != null){
				DestroyImmediate(Scheduler.gameObject);
			}
			
			Scheduler = null;
		}
	}

	IEnumerator CoroutineUpdate()
	{
		while (true)
		{
			// Yields first, so the first RunUpdate happens on the frame after the coroutine
			// starts.
			yield return null;
			RunUpdate();
		}
	}

// Mostly used by tutorial code.
	public List<GameActionContext> GetCurrentActions()
	{
		return m_currentContextList;
	}

	/// <summary>
	/// Replaces the running list by reference, so this behavior then reads and changes the caller's
	/// list directly.
	/// </summary>
	public void SetActionContextList(List<GameActionContext> a_newActionContextList)
	{
		m_currentContextList = a_newActionContextList;
	}

	public bool StartAction(GameAction a_action, CoreObject a_source, CommandActionData a_data, bool a_bQueueContext = false)
	{
		GameActionContext context = new GameActionContext(a_source, a_action, a_data, null);
		return StartAction(context, a_bQueueContext);
	}
//  User called functions

	public bool StartAction(GameActionContext a_context, bool a_bQueueContext = false)
	{
		if (a_context == null)
		{
			return false;
		}

		// TEMP - Not sure this is necessary since if not in scheduler we won't be called
		if (!m_bBypassScheduler && Scheduler != null)
		{
			Scheduler.RegisterBehavior(this);
		}

		// Force-run contexts skip the capacity check and go to the front of the queue; RunUpdate
		// starts such a front context even when already at capacity.
		if (a_context.GetAction().m_bForceRunImmediately)
		{
			m_queuedContextList.AddFirst(a_context);
			return true;
		}

		if (IsRunningMaxActions())
		{
			// Is running max actions, determine if this 
			// is higher priority than one of the actions, if so terminate the lowest priority one.
			// and queue this one

			GameActionContext lowerPriorityContext = GetLowerPriorityContext(a_context);

			// When full, the helper returns the running context with the highest PriorityLevel
			// value, or a_context itself if none is higher. A different result is stopped and the
			// new context queued; otherwise the new context is queued only if a_bQueueContext is
			// set, yet true is returned either way.
			if (lowerPriorityContext != a_context)
			{
				Stop(lowerPriorityContext);
			}
			else
			{
				if (a_bQueueContext)
				{
					m_queuedContextList.AddLast(a_context);
				}

				return true;
			}
		}

		m_queuedContextList.AddLast(a_context);
		return true;
	}
	
	public void Stop(GameActionContext a_context, bool a_bStopContext = true)
	{
		// Only running contexts can be stopped here; a context that is only queued is ignored.
		if (a_context == null || m_currentContextList.Count <= 0 || !m_currentContextList.Contains(a_context))
		{
			return;
		}

		// Add returns false for a context already in the reaper, so repeated stops are neither
		// re-stopped nor counted twice.
		if (m_reaperList.Add(a_context))
		{
			if (a_bStopContext)
			{
				a_context.Stop();
			}
			m_currentBeingRemoved++;
		}
	}

	/// <summary>
	/// Running contexts are counted into m_currentBeingRemoved, while queued ones are reaped
	/// without counting, since the capacity check only looks at running contexts.
	/// </summary>
	public void Stop()
	{
		int count = m_reaperList.Count;
		m_reaperList.UnionWith(m_currentContextList);
		m_currentBeingRemoved += m_reaperList.Count - count;
		m_reaperList.UnionWith(m_queuedContextList);
		foreach (GameActionContext context in m_reaperList)
		{
			if(context.GetAction() != null)
				context.Stop();
		}
	}

	public void RunUpdate()
	{

		// Contexts reaped since the previous update leave both lists here, before anything is
		// started or iterated.
		if (m_reaperList.Count > 0)
		{
			foreach (GameActionContext obj in m_reaperList)
			{
				m_currentContextList.Remove(obj);
				m_queuedContextList.Remove(obj);
			}

			m_currentBeingRemoved = 0;
			m_reaperList.Clear();
		}

		if (!m_bBypassScheduler && m_currentContextList.Count + m_queuedContextList.Count == 0)
		{
			// no actions. No need to update
			Scheduler.UnregisterBehavior(this);
			return;
		}

		// At most one queued context starts per update under normal capacity; one whose Start
		// fails is sent to the reaper.
		if (m_currentContextList.Count < m_nMaxActions && m_queuedContextList.Count > 0)
		{
			GameActionContext context = GetNextContext();
			if (context != null && context.Start())
			{
				m_currentContextList.Add(context);
			}
			else if (context != null)
			{
				m_reaperList.Add(context);
			}
		}

		// A second start is allowed when the queue front is force-run, which can put the running
		// count above m_nMaxActions.
		if (m_queuedContextList.Count > 0 && m_queuedContextList.First.Value.GetAction().m_bForceRunImmediately)
		{
			GameActionContext context = GetNextContext();
			if (context != null && context.Start())
			{
				m_currentContextList.Add(context);
			}
			else if (context != null)
			{
				m_reaperList.Add(context);
			}
		}

		if (m_currentContextList.Count > 0)
		{
			foreach (GameActionContext context in m_currentContextList)
			{
				// Update returning true marks the context finished; it is removed on the next
				// RunUpdate, and until then IsRunningMaxActions discounts it.
				if (context != null && context.Update())
				{
					if (m_reaperList.Add(context))
					{
						m_currentBeingRemoved++;
					}
				}
			}
		}
	}

	public bool IsRunningAction()
	{
		// Queued contexts count too: the scheduler asks GetNextContext, which dequeues, only of a
		// behavior with no work waiting.
		if (m_currentContextList.Count > 0 || m_queuedContextList.Count > 0)
		{
			return true;
		}

		return false;
	}

	public bool IsRunningMaxActions()
	{
		// For example, with a maximum of 1, two running contexts and one of them in the reaper, 2
		// - 1 = 1, so the behavior still counts as full.
		if ((m_currentContextList.Count - m_currentBeingRemoved) >= m_nMaxActions)
		{
			return true;
		}

		return false;
	}

	protected GameActionContext GetLowerPriorityContext(GameActionContext a_context)
	{
		if (a_context == null || a_context.GetAction() == null)
		{
			return null;
		}

		// Reset lowest value.
		GameActionContext context = a_context;
		GameActionContext compareContext;

		foreach (GameActionContext inList in m_currentContextList)
		{
			compareContext = context;

			// The comparison is strictly greater, so on a tie the earlier pick, starting with the
			// new context, is kept.
			if (inList.GetAction().PriorityLevel > compareContext.GetAction().PriorityLevel)
			{
				context = inList;
			}
		}

		return context;
	}

	public GameActionContext GetNextContext()
	{
		if (m_queuedContextList.Count <= 0)
		{
			return null;
		}

		GameActionContext returnContext = m_queuedContextList.First.Value;

		m_queuedContextList.RemoveFirst();

		return returnContext;
	}
}
