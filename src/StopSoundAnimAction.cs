/*
 * Stops the configured sound group on the event owner when the animation event plays, fading it
 * out over the configured number of seconds.
 */
using System;

using UnityEngine;

[System.Serializable]
public class StopSoundAnimAction : AnimationAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GenericSoundGroup m_soundInfo = new GenericSoundGroup();

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fadeTimeInSecs = 1.0f;

	public StopSoundAnimAction()
	{ }

	public override void Play(EventParticipant a_participant)
	{
		if (a_participant == null)
			return;

		GameObject soundObject = GetObjectFromParticipant(a_participant);
		// Stop is still called when no owner is found, with a null object.
		AudioManager.Instance().Stop(soundObject, m_soundInfo.m_soundGroup, m_fadeTimeInSecs);
	}

	/// <summary>
	/// Returns the event owner, or null when the participant, the event data or the owner is
	/// missing.
	/// </summary>
	protected GameObject GetObjectFromParticipant(EventParticipant a_participant)
	{
		if (a_participant == null)
			return null;

		MonsterAnimationEventData eventAction = a_participant.GetDataByType<MonsterAnimationEventData>();
		if (eventAction == null || eventAction.Owner == null)
			return null;

		return eventAction.Owner;
	}
}
