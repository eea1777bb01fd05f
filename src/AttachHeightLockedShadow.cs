/*
 * Pins an attached pooled prefab to the attach transform's position, but never above a clamp
 * height. Attaching caches both transforms, computes the clamp and enables the component.
 * Detaching clears them, so the next LateUpdate disables the component. LateUpdate copies the
 * position every frame, or only once when updateOnce is set.
 */
using UnityEngine;

public class AttachHeightLockedShadow : AttachPrefabToTransform
{
	/////////////////////////////////////////
	// PUBLIC
	/////////////////////////////////////////
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_walkableOffset = 0.0f;
	
	public bool updateOnce = false;
	
	
	/////////////////////////////////////////
	// PRIVATE
	/////////////////////////////////////////
	
	Transform m_attachedPrefabTransform = null;
	Transform m_attachTransform = null;
	float m_clampedY = 0.0f;
	bool m_validated = false;
	
	protected override void OnPrefabAttached()
	{
		if(AttachedPrefab == null)
		{
			return;
		}
		
		m_attachTransform = GetTransform();
		m_attachedPrefabTransform = AttachedPrefab.transform;
		// The clamp is the MonsterClient ground height plus m_walkableOffset, or the offset alone
		// otherwise; a ground height of 2 and an offset of 0.5 give 2.5, so an owner at y 4 puts
		// the prefab at 2.5.
		m_clampedY = MonoSingleton<BaseClient>.HasInstance && MonoSingleton<BaseClient>.Instance is MonsterClient ? MonsterClient.Instance.GroundHeight + m_walkableOffset : m_walkableOffset;
		m_validated = m_attachedPrefabTransform != null && m_attachTransform != null;
		enabled = true;
	}
	
	protected override void OnPrefabDetached(GameObject a_instance)
	{
		m_attachTransform = null;
		m_attachedPrefabTransform = null;
		m_validated = false; 
	}
	
	void LateUpdate()
	{
		if(!m_validated)
		{
			enabled = false;
			return;
		}
		
		Vector3 pos = m_attachTransform.position;
		// The shadow is clamped while the owner is above the clamp; below it the shadow follows
		// the owner.
		if(pos.y > m_clampedY)
		{
			pos.y = m_clampedY;
		}
		m_attachedPrefabTransform.position = pos;
		
		if(updateOnce)
			enabled = false;
	}
}
