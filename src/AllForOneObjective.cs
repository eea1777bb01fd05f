/*
 * Tracks whether any actor of monster type has died. The objective counts as complete only while
 * none has. Progress reads 1 of 1 before a monster death and 0 of 1 after, and no UI is created
 * for it.
 */
using UnityEngine;

public class AllForOneObjective : BaseObjective
{
	private bool m_monsterDead = false;
	
	public override bool IsComplete()
	{
		return !m_monsterDead;
	}
	
	public override bool IsFailed()
	{
		return false;
	}
	
	public override ObjectiveUpdateData GetObjectiveData()
	{
		ObjectiveUpdateData objectiveData = new ObjectiveUpdateData();
		objectiveData.SetCurrentValue( (m_monsterDead ? 0 : 1) );
		objectiveData.SetGoalValue(1);
		objectiveData.SetShouldCreateUI( false );
		
		return objectiveData;
	}
	
	public override void OnActorDeath(GameObject actor, GameObject attacker)
	{
		ActorData actorData = actor.GetComponentInChildren<ActorData>();
		if (actorData && actorData.m_ActorType == ActorType.AT_Monster)
		{
			// Once set, this flag is never cleared, so the first monster death settles the
			// objective for the rest of its life.
			m_monsterDead = true;
			
			// If data cached set let everyone know we have updated
			if (m_dataCacheBehavior != null)
			{
				if (m_dataCacheBehavior.EventMgr)
				{
					EventParticipant eventParticipant = new EventParticipant();
					eventParticipant.AddData( GetObjectiveData() );
					
					m_dataCacheBehavior.EventMgr.NotifyEvent(Events.EVENT_ON_OBJECTIVE_UPDATED, eventParticipant);
				}
			}
		}
	}
}
