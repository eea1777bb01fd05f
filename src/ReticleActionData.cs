/*
 * Command action data holding one GameObject, null until ReticleObject is assigned.
 */
using UnityEngine;

public class ReticleActionData : CommandActionData
{
    protected GameObject m_reticleObject;

    public GameObject ReticleObject { get { return m_reticleObject; } set { m_reticleObject = value; } }
}
