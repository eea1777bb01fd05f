/*
 * Command action data holding a GameObject and an integer timer id, exposed through read-write
 * properties.
 */
using UnityEngine;

public class PrefabActionData : CommandActionData
{
    protected GameObject m_effectObject;
    /// <summary>
    /// Stays zero until DetachTimerId is assigned.
    /// </summary>
    protected int m_detachTimerId;

    public GameObject EffectObject { get { return m_effectObject; } set { m_effectObject = value; } }
    public int DetachTimerId { get { return m_detachTimerId; } set { m_detachTimerId = value; } }

}
