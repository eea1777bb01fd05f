/*
 * Notified when a pooled GameObject is requested from or removed from a pool.
 */
using UnityEngine;

public interface IPoolManagerListener
{
    void OnPoolObjectRequested(GameObject a_addedObject);

    void OnPoolObjectRemoved(GameObject removedObject);
}
