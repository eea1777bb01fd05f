/*
 * Shifts this renderer's material render queue by m_queueOffset once at start.
 */
using UnityEngine;

public class ObjectRenderQueueSorting : MonoBehaviour {

    public int m_queueOffset = 0;

    void Start()
    {
        renderer.material.renderQueue += m_queueOffset;
    }

}
