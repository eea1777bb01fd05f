using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Reflection;

/// <summary>
/// Tracks live instance counts per template id and per tag hash, and gates pooled spawns on those
/// limits. Counts change only through the pool manager's request and remove callbacks, so listening
/// to the pool must be set up before limits mean anything.
/// </summary>
public class SpawnManagerBehavior : BehaviorInstance, IPoolManagerListener
{
    protected PoolManager m_poolManager;
    protected List<SpawnTracker> m_trackingList = new List<SpawnTracker>();
    protected Dictionary<int, SpawnTracker> m_trackingDictionary = new Dictionary<int, SpawnTracker>();
    protected List<SpawnerBehavior> m_spawnerList = new List<SpawnerBehavior>();

    // list of classes that derive from SpawnTracker
    protected List<SpawnTracker> m_trackerTypeList = new List<SpawnTracker>();

    // hashtable of tags from template id
    protected Dictionary<int, int> m_tagDictionary = new Dictionary<int, int>();

    // list of typed lists for our reinforcement wave behaviors
    private Dictionary<string, List<Vector3>> m_spawnPointList = new Dictionary<string, List<Vector3>>();

    public override void OnAddToWorld()
    {
        SpawnManagerBehaviorTemplate spawnManagerTemplate = m_pTemplate as SpawnManagerBehaviorTemplate;
        if(!spawnManagerTemplate)
            return;

        foreach (SpawnTracker tracker in spawnManagerTemplate.m_trackingList)
            m_trackingList.Add(tracker);

        // Register all the self contained trackers
        foreach (SpawnTracker spawnTracker in m_trackingList)
        {
            // Initialize runs before ID is read, so ID is assumed to be set up by it. Trackers
            // whose ID stays 0 are kept for dumping but never enforce a limit. A duplicate nonzero
            // ID throws from Dictionary.Add.
            spawnTracker.Initialize();
            if (spawnTracker.ID != 0)
                m_trackingDictionary.Add(spawnTracker.ID, spawnTracker);
        }

        // look for classes derived from SpawnTracker
        List<Type> derivedTypes = GameUtils.FindAllDerivedTypes<SpawnTracker>();

        // One instance of each derived type is created only to call GetIdFromObject, which maps a
        // spawned object to the key it is counted under. These probe instances are never added to
        // the tracking dictionary themselves.
        if (derivedTypes.Count > 0)
        {
            foreach (Type type in derivedTypes)
            {
                // This needs a public parameterless constructor on every derived type; otherwise
                // CreateInstance throws and setup stops partway.
                object obj = Activator.CreateInstance(type);
                MethodInfo method = obj.GetType().GetMethod("GetIdFromObject", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                if (method != null)
                {
                    m_trackerTypeList.Add((SpawnTracker)obj);
                }
            }
        }

        // register with the pool manager
        if (MonsterClient.Instance != null)
        {
            MonsterClient.Instance.SpawnManager = this;
            m_poolManager = MonsterClient.Instance.PoolManager;

            if (m_poolManager == null)
            {
                // The client exists but its pool manager does not yet, so keep polling once per
                // second until it does.
                StartCoroutine("WaitForPoolManager");
            }
            else m_poolManager.AddListener(this);
        }
        else StartCoroutine("WaitForClient");
    }

    protected IEnumerator WaitForClient()
    {
        // Polls the base singleton but then reads MonsterClient.Instance, so the two are expected
        // to refer to the same object.
        while (MonoSingleton<BaseClient>.Instance == null)
            yield return new WaitForSeconds(1);

        MonsterClient.Instance.SpawnManager = this;
        m_poolManager = MonsterClient.Instance.PoolManager;

        if (m_poolManager == null)
        {
            StartCoroutine("WaitForPoolManager");
        }
        else m_poolManager.AddListener(this);
    }

    protected IEnumerator WaitForPoolManager()
    {
        // wait for pool manager instance to appear
        while (MonoSingleton<BaseClient>.Instance.PoolManager == null)
            yield return new WaitForSeconds(1);

        m_poolManager = MonoSingleton<BaseClient>.Instance.PoolManager;
        m_poolManager.AddListener(this);
    }

    /// <summary>
    /// Every probe maps the object to its own id, so one object can raise several counters, for
    /// example a template counter and a tag counter. Ids with no tracker are ignored.
    /// </summary>
    public void OnPoolObjectRequested(GameObject a_addedObject)
    {
        if (!a_addedObject)
            return;

        foreach (SpawnTracker spawnTracker in m_trackerTypeList)
        {
            if (spawnTracker == null)
                continue;

            int id = spawnTracker.GetIdFromObject(a_addedObject);

            SpawnTracker tracker = null;
            m_trackingDictionary.TryGetValue(id, out tracker);

            if (tracker != null)
            {
                tracker.AddInstance();
            }
        }
    }

    /// <summary>
    /// Mirrors the requested callback so counts fall by the same trackers they rose by.
    /// </summary>
    public void OnPoolObjectRemoved(GameObject a_addedObject)
    {
        if (!a_addedObject)
            return;

        foreach (SpawnTracker spawnTracker in m_trackerTypeList)
        {
            if (spawnTracker == null)
                continue;

            int id = spawnTracker.GetIdFromObject(a_addedObject);

            SpawnTracker tracker = null;
            m_trackingDictionary.TryGetValue(id, out tracker);

            if (tracker != null)
            {
                tracker.RemoveInstance();
            }
        }
    }

    /// <summary>
    /// Checks, in order: the pool has a free object, every referenced dependent object can spawn
    /// too (recursively), and no tracker mapped from this object is at its limit. Referenced
    /// objects that reference each other recurse without end.
    /// </summary>
    public bool CanSpawnObject(GameObject a_object)
    {
        bool retState = m_poolManager != null && m_poolManager.ObjectsAvailable(a_object) > 0;
        
		// check dependent objects!
		if(retState)
		{
            SpawnObjectReference objectsToTest = a_object.GetComponent<SpawnObjectReference>();
            
            if (objectsToTest != null && objectsToTest.m_objects != null && objectsToTest.m_objects.Count > 0)
            {
                foreach (GameObject obj in objectsToTest.m_objects)
				{
                    if (!CanSpawnObject(obj))
						return false;
				}
			}

            foreach (SpawnTracker spawnTracker in m_trackerTypeList)
            {
                if (spawnTracker == null)
                    continue;

                int id = spawnTracker.GetIdFromObject(a_object);

                if (!CanSpawnObject(id))
                {
                    retState = false;
                    break;
                }
            }
		}

		return retState;
	}

    /// <summary>
    /// Ids with no tracker have no limit, so this returns true for them.
    /// </summary>
    public bool CanSpawnObject(int m_nObjectId)
    {
        bool retState = true;

        SpawnTracker tracker = null;
        if (m_trackingDictionary.TryGetValue(m_nObjectId, out tracker))
        {
            retState = !(tracker.AtMaxInstances());
        }

        return retState;
    }

    public int GetNumInstances(GameObject a_object)
    {
        int retNumSpawned = 0;

        // find template id
        TemplateID template = a_object.GetComponentInChildren<TemplateID>();

        // get the count of instances we've spawned of this type so far.
        if (template != null)
        {
            retNumSpawned = GetNumInstances((int)template);
        }

        return retNumSpawned;
    }

    public int GetNumInstances(int m_nTemplateId)
    {
        int retNumSpawned = 0;

        SpawnTracker tracker = null;
        if (m_trackingDictionary.TryGetValue(m_nTemplateId, out tracker))
        {
            retNumSpawned = tracker.Instances;
        }

        return retNumSpawned;
    }

    /// <summary>
    /// A null transform yields null, and no spawn takes place.
    /// </summary>
    public GameObject SpawnObject(int a_templateId, Transform a_transform, bool a_ignoreLimit = false)
    {
        if (!a_transform)
            return null;

        return SpawnObject(a_templateId, a_transform.position, a_transform.rotation, a_ignoreLimit );
    }

    public GameObject SpawnObject(GameObject a_prefab, Transform a_transform, bool a_ignoreLimit = false)
    {
        if (!a_transform)
            return null;

        return SpawnObject(a_prefab, a_transform.position, a_transform.rotation, a_ignoreLimit );
    }

    public GameObject SpawnObject(GameObject a_prefab, Vector3 a_vLocation, Quaternion a_rotation, bool a_ignoreLimit = false)
    {
        if (!a_prefab)
            return null;
    
        // The limit result is computed before the TemplateID check, but a prefab without
        // TemplateID still returns null either way.
        bool spawn = a_ignoreLimit || CanSpawnObject(a_prefab);
        
        TemplateID template = a_prefab.GetComponent<TemplateID>();
        if(template == null)
            return null;

        if (spawn)
        {
            GameObject resultObject = SpawnObject((int)template, a_vLocation, a_rotation, a_ignoreLimit);

            // Only objects that actually come out of the pool get wired to the reinforcement
            // wave's death and mind-control events.
            EventManager eventManager = resultObject == null ? null : resultObject.GetComponent<EventManager>();
            if (eventManager != null)
            {
                ReinforcementWaveBehavior reinforcementWaveBehavior = MonsterClient.Instance.ReinforcementWaveBehavior;
                if (null != reinforcementWaveBehavior)
                {
                    eventManager.RegisterForEvent(Events.EVENT_DEATH, new EventManager.EventHandler(reinforcementWaveBehavior.OnReinforcementDeath));
                    eventManager.RegisterForEvent(Events.EVENT_ON_MIND_CONTROL, new EventManager.EventHandler(reinforcementWaveBehavior.OnReinforcementMindControl));
                }
            }
            
            return resultObject;
        }
        else
        {
            ReinforcementWaveBehavior reinforcementWaveBehavior = MonsterClient.Instance.ReinforcementWaveBehavior;
            if (null != reinforcementWaveBehavior)
            {
                // When the limit blocks a spawn, the reinforcement wave is told to drop its
                // pending entry for this prefab name.
                reinforcementWaveBehavior.RemoveDestroyObjectById(a_prefab.name, MonsterClient.Instance.CurrentMonster);
            }
        }
        return null;
    }

    public GameObject SpawnObject(int a_templateId, Vector3 a_vLocation, Quaternion a_rotation, bool a_ignoreLimit = false )
    {
        if (a_templateId >= 0 && m_poolManager != null)
        {
			// With a_ignoreLimit the pool is asked even when empty, and it is passed the same
			// flag, presumably to allow growth.
			if(a_ignoreLimit || m_poolManager.ObjectsAvailable((uint)a_templateId) > 0)
			{
				int tagId = 0;
				GameObject newObject = null;
				
				// The tag hash for a template is learned only by pulling a real object once. That
				// object is handed back before the limits are checked, so it is not counted. If the
				// request fails, the empty tag's hash is cached for good.
				if(m_tagDictionary.TryGetValue(a_templateId, out tagId) == false)
				{
					string tagForObject = string.Empty;
					
					newObject = m_poolManager.RequestObject((uint)a_templateId, null, a_vLocation, false, a_ignoreLimit);
					if(newObject)
					{
						tagForObject = newObject.tag;
						m_poolManager.ReturnObject(newObject);
						newObject = null;
					}
					
					tagId = (int)HashAlgorithms.DJBHash(tagForObject);
					
					m_tagDictionary.Add(a_templateId, tagId);
				}
				
				// Both the template limit and the tag-group limit must have room, for example a
				// limit of 3 on the tag "Enemy" blocks a fourth unit of any template carrying that
				// tag.
				if(a_ignoreLimit || (CanSpawnObject(a_templateId) && CanSpawnObject(tagId)) )
				{
                    if (newObject == null)										
                        newObject = m_poolManager.RequestObject((uint)a_templateId, null, a_vLocation, false, a_ignoreLimit);
					
                    // ActorData is now getting inited in PoolManager
                    DataCacheBehavior dataCacheBehavior = newObject.GetComponent<DataCacheBehavior>();
                    // Requires a DataCacheBehavior on every pooled object; both parts must be
                    // present before reused actor state is reset.
                    if (dataCacheBehavior.AbilityBehavior && dataCacheBehavior.ActorData)
                    {
                        dataCacheBehavior.ActorData.Reset();
                        dataCacheBehavior.AbilityBehavior.RefreshAbilities();
                    }

                    return DoSpawn(newObject, a_vLocation, a_rotation);
				}
				else if(newObject)
				{
					m_poolManager.ReturnObject(newObject);
				}
			}
        }
        
        return null;
    }

    protected GameObject DoSpawn(GameObject a_spawnedObject, Vector3 a_vLocation, Quaternion a_rotation)
    {
        if (a_spawnedObject != null)
        {
            // Placement happens before OnAddToWorld and the spawn event, so listeners see the
            // final position.
            a_spawnedObject.transform.position = a_vLocation;
            a_spawnedObject.transform.rotation = a_rotation;

            // Restart all particle systems one by one, works around a unity bug.
            PoolManager.RestartParticleSystems(a_spawnedObject);

            CoreObject coreObject = a_spawnedObject.GetComponent<CoreObject>();
            if (coreObject != null)
                coreObject.OnAddToWorld();

            // broadcast game wide event
            EventData eventData = new EventData();
            EventManager.NotifyEvent(a_spawnedObject, Events.EVENT_ON_UNIT_SPAWN, eventData);
        }

        return a_spawnedObject;
    }

    /// <summary>
    /// Retrieves a position from within a given donut around the center position, making sure it is pathable
    /// </summary>
    /// <returns>True if it found a position to use, false if it failed.</returns>
    /// <param name="a_centerPosition">The center point of the radius.</param>
    /// <param name="a_minRadius">Minimum size of the donut.</param>
    /// <param name="a_maxRadius">Maximum size of the donut.</param>
    /// <param name="a_forcePathable">Whether or not to ensure that the position is reachable by the meek.</param>
    public Vector3? GetSpawnPositionInArea(Vector3 a_centerPosition, float a_minRadius, float a_maxRadius, bool a_forcePathable = false)
    {
        GameTileMap tileMap = MonsterClient.Instance.TileMap;
        if (tileMap == null)
        {
            return null;
        }

        // Return a random point
        Vector3 monsterPosition = MonsterClient.Instance.CurrentMonster.transform.position;

        // try 15 times to find an open space
        int lastLoopTryCount = 0;
        // Tries 1 to 7 use the given radius. Tries 8 to 15 each widen the max radius by 15 more,
        // for example a max of 10 reaches 130 on the last try. A min radius above the max depends
        // on GlobalRangedValue's handling.
        while (lastLoopTryCount++ < 15)
        {
            // after some amount of failures, ramp up the size of the area:
            if (lastLoopTryCount > 7)
            {
                a_maxRadius += 15.0f;
            }

            float distance = RandomNumber.GlobalRangedValue(a_minRadius, a_maxRadius);
            float angle = RandomNumber.GlobalRangedValue(0.0f, Mathf.PI * 2);

            Vector3 randomOffset = Vector3.zero;
            // Angle 0 maps to +z, and the angle increases toward -x.
            randomOffset.x = -distance * (float)Math.Sin(angle);
            randomOffset.z = distance * (float)Math.Cos(angle);


            Vector3 resultPosition = a_centerPosition + randomOffset;
            GameTileInfo selectionTile = tileMap.Template.GetTileInfo(tileMap.GetCoord(resultPosition));
            if (null != selectionTile && !selectionTile.IsOccupied && !selectionTile.IsMovementBlocked(MoveToBehaviorTemplate.MovementLayer.Ground, false))
            {
                Vector3 pushTowardsCenter;

                // Push the start position towards the circle without actually entering any obstacles
                if (tileMap.GroundNavTree.CalculateObstaclePushVector(2.0f, resultPosition, out pushTowardsCenter) == true)
                {
                    resultPosition += pushTowardsCenter;
                }

                // Reachability is tested from the pushed position to the current monster, not to
                // the center, so a_forcePathable assumes the monster is the reference point.
                if (a_forcePathable && !MonsterClient.Instance.TileMap.GetQuad(MoveToBehaviorTemplate.MovementLayer.Ground).CanNavigateBetween(resultPosition, monsterPosition))
                    continue;

                // Height comes from ground height instead of terrain to avoid spawning on a cliff
                resultPosition.y = MonsterClient.Instance.GroundHeight;
                return resultPosition;
            }
        }

        return null;
    }

    /// <summary>
    /// Gets a list of spawn positions in a donut around the center position, attempting to keep them separate from each other.
    /// </summary>
    /// <returns>The spawn positions in area.</returns>
    /// <param name="a_numPositions">Number of positions to give back.</param>
    /// <param name="a_centerPosition">Position to search around.</param>
    /// <param name="a_minRadius">Inner size of the donut.</param>
    /// <param name="a_maxRadius">Outer size of the donut.</param>
    /// <param name="a_minDistanceBetweenSpawns">Do not allow spawns to be closer to each other than this distance.</param>
    /// <param name="a_forcePathable">Whether or not to ensure that the position is reachable by the player.</param>
    public List<Vector3> GetSpawnPositionsInArea(int a_numPositions, Vector3 a_centerPosition, float a_minRadius, float a_maxRadius, float a_minDistanceBetweenSpawns, bool a_forcePathable)
    {
        List<Vector3> returnList = new List<Vector3>();

        // Fewer than a_numPositions may be returned: a slot is dropped when every try failed or
        // stayed too close. A valid spot that lands exactly on the center is dropped too.
        for(int i = 0; i < a_numPositions; ++i)
        {
            Vector3 finalPosition = a_centerPosition;

            // Try to get a valid spawn that isn't too close to another
            int tryCount = 0;
            while (tryCount++ < 15)
            {
                Vector3? firstCheckPosition = GetSpawnPositionInArea(a_centerPosition, a_minRadius, a_maxRadius, a_forcePathable);

                if (firstCheckPosition == null)
                {
                    // Failed to find, fallback to center position
                    firstCheckPosition = a_centerPosition;
                }

                bool tooClose = false;
                foreach(Vector3 checkPos in returnList)
                {
                    // Too close to a previous position, try again
                    if (Vector3.Distance(firstCheckPosition.Value, checkPos) < a_minDistanceBetweenSpawns)
                    {
                        tooClose = true;
                        break;
                    }
                }

                if (tooClose == true)
                    continue;

                finalPosition = firstCheckPosition.Value;
                break;
            }

            // Did find something, add it
            if (finalPosition != a_centerPosition)
            {
                returnList.Add(finalPosition);
            }
        }

        return returnList;
    }

    /// <summary>
    /// Retrieves all the spawn positions for the reinforcement behavior with an id.
    /// </summary>
    /// <returns>The spawn positions associated with this id</returns>
    /// <param name="a_spawnId">Reinforcement id to search for.</param>
    public List<Vector3> GetSpawnPositionsById(string a_spawnId)
    {
        List<Vector3> retVal;

        m_spawnPointList.TryGetValue(a_spawnId, out retVal);
        
        // Null for an unknown id, not an empty list.
        return retVal;
    }

    public void AddTrackedObject( int a_nMaxInstances, GameObject a_object )
    {
        if (!a_object)
            return;

        SpawnedObjectTracker objectTracker = new SpawnedObjectTracker(a_nMaxInstances, a_object);
        // Add throws if a tracker with the same ID is already registered.
        if (objectTracker != null)
            m_trackingDictionary.Add(objectTracker.ID, objectTracker);
    }

    public void AddTrackedTag(int a_MaxInstances, string a_tagId)
    {
        if (string.IsNullOrEmpty(a_tagId))
            return;

        SpawnedTagTracker tagTracker = new SpawnedTagTracker(a_MaxInstances, a_tagId);
        // Add throws if this tag is already tracked.
        if (tagTracker != null)
            m_trackingDictionary.Add(tagTracker.ID, tagTracker);
    }

    public void RemoveTrackedObject(int a_templateId)
    {
        if (m_trackingDictionary.ContainsKey(a_templateId))
        {
            m_trackingDictionary.Remove(a_templateId);
        }
    }

    public void RemoveTrackedTag(string a_tagName)
    {
        // Must use the same DJBHash as the spawn path so the removed key matches the key the tag
        // was tracked under.
        int tagId = (int)HashAlgorithms.DJBHash(a_tagName);
        RemoveTrackedTag(tagId);
    }

    public void RemoveTrackedTag(int a_tagId)
    {
        if (m_trackingDictionary.ContainsKey(a_tagId))
        {
            m_trackingDictionary.Remove(a_tagId);
        }
    }

    public void RegisterSpawner(SpawnerBehavior a_spawner)
    {
        if( !m_spawnerList.Contains(a_spawner))
            m_spawnerList.Add(a_spawner);
    }

    public void UnRegisterSpawner(SpawnerBehavior a_spawner)
    {
        m_spawnerList.Remove(a_spawner);
    }

    public void AddReinforcementSpawnPoint(string a_spawnId, Vector3 a_spawnLocation)
    {
        // add it
        if (m_spawnPointList.ContainsKey(a_spawnId))
        {
            m_spawnPointList[a_spawnId].Add(a_spawnLocation);
        }
        else
        {
            List<Vector3> spawnListForId = new List<Vector3>();
            spawnListForId.Add(a_spawnLocation);
            m_spawnPointList.Add(a_spawnId, spawnListForId);
        }
    }

    public void DumpTrackingData()
    {
        // Only template-defined trackers are dumped; trackers added at runtime are not listed
        // here.
        foreach (SpawnTracker spawnTracker in m_trackingList)
        {
            if (spawnTracker != null)
            {
                spawnTracker.DumpData();
            }
        }
    }
}
