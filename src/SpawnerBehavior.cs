using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A spawning building: units it makes appear at its own spawn points, and it registers with the
/// sector's SpawnManager while enabled. Results adjust its wave time through
/// m_modifiedTimeBetweenWaves.
/// </summary>
public class SpawnerBehavior : MonoBehaviour
{
	public List<Transform> m_spawnPoints = new List<Transform>();

	/// <summary>
	/// Seconds added to (or, when negative, taken from) the time between waves.
	/// </summary>
	public float m_modifiedTimeBetweenWaves = 0.0f;

	private Dictionary<Transform, GameObject> m_occupants = new Dictionary<Transform, GameObject>();

	protected void OnEnable()
	{
		if (MonsterClient.HasInstance && MonsterClient.Instance.SpawnManager != null)
		{
			MonsterClient.Instance.SpawnManager.RegisterSpawner(this);
		}
	}

	protected void OnDisable()
	{
		if (MonsterClient.HasInstance && MonsterClient.Instance.SpawnManager != null)
		{
			MonsterClient.Instance.SpawnManager.UnRegisterSpawner(this);
		}
	}

	/// <summary>
	/// A spawn point whose last unit is gone (or inactive), or null when all are in use. With no
	/// spawn points the spawner's own transform is the one point.
	/// </summary>
	public Transform GetAvailableSpawnPoint()
	{
		if (m_spawnPoints.Count == 0)
		{
			return IsFree(transform) ? transform : null;
		}
		foreach (Transform point in m_spawnPoints)
		{
			if (point != null && IsFree(point))
			{
				return point;
			}
		}
		return null;
	}

	public GameObject SpawnUnit(GameObject a_unitToSpawn, Transform a_spawnPoint)
	{
		if (a_unitToSpawn == null || a_spawnPoint == null)
		{
			return null;
		}
		GameObject unit = MonsterClient.Instance.SpawnManager.SpawnObject(a_unitToSpawn, a_spawnPoint.position, a_spawnPoint.rotation);
		if (unit != null)
		{
			m_occupants[a_spawnPoint] = unit;
		}
		return unit;
	}

	private bool IsFree(Transform a_point)
	{
		GameObject occupant;
		return !m_occupants.TryGetValue(a_point, out occupant) || occupant == null || !occupant.activeInHierarchy;
	}
}
