/*
 * Spawns a pooled effect prefab at a node on the owner, at the reticle, or at the owner itself. It
 * then either attaches the effect to that transform or places it free in the world with the chosen
 * rotation and scale. RunCommand stores a PrefabActionData in the context and, when m_timelineID
 * is set, an extended-data entry under its hash. Stop uses both to return the object and cancel a
 * pending detach timer, and DetachFromParent is that timer's callback. The treasure subclass swaps
 * in the reward's effect prefab before running the same steps.
 */
using UnityEngine;
using System;
using Platform.Logging;

public class ApplyPrefabAction : KeyFrameAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_effectPrefab;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_effectLifetime;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_sTransformId = string.Empty;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bAttachToParent = false;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bInheritParentRotation = false;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bInheritParentScale = false;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bUseRandomRotation = false;

	[ToolTip("If the parent has an Elemental Node Behavior, the prefab will be scaled according to the size of the explosion radius")]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bScalePerElementalNode = false;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_fReleaseTime = 0.0f;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bApplyAtReticle = false;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_timelineID = string.Empty;

	protected int m_hashedTimelineID = 0;

	/// <summary>
	/// Holds only the object from the latest RunCommand; GetAppliedEffect exposes it and Stop
	/// returns it to the pool.
	/// </summary>
	private GameObject m_appliedEffect = null;

	public void DetachFromParent(TimerWheel.Timer a_timer)
	{
		if (null == a_timer.m_dataObject)
		{
			return;
		}
		GameObject gameObject = (GameObject)a_timer.m_dataObject;
		// Unity's null comparison also catches an object destroyed before the timer fired.
		if (gameObject == null)
		{
			return;
		}
		// Clearing the parent keeps the object's world position, so it stops following the parent
		// but stays where it was released.
		gameObject.transform.parent = null;
	}

    public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
    {
        base.InitializeAction(a_owner, a_parent);
        // generate the extended data id, if there is an id available
        if (!string.IsNullOrEmpty(m_timelineID))
        {
            m_hashedTimelineID = ExtendedContextData.GenerateID(m_timelineID);
            m_timelineID = null;
        }
    }

    public override bool RunCommand(GameActionContext a_context)
	{
		if (a_context == null)
		{
			return true;
		}
		
		GameObject ownerObject = a_context.SourceGameObject;
		if (!ownerObject)
		{
			LogAction(a_context,LogLevel.Error,"Owner is null!");
			return true;
		}
		if (m_effectPrefab == null)
		{
			LogAction(a_context,LogLevel.Error,"Effect Prefab is null");
			return true;
		}
		GameObject effectObject = MonoSingleton<BaseClient>.Instance.PoolManager.RequestObject(m_effectPrefab);
		// Assigned before the null check, so a failed request leaves this field null.
		m_appliedEffect = effectObject;
		if (effectObject == null)
		{
			return true;
		}
		
		DataCacheBehavior dataBhvr = ownerObject.GetComponentInChildren<DataCacheBehavior>();
		if (dataBhvr == null)
		{
			// Without a DataCacheBehavior no transform can be resolved, so the object goes
			// straight back to the pool.
			MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(effectObject);
			m_appliedEffect = null;
			LogAction(a_context,LogLevel.Error,"Unable to find Data Cache behavior");
			return true;
		}
		//scale prefab to elemental range if applicable
		if (m_bScalePerElementalNode && dataBhvr.ElementalNodeBehavior)
		{
			float fScale = dataBhvr.ElementalNodeBehavior.RangeModifier;
			if (fScale > 0.0f)
			{
				effectObject.transform.localScale = new Vector3(fScale, fScale, fScale);
			}
		}
		
		
		// parent to the source node
		PrefabActionData data = new PrefabActionData();
		data.EffectObject = effectObject;
		
		// The transform is resolved in this order: the named node, then the reticle object when
		// m_bApplyAtReticle is set and a reticle exists, then the owner's transform.
		Transform transform = dataBhvr.GetTransform(m_sTransformId);
		if (m_bApplyAtReticle)
		{
			ReticleActionData dataReticle = a_context.GetRequiredDataByType<ReticleActionData>();
			if( dataReticle != null && dataReticle.ReticleObject != null )
			{
				transform = dataReticle.ReticleObject.transform ;
			}
		}
		if (!transform)
		{
			transform = ownerObject.transform;
		}
		
		Transform effectTransform = effectObject.transform;
		effectTransform.position = transform.position;
		if (m_bAttachToParent)
		{
			PoolManager.SetObjectParent(effectTransform, transform);
			// The detach is scheduled only when release comes before the lifetime ends. With
			// release 1 and lifetime 3, the effect follows the parent for 1, then stays in place
			// until it is returned at 3.
			if (m_fReleaseTime > 0 && m_fReleaseTime < m_effectLifetime)
			{
				// The timer carries the effect object as its user data.
				data.DetachTimerId = TimerWheel.sm_Instance.AddTimer( m_fReleaseTime, false, false, DetachFromParent, effectObject, false);
			}
			dataBhvr.AddAttachedObject(effectObject);
		}
		else
		{
			PoolManager.SetObjectParent(effectTransform, null);
			// Parent rotation wins over random yaw, which wins over matching the parent's forward
			// direction; random yaw keeps the current x and z angles.
			if (m_bInheritParentRotation)
			{
				effectTransform.rotation = transform.rotation;
			}
			else if (m_bUseRandomRotation)	// random y axis
			{
				effectTransform.rotation = Quaternion.Euler(new Vector3(effectTransform.rotation.eulerAngles.x, UnityEngine.Random.Range(0, 360), effectTransform.rotation.eulerAngles.z));
			}
			else
			{
				effectTransform.forward = transform.forward;
			}
			if (m_bInheritParentScale)
			{
				effectTransform.localScale = transform.localScale;
			}
		}
		
		PoolManager.RestartParticleSystems(effectObject);
		// A lifetime of zero or less schedules no timed return, so the object stays out until
		// Stop.
		if (m_effectLifetime > 0)
		{
			new PoolManager.TimedReturnObject(effectObject, m_effectLifetime);
		}
		a_context.AddData(data);
		GameObjectContextData objectContext;
		// Recorded only with a timeline ID, so other actions can find this object in the context
		// by that hash.
		if (m_hashedTimelineID != 0)
		{
			objectContext = new GameObjectContextData ();
			objectContext.GameObject = effectObject;
			a_context.AddExtendedData (m_hashedTimelineID, objectContext);
		}
		return true;
	}

	public override void Stop(GameActionContext a_context)
	{
		if(a_context != null && m_hashedTimelineID != 0)
		{
			GameObjectContextData objectContext = a_context.GetExtendedDataByType<GameObjectContextData>(m_hashedTimelineID);
			if(objectContext != null && objectContext.GameObject)
			{
				// Clearing the field here keeps the block below from returning the same object a
				// second time.
				if (m_appliedEffect == objectContext.GameObject)
				{
					m_appliedEffect = null;
				}
				if(objectContext.IsGameObjectValid())
				{
					MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(objectContext.GameObject);
				}
			}
		}
		if(m_appliedEffect)
		{
			MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(m_appliedEffect);
			m_appliedEffect = null;
		}
		
		// Killing the detach timer keeps DetachFromParent from acting on an object that is already
		// back in the pool.
		PrefabActionData data = a_context.GetDataByType<PrefabActionData>();
		if (data != null && data.DetachTimerId > 0)
		{
			TimerWheel.sm_Instance.KillTimer(data.DetachTimerId);
			data.DetachTimerId = 0;
		}
	}

	public GameObject GetAppliedEffect()
	{
		return m_appliedEffect;
	}
}
public class ApplyTreasureRewardPrefabAction : ApplyPrefabAction
{
	public ApplyTreasureRewardPrefabAction()
	{
	}

	public override bool RunCommand(GameActionContext a_context)
	{
		if (a_context == null)
		{
			return true;
		}
		
		// Overwrites the saved m_effectPrefab with the reward's effect. When the reward data is
		// missing, the error is logged and the base still runs with whatever prefab the field
		// already holds, including one set by an earlier run.
		CommandTreasureData data = a_context.GetDataByType<CommandTreasureData>();
		if(data != null && data.GetGiftRewardData()!=null)
		{
			m_effectPrefab = data.GetGiftRewardData().RewardFx;
		}
		else
		{
			LogAction(a_context,LogLevel.Error,"Missing the Treasure RewardData.");
		}
		
		return base.RunCommand(a_context);
	}
}
