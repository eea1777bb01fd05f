/*
 * Lists prefabs that must also be spawnable before CanSpawnObject allows spawning the object
 * carrying this component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class SpawnObjectReference : MonoBehaviour
{
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	public List<GameObject> m_objects = new List<GameObject>();
	
	public SpawnObjectReference()
	{
	}
}
