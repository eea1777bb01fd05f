/*
 * Saved data listing resource prefabs that can drop, each entry with a drop percentage and a drop
 * amount. The table is just a list of such entries, with no lookup logic.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[Serializable]
public class ResourceDropDataTableEntry
{
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	public GameObject m_resourcePrefab;
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	public float m_dropPercentage = 1.0f;
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	public int m_dropAmount = 1;
}

[Serializable]
public class ResourceDropDataTable
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<ResourceDropDataTableEntry> m_resourceEntries = new List<ResourceDropDataTableEntry>();
	
};
