/*
 * Holds the serialized SpawnTracker list that SpawnManagerBehavior copies and initializes when it
 * is added to the world.
 */
using System;
using UnityEngine;

[System.Serializable]
[PropertyFlags( PropertyFlags.PF_SAVE )]
public class SpawnManagerBehaviorTemplate : BehaviorTemplate
{
    public SerializedList m_trackingList = new SerializedList(typeof(SpawnTracker));
 
    public override string BehaviorName ()
  {
        return "SpawnManagerBehavior";
  }

    public void OnPostLoad()
    {
        // Sets the element type again after loading.
        m_trackingList.SetListType(typeof(SpawnTracker));
    }
}
