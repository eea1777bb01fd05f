/*
 * Runs an attack as a coroutine: _Attack spawns ProjectilePrefab at ProjectileStartTransform,
 * gives the ProjectileBehavior on the spawned object or its children the target and this object as
 * owner, fires it, then plays m_attackSound.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine; 

public class AttackAction : MonoBehaviour 
{   
	// The point of origin for all spawned projectiles.
	public Transform                            ProjectileStartTransform = null;
	
	// The projectile prefab to use when spawning a new projectile.
	public GameObject                           ProjectilePrefab = null;

    public SpecificSoundGroup                   m_attackSound = new SpecificSoundGroup();
	
	public GameObject GetProjectilePrefab()
	{
		return ProjectilePrefab;
	}

    public void SetProjectilePrefab(GameObject a_newProjectilePrefab)
    {
        ProjectilePrefab = a_newProjectilePrefab;
    }
	
	public IEnumerator _Attack(Transform a_targetTransform)
	{
		if (ProjectilePrefab != null)
		{
			// Make sure there is a valid ProjectileStartTransform.
			if (ProjectileStartTransform == null)
			{
				// Falls back to this object's own transform and keeps it, so later attacks skip
				// this check.
				ProjectileStartTransform = this.gameObject.transform;
			}
            GameObject projObj = Instantiate(ProjectilePrefab, ProjectileStartTransform.position, ProjectileStartTransform.rotation) as GameObject;
			if (projObj == null)
			{
				// Returning here also skips the attack sound, which plays only when a projectile
				// was fired or no prefab is set.
				yield break;
			}
            
            ProjectileBehavior baseProj = projObj.GetComponentInChildren<ProjectileBehavior>();
			if (baseProj == null)
			{
				yield break;
			}     

            baseProj.Target = a_targetTransform.gameObject;
            baseProj.Owner = this.gameObject;

			baseProj.FireProjectile();
		}

        AudioManager.Instance().Play(this.gameObject, m_attackSound.m_soundGroup, m_attackSound.m_soundBank);
		
		yield return 0;
	}
}
