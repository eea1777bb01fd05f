/*
 * Registers this object's position under m_spawnId with the client's spawn manager, checking once
 * a second until the spawn manager exists.
 */
using UnityEngine;
using System.Collections;

public class ReinforcementSpawnPointBehavior : MonoBehaviour
{
	public string m_spawnId;
	
	public void Start()
	{
		StartCoroutine("WaitForSpawnManager");
	}

	protected IEnumerator WaitForSpawnManager()
	{
		while(MonsterClient.Instance.SpawnManager == null)
		{
			yield return new WaitForSeconds(1.0f);
		}
		
		MonsterClient.Instance.SpawnManager.AddReinforcementSpawnPoint(m_spawnId, transform.position);
	}
}
