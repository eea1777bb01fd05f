/*
 * Counts how many actors tagged with a given objective ID have died, and is complete once that
 * count reaches the goal. Initialize derives the goal from the tile map when none is set. Each
 * qualifying death raises an objective-updated event carrying the dying actor. The objective never
 * fails.
 */
using UnityEngine;
using System.Collections.Generic;
using Platform.Logging;

public class DestroyAllObjective : BaseObjective
{
	public GameObject m_objectiveID;
	public GameObject m_linkedObjectiveID;

	public int 	m_numberToDestroy;
	private int m_numberDestroyed;
	private List<int> m_destroyedObjectList = new List<int>();

	public int GetNumberToDestroy()
	{
		 return m_numberToDestroy;
	}

	public int GetNumberDestroyed()
	{
		 return m_numberDestroyed;
	}

	public override void Initialize()
	{
		base.Initialize();

		// A goal of zero means counting every tile object whose ObjectiveData lists m_objectiveID,
		// so three such objects give a goal of 3. A nonzero preset goal is kept as is.
		if( GetNumberToDestroy() == 0 )
		{
			foreach(GameObject tileObject in MonsterClient.Instance.TileMap.GetAllTileObjects())
			{
				ActorData actorData = tileObject.GetComponent<ActorData>();
				
				if( actorData != null )
				{
					ObjectiveData data = actorData.GetDataByType<ObjectiveData>();
					
					if( data != null )
					{
						if(data.m_IDList.Contains( m_objectiveID ) )
						{
							m_numberToDestroy++;
						}
					}
				}
			}
		}
	}

	public override bool IsComplete()
	{
		// With a goal of zero and no matching tiles, the objective is complete from the start.
		return (m_numberDestroyed >= m_numberToDestroy);
	}

	public override bool IsFailed()
	{
		return false;
	}

	public override ObjectiveUpdateData GetObjectiveData()
	{
		ObjectiveUpdateData objectiveData = new ObjectiveUpdateData();
		objectiveData.SetCurrentValue(m_numberDestroyed);
		objectiveData.SetGoalValue(m_numberToDestroy);
		objectiveData.SetObjectiveID( m_objectiveID.GetComponent<ObjectiveID>() );
		objectiveData.SetIsFailed( IsFailed() );
		
		if( m_linkedObjectiveID != null )
		{
			objectiveData.SetLinkedObjectiveID( m_linkedObjectiveID.GetComponent<ObjectiveID>() );
		}

		return objectiveData;
	}
	
	public override void OnActorDeath(GameObject actor, GameObject killer)
	{
		// Deaths after completion are ignored, so the count stops at the goal.
		if (IsComplete())
		{
			return;
		}

		ActorData actorData = actor.GetComponentInChildren<ActorData>();
		if (actorData)
		{
			ObjectiveData objectiveData = actorData.GetDataByType<ObjectiveData>();
			if (objectiveData != null)
			{
				// Instance IDs already counted are skipped, so an actor that reports death twice
				// adds only once.
				if (objectiveData.m_IDList.Contains(m_objectiveID) && !m_destroyedObjectList.Contains(actor.GetInstanceID()))
				{
					m_numberDestroyed++;
					m_destroyedObjectList.Add(actor.GetInstanceID());
					
					EventParticipant eventParticipant = new EventParticipant();
					eventParticipant.AddData( GetObjectiveData()  );
					
					// If data cached set actor data
					if (m_dataCacheBehavior != null)
					{
						if (m_dataCacheBehavior.EventMgr)
						{
							ObjectiveUpdateData objectiveUpdateData = eventParticipant.GetDataByType<ObjectiveUpdateData>();
							// The dying actor is attached after the data is built, so listeners
							// get both the new count and the object that caused it.
							objectiveUpdateData.SetObjectiveGameObject( actor );
	
							m_dataCacheBehavior.EventMgr.NotifyEvent(Events.EVENT_ON_OBJECTIVE_UPDATED, eventParticipant);
						}
					}
				}
				else if (m_destroyedObjectList.Contains(actor.GetInstanceID()) )
				{
					Logger.LogCritical("DestroyAllObjective", string.Concat(Time.frameCount, " -- actor ", actor.name, "(", actor.GetInstanceID(), ") has already been counted towards objective!"));
				}
			}
		}
	}
}
