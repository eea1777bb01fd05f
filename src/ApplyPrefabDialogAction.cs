/*
 * Dialog action that spawns a pooled copy of a prefab at a fixed world position, either at once or
 * after a delay, and hands it back to the pool after its lifetime.
 */
using System;
using UnityEngine;
using Platform.Logging;

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class ApplyPrefabDialogAction : DialogAction
{
    public GameObject   m_prefab;
    public float        m_lifetime;
    public float        m_delay;
    public Vector3      m_position;

    public override void Execute(DialogUIData dialogData)
    {
        if (m_prefab == null)
        {
            Logger.LogWarning("Dialog", "ApplyPrefabDialogAction - no prefab set");
            return;
        }

        // Any nonzero delay, negative ones included, goes through the timer wheel; OnTimer reads
        // the fields when it fires, not when Execute ran.
        if (m_delay != 0f)
        {
            TimerWheel.sm_Instance.AddTimer(m_delay, false, false, OnTimer, null, false);
        }
        else
        {
            SpawnPrefab(m_prefab, m_position, m_lifetime);
        }
    }

    private void OnTimer(TimerWheel.Timer a_timer)
    {
        SpawnPrefab(m_prefab, m_position, m_lifetime);
    }

    public static void SpawnPrefab(GameObject prefab, Vector3 position, float lifetime)
    {
        GameObject obj = MonoSingleton<BaseClient>.Instance.PoolManager.RequestObject(prefab);

        // A null from the pool ends the spawn quietly; otherwise particles restart and a
        // TimedReturnObject is created and not kept.
        if (obj == null)
        {
            return;
        }

        obj.transform.position = position;

        PoolManager.RestartParticleSystems(obj);

        new PoolManager.TimedReturnObject(obj, lifetime);
    }
}
