/*
 * Complete as long as the player has not swapped to a disallowed monster. With
 * m_requiredMonsterData unset, any swap sets the swapped flag. With it set, the flag depends on
 * whether the current monster's character name matches the required one. Initialize subscribes to
 * the preview-done event only in that second case, and OnDestroy unsubscribes under the same
 * condition, so the two checks must stay matched.
 */
using UnityEngine;
using Platform.Logging;

public class IsolatedIncidentObjective : BaseObjective
{
	//If this objective should be successfulled based on playing as a specific monster
	//If this value is null then the objective is satisfied as long as the player hasn't selected an alternative monster
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_requiredMonsterData;

	//For checking validity of monster after selecting a new one
	private bool m_hasSwapped = false; 

	public override bool IsComplete()
	{
		return !m_hasSwapped;
	}

	public override void Initialize()
	{
		if (m_requiredMonsterData)
		{
			MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_PREVIEW_MODE_DONE, OnPreviewDone);
		}
	}
	
	
	public override void OnDestroy()
	{
		if (m_requiredMonsterData && MonoSingleton<BaseClient>.HasInstance && MonsterClient.Instance.ClientEventManager != null)
		{
			MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_PREVIEW_MODE_DONE, OnPreviewDone);
		}
	}

	// Triggered after the selection screen has managed that the player has selected a new monster
	public void OnPreviewDone(EventParticipant a_participant, Events a_event)
	{
		CharacterDataTemplate monsterRequiredData = m_requiredMonsterData.GetComponent<MonsterDataTemplate>();
		// If either lookup here fails, the flag keeps its previous value.
		if(monsterRequiredData == null)
		{
			Logger.LogError("IsolatedIncidentObjective", "PreviewModeDone - Unable to get MonsterDataTemplate from required monster data object - " + m_requiredMonsterData );
			return;
		}
		
		// The monster is read from the client's current monster because the event participant is
		// not used.
		MonsterDataTemplate selectedMonster = MonsterClient.Instance.GetSelectedMonsterTemplate(MonsterClient.Instance.CurrentMonster);
		if(selectedMonster == null)
		{
			Logger.LogError("IsolatedIncidentObjective", "PreviewModeDone - Unable to get selected monster. Cannot determine if we are playing as the select monster" );
			return;
		}
		
		// Unlike OnMonsterSwap, this handler can clear the flag. Picking the required monster
		// again after a mismatch makes the objective complete once more.
		if(monsterRequiredData.m_characterName != selectedMonster.m_characterName )
		{
			m_hasSwapped = true;
		}
		else
		{
			m_hasSwapped = false;
		}
	}

	public override bool IsFailed()
	{
		return false;
	}
	
	public override ObjectiveUpdateData GetObjectiveData()
	{
		ObjectiveUpdateData objectiveData = new ObjectiveUpdateData();
		// Progress comes from IsComplete, so it reads 1 while no disallowed swap has happened and
		// 0 after one.
		objectiveData.SetCurrentValue( (IsComplete() ? 1 : 0) );		
		objectiveData.SetGoalValue(1);
		objectiveData.SetShouldCreateUI( false );
		
		return objectiveData;
	}

	public override void OnMonsterSwap(GameObject monster)
	{
		// With no required monster, any swap breaks the objective and listeners are told at once.
		if(m_requiredMonsterData == null)
		{
			m_hasSwapped = true;
			if (m_dataCacheBehavior != null)
			{
				if (m_dataCacheBehavior.EventMgr)
				{
					EventParticipant eventParticipant = new EventParticipant();
					eventParticipant.AddData( GetObjectiveData() );
					
					m_dataCacheBehavior.EventMgr.NotifyEvent(Events.EVENT_ON_OBJECTIVE_UPDATED, eventParticipant);
				}
			}
			
			return;
		}

     	CharacterDataTemplate monsterRequiredData = m_requiredMonsterData.GetComponent<MonsterDataTemplate>();
		if(monsterRequiredData == null)
		{
			Logger.LogError("IsolatedIncidentObjective", "PreviewModeDone - Unable to get MonsterDataTemplate from required monster data object - " + m_requiredMonsterData );
			return;
		}

		MonsterDataTemplate selectedMonster = MonsterClient.Instance.GetSelectedMonsterTemplate(monster);
		if(selectedMonster == null)
		{
			Logger.LogError("IsolatedIncidentObjective", "PreviewModeDone - Unable to get selected monster. Cannot determine if we are playing as the select monster" );
			return;
		}
		
		// A match leaves the flag untouched here, so swapping back to the required monster does
		// not undo an earlier mismatch until the next preview-done event.
		if(monsterRequiredData.m_characterName != selectedMonster.m_characterName )
		{
			m_hasSwapped = true;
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
