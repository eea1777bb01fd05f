/*
 * Complete until an actor of fodder health building type dies. Progress reads 1 of 1 before that
 * and 0 of 1 after, and no UI is created.
 */
using UnityEngine;

public class HungerStrikeObjective : BaseObjective
{
	private bool m_healthBuildingUsed = false;
	
	public override bool IsComplete()
	{
		return !m_healthBuildingUsed;
	}
	
	public override bool IsFailed()
	{
		return false;
	}
	
	public override ObjectiveUpdateData GetObjectiveData()
	{
		ObjectiveUpdateData objectiveData = new ObjectiveUpdateData();
		objectiveData.SetCurrentValue( (m_healthBuildingUsed ? 0 : 1) );
		objectiveData.SetGoalValue(1);
		objectiveData.SetShouldCreateUI(false);
		
		return objectiveData;
	}
	
	public override void OnActorDeath(GameObject actor, GameObject attacker)
	{		
		ActorData actorData = actor.GetComponentInChildren<ActorData>();
		if (actorData && actorData.m_ActorType == ActorType.AT_FodderHealthBuilding)
		{
			// This flag never resets, so one such death settles the objective. The update event is
			// raised only when a data cache with an event manager is attached.
			m_healthBuildingUsed = true;
			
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
