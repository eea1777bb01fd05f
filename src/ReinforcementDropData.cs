/*
 * A component whose m_dropPrefab is the prefab that DropItemData.DropObject returns.
 */
using UnityEngine;

[System.Serializable]
public class ReinforcementDropData : MonoBehaviour
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_dropPrefab = null;
}
