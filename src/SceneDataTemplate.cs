/*
 * Stores a scene's list of occupant prefabs, each paired with enable flags and values for
 * overriding post-ability wait time and ability trigger range; only the list itself is marked
 * PF_SAVE.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Game/Behaviors/SceneDataTemplate")]
public class SceneDataTemplate : MonoBehaviour
{
	[PropertyFlags (PropertyFlags.PF_SAVE)]
	public List<SceneOccupantData> m_occupantData = new List<SceneOccupantData>();
}

[Serializable]
public class SceneOccupantData
{
	public GameObject m_prefab;
	//Overrides for animation waittime
	public bool m_fWaitAfterAbilityEnabled;
	public float m_fWaitAfterAbilityOverride;
	//Overrides for ability trigger range
	public bool m_fConsiderationRangeEnabled;
	public float m_fConsiderationRangeOverride;
}
