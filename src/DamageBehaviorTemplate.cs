/*
 * Saved settings for a damage behavior: self-destruct and hit-effect options, damage modifiers,
 * and a list that pairs damage action types with the GameAction to run. Every typed getter goes
 * through GetByType, which scans that list.
 */
using UnityEngine;
using Platform.Logging;

[System.Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class DamageActionHolder 
{
	public DamageActionTypes	m_eType;
	public GameAction			m_action = new GameAction();	
}


[System.Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class DamageBehaviorTemplate : BehaviorTemplate
{	
	public bool						m_bSelfDestruct = false;			
	public bool						m_bAllowDeathActionReplacement = true;
	public float					m_fSelfDestructTime = 10.0f;
	[AssetRef.Set(new int[] { 9 })]
	public AssetRef					m_getHitEffect;
	public float					m_getHitEffectLifetime = 0.5f;
	public bool						m_useGetHitEffectDestroyObject = false;
	public SerializedList			m_actionList = new SerializedList(typeof(DamageActionHolder));
	public SerializedList			m_damageModifiers = new SerializedList(typeof(DamageModifier));

	
	public override string BehaviorName() { return "DamageBehavior"; }

	public GameAction GetDeathAction() { return GetByType(DamageActionTypes.DAT_DEATH); }
	public GameAction GetDamageAction() { return GetByType(DamageActionTypes.DAT_DAMAGE); }
	public GameAction GetNormalHitAction() { return GetByType(DamageActionTypes.DAT_HIT_NORMAL); }
	public GameAction GetLargeHitAction() { return GetByType(DamageActionTypes.DAT_HIT_LARGE); }
	public GameAction GetLoseAction() { return GetByType(DamageActionTypes.DAT_LOSE); }
	public GameAction GetDeathConstantAction() { return GetByType(DamageActionTypes.DAT_DEATHCONSTANT); }
	
	public GameAction GetByType(DamageActionTypes a_eType)
	{
		// Linear scan in list order: the first holder with the type wins, so later duplicates are
		// never returned, and null means no holder has that type.
		foreach (DamageActionHolder holder in m_actionList)
		{		
			if (holder.m_eType == a_eType) return holder.m_action;
		}
		return null;
	}	

	public void OnPostLoad()
	{
		// Re-applies the element types set in the field initializers, so both lists hold the same
		// types after loading as when they were constructed.
		m_actionList.SetListType(typeof(DamageActionHolder));
		m_damageModifiers.SetListType(typeof(DamageModifier));
	}

}
