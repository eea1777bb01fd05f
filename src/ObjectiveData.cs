/*
 * Saved actor data listing objective game objects, with two queries over that list. One matches
 * objectives by game object name. The other resolves each entry's ObjectiveID and checks whether
 * the client's objective tracker holds a matching instance that uses the arrow helper.
 */
using System.Collections.Generic;
using UnityEngine;

public class ObjectiveData : ExtendedActorData
{
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public List<GameObject>	m_IDList = new List<GameObject>();

	public ObjectiveData()
	{

	}

    public bool HasDestroyAllObjective()
    {
        if (m_IDList != null)
        {
            foreach (var objective in m_IDList)
            {
                if (objective != null)
                {
                    // Matching uses the exact game object name, and the first match returns true.
                    if (objective.name == "Objective_DestroyEveryBuilding")
                        return true;
                }
            }
        }
        return false;
    }

    public bool HasAssignedObjective()
    {
        if (m_IDList != null && m_IDList.Count > 0)
        {
            foreach (var objective in m_IDList)
            {
                // Destroyed or null entries are skipped before GetComponent.
                if (objective == null)
                    continue;
                var id = objective.GetComponent<ObjectiveID>();
                // Entries without an ObjectiveID component are skipped. The first tracked
                // objective that has m_useArrowHelper set and an equal ID returns true.
                if (id)
                {
                    foreach (BaseObjective bo in MonsterClient.Instance.ObjectiveTracker.m_objectiveInstanceList)
                    {
                        if (bo.m_useArrowHelper && bo.GetObjectiveData().GetObjectiveID() == id)
                            return true;
                    }
                }
            }
        }
        return false;
    }
}
