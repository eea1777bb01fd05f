/*
 * Stops a sound group on the effect owner, the target, or both, fading it out over
 * m_fadeTimeInSecs through the AudioManager. It tests no requirement conditions. It returns true
 * whenever EffectEventData is found, even if neither side had anything to stop.
 */
using System;
using UnityEngine;
using Platform;

[Serializable]
public class StopSoundResult : MonsterResult
{
	[PropertyFlags(PropertyFlags.PF_SAVE)] public bool m_bStopOnOwner;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public GenericSoundGroup m_soundInfo = new GenericSoundGroup();
	[PropertyFlags(PropertyFlags.PF_SAVE)] public float m_fadeTimeInSecs = 1.0f;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public bool m_bStopOnTarget = true;

	public StopSoundResult()
	{

	}

	public override MonsterResult Clone()
	{
		StopSoundResult clone = new StopSoundResult();

		// Only the m_soundGroup field is copied, into the clone's own new GenericSoundGroup.
		clone.m_soundInfo.m_soundGroup = m_soundInfo.m_soundGroup;
		clone.m_fadeTimeInSecs = m_fadeTimeInSecs;
		clone.m_bStopOnTarget = m_bStopOnTarget;
		clone.m_bStopOnOwner = m_bStopOnOwner;

		if ( m_ResultRequirements != null )
		{
			clone.m_ResultRequirements = (RequirementList)m_ResultRequirements.Clone();		
		}
		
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

		GameObject owner = data.GetOwner();
		GameObject target = data.GetTarget();
		if ( m_bStopOnOwner && owner )
		{
			StopSound(owner);
		}
		if ( m_bStopOnTarget && target )
		{
			StopSound(target);
		}

		return true;
	}

	protected void StopSound(GameObject a_source)
	{
		if ( !a_source )
		{
			return;
		}

		AudioManager.Instance().Stop(a_source, m_soundInfo.m_soundGroup, m_fadeTimeInSecs);
	}


}
