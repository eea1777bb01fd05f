/*
 * Bool form of SetAnimationValueResult. On run it records the current value of the animator bool
 * named m_variableName and sets it to m_value; on undo it writes the recorded value back.
 */
using System;
using Platform;
using UnityEngine;

[Serializable]
public class SetAnimationBoolResult : SetAnimationValueResult
{
	[PropertyFlags(PropertyFlags.PF_SAVE)] public bool m_value;
	protected bool m_origValue;

	public SetAnimationBoolResult() {}

	/// <summary>
	/// Copies the saved base fields and m_value; m_origValue is filled only when
	/// UpdateAnimationValue runs.
	/// </summary>
	public override MonsterResult Clone()
	{
		SetAnimationBoolResult clone = new SetAnimationBoolResult();
		
		clone.m_variableName = m_variableName;
		clone.m_bPostToTarget = m_bPostToTarget;
		clone.m_bPostToOwner = m_bPostToOwner;
		clone.m_fResetTime = m_fResetTime;

		clone.m_value = m_value;
		
		return clone;
	}

	protected override void UpdateAnimationValue(AnimationBehavior a_behavior)
	{
		if (!a_behavior)
		{
			return;
		}
		
		m_origValue = a_behavior.GetBoolValue(m_variableName);
		a_behavior.SetValue(m_variableName, m_value);
	}
	
	protected override void RestoreAnimationValue(AnimationBehavior a_behavior)
	{
		if (!a_behavior)
		{
			return;
		}
		
		a_behavior.SetValue(m_variableName, m_origValue);
	}
}
