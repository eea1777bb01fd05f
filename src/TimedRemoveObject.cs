using UnityEngine;
using System.Collections;

/// <summary>
/// Simple component that will remove the gameobject it is attached to after a certain time has elapsed.
/// </summary>
public class TimedRemoveObject : MonoBehaviour 
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public float m_removeTimer = 5.0f;

    void Start()
    {
        // Started by name so Reset can stop it by the same name.
        StartCoroutine("RemoveObjectCoroutine");
    }

    private void Reset()
    {
        StopCoroutine("RemoveObjectCoroutine");
        StartCoroutine("RemoveObjectCoroutine");
    }

    /// <summary>
    /// Called when the pool hands the object out again, which restarts the countdown for the reused
    /// object.
    /// </summary>
    private void PoolManagerReset()
    {
        Reset();
    }

    IEnumerator RemoveObjectCoroutine()
    {
        yield return new WaitForSeconds(m_removeTimer);
        // Pooled objects go back to the pool and are never destroyed. Other objects are destroyed
        // at once.
        if(MonoSingleton<BaseClient>.Instance != null && MonoSingleton<BaseClient>.Instance.PoolManager.IsPooledObject(this.gameObject))
        {
            MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(this.gameObject);
        }
        else
        {
            DestroyImmediate(this.gameObject);
        }
    }
}
