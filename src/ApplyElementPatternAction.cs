/*
 * Spreads the owner's element over a grid pattern when the keyframe action runs. InitializeAction
 * caches the element from the owner's ElementBehavior. RunCommand reads the facing and the running
 * ability from the context, stores the ability in m_abilityData, and hands ApplyToTile to
 * GridPatternBehavior.ApplyPattern, which calls it for each tile. ApplyToTile filters each tile's
 * occupant, and ApplyElement builds a fresh effect and event participant for it, so every tile of
 * one run shares that run's m_abilityData.
 */
using UnityEngine;

/// <summary>
/// Lays the owner's element (its ElementBehavior's element) on every occupant of the tiles of
/// m_destructionPattern around the owner, facing the attack direction when the context has one.
/// Each occupant gets its own limited elemental effect as the element spreads it (one hit's
/// worth of time, capped by the element's maximum), plus the building debuff area when the
/// element has one and a malfunction on turrets. m_bPlayEffectAnimations says whether the
/// element's building animations play.
/// </summary>
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ApplyElementPatternAction : KeyFrameAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_destructionPattern;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bPlayEffectAnimations = true;

	protected Element m_element;
	protected AbilityData m_abilityData;

	public ApplyElementPatternAction()
	{
	}

	public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
	{
		base.InitializeAction(a_owner, a_parent);

		if (a_owner)
		{
			ElementBehavior element = a_owner.GetComponentInChildren<ElementBehavior>();
			if (element && element.Element != null)
			{
				m_element = element.Element;
			}
		}
	}

	public override bool RunCommand(GameActionContext a_pContext)
	{
		// Every path returns true, the early exits included. A missing element, pattern, owner or
		// tile map just makes the run do nothing.
		if (a_pContext == null || !m_element || !m_destructionPattern)
		{
			return true;
		}
		GameObject owner = a_pContext.SourceGameObject;
		if (!owner || !MonsterClient.Instance || MonsterClient.Instance.TileMap == null)
		{
			return true;
		}

		// North is used when there is no attack data or when its direction is Invalid.
		Direction facing = Direction.North;
		CommandAttackData attackData = a_pContext.GetDataByType<CommandAttackData>();
		if (attackData != null && attackData.GetAttackDirection() != Direction.Invalid)
		{
			facing = attackData.GetAttackDirection();
		}

		// Reset each run so that a run without an ability instance does not hand the previous
		// run's ability to the new effects.
		m_abilityData = null;
		AbilityInstanceActionData abilityData = a_pContext.GetDataByType<AbilityInstanceActionData>();
		if (abilityData != null)
		{
			m_abilityData = new AbilityData();
			m_abilityData.SetAbilityId(abilityData.GetInstance().Template.AbilityId);
			m_abilityData.Instance = abilityData.GetInstance();
		}

		// The owner is both the source and the pattern origin, and ApplyToTile skips the origin,
		// so the owner never receives its own element.
		GridPatternBehavior.ApplyPattern(owner, owner, m_destructionPattern, facing, ApplyToTile, null, 0);
		return true;
	}

	/// <summary>
	/// Returns the occupant's actor type even when the occupant is dead or immune and nothing was
	/// applied. Empty tiles, the origin and occupants lacking the cached data give AT_Undefined.
	/// </summary>
	protected ActorType ApplyToTile(GameObject a_source, GameObject a_patternOrigin, TileCoord a_coord, int a_recursionDepth)
	{
		GameObject occupant = MonsterClient.Instance.TileMap.GetOccupant(a_coord);
		if (!occupant || occupant == a_patternOrigin)
		{
			return ActorType.AT_Undefined;
		}
		DataCacheBehavior targetCache = occupant.GetComponentInChildren<DataCacheBehavior>();
		if (!targetCache || !targetCache.ActorData || !targetCache.EffectBehavior)
		{
			return ActorType.AT_Undefined;
		}
		if (!targetCache.ActorData.IsDead && !targetCache.ActorData.ImmuneToElement(m_element.m_elementType))
		{
			ApplyElement(a_patternOrigin, occupant, targetCache);
		}
		return targetCache.ActorData.m_ActorType;
	}

	protected void ApplyElement(GameObject a_owner, GameObject a_target, DataCacheBehavior a_targetCache)
	{
		MonsterElementalEffect effect = new MonsterElementalEffect();
		effect.GenId(false);
		effect.Initialize();
		effect.DurType = MonsterEffect.DurationType.DT_LIMITED;
		effect.m_eElementType = m_element.m_elementType;
		effect.m_fMaxDuration = m_element.m_fMaxDuration;
		effect.m_fDurationPerHit = m_element.m_fDurationPerHit;
		// Each effect starts with one hit's duration, and m_fMaxDuration travels with it as the
		// cap.
		effect.Duration = m_element.m_fDurationPerHit;

		// Volt gets its own result without the animation flag. Every other element gets an
		// ActiveElementResult that carries m_bPlayEffectAnimations.
		if (m_element.m_elementType == ElementType.ELEMENT_VOLT)
		{
			effect.AddResult(new VoltElementResult());
		}
		else
		{
			ActiveElementResult elementResult = new ActiveElementResult();
			elementResult.m_bPlayAnimations = m_bPlayEffectAnimations;
			effect.AddResult(elementResult);
		}
		if (m_element.ApplyBuildingDebuff)
		{
			ApplyAoeResult aoeResult = new ApplyAoeResult();
			aoeResult.m_AreaEffect = m_element.m_targetAreaEffect;
			effect.AddResult(aoeResult);
		}
		if (a_targetCache.ActorData.m_ActorType == ActorType.AT_TurretBuilding)
		{
			MalfunctionResult malfunction = new MalfunctionResult();
			malfunction.Initialize(effect);
			effect.AddResult(malfunction);
		}

		EventParticipant participant = new EventParticipant();
		participant.AddData(m_abilityData);
		EffectEventData eventData = new EffectEventData();
		eventData.SetOwner(a_owner);
		eventData.SetTarget(a_target);
		eventData.SetEffect(effect);
		participant.AddData(eventData);

		ElementData elementData = new ElementData();
		elementData.SetElement(m_element);
		elementData.SetApplicationCount(0);
		elementData.SetPlayAnimations(m_bPlayEffectAnimations);
		participant.AddData(elementData);

		a_targetCache.EffectBehavior.ApplyEffect(participant, effect);
	}
}
