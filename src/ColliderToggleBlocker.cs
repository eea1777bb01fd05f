/*
 * Every frame, turns back on any collider of this object, as cached in Start, that was disabled.
 */
using UnityEngine;

public class ColliderToggleBlocker : MonoBehaviour {

	private Collider[] m_colliders;

	void Start () {
		m_colliders = gameObject.GetComponents<Collider>();
	}
	
	// Update is called once per frame
	void Update () {
		foreach (Collider col in m_colliders)
		{
			if (!col.enabled)
			{
				col.enabled = true;
			}
		}
	}
}
