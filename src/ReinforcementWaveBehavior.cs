/*
 * Runs timed reinforcement waves from the template's wave list and keeps a tally of spawned
 * reinforcement names that opens all doors once it is empty. OnAddToWorld builds a time-sorted
 * queue of warning and spawn events. Update counts down: a warning event rolls a weighted drop
 * through GetWaveDrop, and the next spawn event spawns it through SpawnWave. SpawnWave picks a
 * center, spawn offsets and positions, then SpawnWaveObjects places the units over time.
 * SpawnReinforcementWave is a direct entry point that can also fill m_openCloseReinforcementList;
 * deaths, mind control, pool shortfalls and a periodic scan shrink that list.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ReinforcementWaveBehavior : BehaviorInstance
{
	/// <summary>
	/// Seconds between scans for surviving reinforcements once the event queue is empty; also the
	/// base of the scan delay that SpawnReinforcementWave sets.
	/// </summary>
	private const float DEFAULT_SCAN_DELAY = 5.0f;

	/// <summary>
	/// Kept sorted by Time so index 0 is always the next event; Update relies on this order to work
	/// out the gap to the following event.
	/// </summary>
	protected List<ReinforcementWaveEvent> m_waveEvents = new List<ReinforcementWaveEvent>();
	/// <summary>
	/// One entry per expected reinforcement unit name, and duplicates are allowed; each death, mind
	/// control or unspawnable unit removes one entry, and an empty list opens all doors.
	/// </summary>
	public List<string> m_openCloseReinforcementList = new List<string>();
	protected ReinforcementWaveBehaviorTemplate m_template = null;
	protected GameObject m_warningUI = null;

	protected bool m_paused = false;
	/// <summary>
	/// Countdown in seconds to the head event; it can go slightly negative, and that overshoot is
	/// carried into the next gap.
	/// </summary>
	protected float m_timeToNextEvent = 0.0f;
	/// <summary>
	/// Time.timeSinceLevelLoad value after which the next survivor scan may run.
	/// </summary>
	protected float m_nextScanTime = 0.0f;
	
	/// <summary>
	/// Added to 1 to scale the countdown speed: 0.5 makes events arrive 1.5 times as fast, and -1
	/// stops the countdown.
	/// </summary>
	protected float m_rateModifier = 0.0f;

	/// <summary>
	/// Drop rolled when a warning fires; it is held until the next spawn event uses it and resets
	/// it to null.
	/// </summary>
	protected WaveDrop m_nextWaveToDrop = null;
	
	/// <summary>
	/// Set by the latest SpawnReinforcementWave call; the death and mind-control handlers only
	/// shrink the tally while it is true.
	/// </summary>
	private bool m_addRemovePrefabs = false;

	/// <summary>
	/// One prefab and the count rolled for it within a chosen drop.
	/// </summary>
	public class WaveDropEntry
	{
		public int m_amountToDrop = 0;
		public GameObject m_dropPrefab = null;
	}

	/// <summary>
	/// m_totalAmountToDrop is the sum of the entries' counts and sets how many spawn offsets and
	/// positions are requested.
	/// </summary>
	public class WaveDrop
	{
		public int m_totalAmountToDrop = 0;
		public List<WaveDropEntry> m_waveDropEntries = new List<WaveDropEntry>();
	}

	public bool Paused
	{
		get { return m_paused; }
		set { m_paused = value; }
	}

	public float TimeRemaining
	{
		get { return m_timeToNextEvent; }
	}
	
	public float CurrentWarningTime
	{
		// Warning time of the wave that owns the next queued event, or 0 when the queue is empty.
		get { return m_waveEvents.Count <= 0 ? 0.0f : m_waveEvents[0].Wave.m_warningTime; }
	}
	
	public float RateModifier
	{
		get { return m_rateModifier; }
		set { m_rateModifier = value; }
	}
	
	private void Start()
	{
	}

	private void Update()
	{
		// Nothing advances while paused, before a client and game manager exist, or after the game
		// has ended.
		if (m_paused || !MonoSingleton<BaseClient>.HasInstance || MonsterClient.Instance.GameManager == null || MonsterClient.Instance.GameManager.IsGameEnded())
		{
			return;
		}

		m_timeToNextEvent -= Time.deltaTime * (1.0f + m_rateModifier);

		if (m_waveEvents.Count != 0 && m_timeToNextEvent <= 0)
		{
			ReinforcementWaveEvent wave_event = m_waveEvents[0];

			float current_event_time = wave_event.Time;
			// A recurring wave reuses the same event object: it is pushed one period later and the
			// queue is resorted, so the wave's warning and spawn events keep their spacing. A
			// one-shot event is removed instead.
			if (wave_event.Wave.m_recurringSpawnTime > 0.0f)
			{
				wave_event.Time += wave_event.Wave.m_recurringSpawnTime;
				m_waveEvents[0] = wave_event;
				m_waveEvents.Sort(new ReinforcementWaveEventComparer());
			}
			else
			{
				m_waveEvents.RemoveAt(0);
			}

			// Any warning UI ends when the next event fires, whether that event is the spawn or
			// another wave's warning.
			StopWarning();
			if (wave_event.Warning)
			{
				StartWarning(wave_event.Wave);
			}
			else
			{
				// A spawn event only spawns when an earlier warning rolled a drop; a spawn with no
				// drop held spawns nothing.
				if (m_nextWaveToDrop != null)
				{
					AudioManager.Instance().Play(MonsterClient.Instance.SectorConstants.m_reinforcementSpawnSoundGroup.m_soundGroup);
					// The ignore-limit flag is false here, so timed waves respect spawn limits.
					StartCoroutine(SpawnWave(wave_event.Wave, m_nextWaveToDrop, false));
					m_nextWaveToDrop = null;
				}
			}

			if (m_waveEvents.Count > 0)
			{
				// The gap to the new head event is added rather than assigned so the overshoot
				// carries over: with a warning at 25 and a spawn at 30, a warning that fires at
				// -0.1 leaves 4.9 seconds.
				m_timeToNextEvent = m_timeToNextEvent + (m_waveEvents[0].Time - current_event_time);
			}
			else
			{
				// With nothing left to fire, the countdown stops until Paused is set to false
				// again.
				m_paused = true;
			}
		}

		// The survivor scan runs only after the queue has emptied, and at most once per
		// DEFAULT_SCAN_DELAY.
		if (m_waveEvents.Count == 0 && Time.timeSinceLevelLoad > m_nextScanTime)
		{
			m_nextScanTime = Time.timeSinceLevelLoad + DEFAULT_SCAN_DELAY;
			if (m_openCloseReinforcementList.Count > 0)
			{
				bool found_reinforcement = false;
				GameObject[] gameObjectList = GameObject.FindGameObjectsWithTag(Constants.TAG_HUMAN);
				foreach (GameObject gameObject in gameObjectList)
				{
					string objectName = gameObject.name;
					
					// Drops the last 7 characters, the length of "(Clone)", so instance names
					// match the prefab names stored in the list.
					if (objectName.Contains("(Clone)"))
					{
						objectName = objectName.Substring(0, objectName.Length - 7);
					}
					
					if (m_openCloseReinforcementList.Contains(objectName))
					{
						found_reinforcement = true;
						break;
					}
				}
				
				// No human-tagged object matches a listed name, so the whole tally is dropped and
				// the doors are opened.
				if(!found_reinforcement)
				{
					ClearDestroyObjectsById();
				}
			}
		}

	}
	
	public override void OnAddToWorld()
	{
		base.OnAddToWorld();
		// Starts paused; the countdown begins only once Paused is set to false.
		m_paused = true;
		m_template = m_pTemplate as ReinforcementWaveBehaviorTemplate;
		if (m_template == null)
		{
			return;
		}

		if (m_template.m_reinforcements.Count > 0)
		{
			CreateWarningUI();

			foreach (ReinforcementWave wave in m_template.m_reinforcements)
			{
				if (wave == null)
				{
					continue;
				}

				// A warning is queued only when it falls after time 0: an initial time of 30 with
				// a warning of 5 gives a warning at 25, while a warning of 30 or more gives none,
				// and that spawn then relies on some earlier warning having rolled a drop.
				if (wave.m_warningTime > 0.0f && wave.m_initialSpawnTime - wave.m_warningTime > 0.0f)
				{
					ReinforcementWaveEvent warning = new ReinforcementWaveEvent();
					warning.Time = wave.m_initialSpawnTime - wave.m_warningTime;
					warning.Warning =  true;
					warning.Wave = wave;
					m_waveEvents.Add(warning);
				}

				// A wave with an initial time of 0 or less gets no events, whether or not it
				// recurs.
				if (wave.m_initialSpawnTime > 0.0f)
				{
					ReinforcementWaveEvent spawn = new ReinforcementWaveEvent();
					spawn.Time = wave.m_initialSpawnTime;
					spawn.Warning = false;
					spawn.Wave = wave;
					m_waveEvents.Add(spawn);
				}
			}

			if (m_waveEvents.Count > 0)
			{
				m_waveEvents.Sort(new ReinforcementWaveEventComparer());
				// The countdown starts at the first event's offset, so event Times act as seconds
				// since counting began.
				m_timeToNextEvent = m_waveEvents[0].Time;
			}
		}
	}

	public void CreateWarningUI()
	{
		
	}

	protected void StartWarning(ReinforcementWave a_wave)
	{
		AudioManager.Instance().Play(MonsterClient.Instance.SectorConstants.m_reinforcementWarningSoundGroup.m_soundGroup);

		// The drop is rolled at warning time, and the view is told only when a drop exists.
		m_nextWaveToDrop = GetWaveDrop(a_wave);

		if (m_nextWaveToDrop != null)
		{
			MonsterClient.Instance.MonsterActorView.OnReinforcementsWarning(this);
		}
	}

	protected void StopWarning()
	{
		MonsterClient.Instance.MonsterActorView.OnReinforcementsWarningEnd();
	}
	
	public void StartSpawnReinforcementWave(ReinforcementWave a_wave, bool a_addRemovePrefabs)
	{
		StartCoroutine(SpawnReinforcementWave(a_wave, a_addRemovePrefabs));
	}

	public IEnumerator SpawnReinforcementWave(ReinforcementWave a_wave, bool a_addRemovePrefabs)
	{
		// Shared flag: a later call overwrites it, and the new value also governs units from
		// earlier calls.
		m_addRemovePrefabs = a_addRemovePrefabs;
		AudioManager.Instance().Play(this, MonsterClient.Instance.SectorConstants.m_reinforcementSpawnSoundGroup.m_soundGroup);

		// Rolls its own drop, independent of any drop held for the timed queue.
		WaveDrop drop_instance = GetWaveDrop(a_wave);
		if (drop_instance == null)
		{
			yield break;
		}
		
		// Each unit to spawn adds names to the tally. For an ability prefab this is the unit of
		// each spawn-unit action, which is also exempted from the spawn limit; otherwise it is the
		// prefab's own name.
		if(a_addRemovePrefabs)
		{
			foreach(WaveDropEntry entry in drop_instance.m_waveDropEntries)
			{
				if(entry.m_dropPrefab == null)
				{
					continue;
				}
				for(int i = 0; i < entry.m_amountToDrop; ++i)
				{
					bool added = false;
					AbilityBehaviorTemplate abilBehaviorTemp = entry.m_dropPrefab.GetComponent<AbilityBehaviorTemplate>();
					if(abilBehaviorTemp)
					{
						foreach(AbilityDataTemplate abilityDataTemp in abilBehaviorTemp.m_abilityDataList)
						{
							foreach(AbilityInstanceData abilityInstanceData in abilityDataTemp.m_AbilityTemplates)
							{
								AbilityTemplate abilityTemplate = abilityInstanceData.m_ability;
								if(abilityTemplate)
								{
									foreach(KeyFrame logicFrame in abilityTemplate.m_Action.GetKeyFrames())
									{
										foreach(SpawnUnitAction spawnAction in logicFrame.GetSpawnUnitActions())
										{
											if(spawnAction.m_pSpawnUnitResult.m_unitToSpawn) 
											{
												spawnAction.m_pSpawnUnitResult.m_ignoreSpawnLimit = true;
												m_openCloseReinforcementList.Add(spawnAction.m_pSpawnUnitResult.m_unitToSpawn.name);
												added = true;
											}
										}
									}
								}			
							}
						}
					}
					
					if(!added)
					{
						// this wasn't an ability, but we need to be able to revive these enemies too
						m_openCloseReinforcementList.Add(entry.m_dropPrefab.name);
					}
				}
			}
			
			// Wait before scanning for destroyed reinforcements.  This was an issue in the tutorial.
			float currentSpawnDelay = DEFAULT_SCAN_DELAY + a_wave.m_initialSpawnTime + a_wave.m_spawnWindowTime;
			// Pushes the next scan past the wave's delay and spawn window so the tally is not
			// cleared before units appear. An initial time of 2 and a window of 3 give at least 10
			// seconds from now, and Max keeps any later scan time already set.
			m_nextScanTime = Mathf.Max(m_nextScanTime, Time.timeSinceLevelLoad + currentSpawnDelay);
		}
		
		// Here m_initialSpawnTime is a delay from this call, not from map start.
		yield return new WaitForSeconds(a_wave.m_initialSpawnTime);
		
		// a_addRemovePrefabs also becomes the ignore-limit flag for these spawns.
		StartCoroutine(SpawnWave(a_wave, drop_instance, a_addRemovePrefabs));
	}

	protected IEnumerator SpawnWave(ReinforcementWave a_wave, WaveDrop a_waveDrop, bool a_ignoreLimit)
	{
		if (a_wave == null)
		{
			yield break;
		}
		
		// A missing monster, transform, pool manager or spawn manager ends the wave before
		// anything spawns.
		GameObject monster = (GameObject) MonsterClient.Instance.CurrentMonster;
		if (monster == null)
		{
			yield break;
		}
		
		Transform monsterTransform = monster.transform;
		if (monsterTransform == null)
		{
			yield break;
		}
		
		PoolManager poolManager = MonoSingleton<BaseClient>.Instance.PoolManager;
		if (poolManager == null)
		{
			yield break;
		}
		
		SpawnManagerBehavior spawnManager = MonsterClient.Instance.SpawnManager;
		if (spawnManager == null)
		{
			yield break;
		}
		
		Vector3 centerPosition = monsterTransform.position;
		// With m_usePointIdAsCenter set, a random registered point with that id replaces the
		// monster as the center; if there is no such point, the monster's position stays.
		if (a_wave.m_usePointIdAsCenter == true)
		{
			List<Vector3> possibleCenters = spawnManager.GetSpawnPositionsById(a_wave.m_reinforcementPointId);
			
			if(possibleCenters != null && possibleCenters.Count > 0)
			{
				centerPosition = possibleCenters[Random.Range(0, possibleCenters.Count)];
			}
		}
		
		// The center counts as valid only for an existing, unoccupied tile that does not block
		// ground movement; this decides the position fallbacks and whether the center itself may
		// take a unit.
		bool isCenterValidTile = true;
		GameTileInfo tile = MonsterClient.Instance.TileMap.Template.GetTileInfo(MonsterClient.Instance.TileMap.GetCoord(centerPosition));
		if(tile == null || tile.IsOccupied || tile.IsMovementBlocked(MoveToBehaviorTemplate.MovementLayer.Ground, false))
		{
			isCenterValidTile = false;
		}
		
		List<float> spawnTimes = GetSpawnTimes(a_wave.m_spawnWindowTime, a_waveDrop.m_totalAmountToDrop);
		List<Vector3> spawnPositions = GetSpawnPositions(spawnManager, a_wave, a_waveDrop.m_totalAmountToDrop, centerPosition, isCenterValidTile);
		
		StartCoroutine(SpawnWaveObjects(spawnManager, a_waveDrop, spawnTimes, spawnPositions, centerPosition, isCenterValidTile, a_ignoreLimit));
	}

	#region spawning helpers
	public List<float> GetSpawnTimes(float a_spawnWindowTime, int a_numberOfTimes)
	{
		List<float> spawnTimes = new List<float>();
		// With no window the list stays empty, and SpawnWaveObjects then spawns every unit without
		// waiting.
		if(a_spawnWindowTime > 0.0f)
		{
			// Counts down from a_numberOfTimes to 0, adding that many random offsets within the
			// window; sorting them lets the caller wait by differences.
			for(int i = a_numberOfTimes; --i>=0; )
			{
				spawnTimes.Add(RandomNumber.GlobalRangedValue(0.0f, a_spawnWindowTime));
			}
			spawnTimes.Sort();
		}
		return spawnTimes;
	}

	public List<Vector3> GetSpawnPositions(SpawnManagerBehavior a_spawnManager, ReinforcementWave a_wave, int a_numberOfPositions, Vector3 a_centerPosition, bool a_isCenterValidTilePos)
	{
		List<Vector3> spawnPositions = null;
		
		// Named spawn points are used directly only when the id is not already serving as the
		// center.
		if(a_wave.m_usePointIdAsCenter == false && a_wave.m_reinforcementPointId != null && a_wave.m_reinforcementPointId.Length > 0)
		{
			spawnPositions = a_spawnManager.GetSpawnPositionsById(a_wave.m_reinforcementPointId);
		}
		
		if(a_isCenterValidTilePos == true)
		{
			// This will attempt to find spawn points responsibly (not too close to other spawns, on grid)
			if(spawnPositions == null || spawnPositions.Count <= 0)
			{
				spawnPositions = a_spawnManager.GetSpawnPositionsInArea(a_numberOfPositions, a_centerPosition, a_wave.m_minimumDistance, a_wave.m_maximumDistance, a_wave.m_minimumDistanceFromOtherSpawns, true);
			}
		}
		
		// if our center is not a valid spawn position, we disregard spawns with other spawns
		// if our center is valid we force them to be on valid tiles
		if(spawnPositions == null || spawnPositions.Count <= 0)
		{
			spawnPositions = a_spawnManager.GetSpawnPositionsInArea(a_numberOfPositions, a_centerPosition, a_wave.m_minimumDistance, a_wave.m_maximumDistance, a_wave.m_minimumDistanceFromOtherSpawns, false);
			
			if(a_isCenterValidTilePos == false && spawnPositions.Count <= 0)
			{
				// With an invalid center and nothing found, the search widens to rings three and
				// nine times the maximum: a maximum of 10 tries 10 to 30, then 30 to 90.
				spawnPositions = a_spawnManager.GetSpawnPositionsInArea(a_numberOfPositions, a_centerPosition, a_wave.m_maximumDistance, a_wave.m_maximumDistance*3, a_wave.m_minimumDistanceFromOtherSpawns, false);
				if(spawnPositions.Count <= 0)
				{
					spawnPositions = a_spawnManager.GetSpawnPositionsInArea(a_numberOfPositions, a_centerPosition, a_wave.m_maximumDistance*3, a_wave.m_maximumDistance*9, a_wave.m_minimumDistanceFromOtherSpawns, false);
				}
			}
		}

		// The result may be empty; SpawnWaveObjects then uses the center or removes those units
		// from the tally.
		return spawnPositions;
	}
	
	public IEnumerator SpawnWaveObjects(SpawnManagerBehavior a_spawnManager, WaveDrop a_waveDrop, List<float> a_spawnTimes, List<Vector3> a_spawnPositions, Vector3 a_centerPosition, bool a_isCenterValidTilePos, bool a_ignoreLimit)
	{
		// The first wait is the first sorted offset itself, and later waits are gaps between
		// offsets: offsets 0.4, 1.0 and 1.7 wait 0.4, 0.6 and 0.7. With no positions it stays 0,
		// so the first unit comes at once.
		float timeToNextSpawn = 0.0f;
		if((a_spawnPositions != null && a_spawnPositions.Count > 0) && a_spawnTimes.Count > 0)
		{
			timeToNextSpawn = a_spawnTimes[0];
		}
		
		for (int index = 0; index < a_waveDrop.m_waveDropEntries.Count; ++index)
		{
			WaveDropEntry drop_entry = a_waveDrop.m_waveDropEntries[index];
			if (drop_entry == null)
			{
				continue;
			}
			
			GameObject spawnPrefab = drop_entry.m_dropPrefab;
			if (spawnPrefab == null)
			{
				// if we would have spawned something, we remove the spawn time
				for (int i = 0; i < drop_entry.m_amountToDrop && a_spawnTimes.Count > 0; ++i)
				{
					// Removing from the front keeps the remaining offsets lined up with the later
					// entries.
					a_spawnTimes.RemoveAt(0);
				}
				continue;
			}
			
			SpawnObjectReference spawnObjectReference = spawnPrefab.GetComponent<SpawnObjectReference>();
			// A SpawnObjectReference with exactly one object redirects the pool check and tally
			// name to that object, while SpawnObject below still receives the entry's own prefab.
			if(spawnObjectReference != null && spawnObjectReference.m_objects != null && spawnObjectReference.m_objects.Count == 1)
			{
				spawnPrefab = spawnObjectReference.m_objects[0];
			}
			
			int availableInPool = MonsterClient.Instance.PoolManager.ObjectsAvailable(spawnPrefab);
			
			// Units the pool cannot supply will never spawn, so their names leave the tally now
			// and the list can still reach zero.
			if(availableInPool < drop_entry.m_amountToDrop)
			{
				int notDroppedCount = drop_entry.m_amountToDrop - availableInPool;
				
				for(int i = 0; i < notDroppedCount; ++i)
				{
					RemoveDestroyObjectById(spawnPrefab.name, MonsterClient.Instance.CurrentMonster);
				}
			}
			
			// Spawns at most as many units as the pool holds.
			for (int wave_index = 0; wave_index < Mathf.Min(drop_entry.m_amountToDrop, availableInPool); ++wave_index)
			{
				if (drop_entry.m_dropPrefab == null)
				{
					// if we would have spawned something, we remove the spawn time
					if(a_spawnTimes.Count > 0)
					{
						a_spawnTimes.RemoveAt(0);
					}
					continue;
				}
				
				// Waits first, then works out the gap to the next offset before removing the
				// current one.
				if(a_spawnTimes.Count > 0)
				{
					yield return new WaitForSeconds(timeToNextSpawn);
					
					if(a_spawnTimes.Count > 1)
					{
						timeToNextSpawn = a_spawnTimes[1] - a_spawnTimes[0];
					}
					a_spawnTimes.RemoveAt(0);
				}
				
				// Positions are drawn at random without replacement, with y set to the ground
				// height. Once they run out, a valid center takes the unit; otherwise the unit is
				// skipped and its name removed from the tally.
				Vector3 position = a_centerPosition;
				if(a_spawnPositions != null && a_spawnPositions.Count > 0)
				{
					int randomChoice = UnityEngine.Random.Range(0, a_spawnPositions.Count);
					position = a_spawnPositions[randomChoice];
					a_spawnPositions.RemoveAt(randomChoice);
					
					position.y = MonsterClient.Instance.GroundHeight;
					
					a_spawnManager.SpawnObject(drop_entry.m_dropPrefab, position, Quaternion.identity, a_ignoreLimit);
				}
				else if(a_isCenterValidTilePos == true)
				{
					position.y = MonsterClient.Instance.GroundHeight;
					
					a_spawnManager.SpawnObject(drop_entry.m_dropPrefab, position, Quaternion.identity, a_ignoreLimit);
				}
				else
				{
					RemoveDestroyObjectById(drop_entry.m_dropPrefab.name, MonsterClient.Instance.CurrentMonster);
				}
			}
		}
	}
	#endregion

	#region Revive Reinforcements on death to keep accurate open and close tally
	/// <summary>
	/// Handles a reinforcement's death. In tally mode it removes one entry for the unit's prefab
	/// name, then unregisters both handlers from that unit, using the client's behavior instance,
	/// so no later event from that unit reaches these handlers.
	/// </summary>
	public void OnReinforcementDeath(EventParticipant a_participant, Events a_event)
	{
		DeathData deathData = a_participant.GetDataByType<DeathData>();

		if(m_addRemovePrefabs)
		{
			// Remove from object unit id from open close
			string unitName = deathData.GetSource().name;
			
			if (unitName.Contains("(Clone)"))
			{
				unitName = unitName.Substring(0,unitName.Length - 7);
			}
			
			RemoveDestroyObjectById(unitName, deathData.GetKiller());
		}

		if(deathData != null && deathData.GetSource())
		{		
			EventManager eventManager = deathData.GetSource().GetComponent<EventManager>();
			if(eventManager)
			{
				ReinforcementWaveBehavior reinforcementWaveBehavior = MonsterClient.Instance.ReinforcementWaveBehavior;
				if(reinforcementWaveBehavior)
				{
					eventManager.UnregisterEvent(Events.EVENT_DEATH, new EventManager.EventHandler(reinforcementWaveBehavior.OnReinforcementDeath));
					eventManager.UnregisterEvent(Events.EVENT_ON_MIND_CONTROL, new EventManager.EventHandler(reinforcementWaveBehavior.OnReinforcementMindControl));
				}
			}
		}
	}
	
	/// <summary>
	/// Treats mind control like a death for the tally, keyed on the controlled unit's name.
	/// </summary>
	public void OnReinforcementMindControl(EventParticipant a_participant, Events a_event)
	{
		MindControlData mindControlData = a_participant.GetDataByType<MindControlData>();
		
		if(m_addRemovePrefabs)
		{
			// Remove from object unit id from open close
			string unitName = mindControlData.GetControlled().name;
			
			if (unitName.Contains("(Clone)"))
			{
				unitName = unitName.Substring(0,unitName.Length - 7);
			}
			
			RemoveDestroyObjectById(unitName, mindControlData.GetController());
		}
		
		if(mindControlData != null && mindControlData.GetControlled() != null)
		{		
			EventManager eventManager = mindControlData.GetControlled().GetComponent<EventManager>();
			if(eventManager)
			{
				ReinforcementWaveBehavior reinforcementWaveBehavior = MonsterClient.Instance.ReinforcementWaveBehavior;
				if(reinforcementWaveBehavior)
				{
					eventManager.UnregisterEvent(Events.EVENT_DEATH, new EventManager.EventHandler(reinforcementWaveBehavior.OnReinforcementDeath));
					eventManager.UnregisterEvent(Events.EVENT_ON_MIND_CONTROL, new EventManager.EventHandler(reinforcementWaveBehavior.OnReinforcementMindControl));
				}
			}
		}
	}
	
	/// <summary>
	/// Removes one matching entry if present; whenever the list is empty afterwards, all doors
	/// open, even if nothing was removed.
	/// </summary>
	public void RemoveDestroyObjectById(string a_name, GameObject a_killer)
	{
		m_openCloseReinforcementList.Remove(a_name);
		if (m_openCloseReinforcementList.Count <= 0)
		{
			OpenCloseDoorBehavior.OpenAll();
		}
	}
	
	/// <summary>
	/// Opens the doors only when there was something to clear.
	/// </summary>
	private void ClearDestroyObjectsById()
	{
		if (m_openCloseReinforcementList.Count > 0)
		{
			m_openCloseReinforcementList.Clear();
			OpenCloseDoorBehavior.OpenAll();
		}
	}
	#endregion

	/// <summary>
	/// Weighted pick: the weights are summed, a number from 1 to the total is rolled, and the first
	/// item whose running sum reaches it wins. With weights 3 and 1, rolls up to 3 pick the first
	/// item and 4 picks the second.
	/// </summary>
	public WaveDrop GetWaveDrop(ReinforcementWave a_wave)
	{
		WaveDrop drop = null;

		if (a_wave.m_randomWaveList == null || a_wave.m_randomWaveList.Count == 0)
		{
			return drop;
		}

		int chance = 0;
		foreach (RandomWave item in a_wave.m_randomWaveList)
		{
			// A negative weight is flipped in place on the wave data itself.
			if (item.m_dropChance < 0)
			{
				item.m_dropChance *= -1;
			}

			chance += item.m_dropChance;
		}

		RandomWave single_drop = null;

		int random_number = NGUITools.RandomRange(1, chance);
		int running_probability = 0;
		foreach (RandomWave item in a_wave.m_randomWaveList)
		{
			running_probability += item.m_dropChance;

			if (random_number <= running_probability)
			{
				single_drop = item;
				break;
			}
		}

		// No item is picked if the roll is above every running sum.
		if (single_drop == null)
		{
			return null;
		}

		if (single_drop.m_dropItems == null)
		{
			return null;
		}

		drop = new WaveDrop();

		foreach (DropItemData data in single_drop.m_dropItems)
		{
			WaveDropEntry entry = new WaveDropEntry();
			entry.m_amountToDrop = GetRandomDropAmount(data);
			// DropObject may be null; such entries still count toward the total and later only use
			// up spawn offsets.
			entry.m_dropPrefab = data.DropObject;
			drop.m_totalAmountToDrop += entry.m_amountToDrop;
			drop.m_waveDropEntries.Add(entry);
		}

		return drop;
	}

	/// <summary>
	/// Normalizes the range in place, flipping negatives and swapping a min that is above the max,
	/// then rolls inclusively. A min of 5 and max of 2 become 2 to 5, and the +1 makes 5 reachable
	/// because integer Random.Range excludes its upper bound.
	/// </summary>
	public int GetRandomDropAmount(DropItemData a_dropData)
	{
		if (a_dropData.m_minDropAmountInc < 0)
		{
			a_dropData.m_minDropAmountInc *= -1;
		}

		if (a_dropData.m_maxDropAmountInc < 0)
		{
			a_dropData.m_maxDropAmountInc *= -1;
		}

		if (a_dropData.m_minDropAmountInc > a_dropData.m_maxDropAmountInc)
		{
			int temp = a_dropData.m_minDropAmountInc;
			a_dropData.m_minDropAmountInc = a_dropData.m_maxDropAmountInc;
			a_dropData.m_maxDropAmountInc = temp;
		}

		return UnityEngine.Random.Range(a_dropData.m_minDropAmountInc, a_dropData.m_maxDropAmountInc + 1);
	}
}
