/*
 * Spawns a list of prefabs at a game object over time. SpawnObjectsOverTimeResult picks the owner
 * or the target from EffectEventData and hands the list to a new SpawnObjectsOverTime. Its Start
 * schedules one timer-wheel callback per entry. Each callback takes the prefab from the pool and
 * places it at the target's position and rotation, optionally on the ground and parented to the
 * target. Per-entry delays are either independent or cumulative.
 */
using System;
using Platform;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class SpawnObjectData
{
	[PropertyFlags(PropertyFlags.PF_SAVE)] public GameObject m_object;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public float m_spawnTime;
	/// <summary>
	/// Upper bound of a random extra delay added to m_spawnTime; zero gives a fixed delay.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)] public float m_spawnTimeRange;
	
	public SpawnObjectData() {}
}

[Serializable]
public class SpawnObjectsOverTimeResult : MonsterResult
{
	[PropertyFlags(PropertyFlags.PF_SAVE)] public List<SpawnObjectData> m_spawnObjects = new List<SpawnObjectData>();
	[PropertyFlags(PropertyFlags.PF_SAVE)] public bool m_sequential = false;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public bool m_attachToParent = false;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public bool m_targetSelf = false;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public bool m_forceToGround = false;

	public SpawnObjectsOverTimeResult()
	{

	}

	public override MonsterResult Clone()
	{
		SpawnObjectsOverTimeResult clone = new SpawnObjectsOverTimeResult();

		clone.m_sequential = m_sequential;
		// A new list that holds the same SpawnObjectData instances, so an edit to an entry shows
		// in both results.
		clone.m_spawnObjects = new List<SpawnObjectData>(m_spawnObjects);
		clone.m_attachToParent = m_attachToParent;
		clone.m_targetSelf = m_targetSelf;
		clone.m_forceToGround = m_forceToGround;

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

		GameObject target = m_targetSelf ? data.GetOwner() : data.GetTarget();
		if (target == null)
		{
			return false;
		}

		// The spawner stays reachable only through the timer callbacks that reference its
		// SpawnObject method.
		SpawnObjectsOverTime spawner = new SpawnObjectsOverTime();
		spawner.Start(target, m_spawnObjects, m_sequential, m_attachToParent, m_forceToGround);

		return true;
	}
}

public class SpawnObjectsOverTime
{
	protected GameObject Target { get; set; }
	protected Transform TargetTransform { get; set; }
	protected bool AttachToTarget { get; set; }
	protected bool ForceToGround { get; set; }
	
	public SpawnObjectsOverTime()
	{

	}

	public void Start(GameObject a_target, List<SpawnObjectData> a_spawnData, bool a_sequential, bool a_attachToTarget, bool a_forceToGround)
	{
		if ( a_target == null || a_spawnData == null || a_spawnData.Count == 0 )
		{
			return;
		}

		Target = a_target;
		TargetTransform = a_target.transform;
		AttachToTarget = a_attachToTarget;
		ForceToGround = a_forceToGround;

		float spawnTime = 0.0f;

		foreach(SpawnObjectData spawnData in a_spawnData)
		{
			if ( spawnData == null )
			{
				continue;
			}

			// Example with two entries at 1s and 2s and no range: sequential mode gives timers at
			// 1s and 3s, otherwise they fire at 1s and 2s.
			float timerTime = spawnTime + spawnData.m_spawnTime + UnityEngine.Random.Range(0.0f, spawnData.m_spawnTimeRange);

			if ( a_sequential )
			{
				spawnTime = timerTime;
			}

			// The prefab travels on the timer as its data object and is read back in SpawnObject.
			TimerWheel.sm_Instance.AddTimer(timerTime, false, false, SpawnObject, spawnData.m_object);
		}
	}

	public void SpawnObject(TimerWheel.Timer a_timer)
	{
		// Uses Unity's null check, so a destroyed target drops any spawns still pending.
		if ( Target == null )
		{
			return;
		}

		GameObject prefab = a_timer.m_dataObject as GameObject;

		if ( prefab == null )
		{
			return;
		}

		GameObject obj = MonsterClient.Instance.PoolManager.RequestObject( prefab );
		if ( obj == null )
		{
			return;
		}

		Vector3 spawnPos = TargetTransform.position;

		if ( ForceToGround )
		{
			spawnPos.y = MonsterClient.Instance.GroundHeight;
		}

		Transform objTransform = obj.transform;
		objTransform.position = spawnPos;
		objTransform.rotation = TargetTransform.rotation;

		CoreObject coreObj = obj.GetComponent<CoreObject>();
		if (coreObj != null)
		{
			coreObj.OnAddToWorld();
		}


		if ( AttachToTarget )
		{
			PoolManager.SetObjectParent(objTransform, TargetTransform);
		}

		PoolManager.RestartParticleSystems(obj);
	}
}
