/*
 * Holds tuning values for the client that are set in the inspector: camera settings, localized
 * dialog texts, texture and prefab asset references, premium costs, notification timings and ids,
 * and sound groups. Each icon property resolves its AssetRef on every read by fetching a
 * TextureContainer component and casting it to NGUITexture, and returns null when the reference
 * itself is null. The four notification ids are private fields exposed through read-only
 * properties, so their initializers are the only place they are set. Apart from these lookups the
 * class has no behavior, and other code reads its public fields directly.
 */
using UnityEngine;
using System.Collections.Generic;
using Platform.Logging;

public class ClientConstants : MonoBehaviour
{
    //Camera settings
    public FollowCamera.CameraSettings m_sectorCameraSettings;
    public FollowCamera.CameraSettings m_previewModeCameraSettings;
    public LocalizationText m_shopPurchaseMessageBoxTitle;
    public LocalizationText m_noMoreBlueprintPieces;
    public LocalizationText m_lockedBlueprint;
    public LocalizationText m_allMonstersPurchased;
    public LocalizationText m_allProductsUnavailable;
    /// <summary>
    /// The Set attribute limits this reference to texture assets, and the m_basicCurrencyIcon
    /// property below resolves it; the same pairing holds for every AssetRef here.
    /// </summary>
    [AssetRef.Set(AssetType.Texture)]
    public AssetRef m_basicCurrencyIconRef;
    [AssetRef.Set(AssetType.Texture)]
    public AssetRef m_premiumCurrencyIconRef;
    [AssetRef.Set(AssetType.Texture)]
    public AssetRef m_refillHealingChargesIconRef;
    /// <summary>
    /// Both costs are plain ints in premium currency, used as given by whatever reads them.
    /// </summary>
    public int m_healingChargeRefillPremiumCost;
    public int m_reviveTeamPremiumCost;
    public int m_adEnergyRefillAmount;
    /// <summary>
    /// Unlike the notification timings further down, which are in seconds, this cooldown is
    /// expressed in minutes.
    /// </summary>
    public int m_energyRefillCooldownMinutes;
    public LocalizationText m_confirmPurchaseTitle;
    public LocalizationText m_premiumCurrencyString;
    public LocalizationText m_basicCurrencyString;
    public Color m_energyFullColor;
    public EquipmentBehaviorTemplate m_leveler;
    public EquipmentBehaviorTemplate m_cloner;
    public EquipmentBehaviorTemplate m_decoder;
    public EquipmentBehaviorTemplate m_healer;
    /// <summary>
    /// Restricted to prefab assets rather than textures, unlike the other references in this class.
    /// </summary>
    [AssetRef.Set(AssetType.Prefab)]
    public AssetRef m_tutorialCreepling;
    public List<int> m_tutorialCreeplingPieces;
    [AssetRef.Set(AssetType.Texture)]
    public AssetRef m_statusIconUnpurchasedRef;
    [AssetRef.Set(AssetType.Texture)]
    public AssetRef m_checkmarkIconRef;
    [AssetRef.Set(AssetType.Texture)]
    public AssetRef m_monsterAbilityUpgrade5IconRef;
    [AssetRef.Set(AssetType.Texture)]
    public AssetRef m_monsterAbilityUpgrade10IconRef;
    [AssetRef.Set(AssetType.Texture)]
    public AssetRef m_elementFireIconRef;
    [AssetRef.Set(AssetType.Texture)]
    public AssetRef m_elementVoltIconRef;
    [AssetRef.Set(AssetType.Texture)]
    public AssetRef m_elementIceIconRef;
    /// <summary>
    /// This lookup runs on every access and nothing is cached. It returns null only when the
    /// reference is null, and otherwise returns the result of the TextureContainer lookup and cast.
    /// </summary>
    public NGUITexture m_basicCurrencyIcon 
    {
        get
        {
            return (m_basicCurrencyIconRef == null) ? null : (NGUITexture)m_basicCurrencyIconRef.GetComponent<TextureContainer>();
        }
    }
    public NGUITexture m_premiumCurrencyIcon 
    {
        get
        {
            return (m_premiumCurrencyIconRef == null) ? null : (NGUITexture)m_premiumCurrencyIconRef.GetComponent<TextureContainer>();
        }
    }
    public NGUITexture m_refillHealingChargesIcon 
    {
        get
        {
            return (m_refillHealingChargesIconRef == null) ? null : (NGUITexture)m_refillHealingChargesIconRef.GetComponent<TextureContainer>();
        }
    }

    /// <summary>
    /// Although this name has the m_ field prefix, it is a property and resolves its reference on
    /// each read, just like the icons above.
    /// </summary>
    public NGUITexture m_statusIconUnpurchased
    {
        get
        {
            return (m_statusIconUnpurchasedRef == null) ? null : (NGUITexture)m_statusIconUnpurchasedRef.GetComponent<TextureContainer>();
        }
    }
    public NGUITexture m_checkmarkIcon
    {
        get
        {
            return (m_checkmarkIconRef == null) ? null : (NGUITexture)m_checkmarkIconRef.GetComponent<TextureContainer>();
        }
    }
    public NGUITexture m_monsterAbilityUpgrade5Icon
    {
        get
        {
            return (m_monsterAbilityUpgrade5IconRef == null) ? null : (NGUITexture)m_monsterAbilityUpgrade5IconRef.GetComponent<TextureContainer>();
        }
    }
    public NGUITexture m_monsterAbilityUpgrade10Icon
    {
        get
        {
            return (m_monsterAbilityUpgrade10IconRef == null) ? null : (NGUITexture)m_monsterAbilityUpgrade10IconRef.GetComponent<TextureContainer>();
        }
    }

    /// <summary>
    /// The element icons use PascalCase names but follow the same null check, component lookup and
    /// cast as the m_ icon properties.
    /// </summary>
    public NGUITexture ElementFireIcon
    {
        get
        {
            return (m_elementFireIconRef == null) ? null : (NGUITexture)m_elementFireIconRef.GetComponent<TextureContainer>();
        }
    }
    public NGUITexture ElementVoltIcon
    {
        get
        {
            return (m_elementVoltIconRef == null) ? null : (NGUITexture)m_elementVoltIconRef.GetComponent<TextureContainer>();
        }
    }
    public NGUITexture ElementIceIcon
    {
        get
        {
            return (m_elementIceIconRef == null) ? null : (NGUITexture)m_elementIceIconRef.GetComponent<TextureContainer>();
        }
    }

    /// <summary>
    /// Notification definitions are set in the inspector; the matching ids for scheduling come from
    /// the read-only properties below.
    /// </summary>
    public MonsterNotification m_ShortInactivityNotification;
    public MonsterNotification m_LongInactivityNotification;
    public MonsterNotification m_LifeChargeNotification;
    public MonsterNotification m_harvestNotification;

    public int m_iMapScrollOffset = 1538;

    public float m_screenEdgeDeadZone = 0.125f;

    /// <summary>
    /// These timings are in seconds, for example 7200 / 3600 = 2 hours and 172800 / 86400 = 2 days.
    /// </summary>
    public int m_iNotificationLimit = 7200; // 2 hours worth at this time
    public int m_iShortInactivityTime = 172800; // 2 days
    public int m_iLongInactivityTime = 432000; // 5 days
    /// <summary>
    /// 1200 / 60 = 20 minutes, in the same second-based units as the inactivity times.
    /// </summary>
    public int m_welcomeBackTimeout = 1200; // 20 minutes

    /// <summary>
    /// Because this field is private and has no SerializeField attribute, Unity does not serialize
    /// it, so the initializer value is what SHORT_INACT_ID returns.
    /// </summary>
    private int m_iShortInactivityID = 123456; // an arbitrary id for the short inactivity
    private int m_iLongInactivityID = 456789; // an arbitrary id for the long inactivity

    public float m_harvestRescheduleThreshold = 5.0f;

    /// <summary>
    /// Like the inactivity ids, these two fields are private and unserialized, so only the
    /// HARVEST_ID and LIFE_CHARGE_ID getters expose them.
    /// </summary>
    private int m_iLifeChargeNotifId = 135791;    // an arbitrary id for the live charge notification
    private int m_iHarvestNotifId = 246802;       // an arbitrary id for the harvest notification

    /// <summary>
    /// These getters have no setters, so callers can read the ids but can never change them.
    /// </summary>
    public int SHORT_INACT_ID
    {
        get
        {
            return m_iShortInactivityID;
        }
    }

    public int LONG_INACT_ID
    {
        get
        {
            return m_iLongInactivityID;
        }
    }

    public int LIFE_CHARGE_ID
    {
        get
        {
            return m_iLifeChargeNotifId;
        }
    }

    public int HARVEST_ID
    {
        get
        {
            return m_iHarvestNotifId;
        }
    }

    //maps to load by default rather than from server data (for testing)
    public List<string> m_defaultSections = new List<string>();

    // text strings
    public LocalizationText m_patchingNeededMsgTitle;
    /// <summary>
    /// Each dialog text is a LocalizationText set in the inspector, usually as a title and body or
    /// title and text pair.
    /// </summary>
    public LocalizationText m_patchingNeededMsgBody;
    public LocalizationText m_quitMsgBody;
    public LocalizationText m_loginUserConflictMsg;
    public LocalizationText m_dailyRewardServerErrorTitle;
    public LocalizationText m_dailyRewardServerErrorBody;
    public LocalizationText m_persistNewGameTitle;
    public LocalizationText m_persistNewGameBody;
    public LocalizationText m_reachedCurrencyCapTitle;
    public LocalizationText m_reachedCurrencyCapBody;
    public LocalizationText m_shopPurchaseSuccessTitle;
    public LocalizationText m_shopPurchaseSuccessText;
    public LocalizationText m_shopPurchaseFailedTitle;
    public LocalizationText m_shopPurchaseFailedText;
    public LocalizationText m_shopPurchasePendingTitle;
    public LocalizationText m_shopPurchasePendingText;
    public LocalizationText m_cannotOpenCSRTicketTitle;
    public LocalizationText m_cannotOpenCSRTicketText;
    public LocalizationText m_rateTheGameTitle;
    public LocalizationText m_rateTheGameBody;
    public LocalizationText m_deviceReachabilityErrorTitle;
    public LocalizationText m_deviceReachabilityErrorText;
    public LocalizationText m_pendingPurchaseTitle;
    public LocalizationText m_pendingPurchaseBody;
    public LocalizationText m_purchaseErrorInfo;
    public LocalizationText m_shopReachabilityErrorTitle;
    public LocalizationText m_shopReachabilityErrorText;
    public LocalizationText m_shopEmptyCategoryErrorTitle;
    public LocalizationText m_shopEmptyCategoryErrorText;
    public LocalizationText m_shopGooglePlayErrorTitle;
    public LocalizationText m_shopGooglePlayErrorText;


    // Sound Constants
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GlobalSoundGroup m_scrollBarChangedSound = new GlobalSoundGroup();
    /// <summary>
    /// Each sound group is flagged PF_SAVE for serialization and created by an initializer, so the
    /// field holds an instance before any inspector data is applied.
    /// </summary>
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GlobalSoundGroup m_productPurchasedSound = new GlobalSoundGroup();
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GlobalSoundGroup m_selectMonsterSound = new GlobalSoundGroup();
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GlobalSoundGroup m_deselectMonsterSound = new GlobalSoundGroup();
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GlobalSoundGroup m_invalidSelectSound = new GlobalSoundGroup();
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GlobalSoundGroup m_swapMonsterPositionSound = new GlobalSoundGroup();
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GlobalSoundGroup m_openSelectMonsterWindowSound = new GlobalSoundGroup();
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GlobalSoundGroup m_closeSelectMonsterWindowSound = new GlobalSoundGroup();
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GlobalSoundGroup m_portraitButtonMouseDownSound = new GlobalSoundGroup();
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GlobalSoundGroup m_purchaseCreeplingCoinsSound = new GlobalSoundGroup();
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GlobalSoundGroup m_purchaseCreeplingCoinsFullSound = new GlobalSoundGroup();
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GlobalSoundGroup m_purchaseCreeplingGemsSound = new GlobalSoundGroup();
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GlobalSoundGroup m_caveZoomInSound = new GlobalSoundGroup();
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GlobalSoundGroup m_caveZoomOutSound = new GlobalSoundGroup();
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GlobalSoundGroup m_monsterLevelUpButtonSound = new GlobalSoundGroup();
    /// <summary>
    /// The death-wall kill sound is the only SpecificSoundGroup in this list, and every other sound
    /// field is a GlobalSoundGroup.
    /// </summary>
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public SpecificSoundGroup m_DeathWallKillSound = new SpecificSoundGroup();
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GlobalSoundGroup m_harvestCoinClickSound = new GlobalSoundGroup();
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GlobalSoundGroup m_harvestStarTrophySound = new GlobalSoundGroup();
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GlobalSoundGroup m_harvestCoinReleaseSound = new GlobalSoundGroup();
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GlobalSoundGroup m_equipmentWindowUpgradeSound = new GlobalSoundGroup();



    //Debugging loglevel
    public LogLevel m_debugLogLevel = LogLevel.Status;
    /// <summary>
    /// This class never reads the log level or the filter itself; both are left public for other
    /// code to use.
    /// </summary>
    public string m_debugFilter = string.Empty;
}
