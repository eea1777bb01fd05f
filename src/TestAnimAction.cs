/*
 * Does nothing when played; its saved debug text is never read here.
 */
using UnityEngine;

public class TestAnimAction : AnimationAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_sDebugText = string.Empty;

	public TestAnimAction()
	{ }

	public override void Play(EventParticipant a_participant)
	{
	}
}
