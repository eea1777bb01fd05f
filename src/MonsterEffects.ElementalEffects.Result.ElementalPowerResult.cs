/*
 * Applies an element to building targets. Initialize builds a template MonsterElementalEffect from
 * the ElementPower's Element. The template holds an ActiveElementResult for fire and ice or a
 * VoltElementResult for volt, plus an ApplyAoeResult when the element applies a building debuff.
 * For a VoltElement it also builds a separate non-stacking effect lasting the chain immune time.
 * RunResult clones these templates on each application and applies them through the target's
 * EffectBehavior, together with a new participant holding ability data, effect event data and
 * fresh ElementData. Initialize has to run first, because RunResult returns false while m_element
 * is null.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Result that runs the elemental power elemental effects.
/// This result creates the effect that gives the element the ability to show the Element visuals, the
/// volt chain immunity effect for volt elements, and the building debuff area effect when the element applies one.
/// </summary>
[System.Serializable]
public class ElementalPowerResult : MonsterResult
{
    /// <summary>
    /// Prefab whose Element component drives all the setup. Clone copies only this reference and
    /// the requirements, so each clone needs its own Initialize.
    /// </summary>
    public GameObject m_elementPower;

	protected GameObject		m_effectOwner;
	protected GameObject		m_target;
	
    protected MonsterElementalEffect m_effect;
    protected ActiveElementResult    m_elementResult;

	protected Element	m_element;

    protected AreaEffects m_elementAoeEffect;

    protected MonsterElementalEffect m_voltEffect;

	public ElementalPowerResult()
	{
	}

    public GameObject ElementPower
    {
        get { return m_elementPower; }
        set { m_elementPower = value; }
    }
	
	public override void Initialize (MonsterEffect a_parentEffect)
	{
		// Without an ElementPower, this returns before base.Initialize and leaves m_element null.
		if (ElementPower == null)
			return;
        base.Initialize(a_parentEffect);	
		m_element = ElementPower.GetComponent<Element>();

		if (m_element == null)
			return;
		
		m_effect = new MonsterElementalEffect();
        m_effect.GenId();
		m_effect.Initialize();
		m_effect.DurType = MonsterEffect.DurationType.DT_LIMITED;
		m_effect.m_eElementType = m_element.m_elementType;
		m_effect.m_fMaxDuration = m_element.m_fMaxDuration;
		m_effect.m_fDurationPerHit = m_element.m_fDurationPerHit;
		m_effect.Duration = m_element.m_fDurationPerHit;
		
		// Element types other than fire, ice and volt create no element result.
		switch (m_element.m_elementType)
		{
		case ElementType.ELEMENT_FIRE:
		case ElementType.ELEMENT_ICE:
			m_elementResult = new ActiveElementResult();
			break;
		case ElementType.ELEMENT_VOLT:
			SetUpVolt();
			break;
		}
		
		m_effect.AddResult(m_elementResult);

		if (m_element.ApplyBuildingDebuff)
		{
			ApplyAoeResult aoeResult = new ApplyAoeResult();
			aoeResult.m_AreaEffect = m_element.m_targetAreaEffect;
			m_effect.AddResult(aoeResult);
		}
	}
	
	/// <summary>
	/// The chain-immunity effect is only built when the element is a VoltElement. It reads
	/// m_effect.m_eElementType, which Initialize sets before calling this.
	/// </summary>
	protected void SetUpVolt()
	{		
        m_elementResult = new VoltElementResult();

		VoltElement voltElement = m_element as VoltElement;
		if (voltElement != null)
		{
			m_voltEffect = new MonsterElementalEffect();
			m_voltEffect.StackType = MonsterEffect.StackingType.STACKING_NONE;
			m_voltEffect.DurType = MonsterEffect.DurationType.DT_LIMITED;
			m_voltEffect.m_eElementType = m_effect.m_eElementType;
			m_voltEffect.m_fMaxDuration = voltElement.m_fChainImmuneTime;
			m_voltEffect.Duration = voltElement.m_fChainImmuneTime;
			
		    m_voltEffect.Initialize();
		    m_voltEffect.GenId();
		}
	}
	
	public override MonsterResult Clone()
	{
		ElementalPowerResult clone = new ElementalPowerResult();
		clone.ElementPower = ElementPower;
		if (m_ResultRequirements != null)
		{
			clone.m_ResultRequirements = (RequirementList)m_ResultRequirements.Clone();
		}
		return clone;
	}
	
	public override bool RunResult(EventParticipant a_participant)
	{
		if (a_participant == null || m_element == null)
		{
			return false;
		}
	
		if (!TestConditions(a_participant))
			return false;
		
		EffectEventData data = a_participant.GetDataByType<EffectEventData>();		
		if (data == null)
			return false;
		// The chain's first effect gives the original application time. With no chain, the current
		// level time is used. If the element was applied after that point (for example, last
		// application at 12.0 and chain start at 10.5), this run is refused.
		List<MonsterEffect> chain = data.GetChain();
		float fOriginalTime = Time.timeSinceLevelLoad;
		if(chain != null && chain.Count > 0)
		{
			fOriginalTime = chain[0].ApplicationTime;
		}
		if(m_element.LastApplicationTime > fOriginalTime)
		{
			return false;
		}
		
		m_effectOwner = data.GetOwner();
		
		m_target = data.GetTarget();
		if (!m_target || !m_effectOwner)
		{
			return false;
		}
		
		// Only building-tagged targets with actor data and an effect behavior, and not immune to
		// this element type, continue.
		if (!m_target.CompareTag(Constants.TAG_BUILDING))
		{
			return false;
		}
			
		DataCacheBehavior targetCacheBehavior = m_target.GetComponent<DataCacheBehavior>();
		if (!targetCacheBehavior || !targetCacheBehavior.ActorData || !targetCacheBehavior.EffectBehavior)
		{
			return false;
		}
		if (targetCacheBehavior.ActorData.ImmuneToElement(m_element.m_elementType))
		{
			return false;
		}

		AbilityData abilityData = a_participant.GetDataByType<AbilityData>();
		EventParticipant pParticipant = new EventParticipant();
		if (abilityData != null)
		{
			pParticipant.AddData(abilityData);
		}
		
		// Cloned on each application so every target gets its own copy of the effect.
		MonsterElementalEffect pEffect = (MonsterElementalEffect)m_effect.Clone();
	
		EffectEventData pData = new EffectEventData();
		pData.SetOwner(m_effectOwner);
		pData.SetTarget(m_target);
		pData.SetChain(data.GetChain());
		pData.SetEffect(pEffect);
		pParticipant.AddData(pData);

		// The new ElementData starts the application count at 0 and forces animations on for the
		// nested element result.
		ElementData elementData = new ElementData();
		elementData.SetElement(m_element);
		elementData.SetApplicationCount(0);
		elementData.SetPlayAnimations(true);
		pParticipant.AddData(elementData);

		if (targetCacheBehavior.ActorData.m_ActorType == ActorType.AT_TurretBuilding)
		{	
			MalfunctionResult malfunctionResult = new MalfunctionResult();
			malfunctionResult.Initialize(pEffect);
		    pEffect.AddResult(malfunctionResult);  // need to add the result directly instead.  element result already initialized.
		}
		targetCacheBehavior.EffectBehavior.ApplyEffect (pParticipant, pEffect);
		
		// The volt chain-immunity effect goes to the same target with the same participant, after
		// the main effect.
		if (m_voltEffect != null)
		{
            MonsterElementalEffect pEffect_Volt = (MonsterElementalEffect)m_voltEffect.Clone();
            pEffect_Volt.GenId(true); // ensures this volt effect is stackable.
			targetCacheBehavior.EffectBehavior.ApplyEffect (pParticipant, pEffect_Volt);
		}
		return true;
	}
}
