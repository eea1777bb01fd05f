/*
 * Actor data holding a list of target game objects, created either empty or as a copy of a given
 * list.
 */
using System.Collections.Generic;
using UnityEngine;

public class SavedTargetData : ExtendedActorData
{
    public SavedTargetData()
    {
        Targets = new List<GameObject>();
    }

    public SavedTargetData(List<GameObject> a_targetList)
    {
        // Copying keeps later changes to a_targetList out of Targets; a null argument throws
        // ArgumentNullException.
        Targets = new List<GameObject>(a_targetList);
    }

	public List<GameObject> Targets
    {
        get;
        set;
    }

    ~SavedTargetData()
    {
        Targets.Clear();
    }
}
