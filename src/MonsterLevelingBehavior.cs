/*
 * Applies a monster's level to its actor stats. On being added to the world it looks up the
 * sibling DataCacheBehavior, reads the MonsterLevelDataTemplate from the game object the template
 * references, and calls SetLevel with the template's default level. SetLevel writes HP, attack,
 * defense, agility and speed into the cached ActorData, using the level data for that level and
 * actor type. If the actor data is not there yet, only the level is stored, and Update keeps
 * retrying while the stored level differs from the last applied one.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;


public class MonsterLevelingBehavior : BehaviorInstance
{
	//----------------------------------------------------------------------
	// Public Variables
	//----------------------------------------------------------------------
	public int				Level					{ get { return m_currentLevel; }}
	
	/// <summary>
	/// Public so it can be set directly. Update compares it with m_previousCurrentLevel and
	/// reapplies the stats on the next frame when they differ.
	/// </summary>
	public int m_currentLevel = 0;
	private int m_previousCurrentLevel = 0;					/// cached value for exitting early if we're redoing the same level

	//----------------------------------------------------------------------
	// Private Variables
	//----------------------------------------------------------------------
	private MonsterLevelDataTemplate m_monsterLevelData = null;
	
	/// <summary>
	/// Set in OnAddToWorld and cleared in OnRemoveFromWorld. SetLevel only writes stats while this
	/// and its ActorData exist.
	/// </summary>
	protected DataCacheBehavior m_cacheBehavior = null;
	
	//----------------------------------------------------------------------
	// Behavior Instance Compliance
	//----------------------------------------------------------------------	
	public override void InitBehavior( BehaviorTemplate a_pTemplate )
	{
		base.InitBehavior( a_pTemplate );
	}
	
	public override void OnAddToWorld()
	{
		base.OnAddToWorld();
		
		m_cacheBehavior = gameObject.GetComponent<DataCacheBehavior>();
		
		if (m_cacheBehavior)
		{
			// The cast requires the template to be a MonsterLevelingBehaviorTemplate.
			MonsterLevelingBehaviorTemplate monsterLevelingBehaviorTemplate = (MonsterLevelingBehaviorTemplate)m_pTemplate;		
			// The level data is only resolved when a DataCacheBehavior was found, so without one
			// GetBaseMovement keeps returning 0.
			m_monsterLevelData = monsterLevelingBehaviorTemplate.m_monsterDataTemplate.GetComponent<MonsterLevelDataTemplate>();

			// Set our level to whatever the level is in the template (which gets set through ItemManager on getting a monster)
			SetLevel(monsterLevelingBehaviorTemplate.m_monsterDefaultLevel);
		}
	}
	
	public override void OnRemoveFromWorld()
	{
		base.OnRemoveFromWorld();
		
		m_cacheBehavior = null;
	}
	
	protected IEnumerator WaitForClient()
	{
		return null;
	}
		
	// Update is called once per frame
	public void Update () 
	{
		// Example: SetLevel(5) with no ActorData leaves current at 5 and previous at 0, so each
		// frame calls SetLevel(5) until the actor data exists. A stored level equal to the
		// previous one causes no retry.
		if( m_currentLevel != m_previousCurrentLevel )
		{
			SetLevel(m_currentLevel);
		}		
	}
		
	/// <summary>
	/// Looks up movement for the current level and actor type. Returns 0 until OnAddToWorld has
	/// resolved the level data.
	/// </summary>
	public float GetBaseMovement()
	{
		if( m_monsterLevelData != null )
		{
			return m_monsterLevelData.GetMovement(m_currentLevel,m_cacheBehavior.ActorData.m_ActorType);
		}
		
		return 0.0f;
	}
	
	public void SetLevel(int a_level)
	{
		if (m_cacheBehavior && m_cacheBehavior.ActorData)
		{
			m_currentLevel = a_level;
			// Marking the level as applied stops Update from calling SetLevel again.
			m_previousCurrentLevel = m_currentLevel;

			m_currentLevel = a_level;
			m_cacheBehavior.ActorData.MaxHealth = m_monsterLevelData.GetHP(a_level, m_cacheBehavior.ActorData.m_ActorType) ;
			// Current health is reset to the new maximum, so every level change restores full
			// health.
			m_cacheBehavior.ActorData.m_currentHealth = m_cacheBehavior.ActorData.MaxHealth;
			m_cacheBehavior.ActorData.BaseAttackValue = m_monsterLevelData.GetStrength(a_level, m_cacheBehavior.ActorData.m_ActorType) ;
			m_cacheBehavior.ActorData.BaseDefenseValue = m_monsterLevelData.GetDefense(a_level, m_cacheBehavior.ActorData.m_ActorType) ;
			m_cacheBehavior.ActorData.BaseAgilityValue = m_monsterLevelData.GetAgility(a_level, m_cacheBehavior.ActorData.m_ActorType) ;
			m_cacheBehavior.ActorData.BaseSpeedValue = m_monsterLevelData.GetMovement(a_level, m_cacheBehavior.ActorData.m_ActorType) ;
		}
		else // if we still get a nullptr for some reason, store it so we can pick it up on Update
		{
			// The previous level is left unchanged, so Update sees the mismatch and retries.
			m_currentLevel = a_level;
		}


	}
}

[System.Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class MonsterLevelingBehaviorTemplate : BehaviorTemplate
{
	[AssetRef.Set(AssetRef.AssetType.GameObject)]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public AssetRef m_monsterDataTemplateRef;
	
	/// <summary>
	/// Applied through SetLevel each time the behavior is added to the world.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_monsterDefaultLevel;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameAction m_monsterLevelUpAction = new GameAction();
	
	public GameObject m_monsterDataTemplate
	{
		// Resolves the reference on every access and is null when no reference is set.
		get { return ( m_monsterDataTemplateRef != null ) ? m_monsterDataTemplateRef.GetGameObject() : null; }
	}
		
	public override string BehaviorName()			{	return "MonsterLevelingBehavior";												}
	
	public void OnPostLoad() { }
}
