using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This result activates the zap effect for volt, which chains between buildings and monsters that
/// are within the patter of the volt effect.
/// </summary>
/// <remarks>
/// This effect does not spread volt to other buildings on the board which are not within the pattern
/// of the target building.
/// </remarks>
public class VoltZapResult : MonsterResult 
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float                     m_effectDuration = 0.5f;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject                m_element;

    /// <summary>
    /// The effect this result belongs to. It is set in Initialize and cleared in UndoResult.
    /// </summary>
    public MonsterElementalEffect    ZapEffect { get; set; }
	
	protected GameObject			 m_owner;
	protected GameObject			 m_attacker;
	protected EventParticipant		 m_originalParticpant;
	/// <summary>
	/// Zero means no pending timer. OnDeath kills a nonzero timer so the chain cannot continue
	/// after the building dies.
	/// </summary>
	protected int					 m_iTimerId;
	
	protected VoltElement				m_voltElement;
	protected ElementData				m_elementData;
	
	protected List<GameObject>			m_targetList;

	public VoltZapResult()
	{
	}
	
	public override void Initialize (MonsterEffect a_parentEffect)
	{
		base.Initialize (a_parentEffect);
		
		ZapEffect = (MonsterElementalEffect)a_parentEffect;
	}
	
	public override MonsterResult Clone()
	{
		VoltZapResult clone = new VoltZapResult();
		clone.m_effectDuration = m_effectDuration;
		clone.m_element = m_element;
		return clone;
	}
	
	/// <summary>
	/// Zaps from the event target. With pattern objects present it damages the target (unless it is
	/// a fodder building or the attacker is a monster) and chains. With none it blasts the target
	/// instead.
	/// </summary>
	public override bool RunResult(EventParticipant a_participant)
	{
		if (a_participant == null)
			return false;

		m_elementData = a_participant.GetDataByType<ElementData>();
        if (m_elementData == null)
            return false;
        
        // set the application count for volt spreads.
        ZapEffect.ApplicationCount = m_elementData.GetApplicationCount();
		m_originalParticpant = a_participant;
		
		if (m_element == null)
			m_voltElement = (VoltElement)m_elementData.GetElement();
		else
			m_voltElement = m_element.GetComponent<VoltElement>();
		
		if (!m_voltElement || ZapEffect == null)
			return false;
	
		EffectEventData data = a_participant.GetDataByType<EffectEventData>();

		if (data == null)
			return false;
		
		// The event target becomes the zap source, and the event owner becomes the attacker
		// credited with the damage.
		GameObject owner = data.GetTarget();

		if (!owner)
			return false;

		ActorData actorData = owner.GetComponentInChildren<ActorData>();

		if (!actorData)
			return false;
		
		m_owner = owner;
		m_attacker = data.GetOwner();
		
		// get the buildings and monsters in the target's pattern
		m_targetList = VoltElement.GetObjectsInPattern(m_owner, ZapEffect.EffectId);
		
		bool bAttackerIsMonster = m_attacker && m_attacker.CompareTag(Constants.TAG_MONSTER);
		
		if (m_targetList.Count > 0)
		{
			// damage the target, unless it is a fodder building or the attacker is a monster.
			if (!actorData.IsFodderBuilding && !actorData.IsFodderHealthBuilding && !bAttackerIsMonster)
			{
				m_voltElement.DamageTarget(m_attacker, m_owner);
			}
			
			// spread volt to the objects in the pattern.
			ApplyVoltPattern();
		}
		else
		{
			// We aren't spreading to anything, generate discovery damage from the initial shock.
			m_voltElement.BlastTarget(m_attacker, m_owner);
		}
		
		return true;
	}
	
	public override bool UndoResult()
	{
		ZapEffect = null;
		m_owner = null;
		m_attacker = null;
		m_originalParticpant = null;
		return true;
	}
	
	public override void OnDeath(EventParticipant a_participant)
	{
		if (m_iTimerId > 0)
		{
			TimerWheel.sm_Instance.KillTimer(m_iTimerId);
			m_iTimerId = 0;
		}
	}
	
	/// <summary>
	/// Runs one chain step. It stops once the count exceeds m_iMaxApplications; zero or less means
	/// no limit. Otherwise it increments the count and spreads to every pattern object after
	/// m_fZapDelay.
	/// </summary>
	protected void ApplyVoltPattern(TimerWheel.Timer a_timer = null)
	{
		m_iTimerId = 0;
		if (!m_owner)
			return;

		// keep a "chain count" and stop applying voltage when we reach the limit
		int iCount = m_elementData.GetApplicationCount();
		if (m_elementData != null && m_voltElement != null &&
			m_voltElement.m_iMaxApplications > 0 && iCount > m_voltElement.m_iMaxApplications)
		{
			return;
		}
		
		// increment the chain count
		iCount++;
		m_elementData.SetApplicationCount(iCount);
		// The effect and the data carry the same count, so spreads started from either see the
		// current depth.
		ZapEffect.ApplicationCount = iCount;
	
		foreach (GameObject obj in m_targetList)
		{
			VoltElement.SpreadToTarget(obj, m_owner, m_voltElement, ZapEffect, m_originalParticpant, m_voltElement.m_fZapDelay);
		}
		
		// we have to do this after applying volt to the other buildings in the map, or those will get the extra damage
		ActorData actorData = m_owner.GetComponentInChildren<ActorData>();
		if (actorData)
		{
			if (actorData.IsFodderBuilding || actorData.IsFodderHealthBuilding)
			{
				m_voltElement.DamageTarget(m_attacker, m_owner);
			}
		}
	}

    /// <summary>
    /// Spreads from a given owner with this result's element, effect and participant. It relies on
    /// RunResult having set m_voltElement.
    /// </summary>
    public void SpreadToTarget(GameObject a_target, GameObject a_owner)
    {
        VoltElement.SpreadToTarget(a_target, a_owner, m_voltElement, ZapEffect, m_originalParticpant, m_voltElement.m_fZapDelay);
    }
}
