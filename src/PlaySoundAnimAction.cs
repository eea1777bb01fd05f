/*
 * An animation action that plays a saved sound group and bank through the audio manager, at the
 * game object that owns the participant's monster animation data.
 */
using System;
using UnityEngine;

[Serializable]
public class PlaySoundAnimAction : AnimationAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public SpecificSoundGroup m_soundInfo = new SpecificSoundGroup();

	public PlaySoundAnimAction()
		: base()
	{
	}

	// Play our action.
	public override void Play(EventParticipant a_participant)
	{
		// With no participant or no sound info there is nothing to play, so the action returns
		// silently.
		if (a_participant == null || m_soundInfo == null)
		{
			return;
		}

		var location = GetObjectFromParticipant(a_participant);

		AudioManager.Instance().Play(location, m_soundInfo.m_soundGroup, m_soundInfo.m_soundBank, 1.0f);
	}

	// Return the owning game object
	protected GameObject GetObjectFromParticipant(EventParticipant a_participant)
	{
		if (a_participant == null)
		{
			return null;
		}
		// Try and find the root of our owner.
		var animData = a_participant.GetDataByType<MonsterAnimationEventData>();
		// A participant without this data, or data without an owner, yields null, and Play still
		// passes that null location to the audio manager.
		if (animData == null || animData.Owner == null)
		{
			return null;
		}
		return animData.Owner;
	}
}
