/*
 * In Awake, sets a fixed render queue on shared materials, either on this object's renderer or,
 * when applyToChildren is set, on each direct child's renderer.
 */
using UnityEngine;

public class SetRenderQueue : MonoBehaviour
{
    public int queue = 3000;
    public bool applyToChildren;
    /// <summary>
    /// Raises the awake event.
    /// </summary>
    void Awake()
    {
        if (renderer && renderer.sharedMaterial && !applyToChildren)
        {
            // Changing sharedMaterial affects every object that uses that material.
            renderer.sharedMaterial.renderQueue = queue;
        }
        else
        {
            if (applyToChildren)
            {
                foreach (Transform child in transform)
                    if (child.renderer && child.renderer.sharedMaterial)
                        child.renderer.sharedMaterial.renderQueue = queue;
            }
            else
            {
                print("No renderer found on this GameObject. Check the applyToChildren box to apply settings to children " + gameObject.name);
            }
        }


    }
}
