/*
 * Spawns a temporary effect as a sibling of this object, under the same parent, and destroys it
 * after m_effectsLifetime seconds.
 */
using UnityEngine;

public class SpawnEffect : MonoBehaviour
{
    public GameObject m_effectPrefab;
    public float m_xAdjustment;
    public float m_yAdjustment;
    public float m_zAdjustment;
    public float m_effectsLifetime = 0.5f;

    public void PlaySpawnEffect()
    {
        if (m_effectPrefab != null)
        {
            GameObject effectInstance = Instantiate(m_effectPrefab, transform.position, Quaternion.identity) as GameObject;
            if (effectInstance == null)
            {
                return;
            }
            // The offsets are added to this object's local position. Because the effect shares its
            // parent, local (2,0,0) with m_xAdjustment 1 places the effect at local (3,0,0).
            Vector3 transformPos = new Vector3(gameObject.transform.localPosition.x + m_xAdjustment, gameObject.transform.localPosition.y + m_yAdjustment, gameObject.transform.localPosition.z + m_zAdjustment);
            Transform effectTransform = effectInstance.transform;
            effectTransform.parent = transform.parent;
            effectTransform.localPosition = transformPos;
            // After reparenting, local rotation and scale are reset, so the effect is aligned and
            // sized relative to the shared parent.
            effectTransform.localRotation = Quaternion.identity;
            effectTransform.localScale = Vector3.one;
            Destroy(effectInstance, m_effectsLifetime);
        }
    }
}
