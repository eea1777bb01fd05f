/*
 * Holds a status effect's settings and runtime state: duration rules, activating and deactivating
 * events, requirements, and two result lists, one run when the requirements pass and one when they
 * fail. OnApplyEffect binds the effect to an event participant and resets its timer. It then
 * either triggers at once or subscribes to the target's events, and each trigger builds a
 * participant with fresh effect data and runs the matching list. OnTick, called from outside,
 * counts down the time left, pulses results at the pulse interval and removes the effect when time
 * runs out. Removal undoes the list that last ran, unsubscribes on the parent behavior's object
 * and marks the effect expired.
 */
using System.Collections.Generic;
using UnityEngine;
[System.Serializable]
public class MonsterEffect
{
	public enum EffectType
	{
		ET_NONE = 0,
		ET_SINGLE_TARGET,
	};
	public enum StackingType
	{
		STACKING_NONE = 0,
		STACKING_SINGLE,
		STACKING_MULTI,
		STACKING_NEWEST,
	}
	public enum ValidTarget
	{
		VT_TARGET = 0,
		VT_CASTER,
		VT_MONSTER,
	}
	/// <summary>
	/// Instant effects are removed on the first tick. Constant ones count down but are never
	/// removed by ticks, and limited ones are removed once the time left reaches zero. First-use
	/// ones are not removed by ticks but by an activating event with result data arriving while
	/// active.
	/// </summary>
	public enum DurationType
	{
		DT_INSTANT = 0,
		DT_CONSTANT = 1,
		DT_LIMITED = 2,
		DT_FIRST_USE = 3,
	};
	/// <summary>
	/// Becomes active on the first trigger and expired in Expire; both event handlers ignore
	/// expired effects, and only active effects undo on removal.
	/// </summary>
	public enum EffectStatus
	{
		EFFECT_NOT_ACTIVE = 0,
		EFFECT_ACTIVE,
		EFFECT_EXPIRED,
	};

	#region Serialize Fields

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public EffectType m_eEffectType = EffectType.ET_SINGLE_TARGET;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bIsDebuff = false;
	/// <summary>
	/// Interval between pulses on the TimerWheel clock, and also the delay from application to the
	/// first pulse.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fPulseTime = 0.25f;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_sEffectName = string.Empty;

	/// <summary>
	/// Pulses run only while set; OnRemoveEffect clears it when a parent behavior exists.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bAllowPulsing = false;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public StackingType m_eStackingType = StackingType.STACKING_NONE;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public DurationType m_eDurationType = DurationType.DT_INSTANT;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public ValidTarget m_eValidTarget = ValidTarget.VT_TARGET;
	/// <summary>
	/// Time restored by Refresh; only limited effects are removed when it runs out.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fDuration = 0.0f;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_effectId = 0;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public RequirementList m_pEffectRequirements = new RequirementList();
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public MonsterResultList m_pEffectResults = new MonsterResultList();
	/// <summary>
	/// Run instead of the main results whenever the requirements fail at trigger time.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public MonsterResultList m_failEffectResults = new MonsterResultList();

	/// <summary>
	/// When empty, the effect triggers as soon as it is applied; otherwise it subscribes to these
	/// events on the target and triggers on each one.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<Events> m_ActivatingEventList = new List<Events>();
	/// <summary>
	/// These events undo the results without removing the effect.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<Events> m_DeactivatingEventList = new List<Events>();
	#endregion

	#region "Transmit Fields"
	[PropertyFlags(PropertyFlags.PF_TRANSMIT)]
	protected bool m_bExpired;
	[PropertyFlags(PropertyFlags.PF_TRANSMIT)]
	protected bool m_bEnabled = true;

	protected GameObject m_pEffectOwner = null;
	[PropertyFlags(PropertyFlags.PF_TRANSMIT)]
	protected ulong m_effectOwnerGid;

	[PropertyFlags(PropertyFlags.PF_TRANSMIT)]
	protected EffectStatus m_effectStatus = EffectStatus.EFFECT_NOT_ACTIVE;
	protected EventParticipant	m_pParticipant;
	protected EffectBehavior m_parentBehavior;
	
	/// <summary>
	/// Counted down by frame delta time in OnTick; for constant effects it may go below zero.
	/// </summary>
	protected float		m_fActiveDuration = 0.0f;
	[PropertyFlags(PropertyFlags.PF_TRANSMIT)]
	protected double	m_fNextPulseTime = 0;
	protected float	    m_fApplicationTime = 0.0f; //when the effect was applied;

	/// <summary>
	/// Records which list the last trigger ran, so undo, pulse and death handling act on that same
	/// list.
	/// </summary>
	protected bool m_requirementsPassed = true;
	#endregion

	#region Accessors
	public float ActiveDuration { get { return m_fActiveDuration; } }
	public float ApplicationTime { get { return m_fApplicationTime; } set { m_fApplicationTime = value; } }
	public float Duration { get { return m_fDuration; } set { m_fDuration = value; } }
	public DurationType DurType { get { return m_eDurationType; } set { m_eDurationType = value; } }
	public int EffectId { get { return m_effectId; } set { m_effectId = value; } }
	public string EffectName { get { return m_sEffectName; } set { m_sEffectName = value; } }
	public bool Enabled
	{
		get { return m_bEnabled; }
		set { m_bEnabled = value; }
	}
	public bool Expired { get { return m_bExpired; } }
	public bool IsDebuff { get { return m_bIsDebuff; } }
	public float PulseTime { get { return m_fPulseTime; } }
	public EffectStatus Status { get { return m_effectStatus; } set { m_effectStatus = value; } }
	public GameObject Owner { get { return m_pEffectOwner; } set { m_pEffectOwner = value; } }
	public ulong OwnerGid { get { return m_effectOwnerGid; } set { m_effectOwnerGid = value; } }
	public EffectBehavior ParentBehavior { get { return m_parentBehavior; } set { m_parentBehavior = value; } }
	public EventParticipant Participant { get { return m_pParticipant; } set { m_pParticipant = value; } }
	public StackingType StackType { get { return m_eStackingType; } set { m_eStackingType = value; } }
	public ValidTarget ValidTargetType { get { return m_eValidTarget; } }
	#endregion

	public MonsterEffect() { }

	/// <summary>
	/// Copies configuration and owner, clones the requirement and result lists, and starts the copy
	/// as not active; time left, participant, parent behavior and application time keep their
	/// defaults.
	/// </summary>
	public MonsterEffect(MonsterEffect a_copy)
	{
		m_bIsDebuff = a_copy.IsDebuff;
		m_eStackingType = a_copy.m_eStackingType;
		m_eDurationType = a_copy.m_eDurationType;
		m_fDuration = a_copy.m_fDuration;
		m_fPulseTime = a_copy.m_fPulseTime;
		m_eEffectType = a_copy.m_eEffectType;
		m_pEffectOwner = a_copy.m_pEffectOwner;
		m_effectOwnerGid = a_copy.m_effectOwnerGid;
		m_pEffectRequirements = (RequirementList)a_copy.m_pEffectRequirements.Clone();
		m_pEffectResults = a_copy.m_pEffectResults.Clone();
		m_failEffectResults = a_copy.m_failEffectResults.Clone();
		m_ActivatingEventList.AddRange(a_copy.m_ActivatingEventList);
		m_DeactivatingEventList.AddRange(a_copy.m_DeactivatingEventList);
		m_effectStatus = EffectStatus.EFFECT_NOT_ACTIVE;
		m_effectId = a_copy.m_effectId;
		m_sEffectName = a_copy.m_sEffectName;
		m_eValidTarget = a_copy.m_eValidTarget;
		m_bAllowPulsing = a_copy.m_bAllowPulsing;
	}

	public void GenId(bool a_bForce = false)
	{
		// A non-positive id counts as unset; a set id is kept unless forced.
		if (m_effectId <= 0 || a_bForce)
		{
			m_effectId = GameUtils.GetUniqueId();
		}
	}

	/// <summary>
	/// Placeholder for created effects.  An Effect will usually invoke this method, passing the EventParticipant associated with the effect.
	/// This method is to ensure that the effect's owner (caster) is correctly set and that the duration tickers are reset if the effect is included again (but not replaced)
	/// </summary>
	/// <param name="a_pParticipant">The EventParticipant with the effect's owner and target data available.</param>
	public virtual bool OnApplyEffect(EventParticipant a_pParticipant, bool a_bRefreshTimer = true)
	{
		if (m_pEffectResults == null ||
			a_pParticipant == null ||
			m_failEffectResults == null)
		{
			return false;
		}

		EffectEventData data = a_pParticipant.GetDataByType<EffectEventData>();
		if (data == null)
		{
			return false;
		}

		m_pEffectOwner = data.GetOwner();
		m_pParticipant = a_pParticipant;

		// Passing false keeps the current time left, so reapplying does not restart the countdown.
		if (a_bRefreshTimer)
		{	
			Refresh();
		}
		
		// Without a TimerWheel the next pulse time keeps whatever value it had.
		if (TimerWheel.sm_Instance != null)
		{
			m_fNextPulseTime = TimerWheel.sm_Instance.GetCurrentTime() + m_fPulseTime;	
		}

		// ET_NONE effects are bound to the participant but neither trigger nor subscribe here.
		if (m_eEffectType == EffectType.ET_SINGLE_TARGET)
		{
			if (m_ActivatingEventList.Count <= 0)
			{
				TriggerEffect(m_pEffectOwner, data.GetTarget(), a_pParticipant);
			}

			if (m_ActivatingEventList.Count > 0)
			{
				RegisterForEvents(data.GetTarget());
			}
		}

		return true;
	}

	protected void RegisterForEvents(GameObject a_targetObject)
	{
		if ( !a_targetObject )
		{
			return;
		}

		EventManager eventManager = a_targetObject.GetComponent<EventManager>();
		if (eventManager == null)
		{
			return;
		}

		foreach (Events currEvent in m_ActivatingEventList)
		{
			eventManager.RegisterForEvent(currEvent, NotifyEffectEvent);
		}

		foreach (Events currEvent in m_DeactivatingEventList)
		{
			eventManager.RegisterForEvent(currEvent, NotifyDeactivateEffectEvent);
		}

	}

	protected void UnregisterEvents(GameObject a_targetObject)
	{
		if (!a_targetObject)
		{
			return;
		}

		EventManager eventManager = a_targetObject.GetComponent<EventManager>();
		if (eventManager == null)
		{
			return;
		}

		foreach (Events currEvent in m_ActivatingEventList)
		{
			eventManager.UnregisterEvent(currEvent, NotifyEffectEvent);
		}

		foreach (Events currEvent in m_DeactivatingEventList)
		{
			eventManager.UnregisterEvent(currEvent, NotifyDeactivateEffectEvent);
		}
	}

	protected void TriggerEffect()
	{
		if (m_pParticipant == null)
		{
			return;
		}

		// Used when an activating event carries no result data: the new participant holds only the
		// stored effect data and ability data.
		EventParticipant participant = new EventParticipant();
		// pass down the original effect chain
		EffectEventData pData = m_pParticipant.GetDataByType<EffectEventData>();
        AbilityData castingAbilityData = m_pParticipant.GetDataByType<AbilityData>();
		if (pData != null)
		{
			participant.AddData(pData);
		}
		if( castingAbilityData != null )
		{
			participant.AddData(castingAbilityData);
		}
		
		// Requirements are tested on every trigger, so one trigger can run the main list and the
		// next the fail list.
		m_requirementsPassed = TestRequirement(participant);
		if (m_effectStatus == EffectStatus.EFFECT_NOT_ACTIVE)
		{
			m_effectStatus = EffectStatus.EFFECT_ACTIVE;
		}

		if (m_requirementsPassed)
		{
			RunResults(participant);
		}
		else
		{
			RunFailResults(participant);
		}	
	}

	protected void TriggerEffect(GameObject a_effectOwner, GameObject a_effectTarget, EventParticipant a_participant = null)
	{
		if (m_pParticipant == null)
		{
			return;
		}

		// Target list, position and origin come from the participant stored at application, not
		// from the triggering event.
		EffectEventData targetData = m_pParticipant.GetDataByType<EffectEventData>();
		EventParticipant participant = null;

		//This participant contains the event data that triggered this effect
		if (a_participant != null
		    && m_pParticipant != a_participant)
		{
			participant = new EventParticipant(a_participant);
		}
		else
		{
			// The stored participant is used when none is given or the given one is the stored
			// one.
			participant = new EventParticipant(m_pParticipant);
		}
		
		EffectEventData sourceData = participant.GetDataByType<EffectEventData>();
		// The incoming effect data is dropped; only its chain carries over into the new data that
		// names this effect.
		participant.RemoveDataByType<EffectEventData>();
		
		EffectEventData data = new EffectEventData();

		// pass down the original effect chain
		if (sourceData != null && sourceData.GetChain() != null)
		{
			data.SetChain(sourceData.GetChain());
		}
		
		data.SetEffect(this);
		data.SetTarget(a_effectTarget);
		data.SetOwner(a_effectOwner);

		if (targetData != null)
		{
			data.SetTargetList(targetData.GetTargetList());
			data.SetTargetPosition(targetData.GetTargetPosition());
			data.UseOriginatorForAttackDir = targetData.UseOriginatorForAttackDir;
			// Without a stored origin, the owner's current position is used; with neither, no
			// origin is set.
			if (targetData.GetOriginationPos() != null)
			{
				data.SetOriginationPos(targetData.GetOriginationPos().Value);
			}
			else if(a_effectOwner)
			{
				data.SetOriginationPos(a_effectOwner.transform.position);
			}
		}
		
		participant.AddData(data);
		
		m_requirementsPassed = TestRequirement(participant);
		if (m_effectStatus == EffectStatus.EFFECT_NOT_ACTIVE)
		{
			m_effectStatus = EffectStatus.EFFECT_ACTIVE;
		}

		if (m_requirementsPassed)
		{
			RunResults(participant);
		}
		else
		{
			RunFailResults(participant);
		}	
	}

	public void Expire()
	{
		m_bExpired = true;
		if (m_parentBehavior != null)
		{
			m_parentBehavior.MarkExpired(this);
		}
		// Set after MarkExpired, which reads the status to find the list that holds this effect.
		m_effectStatus = EffectStatus.EFFECT_EXPIRED;
	}

	public bool IsEnabled()
	{
		return m_bEnabled;
	}

	public void Enable()
	{
		m_bEnabled = true;
	}

	public void Disable()
	{
		m_bEnabled = false;
	}

	public DurationType GetDurationType()
	{
		return m_eDurationType;
	}

	public void Initialize()
	{
		m_pEffectResults.Initialize(this);
		m_failEffectResults.Initialize(this);
	}

	// Common Interface 
	public void AddResult(MonsterResult pResult)
	{
		m_pEffectResults.AddResult(pResult);
	}

	public void AddFailResult(MonsterResult a_result)
	{
		m_failEffectResults.AddResult(a_result);
	}

	public void AddActivationEvent(Events a_activationEvent)
	{
		m_ActivatingEventList.Add(a_activationEvent);
	}

	public void RemoveActivationEvent(Events a_activationEvent)
	{
		if(m_ActivatingEventList.Contains(a_activationEvent))
		{
			m_ActivatingEventList.Remove(a_activationEvent);
		}
	}

	public void AddDeActivationEvent(Events a_activationEvent)
	{
		m_DeactivatingEventList.Add(a_activationEvent);
	}
	
	public void RemoveDeActivationEvent(Events a_activationEvent)
	{
		if(m_DeactivatingEventList.Contains(a_activationEvent))
		{
			m_DeactivatingEventList.Remove(a_activationEvent);
		}
	}
	
	public void RunResults(EventParticipant a_participant)
	{
		m_pEffectResults.RunResults(a_participant);
	}

	public void RunFailResults(EventParticipant a_participant)
	{
		m_failEffectResults.RunResults(a_participant);
	}

	// Asset methods
	public SerializedList GetResults()
	{
		return m_pEffectResults.GetResults();
	}
	
	public SerializedList GetFailResults()
	{
		return m_failEffectResults.GetResults();
	}
	
	public bool TestRequirement(EventParticipant a_participant)
	{
		return m_pEffectRequirements.TestRequirement(a_participant);
	}

	/// <summary>
	/// Undoes results but leaves the effect active and subscribed, so a later activating event can
	/// apply them again.
	/// </summary>
	public void NotifyDeactivateEffectEvent(EventParticipant a_participant, Events a_event)
	{
		if (a_participant == null ||
			m_effectStatus == EffectStatus.EFFECT_EXPIRED)
		{
			return;
		}
		UndoResults();
		m_parentBehavior.ProcessQueues();
	}
	public void NotifyEffectEvent(EventParticipant a_participant, Events a_event)
	{
		if (a_participant == null ||
			m_effectStatus == EffectStatus.EFFECT_EXPIRED)
		{
			return;
		}
		EffectResultData data = a_participant.GetDataByType<EffectResultData>();
		if (data == null)
		{
			TriggerEffect();
			return;
		}

		Events eventType = data.GetEvent();
		// A first-use effect that is already active is removed instead of triggering again.
		if (m_effectStatus == EffectStatus.EFFECT_ACTIVE && m_eDurationType == DurationType.DT_FIRST_USE)
		{
			OnRemoveEffect();
			return;
		}

		GameObject pTarget = data.GetTarget();
		GameObject pOriginator = data.GetOriginator();

		// VT_CASTER makes the event's originator the target and VT_MONSTER the client's current
		// monster; VT_TARGET keeps the event's target.
		if (m_eValidTarget == ValidTarget.VT_CASTER)
		{
			pTarget = pOriginator;
		}
		if (m_eValidTarget == ValidTarget.VT_MONSTER)
		{
			pTarget = (GameObject)MonsterClient.Instance.CurrentMonster;
		}

		// Damage events swap roles: the chosen target becomes the owner and the event's originator
		// becomes the target, so results land on the originator.
		if (eventType == Events.EVENT_ON_DAMAGE)
		{
			TriggerEffect(pTarget, pOriginator, a_participant);
		}
		else
		{
			TriggerEffect(pOriginator, pTarget, a_participant);
		}

		m_parentBehavior.ProcessQueues();
	}

	public virtual bool OnRemoveEffect()
	{
		m_fActiveDuration = 0.0f;
		// Only an active effect undoes, since one that never triggered ran no results.
		if (m_effectStatus == EffectStatus.EFFECT_ACTIVE)
		{
			UndoResults();
		}
		if (m_parentBehavior)
		{
			m_bAllowPulsing = false;
			UnregisterEvents(m_parentBehavior.gameObject);
		}
		Expire();
		return true;
	}

	public virtual void UndoResults()
	{
		if (m_requirementsPassed)
		{
			m_pEffectResults.UndoResults();
		}
		else
		{
			m_failEffectResults.UndoResults();
		}
	}

	/// <summary>
	/// Forwards the death to whichever list last ran.
	/// </summary>
	public void OnTargetDeath(EventParticipant a_participant)
	{
		if (m_requirementsPassed)
		{
			m_pEffectResults.OnDeath(a_participant);
		}
		else
		{
			m_failEffectResults.OnDeath(a_participant);
		}
	}

	/// <summary>
	/// Example: a limited effect with duration 1 and pulse 0.25, pulsing allowed, pulses about four
	/// times, then is removed on the first tick where the time left is no longer positive.
	/// </summary>
	public virtual void OnTick()
	{
		if (Expired)
		{
			return;
		}

		if (m_eDurationType == DurationType.DT_LIMITED || m_eDurationType == DurationType.DT_CONSTANT)
		{
			if (m_fActiveDuration > 0.0f || m_eDurationType == DurationType.DT_CONSTANT)
			{
				m_fActiveDuration -= UnityEngine.Time.deltaTime;
				float currentTime = TimerWheel.sm_Instance.GetCurrentTime();
				if(m_bAllowPulsing && m_effectStatus == EffectStatus.EFFECT_ACTIVE && m_fNextPulseTime <= currentTime)
				{
					Pulse();
					// Scheduled from the current time, so a late tick delays later pulses rather
					// than firing missed ones.
					m_fNextPulseTime = currentTime + m_fPulseTime;
				}

			}
			else
			{

				OnRemoveEffect();
			}
		}
		else if (m_eDurationType == DurationType.DT_INSTANT)
		{
			// Instant effects are removed on the first tick after application, and undo only if
			// they triggered.
			OnRemoveEffect();
		}
	}

	public virtual void Pulse()
	{
		if (m_requirementsPassed)
		{
			m_pEffectResults.PulseResults();
		}
		else
		{
			m_failEffectResults.PulseResults();
		}
	}

	public virtual void Refresh()
	{
		// Sets rather than adds, so reapplying restarts the full duration.
		m_fActiveDuration = m_fDuration;
	}

	public virtual MonsterEffect Clone()
	{
		MonsterEffect data = new MonsterEffect(this);
		// Hands the new effect to its cloned result lists.
		data.Initialize();
		return data;
	}

	public void OnPreSave()
	{
		GenId();
	}
}
