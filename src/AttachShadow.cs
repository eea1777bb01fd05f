/*
 * Once a prefab is attached, copies the configured near clip plane, far clip plane and field of
 * view onto its Projector component, and does nothing if the prefab or its Projector is missing.
 */
using UnityEngine;

public class AttachShadow : AttachPrefabToTransform
{
	/////////////////////////////////////////
	// PUBLIC
	/////////////////////////////////////////
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_nearClipPlane = 1.0f;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_farClipPlane = 16.0f;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fieldOfView = 110.0f;
	
	protected override void OnPrefabAttached()
	{
		if(AttachedPrefab == null)
			return;
		
		var projector = AttachedPrefab.GetComponent<Projector>();
		if(projector == null)
			return;
		
		projector.nearClipPlane = m_nearClipPlane;
		projector.farClipPlane = m_farClipPlane;
		projector.fieldOfView = m_fieldOfView;
	}
}
