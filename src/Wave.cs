/*
 * A component holding a list of GameObjects that make up a wave, with the class flagged for
 * saving.
 */
using System.Collections.Generic;
using UnityEngine;

[PropertyFlags(PropertyFlags.PF_SAVE)]
public class Wave : MonoBehaviour
{
	public List< GameObject > m_WaveComposition = new List<GameObject>();
}
