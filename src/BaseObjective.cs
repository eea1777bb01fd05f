/*
 * Abstract base for objectives. A tracker attaches each objective through SetParentTracker, which
 * also caches the tracker's DataCacheBehavior so subclasses can raise objective-updated events
 * through its event manager. Subclasses supply completion, failure and progress data, and override
 * the empty game-event hooks they need.
 */
using System;
using UnityEngine;

[PropertyFlags(PropertyFlags.PF_SAVE)]
[Serializable]
public abstract class BaseObjective
{	
	public bool m_isMonsterMedal;	
	public bool m_useArrowHelper;
	public bool m_isSubObjective;

	protected ObjectiveTrackerBehavior m_parentTracker = null;
	protected DataCacheBehavior m_dataCacheBehavior = null;

	public void SetParentTracker( ObjectiveTrackerBehavior a_parentTracker )
	{
		m_parentTracker = a_parentTracker;
		// Until this runs the cache is null, and subclasses then skip their update events.
		m_dataCacheBehavior = m_parentTracker.gameObject.GetComponent<DataCacheBehavior>();
	}

	public bool isMonsterMedal()
	{
		return m_isMonsterMedal;
	}

	public bool isSubObjective()
	{
		return m_isSubObjective;
	}
	
	public abstract bool IsComplete();
	public abstract bool IsFailed();
	public abstract ObjectiveUpdateData GetObjectiveData();

	public bool UseArrowHelper
	{
		get { return m_useArrowHelper; }
	}

	public virtual void Initialize()
	{
	}

	public virtual void OnDestroy()
	{
	}

	public virtual void OnActorDeath(GameObject actor, GameObject attacker)
	{
	}

	public virtual void OnMonsterHealthUpdate(GameObject actor, float newHealthPerc)
	{
	}
	
	public virtual void OnTimeUpdate()
	{
	}

	public virtual void OnMonsterSwap(GameObject newMonster)
	{
	}

	public virtual void OnChainEnd()
	{
	}
}
