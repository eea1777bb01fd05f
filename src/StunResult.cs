/*
 * Stuns the effect's target. It adds a stun credited to the owner on the target's ActorData, stops
 * the target's movement, clears its active and passive abilities, and attaches a pooled stun
 * prefab to a named transform. UndoResult removes the stun for the same owner and returns the
 * prefab to the pool. It relies on the target cache, owner and stun object that RunResult stored,
 * so undo must follow a run on the same instance.
 */
using System;
using UnityEngine;
using Platform;

/**
* Creepling Will Be stunned.
**/
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class StunResult : MonsterResult
{
	[PropertyFlags(PropertyFlags.PF_SAVE)] public GameObject m_stunPrefab = null;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public string m_sStunAttachTransform = string.Empty;
	
	protected DataCacheBehavior m_targetCache = null;
	protected GameObject m_stunObject = null;
	protected GameObject m_owner = null;
	
	public StunResult()
	{
		
	}
	
	public override MonsterResult Clone()
	{
		StunResult clone = new StunResult();
		// The prefab and the attach transform name are copied to the clone.
		clone.m_stunPrefab = m_stunPrefab;
		clone.m_sStunAttachTransform = m_sStunAttachTransform;
		return clone;
	}
	
	public override bool RunResult(EventParticipant a_participant)
	{
		if (a_participant == null)
		{
			return false;
		}
		
		if (!TestConditions(a_participant))
		{
			return false;
		}
		
		EffectEventData data = a_participant.GetDataByType<EffectEventData>();
		
		if (data == null)
		{
			return false;
		}
		
		GameObject target = data.GetTarget();
		m_owner = data.GetOwner();
		if (target == null)
		{
			return false;
		}
		
		m_targetCache = target.GetComponentInChildren<DataCacheBehavior>();

		if ((m_targetCache == null) ||
			(m_targetCache.ActorData == null) ||
			(m_targetCache.AgentBehavior == null))
		{
			return false;
		}

		// A dead or knocked-back target counts as handled: true is returned without stunning it.
		if ((m_targetCache.ActorData.IsDead) ||
			(m_targetCache.AgentBehavior.IsKnockedBack()))
		{
			return true;
		}

		m_targetCache.ActorData.AddStun(m_owner);
		// Stop navmesh
		if (m_targetCache.AgentBehavior)
		{
			m_targetCache.AgentBehavior.StopMoving();
		}

		// Turn off any toggled actives and passives
		if (m_targetCache.AbilityBehavior)
		{
			m_targetCache.AbilityBehavior.ClearActiveAbility(true);
			m_targetCache.AbilityBehavior.ClearPassiveAbilities(true, false);
			m_targetCache.AbilityBehavior.ForceEnd();
		}

		if (m_stunPrefab != null)
		{
			m_stunObject = MonoSingleton<BaseClient>.Instance.PoolManager.RequestObject(m_stunPrefab);
			if (m_stunObject != null)
			{
				Transform attachTransform = null;
				// An empty name, or one the cache cannot resolve, attaches the effect to the
				// target's root transform.
				if (String.IsNullOrEmpty(m_sStunAttachTransform))
				{
					attachTransform = target.transform;
				}
				else
				{
					attachTransform = m_targetCache.GetTransform(m_sStunAttachTransform);
					if(attachTransform == null)
					{
						attachTransform = target.transform;
					}
				}
				Transform objTransform = m_stunObject.transform;
				// Position is set before parenting and forward after it, so the effect sits on the
				// attach point and faces the attach point's direction.
				objTransform.position = attachTransform.position;
				PoolManager.SetObjectParent(objTransform, attachTransform);
				objTransform.forward = attachTransform.forward;
				PoolManager.RestartParticleSystems(m_stunObject);
			}
		}

		return true;
	}
	
	public override bool UndoResult()
	{
		if (m_targetCache != null && m_targetCache.ActorData != null)
		{
			m_targetCache.ActorData.RemoveStun(m_owner);
		}
		// The stun object goes back to the pool only while the client and its pool manager still
		// exist.
		if (MonoSingleton<BaseClient>.Instance != null && MonoSingleton<BaseClient>.Instance.PoolManager != null && m_stunObject != null)
		{
			MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(m_stunObject);
		}

		return true;
	}
}
