/*
 * Spawns each configured unit through the client's spawn manager near a named scene object, or
 * else near the monster, or else at the world origin, then moves it to a random point in the
 * configured radius band when one is found. Each spawned unit gets its level set and, if it is a
 * minion, is registered with the creepling manager. An entry that fails validation is skipped with
 * a log, but a failed spawn or a missing data cache stops the rest of the list.
 */
using System;
using System.Collections.Generic;
using Platform.Logging;
using UnityEngine;

[Serializable]
public class SpawnUnitDialogAction : DialogAction
{
    /// <summary>
    /// Per-unit spawn settings; the two radii bound the random offset around the chosen anchor
    /// point.
    /// </summary>
    public class UnitSpawnData
    {
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public GameObject m_prefab;

        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public float m_minRadius;

        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public float m_maxRadius;

        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public bool m_ignoreSpawnLimit;

        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public string m_spawnLocationName;
        
        [PropertyFlags(PropertyFlags.PF_SAVE)]
        public int m_level = 1;
    }

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<UnitSpawnData> m_units = new List<UnitSpawnData>();

    public override void Execute(DialogUIData dialogData)
    {
        if (m_units == null || m_units.Count == 0)
        {
            return;
        }

        SpawnManagerBehavior spawnMgr = MonsterClient.Instance.SpawnManager;
        if (spawnMgr == null)
        {
            Logger.LogError("Dialog", "No spawn manager found for spawning units");
            return;
        }

        foreach (UnitSpawnData data in m_units)
        {
            if (data == null)
            {
                continue;
            }

            if (data.m_prefab == null)
            {
                Logger.LogError("Dialog", "UnitSpawnData has an invalid prefab defined");
                continue;
            }
            
            // This check runs regardless of m_ignoreSpawnLimit, which is only passed to
            // SpawnObject below.
            if ( !spawnMgr.CanSpawnObject(data.m_prefab) )
            {
            	Logger.LogWarning("Dialog", "Couldn't spawn object, possibly at max instances");
            	continue;
            }

            Vector3 spawnLocation = Vector3.zero;
            Quaternion spawnRotation = Quaternion.identity;
            // Stays true unless a named spawn object is found, so the monster's transform is the
            // fallback anchor.
            bool getMonsterInfo = true;

            if (!string.IsNullOrEmpty(data.m_spawnLocationName))
            {
                GameObject spawnLocationObj = GameObject.Find(data.m_spawnLocationName);
                // A name that matches no active object falls back to the monster position with a
                // warning.
                if (spawnLocationObj != null && spawnLocationObj.transform != null)
                {
                    Transform spawnLocationTxfm = spawnLocationObj.transform;
                    if (spawnLocationTxfm != null)
                    {
                        spawnLocation = spawnLocationTxfm.position;
                        spawnRotation = spawnLocationTxfm.rotation;
                        getMonsterInfo = false;
                    }
                }
                else
                {
                    Logger.LogWarning("Dialog", string.Format("Spawn location with name \"{0}\" not found, attempting to use monster position instead", data.m_spawnLocationName));
                }
            }

            // If no monster transform exists either, the location stays at Vector3.zero with
            // identity rotation.
            if (getMonsterInfo)
            {
                if (MonoSingleton<BaseClient>.HasInstance
                    && MonsterClient.Instance.MonsterDataCache != null
                    && MonsterClient.Instance.MonsterDataCache.Transform != null)
                {
                    spawnLocation = MonsterClient.Instance.MonsterDataCache.Transform.position;
                    spawnRotation = MonsterClient.Instance.MonsterDataCache.Transform.rotation;
                }
                else
                {
                    Logger.LogWarning("Dialog", "No monster transform available, using origin");
                }
            }
            
            // With no valid point in the radius band, the anchor position itself is used
            // unchanged.
            Vector3? randPos = spawnMgr.GetSpawnPositionInArea( spawnLocation, data.m_minRadius, data.m_maxRadius, true );
            
            if (randPos.HasValue)
            {
            	spawnLocation = randPos.Value;
            }

            GameObject newObject = spawnMgr.SpawnObject(data.m_prefab, spawnLocation, spawnRotation, data.m_ignoreSpawnLimit);
            if (newObject == null)
            {
                Logger.LogError("Dialog", string.Format("Failed to spawn instance from prefab \"{0}\"", data.m_prefab.name));
                // Returning here abandons any remaining entries in m_units, unlike the continue
                // used for validation failures.
                return;
            }

            DataCacheBehavior dataCache = newObject.GetComponent<DataCacheBehavior>();
            if (dataCache == null)
            {
                Logger.LogError("Dialog", string.Format("Expected DataCacheBehavior no found on \"{0}\"", newObject.name));
                return;
            }
            
            if (dataCache.MonsterLevelingBehavior)
            {
                // Mathf.Max clamps the level to at least 1, so a configured 0 or -2 becomes 1.
                dataCache.MonsterLevelingBehavior.SetLevel(Mathf.Max(data.m_level, 1));
            }
            
            // Only minion actors are registered, together with the new object's event manager.
            if ( dataCache.ActorData.m_ActorType == ActorType.AT_Minion )
            {
            	MonsterClient.Instance.CreeplingManager.RegisterCreepling(newObject,dataCache.EventMgr);
            }
        }
    }
}
