/*
 * Keeps callback timers in a list sorted by expiry time, measured against a clock of its own that
 * moves forward with Unity's Time.time from Start until Stop. Update advances the clock, fires
 * each due timer from the head of the list and puts recurring timers back in, while InsertTimer
 * keeps the order that lets Update stop at the first timer not yet due. One instance is registered
 * in sm_Instance.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class TimerWheel
{
	public delegate void TimerDelegate(Timer a_Timer);
	
	public class Timer
	{
		public int m_nTimerID;
		public float m_fExpireTime;
		public bool m_bRecurring;
		/// <summary>
		/// Recurring locked timers step from their previous expiry, so they keep a fixed cadence;
		/// unlocked ones restart from the current time. With interval 2 and expiry 10, an Update at
		/// 10.3 gives 12 when locked and 12.3 when not.
		/// </summary>
		public bool m_bLocked;
		public bool m_bPersist;
		public float m_fInterval;
		public TimerDelegate m_Delegate;
		public object m_dataObject;
	}
	
	public static TimerWheel sm_Instance = null;

	public static float REMOTE_LERP_TIME = 10.0f;

	private int m_nNextTimerID = 1;
	
	private LinkedList<Timer> m_Timers;
	private bool m_bInitialized = false;
	
	private float m_fLastRealTime = 0.0f;

	private float m_fLerpTime = REMOTE_LERP_TIME;
	private float m_fCurrentTime = 0.0f;
	private float m_fTimeDiff = 0.0f;

	public TimerWheel()
	{
		if (sm_Instance != null)
		{
			// The finalizer clears sm_Instance, so a second wheel can only be built after the
			// first is collected.
			throw new Exception("Only one TimerWheel should be created!");
		}
		
		sm_Instance = this;
		
		m_bInitialized = false;
		
		m_fLastRealTime = 0.0f;
		m_fCurrentTime = 0.0f;
		
		m_Timers = new LinkedList<Timer>();
	}
	
	~TimerWheel()
	{
		sm_Instance = null;
	}

	public bool Start(float a_fCurrentTime)
	{
		if (m_bInitialized)
		{
			Stop();
		}
		
		// Start drops all timers and sets the wheel clock to the given time.
		m_Timers.Clear();
		
		m_fCurrentTime = a_fCurrentTime;
		
		m_fLastRealTime = Time.time;
		
		m_fLerpTime = REMOTE_LERP_TIME;
		
		m_bInitialized = true;

		return true;
	}
	
	public float GetCurrentTime()
	{
		return m_fCurrentTime;
	}
	
	public bool Stop()
	{
		if (!m_bInitialized)
		{
			return false;
		}
		
		m_Timers.Clear();
		
		m_bInitialized = false;
	
		return true;
	}
	
	public int AddTimer(float a_fInterval, bool a_bRecurring, bool a_bLocked, TimerDelegate a_Delegate, object a_dataObject = null, bool a_bPersist = false)
	{
		Timer pTimer = new Timer();
	
		pTimer.m_nTimerID = m_nNextTimerID++;
		// Expiry is measured on the wheel clock, not on Time.time.
		pTimer.m_fExpireTime = m_fCurrentTime + a_fInterval;
		pTimer.m_bRecurring = a_bRecurring;
		pTimer.m_bLocked = a_bLocked;
		pTimer.m_bPersist = a_bPersist;
		pTimer.m_fInterval = a_fInterval;
		pTimer.m_Delegate = a_Delegate;
		pTimer.m_dataObject = a_dataObject;
		
		InsertTimer(pTimer);
	
		return pTimer.m_nTimerID;
	}

	public bool KillTimer(int a_nTimerID)
	{
		// Linear search; an unknown or already fired one-shot ID returns false.
		LinkedListNode<Timer> pNode = m_Timers.First;
	
		while (pNode != null)
		{
			if (pNode.Value.m_nTimerID == a_nTimerID)
			{
				m_Timers.Remove(pNode);
				
				return true;
			}
			
			pNode = pNode.Next;
		}
		
		return false;
	}
	
	public void Update()
	{
		if (!m_bInitialized)
		{
			return;
		}

		float fRealTime = Time.time;
		float fRealTimeDiff = fRealTime - m_fLastRealTime;

		m_fCurrentTime += fRealTimeDiff;
		
		m_fLastRealTime = fRealTime;
		
		if (m_fLerpTime < REMOTE_LERP_TIME)
		{
			// Clamping caps the correction at REMOTE_LERP_TIME seconds of m_fTimeDiff in total.
			// With m_fLerpTime at 9.8 and a 0.5 s frame, only 0.2 × m_fTimeDiff is added.
			float fLerpDiff = Mathf.Min(fRealTimeDiff, REMOTE_LERP_TIME - m_fLerpTime);
			
			m_fLerpTime += fLerpDiff;
			
			m_fCurrentTime += m_fTimeDiff * fLerpDiff;
		}

		LinkedListNode<Timer> pNode = m_Timers.First;
	
		while (pNode != null)
		{
			Timer pTimer = pNode.Value;
		
			// The list is sorted, so once one timer is not due, none after it are.
			if (m_fCurrentTime < pTimer.m_fExpireTime)
			{
				break;
			}

			if (pTimer.m_Delegate != null)
			{
				pTimer.m_Delegate(pTimer);
			}
			
			// The callback may have killed its own timer, which leaves the node detached.
			if (pNode.List == null)
			{
				// A detached node has no Next, so the scan restarts from the head.
				pNode = m_Timers.First;
				continue;
			}
			
			LinkedListNode<Timer> pDelNode = pNode;
			
			pNode = pNode.Next;
			
			m_Timers.Remove(pDelNode);
			
			if (pTimer.m_bRecurring)
			{
				if (pTimer.m_bLocked)
				{
					pTimer.m_fExpireTime += pTimer.m_fInterval;
				}
				else
				{
					pTimer.m_fExpireTime = m_fCurrentTime + pTimer.m_fInterval;
				}
					
				InsertTimer(pTimer);
			}
		}
	}

	public void OnLevelWasLoaded()
	{
		LinkedListNode<Timer> pNode = m_Timers.First;

		while (pNode != null)
		{
			Timer pTimer = pNode.Value;
			
			LinkedListNode<Timer> pDelNode = pNode;
			
			pNode = pNode.Next;
			
			if (!pTimer.m_bPersist)
			{
				m_Timers.Remove(pDelNode);
			}
		}
	}
	
	private void InsertTimer(Timer a_pTimer)
	{
		// Scanning from the tail places the timer after the last one with an equal or earlier
		// expiry, so ties fire in the order they were added.
		if (m_Timers.First == null || m_Timers.First.Value.m_fExpireTime > a_pTimer.m_fExpireTime)
		{
			m_Timers.AddFirst(a_pTimer);
		
			return;
		}

		LinkedListNode<Timer> pNode = m_Timers.Last;
	
		while (pNode != null)
		{
			if (pNode.Value.m_fExpireTime <= a_pTimer.m_fExpireTime)
			{
				m_Timers.AddAfter(pNode, a_pTimer);
				
				return;
			}
			
			pNode = pNode.Previous;
		}
	}
}
