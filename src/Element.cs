/*
 * Holds the saved configuration for an element as a MonoBehaviour: durations, effect prefabs,
 * animation names, sounds, area effects and stat changes, along with properties that read and
 * write some of these fields. Initialize is the only method with logic. It looks up the player's
 * equipment data by m_EquipmentName. When that equipment is unlocked and its rank is above zero,
 * it lets the equipment's upgrade template apply upgrades to the given owner. ElementSounds groups
 * the two sound groups an element saves.
 */
using UnityEngine;
using System.Collections.Generic;
using Platform;

[System.Serializable]
public class ElementSounds 
{
	[PropertyFlags(PropertyFlags.PF_SAVE)] public SpecificSoundGroup m_impact = new SpecificSoundGroup();
	[PropertyFlags(PropertyFlags.PF_SAVE)] public SpecificSoundGroup m_loopingEffect = new SpecificSoundGroup();
}

public class Element : MonoBehaviour 
{
	//common
	[PropertyFlags(PropertyFlags.PF_SAVE)] public ElementType m_elementType;
	/// <summary>
	/// Key passed to the player data manager in Initialize; when no equipment data instance comes
	/// back for it, no upgrades are applied.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)] public string m_EquipmentName = string.Empty;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public float m_fEffectDuration = 10.0f;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public float m_fDurationPerHit = 10.0f;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public float m_fMaxDuration = 30.0f;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public int m_iMaxApplications;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public List<GameObject> m_buildingFx = new List<GameObject>();
	[PropertyFlags(PropertyFlags.PF_SAVE)] public GameObject m_multiTileFx;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public GameObject m_buildingImpactFx;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public GameObject m_multiTileImpactFx;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public GameObject m_destructionPattern;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public float m_impactFxLifetime = 1.0f;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public bool m_bApplyBuildingDebuff = false;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public bool m_bEnableAoeDebuffs = false;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public bool m_bEnableExplodingFodder = false;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public string m_sRampUpAnimation = string.Empty;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public string m_sLoopAnimation = string.Empty;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public string m_sRampOutAnimation = string.Empty;
	[PropertyFlags(PropertyFlags.PF_SAVE)] public ElementSounds m_sounds = new ElementSounds();
	[PropertyFlags(PropertyFlags.PF_SAVE)] public GameObject m_precachePrefab = null;

	[PropertyFlags(PropertyFlags.PF_SAVE)] public GameAction m_buildingDeathAction = new GameAction();
	[PropertyFlags(PropertyFlags.PF_SAVE)] public AreaEffects m_targetAreaEffect = new AreaEffects();
	[PropertyFlags(PropertyFlags.PF_SAVE)] public List<AffectStatResult> m_affectStats = new List<AffectStatResult>();

	[PropertyFlags(PropertyFlags.PF_SAVE)] public int m_elementalEquipmentLevel = 1;

	/// <summary>
	/// Set by Initialize from the player data manager; it stays null until Initialize runs and is
	/// replaced on each call.
	/// </summary>
	protected EquipmentDataInstance dataInstance = null;
	/// <summary>
	/// Starts at zero and is only read and written through LastApplicationTime in this class.
	/// </summary>
	protected float m_fLastApplicationTime = 0.0f;
	
	public Element()
	{

	}

	public ElementType ElementType
	{
		get
		{
			return m_elementType;
		}
	}

	/// <summary>
	/// Reads and writes m_fEffectDuration only, not m_fDurationPerHit or m_fMaxDuration.
	/// </summary>
	public float Duration
	{
		get
		{
			return m_fEffectDuration;
		}
		set
		{
			m_fEffectDuration = value;
		}
	}

	public bool ApplyBuildingDebuff
	{
		get
		{
			return m_bApplyBuildingDebuff;
		}
		set
		{
			m_bApplyBuildingDebuff = value;
		}
	}
	public bool ApplyAoeDebuff
	{
		get
		{
			return m_bEnableAoeDebuffs;
		}
		set
		{
			m_bEnableAoeDebuffs = value;
		}
	}

	public GameObject DestructionPattern
	{
		get
		{
			return m_destructionPattern;
		}
		set
		{
			m_destructionPattern = value;
		}
	}

	public bool ExplodingFodder
	{
		get
		{
			return m_bEnableExplodingFodder;
		}
		set
		{
			m_bEnableExplodingFodder = value;
		}
	}

	public float LastApplicationTime
	{
		get
		{
			return m_fLastApplicationTime;
		}
		set
		{
			m_fLastApplicationTime = value;
		}
	}

	public int ElementalEquipmentLevel
	{
		get
		{
			return m_elementalEquipmentLevel;
		}
		set
		{
			m_elementalEquipmentLevel = value;
		}
	}


	/// <summary>
	/// Needs MonsterClient.Instance and its PlayerDataManager to exist, since both are dereferenced
	/// directly. Example: an unlocked item at rank 3 whose template is an
	/// UpgradeEquipmentBehaviorTemplate calls ApplyEquipmentUpgrades(a_owner, 3). At rank 0, when
	/// the item is locked, or with any other template type, nothing happens.
	/// </summary>
	public void Initialize(GameObject a_owner)
	{
		dataInstance = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(m_EquipmentName);

		if ((dataInstance != null) &&
			(dataInstance.Unlocked==true))
		{
			int rank = dataInstance.CurrentRank;

			if (rank>0)
			{
				// The as-cast yields null for any other template type, and the next check then
				// skips the upgrade.
				UpgradeEquipmentBehaviorTemplate upgrade = dataInstance.EquipmentTemplate as UpgradeEquipmentBehaviorTemplate;

				if (upgrade != null)
				{
					upgrade.ApplyEquipmentUpgrades(a_owner ,rank);
				}
			}
		}
	}

}
