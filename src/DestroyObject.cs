using UnityEngine;
using System.Collections;

/// <summary>
/// On destroy this spawns optional debris, then after a delay kills the object, returns it to the
/// pool, or destroys it.
/// </summary>
public class DestroyObject : MonoBehaviour
{
    [SerializeField]
    public GameObject m_destroyedPrefab = null;
    
    public bool m_selfDestruct = false;
    
    public float m_lifeTime = 10;
    
    public float m_delayDestroy = 0;
    
    public bool m_bKillObject;
    public bool m_bBypassDeathAction;

    public SpecificSoundGroup m_destroySound = new SpecificSoundGroup();

    protected bool m_bDestroyed = false;

    public float DelayDestroyOverride { get; set; }

    // Use this for initialization
    void Start()
    {
        DelayDestroyOverride = -1;

        if (m_selfDestruct)
        {
            // A lifetime of exactly 0 means a random 1 to 10 seconds. The chosen value is written
            // back, so later enables reuse it.
            if (m_lifeTime == 0)
            {
                m_lifeTime = Random.Range(1.0f, 10.0f);
            }

            // OnEnable calls Start, so this check stops a second timer when both run.
            if (!IsInvoking("DestroyGameObject"))
            {
                Invoke("DestroyGameObject", m_lifeTime);
            }
        }
    }

    void OnEnable()
    {
        Start();

        // Cleared on re-enable so a pooled object can be killed again.
        m_bDestroyed = false;
    }

    void OnDisable()
    {
        CancelInvoke("DestroyGameObject");

        // This string form only stops coroutines started by name, which DelayDestroy is.
        StopCoroutine("DelayDestroy");
    }

    public void SelfDestruct()
    {
        CancelInvoke("DestroyGameObject");
        DestroyGameObject();
    }

    // Proper damage kill function
    public void DestroyGameObject()
    {
        //If a destructable version of the mesh has been set
        if (m_destroyedPrefab != null)
        {
            AudioManager.Instance().Play(gameObject, m_destroySound.m_soundGroup, m_destroySound.m_soundBank);

            // Pool it if possible. We still want to play the destroyed version even when in instant death mode.
            GameObject spawnedDestroyedPrefab;
            if (MonoSingleton<BaseClient>.HasInstance && MonoSingleton<BaseClient>.Instance.PoolManager != null)
            {
                spawnedDestroyedPrefab = MonoSingleton<BaseClient>.Instance.PoolManager.RequestObject(m_destroyedPrefab, null);
                if (spawnedDestroyedPrefab != null)
                {
                    // Only the pooled copy is placed here; a copy made in the other branch already
                    // takes its position from Instantiate.
                    spawnedDestroyedPrefab.transform.position = transform.position;
                }
            }
            else
            {
                // Shouldn't get here, but simply to ensure the destroyed prefabs get spawned in all cases.
                spawnedDestroyedPrefab = Instantiate(m_destroyedPrefab, transform.position, Quaternion.identity) as GameObject;
            }

            // Check for any particle systems on the prefab and ensure to restart them for correct emitting.
            PoolManager.RestartParticleSystems(spawnedDestroyedPrefab);
        }

		// copy paste from actortask_killself
		StartCoroutine( "DelayDestroy" );
    }


    public IEnumerator DelayDestroy()
	{
        // An override above 0 wins. An override of exactly 0 skips both waits, and only the
        // default -1 lets m_delayDestroy apply.
        if (DelayDestroyOverride > 0.0f)
        {
            yield return new WaitForSeconds(DelayDestroyOverride);
        }
        else if (m_delayDestroy > 0 && DelayDestroyOverride < 0)
		{
			yield return new WaitForSeconds( m_delayDestroy );
		}

        // Kill runs once per enable. A second call after the kill falls through to pooling or
        // Destroy.
        if (m_bKillObject && m_bDestroyed == false)
        {
            m_bDestroyed = true;

            if (m_bBypassDeathAction == true)
            {
                DataCacheBehavior cache = gameObject.GetComponent<DataCacheBehavior>();

                if (cache && cache.DamageBehavior)
                {
                    // Must be set before KillObject so the kill skips the death action.
                    cache.DamageBehavior.BypassDeathAction = true;
                }
            }

            MonsterClientUtility.KillObject(gameObject, gameObject, false, false);
        }
        else if (MonoSingleton<BaseClient>.Instance != null && MonoSingleton<BaseClient>.Instance.PoolManager.IsPooledObject(gameObject))
        {
            MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }
}
