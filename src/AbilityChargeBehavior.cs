/*
 * Charges up an ability over a set time, then invokes a configured ability through the actor's
 * ability behavior when the charge runs out. StartCharge stores the ability and target and spawns
 * a pooled charge effect. Update counts the charge down each frame, grows the effect, turns a
 * rotator toward the target and drives a "Turn" animation value. OnChargeComplete invokes the
 * ability and releases the effect, while OnDeath and OnDisableActor abort the charge and return
 * the effect to the pool. OnAddToWorld must run first, since Update does nothing until the charge
 * template is resolved there.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class AbilityChargeBehavior : BehaviorInstance
{
	private DataCacheBehavior m_dataCacheBehavior;
	private Transform m_rotator;
	/// <summary>
	/// Id of the ability invoked when a charge completes; it stays 0, and nothing is invoked, if
	/// the template names no ability object or that object has no AbilityDataTemplate.
	/// </summary>
	private int m_abilityID;
	private AbilityInstance m_ability;
	private GameObject m_target;
	private DataCacheBehavior m_targetDataCache;
	private Quaternion m_rotationGoal;
	private Quaternion m_lastRotation;
	/// <summary>
	/// Seconds of charge left, counting down from m_chargeTime; any value above zero means a charge
	/// is in progress.
	/// </summary>
	private float m_currentCharge = 0.0f;
	protected GameObject m_chargeEffectObject = null;
	/// <summary>
	/// Pool template id of the charge effect; 0 means no effect is spawned.
	/// </summary>
	private uint m_chargeEffectTemplateId = 0;
	protected Transform m_effectsAttachTransform = null;
	protected Transform m_chargeEffectTransform = null;

	protected AbilityChargeBehaviorTemplate m_abilChargeTemplate = null;
	/// <summary>
	/// Radii of the ability source and the target, which widen the range band tested in Update on
	/// both sides.
	/// </summary>
	protected float m_fAbilityRadius = 0.0f;
	protected float m_fTargetRadius = 0.0f;
	protected Transform m_abilitySourceTransform = null;
	/// <summary>
	/// Seconds the per-frame turning state has disagreed with m_isTurning; m_isTurning flips once
	/// this passes the threshold below.
	/// </summary>
	protected float m_turnChangeTime = 0.0f;
	protected bool m_isTurning = false;

	private static readonly float m_turnAnimationThreshold = 0.08f;

	public override void OnAddToWorld()
	{
		base.OnAddToWorld();
		m_dataCacheBehavior = gameObject.GetComponentInChildren<DataCacheBehavior>();
		m_abilChargeTemplate = m_pTemplate as AbilityChargeBehaviorTemplate;

		// Without the charge template nothing else is set up, and Update stays idle.
		if(!m_abilChargeTemplate)
		{
			return;
		}
		
		if(m_dataCacheBehavior)
		{
			m_effectsAttachTransform = m_dataCacheBehavior.GetTransform(m_abilChargeTemplate.m_effectsTransformName);
		}

		if(m_abilChargeTemplate.m_chargeEffectPrefab)
		{
			m_chargeEffectTemplateId = CoreObject.GetTemplateID(m_abilChargeTemplate.m_chargeEffectPrefab);
		}

		if(m_abilChargeTemplate.m_abilityToInvoke != null)
		{
			var abilityData = m_abilChargeTemplate.m_abilityToInvoke.GetComponent<AbilityDataTemplate>();
			if(abilityData != null)
			{
				// Level 1 is used unless the actor has a leveling behavior. GetAbilityForLevel
				// then picks the highest entry that is not above that level.
				int level = 1;
				if(m_dataCacheBehavior != null && m_dataCacheBehavior.MonsterLevelingBehavior != null)
				{
					level = m_dataCacheBehavior.MonsterLevelingBehavior.Level;
				}

				m_abilityID = abilityData.GetAbilityForLevel(level).m_ability.AbilityId;
			}
		}

		EventManager eventManager = gameObject.GetComponentInChildren<EventManager>();
		if(eventManager != null)
		{
			eventManager.RegisterForEvent(Events.EVENT_DEATH, OnDeath);
		}

		// transform.Find returns null for a missing name, and every rotation step below is skipped
		// when m_rotator is null.
		m_rotator = gameObject.transform.Find(m_abilChargeTemplate.m_rotatorTransformName);

		if(m_dataCacheBehavior != null && m_dataCacheBehavior.MoveBehavior != null)
		{
			m_dataCacheBehavior.MoveBehavior.SetRotationLock(m_abilChargeTemplate.m_followTargetWhileNotCharging);
		}
	}

	public override void OnRemoveFromWorld()
	{
		base.OnRemoveFromWorld();
		if(m_dataCacheBehavior && m_dataCacheBehavior.EventMgr)
		{
			m_dataCacheBehavior.EventMgr.UnregisterEvent(Events.EVENT_DEATH, OnDeath);
		}
	}

	public void Update()
	{
		if(!m_abilChargeTemplate)
		{
			return;
		}

		// While charging, or at any time when following the target between charges, a lost or
		// invalid target is replaced with the ability's first target, or cleared when it returns
		// none. This needs m_ability, which is cleared once a charge ends.
		if (IsCharging() || m_abilChargeTemplate.m_followTargetWhileNotCharging )
		{		
			if(TargetInvalid() && (m_ability != null))
			{
				List<GameObject> targets = m_ability.GetTargets(false);
				SetTarget((targets.Count > 0) ? targets[0] : null);
			}
		}

		if(IsCharging())
		{
			m_currentCharge -= Time.deltaTime;
			if(m_rotator != null)
			{
				// The rotation before this frame's turn is kept so turning can be detected by
				// comparing against it below.
				m_lastRotation = m_rotator.rotation;
			}

			if((m_chargeEffectObject) && (m_abilChargeTemplate.m_chargeTime > 0.0f))
			{
				// Scale grows from 0 to 1 as the charge drains. With m_chargeTime 10 and 4 seconds
				// left, the scale is (10-4)/10 = 0.6. The m_chargeTime > 0 guard avoids dividing
				// by zero.
				float scale = (m_abilChargeTemplate.m_chargeTime - m_currentCharge) / m_abilChargeTemplate.m_chargeTime;
				m_chargeEffectObject.transform.localScale = new Vector3(scale, scale, scale);
			}
			
			if(	(m_abilChargeTemplate.m_faceTargetWhileCharging) &&
				(m_target != null) &&
				(m_rotator != null) )
			{
				float distance = Vector3.Distance(gameObject.transform.position, m_targetDataCache.Transform.position);

				// A new goal is taken only when the ability has no range limits (both are zero),
				// or when the target lies strictly between MinimumRange and Range, each widened by
				// both radii. Otherwise the rotator keeps turning toward the last goal. For
				// example, with Range 5, MinimumRange 1, target radius 0.5 and ability radius 1,
				// distances between -0.5 and 6.5 qualify.
				if (	((m_ability.Range == 0.0f) && (m_ability.MinimumRange == 0.0f)) || 
						((distance < (m_ability.Range + m_fTargetRadius + m_fAbilityRadius)) && 
						(distance > (m_ability.MinimumRange - m_fTargetRadius - m_fAbilityRadius)))
					)
				{
					m_rotationGoal = GetRotationGoal();
				}

				// Turns at most m_rotationSpeed degrees per second toward the goal.
				m_rotator.rotation = Quaternion.RotateTowards(m_rotator.rotation, m_rotationGoal, m_abilChargeTemplate.m_rotationSpeed * Time.deltaTime);

				if(m_dataCacheBehavior.AnimationBehavior != null)
				{
					bool turningThisFrame = m_lastRotation.eulerAngles != m_rotator.rotation.eulerAngles;
					// A frame counts as turning when the Euler angles changed. Frames that
					// disagree with m_isTurning add time, and agreeing frames drain it back toward
					// zero, so a flip needs more than 0.08 accumulated seconds of disagreement.
					if( (m_isTurning && !turningThisFrame) || (!m_isTurning && turningThisFrame != false))
					{
						m_turnChangeTime += Time.deltaTime;
					}
					else
					{
						m_turnChangeTime = Math.Max(m_turnChangeTime - Time.deltaTime, 0.0f);
					}

					if(m_turnChangeTime > m_turnAnimationThreshold)
					{
						m_isTurning = !m_isTurning;
						m_turnChangeTime = 0.0f;
					}

					// The Turn value follows this frame's change alone: 1 when the yaw change is
					// zero or negative, 2 when it is positive, and 0 when not turning.
					if(turningThisFrame)
					{
						float turnAmt = m_rotator.rotation.eulerAngles.y - m_lastRotation.eulerAngles.y;
						m_dataCacheBehavior.AnimationBehavior.SetValue("Turn", (turnAmt <= 0.0f) ? 1.0f : 2.0f);
					}
					else
					{
						m_dataCacheBehavior.AnimationBehavior.SetValue("Turn", 0.0f);
					}
				}

				m_lastRotation = m_rotator.rotation;
			}
			// Completion is checked after the countdown, so the ability fires on the frame the
			// charge reaches zero or below.
			if(m_currentCharge <= 0.0f)
			{
				OnChargeComplete();
			}
		}
		else if(	m_abilChargeTemplate.m_followTargetWhileNotCharging && 
					(m_target != null) &&
					(m_rotator != null))
		{
			// Between charges the rotator tracks the target with no range test. Each step starts
			// from m_lastRotation rather than from the rotator's current rotation.
			m_rotationGoal = GetRotationGoal();
			m_rotator.rotation = Quaternion.RotateTowards(m_lastRotation, m_rotationGoal, m_abilChargeTemplate.m_rotationSpeed * Time.deltaTime);
			m_lastRotation = m_rotator.rotation;
		}
	}

	/// <summary>
	/// Starts a charge: stores the ability and target, resets the countdown to m_chargeTime and the
	/// turn state, and spawns the charge effect at zero scale when an effect id and attach
	/// transform exist, so Update can grow it. A charge time of zero or less leaves IsCharging
	/// false, so Update never completes that charge.
	/// </summary>
	public void StartCharge(AbilityInstance abilityCausingCharge, GameObject target)
	{
		AbilityChargeBehaviorTemplate abilChargeTemplate = m_pTemplate as AbilityChargeBehaviorTemplate;
		m_ability = abilityCausingCharge;
		m_abilitySourceTransform = m_ability.Source.transform;
		SetTarget(target);
		m_fAbilityRadius = AcquireTargetBehavior.CalculateRadius(m_ability.Source);
		m_currentCharge = abilChargeTemplate.m_chargeTime;
		m_turnChangeTime = 0.0f;
		m_isTurning = false;

		if( m_chargeEffectTemplateId > 0 && 
			m_effectsAttachTransform)
		{
			m_chargeEffectObject = MonoSingleton<BaseClient>.Instance.PoolManager.RequestObject(m_chargeEffectTemplateId, m_effectsAttachTransform, null, false, false);

			if(m_chargeEffectObject)
			{
				m_chargeEffectTransform = m_chargeEffectObject.transform;

				// The particle systems are restarted because the effect object comes from the
				// pool.
				PoolManager.RestartParticleSystems(m_chargeEffectObject);
				m_chargeEffectTransform.position = m_effectsAttachTransform.position;
				m_chargeEffectTransform.localScale = Vector3.zero;

			}
		}
	}

	/// <summary>
	/// Pushes the charge back by delayAmount as a fraction of m_chargeTime, never past a full
	/// charge, and adds the same time to the ability's cooldown. For example, with m_chargeTime 10,
	/// 3 seconds left and delayAmount 0.5, the delay is min(7, 5) = 5, so 8 seconds remain.
	/// </summary>
	public void DelayCharge(float delayAmount)
	{
		if(IsCharging() == false)
		{
			return;
		}

		AbilityChargeBehaviorTemplate abilChargeTemplate = m_pTemplate as AbilityChargeBehaviorTemplate;
		float delay = Mathf.Min((abilChargeTemplate.m_chargeTime - m_currentCharge), delayAmount * abilChargeTemplate.m_chargeTime);		
		m_currentCharge += delay;
		m_ability.CoolDown += delay;
	}

	public bool IsCharging()
	{
		return m_currentCharge > 0.0f;
	}

	/// <summary>
	/// Resets Turn, then invokes the charged ability by id when one was resolved, first cancelling
	/// any ability the actor is still invoking. The effect is destroyed through its DestroyObject
	/// component if it has one, or is otherwise returned to the pool. The ability is cleared but
	/// the target is kept.
	/// </summary>
	protected void OnChargeComplete()
	{
		if(m_dataCacheBehavior.AnimationBehavior != null)
		{
			m_dataCacheBehavior.AnimationBehavior.SetValue("Turn", 0.0f);
		}

		if(m_dataCacheBehavior.AbilityBehavior)
		{
			if(m_abilityID != 0)
			{
				if(m_dataCacheBehavior.AbilityBehavior.IsInvokingAbility)
				{
					m_dataCacheBehavior.AbilityBehavior.CurrentInvokedAbility.Cancel(true);
				}

				m_dataCacheBehavior.AbilityBehavior.InvokeAbility(m_abilityID);
			}
		}

		m_chargeEffectTransform = null;

		if(m_chargeEffectObject)
		{
			DestroyObject destroyObject = m_chargeEffectObject.GetComponent<DestroyObject>();

			if(destroyObject != null)
			{
				destroyObject.DestroyGameObject();
			}
			else
			{
				MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(m_chargeEffectObject);
			}

			m_chargeEffectObject = null;
		}

		m_abilitySourceTransform = null;
		m_ability = null;
	}

	/// <summary>
	/// Aborts a charge without invoking anything. It zeroes the countdown, drops the target and
	/// ability, and returns the effect straight to the pool without the DestroyObject path.
	/// </summary>
	protected void OnDeath(EventParticipant a_participant, Events a_event)
	{
		m_currentCharge = 0.0f;
		m_chargeEffectTransform = null;
		SetTarget(null);
		m_abilitySourceTransform = null;
		m_ability = null;

		if(m_chargeEffectObject)
		{
			MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(m_chargeEffectObject);
			m_chargeEffectObject = null;
		}
	}

	/// <summary>
	/// Performs the same abort as OnDeath, for when the actor is disabled.
	/// </summary>
	public void OnDisableActor()
	{
		m_currentCharge = 0.0f;
		m_chargeEffectTransform = null;
		SetTarget(null);
		m_abilitySourceTransform = null;
		m_ability = null;

		if(m_chargeEffectObject)
		{
			MonoSingleton<BaseClient>.Instance.PoolManager.ReturnObject(m_chargeEffectObject);
			m_chargeEffectObject = null;
		}
	}

	/// <summary>
	/// A target is valid only when it has a data cache, is attackable, is not dead and is active in
	/// the hierarchy.
	/// </summary>
	protected bool TargetInvalid()
	{
		if(m_target == null || m_targetDataCache == null)
		{
			return true;
		}
		if(m_targetDataCache.ActorData.IsAttackable && !m_targetDataCache.ActorData.IsDead && m_target.activeInHierarchy)
		{
			return false;
		}
		return true;
	}

	protected void SetTarget(GameObject a_target)
	{
		m_target = a_target;

		// The target's data cache and radius are cached for Update's range test and TargetInvalid.
		// A null target gives a zero radius.
		m_targetDataCache = (m_target != null) ? m_target.GetComponent<DataCacheBehavior>() : null;

		m_fTargetRadius = (m_target != null) ? AcquireTargetBehavior.CalculateRadius(m_target) : 0.0f;
	}

	protected Quaternion GetRotationGoal()
	{
		// Aims at the target's position lowered to the ground height, so the look direction tilts
		// when the rotator is not at that height.
		Vector3 position = m_targetDataCache.Transform.position;
		position.y = MonsterClient.Instance.GroundHeight;
		Vector3 lookDir = position - m_rotator.position;
		return Quaternion.LookRotation(lookDir);
	}
}


/// <summary>
/// Inspector settings for a charge: the ability object to invoke, the effect prefab, the charge
/// length in seconds, the rotation speed in degrees per second, whether to face the target while
/// charging or follow it between charges, and the names of the rotator and effect-attach
/// transforms.
/// </summary>
[PropertyFlags(PropertyFlags.PF_SAVE)]
[System.Serializable]
public class AbilityChargeBehaviorTemplate : BehaviorTemplate
{
	public GameObject m_abilityToInvoke;
	public GameObject m_chargeEffectPrefab;
	public bool m_followTargetWhileNotCharging = false;
	public float m_chargeTime = 10.0f;
	public bool m_faceTargetWhileCharging = true;
	public string m_rotatorTransformName = string.Empty;
	public string m_effectsTransformName = string.Empty;
	public float m_rotationSpeed = 100.0f;

	public override string BehaviorName()
	{
		return "AbilityChargeBehavior";
	}
}
