/*
 * Spawns a pooled debris object at the owner's position when TriggerDebris is called, using the
 * prefab and options from DebrisBehaviorTemplate. The debris either stays parented to the owner
 * and is tracked by the owner's DataCacheBehavior, or is detached into world space.
 */
using UnityEngine;

public class DebrisBehavior : BehaviorInstance
{
	protected DebrisBehaviorTemplate 	m_debrisTemplate;
	protected Transform 				m_ownerTransform;
	protected DataCacheBehavior 		m_dataCache;

	public bool DebrisEnabled { get; set; }

	public override void OnAddToWorld()
	{
		base.OnAddToWorld();
		DebrisEnabled = true;
		m_debrisTemplate = m_pTemplate as DebrisBehaviorTemplate;
		m_ownerTransform = gameObject.transform;
		m_dataCache = gameObject.GetComponent<DataCacheBehavior>();
	}

	public void TriggerDebris()
	{
		if (!DebrisEnabled || !m_ownerTransform || !m_debrisTemplate || !m_debrisTemplate.m_DebrisObject) return;
		var obj = MonoSingleton<BaseClient>.Instance.PoolManager.RequestObject(m_debrisTemplate.m_DebrisObject);
		if (obj)
		{
			Transform objTransform = obj.transform;
			objTransform.position = m_ownerTransform.position;
			if (m_debrisTemplate.m_bAttachToParent)
			{
				PoolManager.SetObjectParent(objTransform, m_ownerTransform);
				m_dataCache.AddAttachedObject(obj);
			}
			else 
			{
				PoolManager.SetObjectParent(objTransform, null);
				// Rotation is copied only for detached debris, and only when the template asks for
				// it; this code does not set the rotation of attached debris.
				if (m_debrisTemplate.m_bInheritParentRotation)
				{
					objTransform.rotation = m_ownerTransform.rotation;
				}
			}
		}
	}
}
