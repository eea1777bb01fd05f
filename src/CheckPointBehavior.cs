/*
 * At start it hides its spawn point object. When a Monster-tagged collider enters its trigger, it
 * passes that spawn point to the teleporter and reports itself to the objective tracker.
 */
using UnityEngine;

public class CheckPointBehavior : MonoBehaviour 
{
	public	Transform m_spawnPointObject;
	public	int m_rank = 1;
	
	private void Start()
	{
		if (m_spawnPointObject != null)
		{
			m_spawnPointObject.gameObject.SetActive(false);
		}
	}
	
	private void OnTriggerEnter( Collider a_other )
	{
		if( a_other == null || a_other.gameObject == null || a_other.CompareTag( Constants.TAG_MONSTER ) == false )
		{
			return;
		}
		
		if( m_spawnPointObject != null )
		{
			MonsterClient.Instance.MonsterTeleporter.OnCheckPointEnter( m_spawnPointObject.gameObject ); 
		}
		
		MonsterClient.Instance.ObjectiveTracker.SetCheckPointReached( this );
	}
}
