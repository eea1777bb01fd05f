/*
 * Base result that changes an animation variable on the effect owner, the target, or both, and can
 * revert the change after a delay. RunResult captures the owner and target from EffectEventData
 * and calls the virtual UpdateAnimationValue for each enabled side. When m_fResetTime is positive
 * it also schedules OnReset on the timer wheel. OnReset and OnDeath both call UndoResult, which
 * calls RestoreAnimationValue for the same sides. Subclasses supply the actual read, write and
 * restore.
 */
using System;
using Platform;
using UnityEngine;

[Serializable]
public class SetAnimationValueResult : MonsterResult
{
	[PropertyFlags(PropertyFlags.PF_SAVE)] public string m_variableName;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public bool m_bPostToTarget;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public bool m_bPostToOwner = true;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public float m_fResetTime;

	protected GameObject m_targetObject;
	protected GameObject m_ownerObject;

	/// <summary>
	/// Once set by UndoResult, later UndoResult calls return true without restoring anything;
	/// nothing in this class clears it.
	/// </summary>
	protected bool m_bUndone = false;
	
	public SetAnimationValueResult() {}

	protected virtual void UpdateAnimationValue(AnimationBehavior a_behavior)
	{

	}
	
	protected virtual void RestoreAnimationValue(AnimationBehavior a_behavior)
	{
		
	}
	
	protected AnimationBehavior GetAnimationBehavior(GameObject a_targetObject)
	{
		AnimationBehavior ret = null;

		if (a_targetObject)
		{
			// Searches child objects too, so the AnimationBehavior may sit on a child; the result
			// is null when the object itself is missing.
			ret = a_targetObject.GetComponentInChildren<AnimationBehavior>();
		}

		return ret;
	}

	public override MonsterResult Clone()
	{
		SetAnimationValueResult clone = new SetAnimationValueResult();
		
		clone.m_variableName = m_variableName;
		clone.m_bPostToTarget = m_bPostToTarget;
		clone.m_bPostToOwner = m_bPostToOwner;
		clone.m_fResetTime = m_fResetTime;
		
		return clone;
	}

	public override bool RunResult(EventParticipant a_participant)
	{
		if (a_participant == null)
		{
			return false;
		}

		EffectEventData data = a_participant.GetDataByType<EffectEventData>();
		if (data == null)
		{
			return false;
		}

		m_ownerObject = data.GetOwner();
		m_targetObject = data.GetTarget();
		if (m_bPostToOwner)
		{
			UpdateAnimationValue(GetAnimationBehavior(m_ownerObject));
		}

		if (m_bPostToTarget)
		{
			UpdateAnimationValue(GetAnimationBehavior(m_targetObject));
		}
		
		// With zero or a negative value, the change stays until UndoResult or OnDeath runs.
		if (m_fResetTime > 0.0f)
		{
			TimerWheel.sm_Instance.AddTimer(m_fResetTime, false, false, OnReset);
		}

		return true;
	}

	public override bool UndoResult()
	{
		if (m_bUndone)
		{
			return true;
		}

		m_bUndone = true;
		if (m_bPostToOwner)
		{
			RestoreAnimationValue(GetAnimationBehavior(m_ownerObject));
		}
		
		if (m_bPostToTarget)
		{
			RestoreAnimationValue(GetAnimationBehavior(m_targetObject));
		}

		return true;
	}
	
	public virtual void OnReset(TimerWheel.Timer a_timer)
	{
		UndoResult();
	}
	
	public override void OnDeath(EventParticipant a_participant)
	{
		UndoResult();
	}
}
