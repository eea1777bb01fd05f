/*
 * Requirement that passes when the player data manager reports the tutorial with m_tutorialID as
 * seen.
 */
using System;
using UnityEngine;

[Serializable]
public class ReqIsTutorialSeen : Requirement
{
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	public int m_tutorialID = 0;

	public ReqIsTutorialSeen() {}
	public ReqIsTutorialSeen(ReqIsTutorialSeen a_copy) : base( a_copy )
	{
		m_tutorialID = a_copy.m_tutorialID;
	}
	
	public override Requirement Clone()
	{
		return new ReqIsTutorialSeen(this);
	}
	
	public override bool TestRequirement(EventParticipant a_participant)
	{
		if (( MonsterClient.Instance != null ) && ( MonsterClient.Instance.PlayerDataManager != null ))
		{
			return MonsterClient.Instance.PlayerDataManager.TutorialSeen( m_tutorialID );
		}
		
		// Fails when the client or player data manager is missing, so callers cannot tell an
		// unseen tutorial from absent data.
		return false;
	}
}
