/*
 * Holds tunable values and asset references in one scene component: UI offsets, targeting timers,
 * monster health-border and material-swap timings, treasure chest texts and icons, effects, and
 * sound groups. Most settings are public fields with defaults that the inspector can override. The
 * two medal icon properties resolve their AssetRef each time they are read. Other code reaches
 * this component through MonsterClient.Instance.SectorConstants, for example to play the waypoint
 * sound.
 */
using UnityEngine;
using System;

[Serializable, PropertyFlags(PropertyFlags.PF_SAVE)]
public class SectorConstants : MonoBehaviour
{
	public Vector2 m_abilityPopupOffset = new Vector2(0.0f, 100.0f);
	public LocalizationText m_treasureChestAtomiumText;
	public LocalizationText m_treasureChestBlueprintText;
	public LocalizationText m_treasureChestCreeplingText;
	public LocalizationText m_treasureChestHealingChargeText;
	public NGUITexture m_treasureChestCreeplingIcon;
	public NGUITexture m_treasureChestHealingChargeIcon;
	public Color m_abilityButtonCooldownColor;
	public float m_2DTargetingYWorldOffset = 10.0f;
	public float m_2DTargetingRingTimer = 3.0f;
	public float m_2DTargetingPatternTimer = 4.0f;
	public float m_targetingSwipeTimer = 1.0f;
	public float m_targetingSwipeMinDistance = 40.0f;
	public float m_buildingHealthBarTimer = 5.0f;
	public LocalizationText m_tooltipCharacterSelectLocked;
	public SectorRecommendationDataText m_sectorRecommendationText;
	public SectorRecommendationDataWeights m_sectorRecommendationDataWeights;
	public float m_monsterHealthBorderDurMult = 1.75f;
	public float m_monsterHealthBorderMinDuration = 0.5f;
	public float m_monsterHealthBorderMaxDuration = 1.5f;
	public float m_monsterMaterialSwapFlickerStart = 5.0f;
	public float m_monsterMaterialSwapDefaultFlickerTime = 0.2f;
	public float m_monsterMaterialSwapFirstWaitTime = 1.0f;
	public float m_monsterMaterialSwapWaitMultiplier = 0.7f;
	[AssetRef.Set(10)]
	public AssetRef m_monsterMedalStartedIconRef;
	[AssetRef.Set(10)]
	public AssetRef m_monsterMedalFailedIconRef;
	public GameObject m_teleportEffect;
	public float m_teleportLifetime = 0.0f;
	public GameObject m_startZoneEffect;
	public GlobalSoundGroup m_reinforcementSpawnSoundGroup = new GlobalSoundGroup();
	public GlobalSoundGroup m_reinforcementWarningSoundGroup = new GlobalSoundGroup();
	public GlobalSoundGroup m_lowHealthWarningSound = new GlobalSoundGroup();
	public GlobalSoundGroup m_celebrationFireworksSound = new GlobalSoundGroup();
	public SpecificSoundGroup m_reviveBlastSound = new SpecificSoundGroup();
	public GlobalSoundGroup m_waypointSelectSound = new GlobalSoundGroup();

	/// <summary>
	/// Returns null when no reference is set. Otherwise it fetches the referenced TextureContainer
	/// and converts it with the explicit cast; the failed-medal property below does the same.
	/// </summary>
	public NGUITexture m_monsterMedalStartedIcon
	{
		get
		{
			return m_monsterMedalStartedIconRef == null ? null : (NGUITexture)m_monsterMedalStartedIconRef.GetComponent<TextureContainer>();
		}
	}

	public NGUITexture m_monsterMedalFailedIcon
	{
		get
		{
			return m_monsterMedalFailedIconRef == null ? null : (NGUITexture)m_monsterMedalFailedIconRef.GetComponent<TextureContainer>();
		}
	}
}
