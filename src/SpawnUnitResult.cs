/*
 * Spawns units at the effect's owner or target. When m_spawnFromTreasureData is set and the
 * participant has TreasureEventData, RunResult spawns each human or creepling prefab listed there;
 * otherwise it spawns the single m_unitToSpawn. Every spawn goes through SpawnUnit. SpawnUnit
 * finds a spawn transform through the anchor's DataCacheBehavior, then spawns through the anchor's
 * SpawnerBehavior if it has one, or else through the client's SpawnManager. A spawned minion is
 * then registered with the CreeplingManager.
 */
using System;
using UnityEngine;
using Platform;

[Serializable]
public class SpawnUnitResult : MonsterResult
{
	[PropertyFlags(PropertyFlags.PF_SAVE)] public GameObject m_unitToSpawn;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public bool m_ignoreSpawnLimit;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public bool m_spawnFromTreasureData;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public bool m_useTarget = false;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public string m_spawnTransform = string.Empty;
	
	public SpawnUnitResult()
	{
	
	}
	
	public override MonsterResult Clone()
	{
		SpawnUnitResult clone = new SpawnUnitResult();

		clone.m_unitToSpawn = m_unitToSpawn;
		clone.m_spawnTransform = m_spawnTransform;
		clone.m_ignoreSpawnLimit = m_ignoreSpawnLimit;
		clone.m_spawnFromTreasureData = m_spawnFromTreasureData;
		clone.m_useTarget = m_useTarget;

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
		
		if (!TestConditions(a_participant))
		{
			return false;
		}
		
		EffectEventData data = a_participant.GetDataByType<EffectEventData>();

		if (data == null)
		{
			return false;
		}

		TreasureEventData treasureData = a_participant.GetDataByType<TreasureEventData>();

		// Falls back to m_unitToSpawn when treasure data is absent, even if the flag is set; gift
		// types other than these two spawn nothing.
		if (m_spawnFromTreasureData && (treasureData != null))
		{
			if (treasureData.RewardData.GiftType == GiftManager.GiftType.Human)
			{
				for(int i=0;i<treasureData.RewardData.Humans.Count;i++)
				{
					GameObject prefab = treasureData.RewardData.Humans[i];
					SpawnUnit(prefab, data);
				}
			}
			else if (treasureData.RewardData.GiftType == GiftManager.GiftType.Creepling)
			{
				for(int j=0;j<treasureData.RewardData.Creeplings.Count;j++)
				{
					GameObject prefab = treasureData.RewardData.Creeplings[j];
					SpawnUnit(prefab, data);
				}
			}
		}
		else
		{
			SpawnUnit(m_unitToSpawn, data);
		}

		// Returns true even when SpawnUnit fails for some or all prefabs.
		return true;
	}

	private bool SpawnUnit(GameObject a_unitToSpawn, EffectEventData a_data)
	{
		GameObject target = m_useTarget ? a_data.GetTarget() : a_data.GetOwner();
		if (target == null)
		{
			return false;
		}

		DataCacheBehavior cache = target.GetComponentInChildren<DataCacheBehavior>();

		if (cache == null)
		{
			Platform.Logging.Logger.LogError("Results",
				String.Format("Unable to find DataCacheBehavior on {0}", target.name));

			return true;
		}

		Transform spawnTransform = cache.GetTransform(m_spawnTransform);

		if (spawnTransform == null)
		{
			spawnTransform = target.transform;
		}

		// Checked before either spawn path, so a missing SpawnManager stops spawning even when the
		// anchor has its own SpawnerBehavior.
		if (MonsterClient.Instance.SpawnManager == null)
		{
			Platform.Logging.Logger.LogError("Results", "MonsterClient has no SpawnManager on it.  Make sure one is in the current scene.");
			return false;
		}

		// "Fudge" Up the Height To ground
		Vector3 targetPosition = spawnTransform.position;
		// Only the SpawnManager path uses this grounded position and the transform's rotation; the
		// SpawnerBehavior path uses its own spawn point.
		targetPosition.y = MonsterClient.Instance.GroundHeight;

		SpawnerBehavior spawnBehavior = target.GetComponent<SpawnerBehavior>();

		GameObject spawnedObject = null;

		if (spawnBehavior == null)
		{
			spawnedObject = 
				MonsterClient.Instance.SpawnManager.SpawnObject(
					a_unitToSpawn,
					targetPosition, 
					spawnTransform.rotation, 
					m_ignoreSpawnLimit);
		}
		else
		{
			Transform spawnLocation = spawnBehavior.GetAvailableSpawnPoint();
				
			// When no spawn point is available, nothing spawns and no error is logged.
			if (spawnLocation != null)
			{
				spawnedObject =
					spawnBehavior.SpawnUnit(
						a_unitToSpawn,
						spawnLocation);
			}
		}

		if (spawnedObject != null)
		{
			DataCacheBehavior cacheBehavior = spawnedObject.GetComponent<DataCacheBehavior>();
			// Only spawned objects whose ActorData has type AT_Minion are registered as
			// creeplings.
			if ((cacheBehavior) && (cacheBehavior.ActorData) && (cacheBehavior.ActorData.m_ActorType == ActorType.AT_Minion))
			{
				MonsterClient.Instance.CreeplingManager.RegisterCreepling(spawnedObject, cacheBehavior.EventMgr);
			}
		}

		return true;
	}
}
