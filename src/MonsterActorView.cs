/*
 * Drives the in-level HUD for the player's monster team. It builds the HUD from a prefab and keeps
 * avatar, health, cooldown, star, reinforcement and targeting widgets in step with gameplay. It
 * also runs the preview phase before play and carries the level through its victory or failure
 * screens to the next zone. Start loads prefabs and registers client events, then
 * InitializeViewData reparents the HUD panels under the UI camera's anchors;
 * OnSelectedMonstersReady later binds the selected monster, fills the avatar slots and builds the
 * ability console. Swaps move monster data between the selected and bench MonsterObjectData slots
 * while the widgets stay put. Level ending runs from EndLevel or the pause and back buttons
 * through the banner and victory window into OnEndLevelButton, PostEndLevelButton and
 * CleanUpLevel, with OnEndLevelButton guarded by m_endingLevel so it runs its work once.
 */
using Platform.Logging;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// This field manages any ability data which require a view to display.
/// </summary>
public class MonsterActorView : MonoBehaviour
{
	// PUBLIC NESTED TYPES

	public class MonsterObjectData
	{
		/// <summary>
		/// Root of an avatar widget. Only bench slots set it, through
		/// CreateMonsterAvatarObjectData; InitializeMonsterAvatars deactivates it when the matching
		/// entry in MonsterObjects is null.
		/// </summary>
		public GameObject m_baseObject;
		/// <summary>
		/// Icon showing the slot's monster: a silhouette in the selected slot and a circular icon
		/// in bench slots. SwapMonsterUIData picks the style again whenever monster data moves
		/// between slots.
		/// </summary>
		public UISprite m_spriteMainIcon;
		/// <summary>
		/// Fill sprite that UpdateMonsterSwapCooldown sets each frame to the teleporter's remaining
		/// cooldown ratio while the bench monster is alive.
		/// </summary>
		public UISprite m_spriteCooldown;
		public UISprite m_spriteHealthBar;
		/// <summary>
		/// KO overlay. It is hidden when the slot is created and enabled by
		/// UpdateBenchMonsterHealthBar only when health is exactly zero.
		/// </summary>
		public UISprite m_redOverlay;
		/// <summary>
		/// The fields from here down record which monster the slot currently shows.
		/// SwapMonsterUIData exchanges exactly these three between two slots, while the sprite
		/// fields stay with their widgets.
		/// </summary>
		public GameObject m_monsterObject;
		public ActorData m_monsterActorData;
		public MonsterDataInstance m_monsterDataInstance;
	}





	// PRIVATE NESTED TYPES
	private struct FloatingHealthIndexTracker
	{
		/// <summary>
		/// Next track to use for this tag. CreateFloatingHealth advances it and wraps it to zero at
		/// m_maxIndex; because the struct is a value type, the changed copy must be written back
		/// into m_healthTrackDict or the advance is lost.
		/// </summary>
		public int m_curIndex;
		/// <summary>
		/// Number of tracks configured for the tag. Start fixes it from m_healthTracks.Count and
		/// never changes it afterwards.
		/// </summary>
		public int m_maxIndex;
	}





	// PRIVATE MEMBERS

	// TweenGroup constants
	private const int c_TG_STAR_EARNED = 2;
	/// <summary>
	/// Tween group numbers used on the targeting ring panel: activate plays when the ring is placed
	/// while invisible, remove plays when it is hidden from full view, moving plays while the
	/// middle is held, and moving-finished plays on release.
	/// </summary>
	private const int c_TG_TARGET_RING_ACTIVATE = 1;
	private const int c_TG_TARGET_RING_REMOVE = 2;
	private const int c_TG_TARGET_RING_MOVING = 3;
	private const int c_TG_TARGET_RING_MOVING_FINISHED = 4;
	/// <summary>
	/// PlayUnlockElementAnimation plays this group on the whole ability console right after it
	/// reactivates the elemental slot.
	/// </summary>
	private static readonly int TG_ELEMENT_ABILITY_UNLOCK = 1;	// Starts AbilitySlot_1 and _2 sliding out and starts ElementSlot sliding in

	// EventHandler to Model
	private GameObject m_selectedMonsterObject;
	/// <summary>
	/// Event manager of the currently selected monster, where OnTargetChange is registered. During
	/// a swap it must be unregistered before GetSelectedMonsterReferences replaces this reference,
	/// or the handler stays on the old monster.
	/// </summary>
	private EventManager m_monsterEventManager;
	private FollowCamera m_followCamera;
	/// <summary>
	/// Input handler of the selected monster. Targeting ring presses and arrow clicks are forwarded
	/// to it when it is present.
	/// </summary>
	private MonsterInputHandler m_inputHandler;

	/// <summary>
	/// Set by InitializeViewData only after anchors were found and the HUD was built. Once that has
	/// succeeded, later calls return at once.
	/// </summary>
	private bool m_initialized = false;
	/// <summary>
	/// Set once by OnEndLevelButton. It blocks a second pass through the level-ending steps and
	/// stops the back button from opening the quit dialog.
	/// </summary>
	private bool m_endingLevel = false;

	/// <summary>
	/// Prefab holding every HUD panel. InitializeHUD instantiates it, collects references from it,
	/// moves its panels under the anchors and then destroys the leftover root.
	/// </summary>
	public GameObject m_hudPrefab;
	private GameObject m_hudObject;
	/// <summary>
	/// Anchor transforms found by name under the UI camera. HUD panels, placards, floating health,
	/// the targeting ring, the helper arrow and the preview widgets are parented to them.
	/// </summary>
	private Transform m_anchorTopLeft;
	private Transform m_anchorTop;
	private Transform m_anchorTopRight;
	private Transform m_anchorLeft;
	private Transform m_anchorCenter;
	private Transform m_anchorRight;
	private Transform m_anchorBottomLeft;
	private Transform m_anchorBottom;
	private Transform m_anchorBottomRight;
	
	/// <summary>
	/// Main avatar health fill. It is reset to full when the HUD is built and afterwards set
	/// directly from the health percent.
	/// </summary>
	private UISprite m_spriteMonsterHealthBar;
	private GameObject m_spriteHealthThresholdMarkerPrefab;
	/// <summary>
	/// Marker panel that LoadObjectiveGUIElements creates under the main health bar when a
	/// ThickSkinObjective is active and the medal is unlocked.
	/// </summary>
	private UIPanel m_spriteHealthThresholdMarker;
	private UILabel m_labelMonsterLevel;

	/// <summary>
	/// Round-robin position over the floating-health tracks, one entry per tag. Keys come from
	/// m_tagName of each FloatingHealthData, and CreateFloatingHealth gives up on tags that have no
	/// entry here.
	/// </summary>
	private Dictionary<string, FloatingHealthIndexTracker> m_healthTrackDict = 
		new Dictionary<string, FloatingHealthIndexTracker>();
	private GameObject m_scorePlacardPrefab = null;
	private bool m_waitingOnChains = false;
	/// <summary>
	/// Lowest warning threshold crossed by the last health update, where 1 means no warning is
	/// active. OnCurrentMonsterHealthUpdate compares against it so the flashing border starts or
	/// stops only when the band changes.
	/// </summary>
	private float m_prevHealthThreshold = 1f;
	private GameObject m_floatingHealthPrefab;
	private FloatingHealthDataTable m_healthDataTable;
	/// <summary>
	/// Warning thresholds from the data table, sorted in Start by SortWarningMessages before first
	/// use. The scan in OnCurrentMonsterHealthUpdate depends on that order because it stops at the
	/// first threshold the health exceeds.
	/// </summary>
	private List<HealthWarningMessage> m_warningMessages;
	private UISprite m_spriteMonsterHealthBorder;
	private TweenColor m_tweenColorMonsterHealthBorder;
	/// <summary>
	/// TimerWheel id of the repeating low-health sound. A value of 0 means no timer, and the code
	/// checks for 0 before killing one.
	/// </summary>
	private int m_healthWarningTimerID = 0;
	/// <summary>
	/// Star thresholds and bonuses for the loaded sector. When it is null, UpdateStars does nothing
	/// and ShowVictoryScreen skips the bonus and save block.
	/// </summary>
	private LevelScoringData m_currentLevelScoringData = null;

	private UISprite m_spriteStar1 = null;
	private UISprite m_spriteStar2 = null;
	private UISprite m_spriteStar3 = null;
	/// <summary>
	/// Seconds of play, counted by Update only outside preview mode and only while the game has
	/// started and not ended. Read through GetElapsedTime.
	/// </summary>
	private float m_elapsedTime = 0f;

	// Targeting ring
	private GameObject m_targetingRingPrefab = null;
	/// <summary>
	/// Pooled targeting ring panel. Its alpha doubles as state: 0 means hidden and 1 means fully
	/// shown, which PlaceTargetingRing, RemoveTargetingArrow and TargetingRingEnabled all test.
	/// </summary>
	private UIPanel m_targetingRingPanel = null;

	/// <summary>
	/// Sprite names that SetTargetingArrowState puts on a direction arrow: the selected one when
	/// the state is true, the available one when it is false.
	/// </summary>
	public string m_targetingArrowSelectedDirectionSN;
	public string m_targetingArrowAvailableDirectionSN;

	// Ability Console
	private AbilityBehavior m_abilityBehavior;
	private AcquireTargetBehavior m_targetBehavior;
	private GameObject m_abilityConsole;
	private GameObject m_abilitySlotPrefab;
	private Dictionary<int, GameObject> m_abilitySlotDictionary = new Dictionary<int, GameObject>();
	/// <summary>
	/// Ability slot buttons per monster, keyed first by the monster object and then by ability id.
	/// InitializeAbilityConsole fills it once per monster, and swaps use it to show one monster's
	/// buttons and hide another's.
	/// </summary>
	private Dictionary<GameObject, Dictionary<int, GameObject>> m_monstersAbilitySlotDict = new Dictionary<GameObject, Dictionary<int, GameObject>>();
	/// <summary>
	/// The selected monster's inner dictionary from m_monstersAbilitySlotDict, pointed at the new
	/// monster's entry on every swap.
	/// </summary>
	private Dictionary<int, GameObject> m_currentMonsterAbilitySlots;

	// Monster avatars
	private Transform m_monsterAvatars;
	private Transform m_creeplingAvatars;
	/// <summary>
	/// Makes PreloadCreeplings do its work a single time, although both the preview start and the
	/// preview end call it.
	/// </summary>
	private bool m_creeplingsInitialized = false;

	/// <summary>
	/// Tween group numbers for the avatar panel and bench widgets: showing the bench, swap click
	/// accepted or refused, swap enabled or disabled, and cooldown finished.
	/// </summary>
	private static readonly int TG_SHOW_BENCH_MONSTERS = 1;
	private static readonly int TG_BENCH_PURCHASE_REVIVE = 6;
	private static readonly int TG_SWAP_CLICK_VALID = 2;
	private static readonly int TG_SWAP_CLICK_INVALID = 3;
	private static readonly int TG_SWAP_ENABLED = 4;
	private static readonly int TG_SWAP_DISABLED = 5;
	private static readonly int TG_SWAP_COOLDOWN_FINISHED = 50;


	// Building health bar
	private GameObject m_healthBarBuildingPrefab = null;
	private GameObject m_healthBarHumanPrefab = null;
	private GameObject m_healthBarCreeplingPrefab = null;
	/// <summary>
	/// Health bars currently shown, one per actor. DisplayHealthBar creates a bar on the first call
	/// for an actor and refreshes it afterwards; RemoveHealthBar drops the entry.
	/// </summary>
	private Dictionary<ActorData, HealthBar> m_buildingHealthBars = new Dictionary<ActorData, HealthBar>();

	/// <summary>
	/// Set by ShowVictoryBanner. It blocks a second banner and makes IsBlockingInput report true.
	/// </summary>
	private bool m_inVictoryWindows;
	/// <summary>
	/// TimerWheel id of the repeating fireworks sound started on victory. CleanUpLevel kills that
	/// timer when the id is nonzero.
	/// </summary>
	private int m_fireworksTimer;

	/// <summary>
	/// Seconds EndLevel waits before TransitionCameraToMonster on victory. Start overwrites this
	/// inspector value from the sector data when the sector is found.
	/// </summary>
	public float m_victoryScreenDelay = 5f;

	/// <summary>
	/// Objects HideHUD deactivated and ShowHUD must reactivate. Only objects that were active at
	/// hide time are recorded, so ShowHUD never turns on something that was already off.
	/// </summary>
	[SerializeField]
	private List<GameObject> m_hiddenHUDElements = new List<GameObject>();

	// Reinforcements Timer
	private GameObject m_reinforcementsObject;
	/// <summary>
	/// Radial fill of the reinforcements widget, advanced each frame by the ReinforcementsCountDown
	/// coroutine.
	/// </summary>
	private UISprite m_reinforcementsSpriteTimer;
	private UISprite m_reinforcementsSpriteIcon;
	/// <summary>
	/// Shown by the coroutine while the wave's RateModifier is positive. It is hidden when the HUD
	/// is built.
	/// </summary>
	private UISprite m_reinforcementEnhancedIcon;

	// Pause menu
	private PauseMenuWindow m_pauseMenuWindow = null;

	// UI data queues
	private MonsterObjectData m_selectedMonsterUIData;
	/// <summary>
	/// The avatar slots are filled in the order of MonsterClient.MonsterObjects: the selected slot,
	/// then the first bench slot, then the second.
	/// </summary>
	private MonsterObjectData m_firstBenchMonsterUIData;
	private MonsterObjectData m_secondBenchMonsterUIData;

	// Preview mode UI
	private List<GameObject> m_previewModeUIElements;

	//helper and letterbox arrow variables
	private Transform m_helperArrow;
	/// <summary>
	/// Sprite under m_helperArrow. It carries the arrow's rotation and scale, while m_helperArrow
	/// itself carries the position.
	/// </summary>
	private UISprite m_helperArrowSprite;

	// Camera rotation
	private bool m_cachedCameraRotationSet;
	/// <summary>
	/// Camera rotation captured before the first of any overlapping shakes.
	/// m_cachedCameraRotationSet stops later shakes from capturing an already shaken rotation;
	/// OnCameraShakeComplete restores the rotation and clears the flag.
	/// </summary>
	private Vector3 m_cachedCameraRotation;

	/// <summary>
	/// Tooltip manager on the preview play button. Targeting arrow clicks are also forwarded to it
	/// while it exists.
	/// </summary>
	private PreviewModeTooltipManager m_previewModeTooltipManager;

	// For breakouts
	public SectorCharacterSelect m_previewModeCharSelect = null;

	// Start zone indicator
	private GameObject m_startIndicator;




	// MONOBEHAVIOUR METHODS

	public void Start()
	{
		// Resets per-level state before any handler reads it.
		m_elapsedTime = 0f;
		m_waitingOnChains = false;
		m_endingLevel = false;

		m_followCamera = MonsterClient.Instance.GetPlayerGameObject().GetComponentInChildren<FollowCamera>();

		// Prefabs loaded once here. The methods that show each widget later hand them to the pool
		// or to Instantiate.
		m_scorePlacardPrefab = AssetFactory.Instance().LoadAsset( "UI/UI_ScorePlacard.prefab" ) as GameObject;
		m_targetingRingPrefab = AssetFactory.Instance().LoadAsset( "UI/UI_TargetingRing.prefab" ) as GameObject;
		m_abilitySlotPrefab = AssetFactory.Instance().LoadAsset( "UI/UI_AbilitySlot.prefab" ) as GameObject;

		m_healthBarBuildingPrefab = AssetFactory.Instance().LoadAsset( "UI/UI_HealthBarBuilding.prefab" ) as GameObject;
		m_healthBarHumanPrefab = AssetFactory.Instance().LoadAsset( "UI/UI_HealthBarHuman.prefab" ) as GameObject;
		m_healthBarCreeplingPrefab = AssetFactory.Instance().LoadAsset( "UI/UI_HealthBarCreepling.prefab" ) as GameObject;
		m_spriteHealthThresholdMarkerPrefab = AssetFactory.Instance().LoadAsset( "UI/UI_HealthMarker.prefab" ) as GameObject;

		m_floatingHealthPrefab = AssetFactory.Instance().LoadAsset ("UI/FloatingHealth.prefab") as GameObject;
		// The UI data prefab supplies the floating-health table and warning messages. Without it
		// m_healthDataTable and m_warningMessages stay unset.
		GameObject data = AssetFactory.Instance ().LoadAsset ("Game/UIDataPrefab.prefab") as GameObject;
		if (data != null) 
		{
			FloatingHealthDataTable healthDataTable = data.GetComponent<FloatingHealthDataTable>();
			m_healthDataTable = healthDataTable;
			if (healthDataTable != null)
			{
				// Sorting has to happen before the list is stored, because
				// OnCurrentMonsterHealthUpdate breaks out of its scan at the first threshold the
				// health exceeds.
				healthDataTable.SortWarningMessages();
				m_warningMessages = healthDataTable.m_warningMessages;
				foreach (FloatingHealthData healthData in m_healthDataTable.m_floatingHealthData)
				{
					// One tracker per tag, starting at track 0. Dictionary.Add throws if two
					// entries in the table share a tag name.
					m_healthTrackDict.Add(healthData.m_tagName, new FloatingHealthIndexTracker()
					{ 
						m_maxIndex = healthData.m_healthTracks.Count
					});
				}
			}
		}

		if( MonsterClient.Instance.GameManager != null && MonsterClient.Instance.GameManager.SectorData != null )
		{
			// Both GameManager and SectorData are checked here; SectorDataTemp itself is not.
			m_currentLevelScoringData = MonsterClient.Instance.GameManager.SectorData.SectorDataTemp.m_scoringData;
		}

		// The sector is looked up by the loaded level's name so that its own victory screen delay
		// replaces the inspector value.
		SectorDataInstance sectorDataInstance = MonsterClient.Instance.PlayerDataManager.GetSectorDataInstance( MonoSingleton<BaseClient>.Instance.LoadedLevelName );
		if( sectorDataInstance != null )
		{
			m_victoryScreenDelay = sectorDataInstance.SectorDataTemp.m_victoryScreenDelay;
		}

		// Client events are registered even if InitializeViewData then returns early for lack of
		// anchors.
		RegisterClientEventHandlers();
		InitializeViewData();
	}

	/// <summary>
	/// Removes both the monster-level and the client-level handlers so no event reaches a destroyed
	/// view.
	/// </summary>
	public void OnDestroy()
	{
		UnregisterMonsterEventHandlers();
		UnregisterClientEventHandlers();
	}

	private void RegisterClientEventHandlers()
	{
		// Swap events come from the teleporter's own EventManager, not from the client event
		// manager.
		EventManager monsterTeleporterEventMan = MonsterClient.Instance.MonsterTeleporter.GetComponentInChildren<EventManager> ();
		monsterTeleporterEventMan.RegisterForEvent (Events.EVENT_ON_MONSTER_SWAP, OnMonsterSwap);

		MonsterClient.Instance.ClientEventManager.RegisterForEvent (Events.EVENT_ON_SELECTED_MONSTERS_READY, OnSelectedMonstersReady);
		MonsterClient.Instance.ClientEventManager.RegisterForEvent (Events.EVENT_ON_PREVIEW_MODE_DONE, OnPreviewModeDone);
		MonsterClient.Instance.ClientEventManager.RegisterForEvent (Events.EVENT_ON_MONSTER_MEDAL_FAILED, OnMonsterMedalFailed);
		MonsterClient.Instance.ClientEventManager.RegisterForEvent (Events.EVENT_ON_ALL_OBJECTIVES_COMPLETE, OnAllObjectivesComplete);
		MonsterClient.Instance.ClientEventManager.RegisterForEvent (Events.EVENT_ON_OBJECTIVE_FAILED, OnObjectiveFail);
		MonsterClient.Instance.ClientEventManager.RegisterForEvent (Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton);
		MonsterClient.Instance.ClientEventManager.RegisterForEvent (Events.EVENT_ON_REVIVE_PURCHASED, OnMonstersRevived);
	}

	private void UnregisterClientEventHandlers()
	{
		// Each step is null-checked, so teardown still works when the client, its teleporter or
		// its event manager is already gone.
		if( MonsterClient.Instance != null )
		{
			if( MonsterClient.Instance.MonsterTeleporter != null )
			{
				EventManager monsterTeleporterEventMan =  MonsterClient.Instance.MonsterTeleporter.GetComponentInChildren<EventManager>();
				if( monsterTeleporterEventMan != null )
				{
					monsterTeleporterEventMan.UnregisterEvent( Events.EVENT_ON_MONSTER_SWAP, OnMonsterSwap );
				}
			}

			if( MonsterClient.Instance.ClientEventManager != null )
			{
				MonsterClient.Instance.ClientEventManager.UnregisterEvent( Events.EVENT_ON_SELECTED_MONSTERS_READY, OnSelectedMonstersReady );
				MonsterClient.Instance.ClientEventManager.UnregisterEvent( Events.EVENT_ON_PREVIEW_MODE_DONE, OnPreviewModeDone );
				MonsterClient.Instance.ClientEventManager.UnregisterEvent( Events.EVENT_ON_MONSTER_MEDAL_FAILED, OnMonsterMedalFailed );
				MonsterClient.Instance.ClientEventManager.UnregisterEvent( Events.EVENT_ON_ALL_OBJECTIVES_COMPLETE, OnAllObjectivesComplete );
				MonsterClient.Instance.ClientEventManager.UnregisterEvent( Events.EVENT_ON_OBJECTIVE_FAILED, OnObjectiveFail );
				MonsterClient.Instance.ClientEventManager.UnregisterEvent( Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton );
				MonsterClient.Instance.ClientEventManager.UnregisterEvent( Events.EVENT_ON_REVIVE_PURCHASED, OnMonstersRevived );
			}
		}
	}

	private void RegisterMonsterEventHandlers()
	{
		// Null when no monster has been selected yet, in which case nothing is registered.
		if( m_monsterEventManager != null )
		{
			m_monsterEventManager.RegisterForEvent( Events.EVENT_ON_TARGET_SET, OnTargetChange );
		}
	}

	private void UnregisterMonsterEventHandlers()
	{
		if( m_monsterEventManager != null )
		{
			m_monsterEventManager.UnregisterEvent( Events.EVENT_ON_TARGET_SET, OnTargetChange );
		}
	}

	/// <summary>
	/// Caches the selected monster's components. The event manager and ability behavior are
	/// searched on children as well; the target behavior and input handler are read from the root
	/// object only.
	/// </summary>
	private void GetSelectedMonsterReferences()
	{
		m_monsterEventManager = m_selectedMonsterObject.GetComponentInChildren<EventManager>();
		m_abilityBehavior = m_selectedMonsterObject.GetComponentInChildren<AbilityBehavior>();
		m_targetBehavior = m_selectedMonsterObject.GetComponent<AcquireTargetBehavior>();
		m_inputHandler = m_selectedMonsterObject.GetComponent<MonsterInputHandler>();
	}





	// PUBLIC METHODS
	public void InitializeViewData()
	{
		// Once it has succeeded, further calls return here.
		if( m_initialized )
		{
			return;
		}

		// If the UI camera has no anchors yet, the method returns without setting m_initialized,
		// so a later call can try again.
		UIAnchor[] uiAnchors = MonoSingleton<BaseClient>.Instance.UICamera.gameObject.GetComponentsInChildren<UIAnchor>();
		if( uiAnchors.Length == 0 )
		{
			// Try again next frame
			return;
		}
		
		foreach( UIAnchor anchor in uiAnchors )
		{
			// Anchors with other names are ignored, and any anchor not found leaves its field
			// null.
			switch( anchor.name )
			{
				case "Anchor_TopLeft":		m_anchorTopLeft = anchor.transform;		break;
				case "Anchor_Top":			m_anchorTop = anchor.transform;			break;
				case "Anchor_TopRight":		m_anchorTopRight = anchor.transform;	break;
				case "Anchor_Left":			m_anchorLeft = anchor.transform;		break;
				case "Anchor_Center":		m_anchorCenter = anchor.transform;		break;
				case "Anchor_Right":		m_anchorRight = anchor.transform;		break;
				case "Anchor_BottomLeft":	m_anchorBottomLeft = anchor.transform;	break;
				case "Anchor_Bottom":		m_anchorBottom = anchor.transform;		break;
				case "Anchor_BottomRight":	m_anchorBottomRight = anchor.transform;	break;
			}
		}
		
		// The HUD and the targeting ring both need the anchors found above.
		InitializeHUD();
		InitializeTargetingRing( true );

		m_initialized = true;
	}

	/// <summary>
	/// Builds the HUD in four steps: instantiate the prefab, collect sprite, label and transform
	/// references by GameObject name, move each named panel under its matching anchor, then destroy
	/// the prefab root. A widget survives only if it was moved out under an anchor before the
	/// destroy. Renaming an object in the prefab leaves its field null without any error.
	/// </summary>
	private void InitializeHUD()
	{
		if( m_hudPrefab == null )
		{
			return;
		}
		
		// Destroy HUD if it already exists
		if( m_hudObject != null )
		{
			// A rebuild first destroys any HUD root left from a previous call.
			Destroy( m_hudObject );
		}

		// Create HUD
		m_hudObject = Instantiate( m_hudPrefab ) as GameObject;				// Not using CreateGameUIObject() here because HUD is very large e.g. Not scaled based on pan or device
		if( m_hudObject == null )
		{
			return;
		}

		UISprite[] spriteArray = m_hudObject.GetComponentsInChildren<UISprite>();
		foreach( UISprite sprite in spriteArray)
		{
			switch( sprite.name )
			{
				// Avatars
				case "sprite_main_avatar_health_bar":
				{
					m_spriteMonsterHealthBar = sprite;
					// The bar starts full; health updates lower it later.
					m_spriteMonsterHealthBar.fillAmount = 1f;
				}
				break;

				// Reinforcements Timer
				case "sprite_reinforcements_icon":
				{
					m_reinforcementsSpriteIcon = sprite;

				}
				break;

				case "sprite_reinforcements_timer":
				{
					m_reinforcementsSpriteTimer = sprite;
				}
				break;

				case "sprite_reinforcements_enhanced":
				{
					m_reinforcementEnhancedIcon = sprite;
					// Hidden until a reinforcement wave with a positive rate modifier shows it.
					NGUITools.SetActive(m_reinforcementEnhancedIcon.gameObject, false);
					
				}
				break;

				case "sprite_low_health_border": 
				{
					m_spriteMonsterHealthBorder = sprite; 
					m_tweenColorMonsterHealthBorder = m_spriteMonsterHealthBorder.GetComponent<TweenColor>();
				}
				break;

				case "sprite_main_avatar_icon":
					// The selected slot gets only its icon. It has no base object, cooldown,
					// health or overlay sprite.
					m_selectedMonsterUIData = new MonsterObjectData();
					m_selectedMonsterUIData.m_spriteMainIcon = sprite;
					break;

				case "sprite_bench_monster_1":
				{
					// Bench slot data is built from the nearest BoxCollider above the sprite. That
					// collider's object also receives the bench presses and is the one
					// OnBenchMonsterPressed identifies by name.
					BoxCollider benchMonsterCollider = NGUITools.FindInParents<BoxCollider>(sprite.gameObject);
					m_firstBenchMonsterUIData = CreateMonsterAvatarObjectData( benchMonsterCollider.gameObject );
				}
				break;
				case "sprite_bench_monster_2":
				{
					BoxCollider benchMonsterCollider = NGUITools.FindInParents<BoxCollider>(sprite.gameObject);
					m_secondBenchMonsterUIData = CreateMonsterAvatarObjectData( benchMonsterCollider.gameObject );
				}
				break;

				case "sprite_star_1_icon":
					m_spriteStar1 = sprite;
					// Stars begin empty, and UpdateStar fills them as the score rises.
					m_spriteStar1.fillAmount = 0.0f;
					break;

				case "sprite_star_2_icon":
					m_spriteStar2 = sprite;
					m_spriteStar2.fillAmount = 0.0f;
					break;

				case "sprite_star_3_icon":
					m_spriteStar3 = sprite;
					m_spriteStar3.fillAmount = 0.0f;
					break;

			}
		}

		// Labels
		UILabel[] labelArray = m_hudObject.GetComponentsInChildren<UILabel>();
		foreach( UILabel label in labelArray)
		{
			switch( label.name )
			{
				// Avatars
				case "label_level":		m_labelMonsterLevel = label;	break;
			}
		}


		// Parenting

		Transform[] transformArray = m_hudObject.GetComponentsInChildren<Transform>();
		foreach( Transform transform in transformArray)
		{
			switch( transform.gameObject.name )
			{				
				// Ability Console
				case "UI_AbilityConsole":		m_abilityConsole = transform.gameObject;						break;

				// Reinforcements Timer
				case "UI_Reinforcements":	
				{
					m_reinforcementsObject = transform.gameObject;
					// Hidden until OnReinforcementsWarning shows it.
					m_reinforcementsObject.SetActive( false );
				}
				 	break;

				// Other Monsters
				case "UI_MonsterAvatars":		m_monsterAvatars = transform;									break;
				case "UI_Creeplings":			m_creeplingAvatars = transform;									break;

				// Pause Menu
				case "button_game_menu":		
				{
					UIButton menuButton = transform.gameObject.GetComponent<UIButton>();
					if( menuButton != null )
					{
						// NGUI's EventDelegate.Set replaces any existing click handlers on the
						// menu button with the pause toggle.
						EventDelegate.Set(menuButton.onClick, OnPauseGameButton );
					}
				}
				break;
			}
		}


		// Second pass over a fresh array, made after all references are collected. Panels are
		// moved one at a time as the array is walked.
		transformArray = m_hudObject.GetComponentsInChildren<Transform>();
		foreach( Transform transform in transformArray)
		{
			Transform parentTransform = null;
			
			// Parenting
			switch( transform.gameObject.name )
			{
				// Top-Left
				case "panel_hud_top_left":		parentTransform = m_anchorTopLeft.transform;		break;
				
				// Top 
				case "panel_hud_top":			parentTransform = m_anchorTop.transform;			break;
				
				// Top-Right
				case "panel_hud_top_right":		parentTransform = m_anchorTopRight.transform;		break;
				
				// Left
				case "panel_hud_left":			parentTransform = m_anchorLeft.transform;			break;
				
				// Center
				case "panel_hud_center":		parentTransform = m_anchorCenter.transform;			break;
				
				// Right
				case "panel_hud_right":			parentTransform = m_anchorRight.transform;			break;
				
				// Bottom-Left
				case "panel_hud_bottom_left":	parentTransform = m_anchorBottomLeft.transform;		break;
				
				// Bottom
				case "panel_hud_bottom":		parentTransform = m_anchorBottom.transform;			break;
				
				// Bottom-Right
				case "panel_hud_bottom_right":	parentTransform = m_anchorBottomRight.transform;	break;
			}
			
			if( parentTransform != null )
			{
				// Moves the panel under its anchor through UIUtils.SetParentKeepLocalTransform.
				UIUtils.SetParentKeepLocalTransform( transform, parentTransform );
			}
		}

		//hide sprite fade for animation.
		UISprite whiteFade = m_anchorCenter.gameObject.GetComponentWithName<UISprite>("sprite_white_fade");
		// The white fade starts hidden; FadeToWhite shows it again when an objective fails.
		if(whiteFade)
		{
			whiteFade.gameObject.SetActive(false);
		}

	
		// UI Prefab is only needed for initialization purpose. Remove it from the scene afterwards
		Destroy( m_hudObject );
	}
		
	/// <summary>
	/// In preview mode only the charge timer is updated, so swap cooldown and elapsed time stay
	/// frozen until preview ends.
	/// </summary>
	private void Update()
	{
		if (IsInPreviewMode())
		{
			// Update the charge fill amount -- hax - this causes lag when it is in multiplayer.
			if (MonsterClient.Instance != null && MonsterClient.Instance.PlayerDataManager != null)
				MonsterClient.Instance.PlayerDataManager.UpdateChargeTimer(false);
			return;
		}

		UpdateMonsterSwapCooldown();
		
		if( MonsterClient.Instance != null &&
			MonsterClient.Instance.GameManager != null )
		{
			// Update time only if level has started but has not ended
			if ( MonsterClient.Instance.GameManager.IsGameStarted() && 
				!MonsterClient.Instance.GameManager.IsGameEnded() )
			{
				// Game time accumulates only between game start and game end.
				m_elapsedTime += Time.deltaTime;
			}
		}
	}

	/// <summary>
	/// Builds the pre-level preview. It hides the HUD except the menu button and resource window,
	/// then creates the character select, the play button, the objective hint and, when unlocked,
	/// the creepling select. All of these go into m_previewModeUIElements, which makes
	/// IsInPreviewMode true and lets OnPreviewModeDone destroy them. It also places the start zone
	/// effect and centers the camera.
	/// </summary>
	public void DisplayPreviewMode()
	{
		if( !MonoSingleton<BaseClient>.HasInstance )
		{
			return;
		}

		// Passing false for both flags keeps the pause button and the resource window visible
		// during preview.
		HideHUD(false, false);
		// A non-null list is what marks preview mode, so it is created before anything else.
		m_previewModeUIElements = new List<GameObject>();
		GameObject previewModeObject = null;

		// select character panel
		if (MonsterClient.Instance.GameManager != null && 
			MonsterClient.Instance.GameManager.SectorData != null &&
		    MonsterClient.Instance.GameManager.SectorData.IsBreakoutSector)
		{
			previewModeObject = UIUtils.InstantiateFromString("UI/PreviewMode/UI_SectorBreakoutCharacterSelect", false);
			if (previewModeObject != null)
			{
				SectorBreakoutCharacterSelect charSelect = previewModeObject.GetComponent<SectorBreakoutCharacterSelect>();
				if( charSelect != null )
				{
					charSelect.Initialize();
				}
				else
				{
					Logger.LogError("UI", "Expected component SectorBreakoutCharacterSelect not found on UI/PreviewMode/UI_SectorBreakoutCharacterSelect");
				}
			}
			else
			{
				Logger.LogError("UI", "Failed to create GameObject using UI/PreviewMode/UI_SectorBreakoutCharacterSelect");
			}
		}
		else
		{
			// Normal breakout
			previewModeObject = UIUtils.InstantiateFromString("UI/PreviewMode/UI_SectorCharacterSelect", false);
			if (previewModeObject != null)
			{
				// Only the normal select is stored in m_previewModeCharSelect; the breakout path
				// leaves that field unchanged.
				m_previewModeCharSelect = previewModeObject.GetComponent<SectorCharacterSelect>();
				if (m_previewModeCharSelect != null)
				{
					m_previewModeCharSelect.Initialize(SectorCharacterSelect.CharacterSelectType.Monsters);
				}
				else
				{
					Logger.LogError("UI", "Expected component SectorCharacterSelect not found on UI/PreviewMode/UI_SectorCharacterSelect");
				}
			}
			else
			{
				Logger.LogError("UI", "Failed to create GameObject using UI/PreviewMode/UI_SectorCharacterSelect");
			}
		}
		
		// Whichever select panel was created is parented to the bottom-left anchor and tracked for
		// destruction.
		if (previewModeObject != null)
		{
			UIUtils.SetParentKeepLocalTransform( previewModeObject.transform, m_anchorBottomLeft);
			m_previewModeUIElements.Add(previewModeObject);
		}

		// button
		GameObject previewModePlay = UIUtils.InstantiateFromString("UI/PreviewMode/UI_SectorPlayButton", false);
		if (previewModePlay != null)
		{
			UIUtils.SetParentKeepLocalTransform( previewModePlay.transform, m_anchorBottom);
			m_previewModeUIElements.Add(previewModePlay);
			// The play button's tooltip manager is kept so arrow clicks can reach it during
			// preview.
			m_previewModeTooltipManager = previewModePlay.GetComponent<PreviewModeTooltipManager>();
		}
		else
		{
			Logger.LogError("UI", "Failed to create GameObject using UI/PreviewMode/UI_SectorPlayButton");
		}

		// objective hint
		GameObject previewModeObjective = UIUtils.InstantiateFromString("UI/PreviewMode/UI_PreviewObjective", false);
		if (previewModeObjective != null)
		{
			UIUtils.SetParentKeepLocalTransform( previewModeObjective.transform, m_anchorTopRight);
			m_previewModeUIElements.Add(previewModeObjective);
		}
		else
		{
			Logger.LogError("UI", "Failed to create GameObject using UI/PreviewMode/UI_PreviewObjective");
		}
		
		// resourcebar
		if (m_anchorTopLeft != null)
		{
			ResourceWindow resourceWindow = m_anchorTopLeft.gameObject.GetComponentWithName<ResourceWindow>("UI_ResourceWindow");
			if (resourceWindow != null)
			{
				resourceWindow.gameObject.SetActive(true);
				HealingSlotEquipmentBehavior healingEquip = MonsterClient.Instance.ClientConstants.m_healer.GetComponent<HealingSlotEquipmentBehavior>();
				EquipmentDataInstance equipmentDataInstance = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(healingEquip);
				// While the healer equipment is still locked, the resource window is told at once
				// that preview mode is done.
				if (!equipmentDataInstance.Unlocked)
				{
					resourceWindow.OnPreviewModeDone(null, Events.EVENT_ON_PREVIEW_MODE_DONE);
				}
			}
		}
		else
		{
			Logger.LogError("UI", "m_anchorTopLeft is invalid");
		}

		// creeplings
		PreloadCreeplings();

		// The creepling select appears only when creeplings are unlocked; the preloading above
		// runs regardless.
		if (CreeplingDataInstance.CreeplingsUnlocked())
		{
			GameObject previewModeCreeplings = UIUtils.InstantiateFromString("UI/PreviewMode/UI_SectorCreeplingSelect", false);
			if (previewModeCreeplings != null)
			{
				UIUtils.SetParentKeepLocalTransform( previewModeCreeplings.transform, m_anchorBottomRight);
				m_previewModeUIElements.Add(previewModeCreeplings);
				SectorCreeplingSelect sectorCreeplingSelect = previewModeCreeplings.GetComponent<SectorCreeplingSelect>();
				sectorCreeplingSelect.Initialize();
			}
		}

		// start indicator
		m_startIndicator = Instantiate(MonsterClient.Instance.SectorConstants.m_startZoneEffect) as GameObject;
		if( m_startIndicator != null )
		{
			m_startIndicator.transform.position = MonsterClient.Instance.MonsterStartPosition;
		}

		// Reset camera center to either the monster or another point of intrest before player finally has control
		Vector3 focusPoint = MonsterClient.Instance.MonsterStartPosition;
		// An objective's preview focus point, when set, takes priority over the monster start
		// position.
		if( MonsterClient.Instance.ObjectiveTracker.PreviewModeFocusPoint != null )
		{
			focusPoint = MonsterClient.Instance.ObjectiveTracker.PreviewModeFocusPoint.transform.position;
		}
		MonsterClient.Instance.FollowGameCamera.CenterOnPoint( focusPoint, true );
	}

	/// <summary>
	/// Ends preview. It destroys the preview widgets and nulls the list, which makes
	/// IsInPreviewMode false, then fades out the start indicator. It resets the camera to the start
	/// position with the sector camera settings and posts the medal message and objective markers.
	/// </summary>
	void OnPreviewModeDone( EventParticipant _participant, Events _events )
	{
		if( m_previewModeUIElements != null )
		{
			foreach( GameObject go in m_previewModeUIElements )
			{
				Destroy(go);
			}
			m_previewModeUIElements = null;
		}
		m_previewModeCharSelect = null;
		if( m_startIndicator != null )
		{
			// Sets the indicator's Animator bool End, and a one-shot 3 second timer destroys the
			// object, leaving the End animation that long to play.
			m_startIndicator.GetComponent<Animator>().SetBool("End", true);
			TimerWheel.sm_Instance.AddTimer( 3f, false, false, ( TimerWheel.Timer t ) =>
			{
				Destroy( m_startIndicator );
				m_startIndicator = null;
			});
		}

		// The camera returns to the monster start position before the sector camera settings are
		// applied.
		m_followCamera.SetToMonsterStartPosition( true );
		m_followCamera.ApplyCameraSettings( MonsterClient.Instance.ClientConstants.m_sectorCameraSettings );
		InitMonsterMedal();
		LoadObjectiveGUIElements();

		// A no-op if the preview start already ran the preload.
		PreloadCreeplings();
	}

	/// <summary>
	/// Initializes the CreeplingManager on the creepling avatar panel and preloads pooled copies of
	/// each usable creepling. The work runs a single time per view because of
	/// m_creeplingsInitialized.
	/// </summary>
	protected void PreloadCreeplings()
	{
		if (!m_creeplingAvatars)
		{
			Logger.LogError( "MonsterActorView", "creeplingAvatars transform not set!" );
			return;
		}
		
		if (m_creeplingsInitialized)
			return;
		
		// The flag is set before any work, so a missing CreeplingManager or data map is not
		// retried on the next call.
		m_creeplingsInitialized = true;
		// The manager found here also becomes MonsterClient's CreeplingManager.
		CreeplingManager creepMan = m_creeplingAvatars.GetComponent<CreeplingManager>();
		if (creepMan)
		{
			creepMan.Initialize();
			MonsterClient.Instance.CreeplingManager = creepMan;
		}
		
		PlayerDataManager pdManager = MonsterClient.Instance.PlayerDataManager;
		if (pdManager != null && pdManager.CreeplingDataMap != null && creepMan != null)
		{
			// preload all creepling assets
			PoolManager pool = MonoSingleton<BaseClient>.Instance.PoolManager;
			foreach (KeyValuePair<string, CreeplingDataInstance> kvPair in pdManager.CreeplingDataMap)
			{
				if (kvPair.Value != null && kvPair.Value.CreeplingDataTemp != null && kvPair.Value.CreeplingDataTemp.m_characterPrefab != null)
				{
					// Only unlocked creeplings, or one flagged as a tutorial creepling, are
					// preloaded.
					if (kvPair.Value.Unlocked || CreeplingDataInstance.IsCreeplingTutorial(kvPair.Value))
					{
						pool.PreloadBegin();
						// Reserves as many pooled copies of the creepling prefab as the manager's
						// MaxCreeplings, cast to uint, between PreloadBegin and PreloadComplete.
						pool.PreloadObject(kvPair.Value.CreeplingDataTemp.m_characterPrefab, (uint)creepMan.MaxCreeplings);
						
						if( kvPair.Value.CreeplingDataTemp.m_precacheObject != null )
						{
							GameObject precacheObj = kvPair.Value.CreeplingDataTemp.m_precacheObject.GetGameObject();
							if( precacheObj != null )
							{
								MonsterClient.Instance.PoolManager.RequestObject(
									precacheObj, null, null, true, true);
							}
						}

						pool.PreloadComplete();
					}
				}
			}
		}
	}

	public bool IsInPreviewMode()
	{
		// Preview mode is exactly the span during which m_previewModeUIElements is non-null.
		return m_previewModeUIElements != null;
	}

	public void SnapCameraOnMonster()
	{
		if (m_followCamera)
			m_followCamera.SnapToTarget();
	}

	/// <summary>
	/// Binds the HUD to the selected monster once the team exists. It caches the monster's
	/// components, registers target events, fills the avatar slots and ability console, shows the
	/// HUD, points the camera at the monster and notifies the objective tracker. The teleport
	/// appear effect plays except in breakout sectors.
	/// </summary>
	void OnSelectedMonstersReady( EventParticipant _participant, Events _events )
	{
		m_selectedMonsterObject = (GameObject)MonsterClient.Instance.CurrentMonster;
		GetSelectedMonsterReferences();
		RegisterMonsterEventHandlers();

		// Initialize avatars on the HUD
		InitializeMonsterAvatars();
		// ShowHUD restores whatever the preview or an earlier HideHUD deactivated.
		ShowHUD();

		// Move camera to desired position
		m_followCamera.TargetObject = m_selectedMonsterObject;
		// hax - this is for distance camera - hardcodes to distance to the active monster
		m_followCamera.CenterFixedCamera();

		// Need to notify Objective after all objects are ready (NOT just an aggregate)
		MonsterClient.Instance.ObjectiveTracker.OnAllObjectsReady( null, Events.EVENT_DEATH );
		SectorDataInstance sectorDataInstance = MonsterClient.Instance.GameManager.SectorData;
		
		// Do the appear effect
		if (sectorDataInstance != null && !sectorDataInstance.IsBreakoutSector)
		{
			PlayTeleportEffect((GameObject)MonsterClient.Instance.CurrentMonster);
		}

		if (MonsterClient.Instance.UICamera)
		{
			UILabel sceneNameLabel = MonsterClient.Instance.UICamera.gameObject.GetComponentWithName<UILabel>("label_sector_name");
			if (sceneNameLabel != null)
			{
				// The sector name label is blanked unless a DebugManager exists with CSR enabled
				// and sector data is present.
				if (!MonoSingleton<DebugManager>.HasInstance || 
				    !MonoSingleton<DebugManager>.Instance.CSREnabled ||
				    sectorDataInstance == null)
				{
					sceneNameLabel.text = string.Empty;
				}
				else
				{
					Logger.LogWarning("MonsterClient", "DEBUG - Scene Name label set to current scene. This should only be turned on if CSR is enabled");
					sceneNameLabel.text = sectorDataInstance.SceneName;
				}
			}
		}
	}


	/// <summary>
	/// Spawns a pooled floating number over a target for a health change. The threshold from the
	/// data table sets the scale and color tag. The target's tag picks a track whose start and end
	/// positions feed the position tween, cycling through that tag's tracks: with 3 tracks,
	/// successive calls use tracks 0, 1, 2, 0. A change of -12.6 shows "-13", +5 shows "+5", and
	/// zero shows "0" with no sign.
	/// </summary>
	public void CreateFloatingHealth( float a_difference, Transform a_target)
	{
		if (MonsterClient.Instance.ScreenshotMode)
		{
			return;
		}

		if (m_floatingHealthPrefab == null)
			return;

		// A null threshold means this tag and amount get no floating text.
		FloatingHealthThreshold healthThreshold = m_healthDataTable.GetHealthThreshold ( a_target.tag, a_difference);
		if (healthThreshold == null)
			return;

		GameObject healthObject  = MonoSingleton<BaseClient>.Instance.PoolManager.RequestObject(m_floatingHealthPrefab);
		// A pooled object is parented to the center anchor on every use, and NGUI is told that its
		// parent changed.
		healthObject.transform.parent = m_anchorCenter;
		NGUITools.MarkParentAsChanged(healthObject);
		Transform gameTextTransform = healthObject.transform.GetChild(0);
		gameTextTransform.localScale = healthThreshold.m_scale;
		healthObject.transform.localScale = healthThreshold.m_scale;
		Placard placard = healthObject.GetComponentInChildren<Placard> ();
		placard.m_target = a_target;
		
		// Restarting the tweens replays the float animation on a reused pooled object.
		UIUtils.ReenableTweens(healthObject);
		TweenPosition posTween = healthObject.GetComponentInChildren<TweenPosition> ();
		if (posTween == null)
			return;

		FloatingHealthIndexTracker curTrackIndex;
		if (!m_healthTrackDict.TryGetValue (a_target.tag, out curTrackIndex))
			return;

		FloatingHealthTrack healthTrack = m_healthDataTable.GetHeathTrack (a_target.tag, curTrackIndex.m_curIndex);
		if (healthTrack == null)
			return;

		posTween.from = healthTrack.m_startPosition;
		posTween.to = healthTrack.m_toPosition;
		// Wraps the track index: with m_maxIndex 3, index 2 becomes 3 and is reset to 0.
		if (++curTrackIndex.m_curIndex >= curTrackIndex.m_maxIndex)
			curTrackIndex.m_curIndex = 0;
		// TryGetValue returned a copy of the struct, so the updated copy is stored back.
		m_healthTrackDict [a_target.tag] = curTrackIndex;

		// Math.Round rounds halves to even, so 2.5 shows as "2" and 3.5 as "4".
		string curAmount = System.Math.Round (a_difference).ToString ();
		if (a_difference > 0)
			curAmount = "+" + curAmount;

		UILabel label = healthObject.GetComponentInChildren<UILabel> ();
		label.text = healthThreshold.m_labelColorTag + curAmount;
	}

	/// <summary>
	/// Shows a pooled "+N" score placard that follows the given transform. The amount is truncated
	/// by the int cast: 12.9 shows "+12".
	/// </summary>
	public void CreateScorePlacard( float a_displayAmount, Transform a_objectTransform )
	{
		if (MonsterClient.Instance.ScreenshotMode)
		{
			return;
		}

		GameObject placardObject = MonoSingleton<BaseClient>.Instance.PoolManager.RequestObject(m_scorePlacardPrefab);
		Placard placard = placardObject.GetComponent<Placard>();
		if( placard != null )
		{
			placard.m_target = a_objectTransform;
		}
		UIUtils.SetParentKeepLocalTransform( placardObject.transform, m_anchorCenter );

		UIUtils.ReenableTweens( placardObject );

		UILabel label = placardObject.GetComponentInChildren<UILabel>();
		if( label != null )
		{
			label.text = "+" + ((int)a_displayAmount );
		}
	}

	/// <summary>
	/// Each star fills over its own band, from the previous star's minimum up to its own. With
	/// one-star 100, two-star 250 and a score of 175, star 1 fills fully, star 2 shows (175 - 100)
	/// / (250 - 100) = 0.5, and star 3 stays empty because 175 is below 250.
	/// </summary>
	public void UpdateStars( int a_totalScore )
	{
		if( m_currentLevelScoringData != null )
		{
			UpdateStar( m_spriteStar1, a_totalScore, m_currentLevelScoringData.m_oneStarMinimumScore, 0, 1 );
			UpdateStar( m_spriteStar2, a_totalScore, m_currentLevelScoringData.m_twoStarMinimumScore,
				m_currentLevelScoringData.m_oneStarMinimumScore, 2 );
			UpdateStar( m_spriteStar3, a_totalScore, m_currentLevelScoringData.m_threeStarMinimumScore,
				m_currentLevelScoringData.m_twoStarMinimumScore, 3 );
		}
	}

	/// <summary>
	/// Skips a star whose minimum is 0 or less, whose band has not started yet, or that is already
	/// full. Because full stars are skipped, the award effect and sound fire once per star.
	/// </summary>
	private void UpdateStar( UISprite a_starIcon, int a_currentScore, int a_minStarScore, int a_prevMinStarScore, int a_starNumber )
	{
		if( (a_minStarScore > 0) && (a_prevMinStarScore <= a_currentScore) && (a_starIcon.fillAmount < 1.0f) )
		{
			int scoreRecentlyEarned = a_currentScore - a_prevMinStarScore;
			int scoreNeeded = a_minStarScore - a_prevMinStarScore;
			// Guards against a band of zero or negative width, such as two equal minimum scores.
			if (scoreNeeded <= 0)
			{
				// can't divide by zero!
				return;
			}
			float fillAmount = (float)scoreRecentlyEarned / (float)scoreNeeded;
			if( fillAmount > 1.0f )
			{
				fillAmount = 1.0f;
			}
			a_starIcon.fillAmount = fillAmount;

			// Reaching exactly 1 activates the star_award object, replays the star-earned tween
			// group and plays the sound for that star number.
			if (fillAmount == 1.0f)
			{
				GameObject starShine = a_starIcon.transform.parent.gameObject;
				UIUtils.SetGameObjectActive(starShine, "star_award", true);
				UIUtils.ReenableTweens(starShine, c_TG_STAR_EARNED, true);

				switch(a_starNumber)
				{
				case 1:
					AudioManager.Instance().Play( MonsterClient.Instance.ScoringController.m_firstStarSound.m_soundGroup);
					break;

				case 2:
					AudioManager.Instance().Play( MonsterClient.Instance.ScoringController.m_secondStarSound.m_soundGroup);
					break;

				case 3:
					AudioManager.Instance().Play( MonsterClient.Instance.ScoringController.m_thirdStarSound.m_soundGroup);
					break;
				}
			}
		}
	}

	/// <summary>
	/// Ignored when the client forbids the back button or the level is already ending. Otherwise it
	/// opens a fresh pause menu if none is showing or the current one is closing, then asks
	/// MonsterClient to open the quit confirmation.
	/// </summary>
	public void OnAndroidBackButton( EventParticipant a_participant,  Events a_event )
	{
		if (!MonsterClient.Instance.CanUseBackButton())
			return;
		
		if( m_endingLevel )
		{
			// Do not show Quit window if we are already ending level
			return;
		}

		if (m_pauseMenuWindow == null || !m_pauseMenuWindow.gameObject.activeSelf
			|| m_pauseMenuWindow.State == PauseMenuWindow.PauseMenuState.Closing)
		{
			m_pauseMenuWindow = PauseMenuWindow.DisplayPauseMenu(PauseMenuWindow.PauseMenuType.Sector);
		}

		MonsterClient.Instance.OpenQuitConfirmDialog();
	}

	/// <summary>
	/// Quitting mid-game marks the game failed first, then ends the level as a manual quit. A
	/// manual quit skips the death delay and opens the retry window without a recommendation.
	/// </summary>
	public void OnQuitLevel()
	{
		if( MonsterClient.Instance.GameManager.IsGameInProgress() )
		{
			MonsterClient.Instance.GameManager.SetGameFailed( true );
		}
		OnEndLevelButton(false, false, true);
	}

	public void OnEndLevelButton()
	{
		OnEndLevelButton(false);
	}

	/// <summary>
	/// Runs the end-of-level steps once: unpause, notify the client, save monster data, end the
	/// level in GameManager, and mark an Active sector as Attempted unless in preview. It then
	/// continues to PostEndLevelButton, after a delay when the monster died.
	/// </summary>
	public void OnEndLevelButton(bool a_forceCave, bool a_restart = false, bool a_manualQuit = false)
	{
		if( m_endingLevel )
		{
			// We don't need to go through the processing again
			return;
		}

		if (MonsterClient.Instance.GameManager.IsPreviewModeDone())
		{
			// The defeat sound plays only for a manual quit after preview is over.
			if (a_manualQuit)
				AudioManager.Instance().FireEvent("SND_Defeat");
		}

		m_endingLevel = true;		
		MonsterClient.Instance.Unpause();
		MonsterClient.Instance.OnLevelQuit();
		MonsterClient.Instance.PlayerDataManager.SaveAllMonsterData();
		MonsterClient.Instance.GameManager.OnLevelEnd();
		SectorDataInstance sectorData = MonsterClient.Instance.PreviouslyPlayedSector;
		// Only an Active sector is downgraded, and never from preview mode.
		if (sectorData != null && sectorData.State == SectorState.Active && !IsInPreviewMode())
		{
			sectorData.State = SectorState.Attempted;
			MonsterClient.Instance.PlayerDataManager.SaveAllSectorData();
		}

		bool monsterDied = false;
		if (MonsterClient.Instance != null &&
		    MonsterClient.Instance.CurrentMonster != null)
		{
			ActorData currentMonsterActorData = MonsterClient.Instance.CurrentMonster.ActorData;
			if (currentMonsterActorData != null)
			{
				// A dead monster or a failed game counts as a death only when the player did not
				// quit manually.
				if (currentMonsterActorData.IsDead || MonsterClient.Instance.GameManager.IsGameFailed())
				{
					if (!a_manualQuit)
						monsterDied = true;
				}
			}
		}

		// A manual quit before any level has been completed returns to the main menu and skips the
		// rest.
		if (a_manualQuit && MonsterClient.Instance.PlayerDataManager.GetNumberLevelsCompleted() == 0)
		{
			// this is the first play, so stay on the sector map.
			MonsterClient.Instance.StartZone(Constants.MAIN_MENU);
			return;
		}
		if (monsterDied)
		{
			// Default delay is 0.5 s; a failed game with a RushAttackObjective uses that
			// objective's m_failTimeDelay instead.
			float delay = 0.5f;
			if (MonsterClient.Instance.GameManager.IsGameFailed() &&
			    MonsterClient.Instance.ObjectiveTracker.GetObjectiveByType<RushAttackObjective>() != null)
			{
				delay = MonsterClient.Instance.ObjectiveTracker.GetObjectiveByType<RushAttackObjective>().m_failTimeDelay;
			}

			TimerWheel.sm_Instance.AddTimer(delay, false, false, (TimerWheel.Timer timer) =>
			{
				PostEndLevelButton(a_forceCave, a_restart, a_manualQuit);
			});
		}
		else
		{
			PostEndLevelButton(a_forceCave, a_restart, a_manualQuit);
		}
	}

	/// <summary>
	/// Chooses between the retry window and leaving. If a current monster exists and the game
	/// failed, or it is still running and the cave was not forced, the HUD is hidden and
	/// RetryWindow opens, with an assessment only when not a manual quit and recommendations are
	/// on. Otherwise the previously played sector is marked for the global map and CleanUpLevel
	/// picks the next zone.
	/// </summary>
	public void PostEndLevelButton(bool a_forceCave, bool a_restart, bool a_manualQuit)
	{		
		if (MonsterClient.Instance.CurrentMonster != null &&
		    (MonsterClient.Instance.GameManager.IsGameFailed() || (!a_forceCave && !MonsterClient.Instance.GameManager.IsGameEnded())))
		{
			HideHUD(true, true);

			if (!a_manualQuit && PlayerAssessor.IsUsingRecommendations())
			{
				RetryWindow.Open(PlayerAssessor.GetPlayerAssessment());
			}
			else
			{
				RetryWindow.Open(null);
			}
		}
		else
		{
			GlobalMapManager.SectorToIndicate = MonsterClient.Instance.PreviouslyPlayedSector;
			CleanUpLevel(a_forceCave, a_restart);
		}
	}

	/// <summary>
	/// Destroys any object named "DevClient", stops the fireworks timer, then picks the next zone
	/// in priority order: a restart reloads the loaded level, or the main menu if none; sector 1
	/// not yet first-completed with no levels completed goes to the main menu; then the cave;
	/// otherwise the global map.
	/// </summary>
	public void CleanUpLevel(bool a_forceCave = false, bool a_restart = false)
	{
		GameObject devClient = GameObject.Find("DevClient");
		DestroyImmediate(devClient);
		
		if (m_fireworksTimer != 0)
		{
			TimerWheel.sm_Instance.KillTimer(m_fireworksTimer);
		}
		
		SectorDataInstance sectorDataInstance = MonsterClient.Instance.PreviouslyPlayedSector;

		if (a_restart)
		{
			if (string.IsNullOrEmpty(MonoSingleton<BaseClient>.Instance.LoadedLevelName))
			{
				MonsterClient.Instance.StartZone(Constants.MAIN_MENU);
			}
			else
			{
				MonsterClient.Instance.StartZone(MonoSingleton<BaseClient>.Instance.LoadedLevelName);
			}
		}

		else if (sectorDataInstance != null &&
			sectorDataInstance.SectorNumber == 1 &&
			sectorDataInstance.FirstComplete == false &&
				MonsterClient.Instance.PlayerDataManager.GetNumberLevelsCompleted() == 0)
		{
			MonsterClient.Instance.StartZone(Constants.MAIN_MENU);
		}
		else if (sectorDataInstance != null &&
			(sectorDataInstance.FirstComplete == true && sectorDataInstance.SectorDataTemp.m_loadCaveOnFirstComplete)
			|| a_forceCave)
		{
			// && binds tighter than ||, so a_forceCave alone selects the cave, even with null
			// sector data, whenever the restart and first-sector cases did not apply.
			MonsterClient.Instance.StartZone(Constants.CAVE);
		}
		else
		{
			MonsterClient.Instance.StartZone(Constants.GLOBAL_MAP);
		}
	}

	/// <summary>
	/// Pulls the new target from the participant's ObjectData and hands it to the building health
	/// bar logic.
	/// </summary>
	void OnTargetChange( EventParticipant _participant, Events _event )
	{
		ObjectData objectData = _participant.GetDataByType<ObjectData>();
		GameObject gameObject = objectData.GetGameObject();
		OnTargetChangeTargetHealth( gameObject );
	}

	/// <summary>
	/// For every non-null monster, builds its ability buttons and records them once in
	/// m_monstersAbilitySlotDict; Dictionary.Add throws if the same monster is added twice. Only
	/// the selected monster's buttons stay visible. Push abilities get no button. A static ability
	/// goes into the elemental slot frame with a prefab chosen by element; every other ability goes
	/// into AbilitySlot_N. The elemental slot is hidden and the two ability slots pulled back when
	/// the selected monster has no static ability or the sector is a breakout.
	/// </summary>
	public void InitializeAbilityConsole( EventParticipant a_participant )
	{
		if( m_abilityConsole == null )
		{
			return;
		}

		bool hasElement = false;

		foreach (GameObject monster in MonsterClient.Instance.MonsterObjects)
		{
			if (monster == null)
			{
				continue;
			}

			// Initialize all monsters
			Dictionary<int, GameObject> dict = new Dictionary<int, GameObject>();
			AbilityBehavior abilityBehavior = monster.GetComponentInChildren<AbilityBehavior>();
			List<int> abilityIDs = abilityBehavior.GetAbilityListForTarget(null);
			// i counts every ability in the list, skipped ones included: for [push, A, B], A goes
			// to AbilitySlot_2 and B to AbilitySlot_3.
			for (int i = 0; i < abilityIDs.Count; ++i)
			{
				AbilityInstance ability = abilityBehavior.GetAbilityById(abilityIDs[i]);

				GameObject buttonPrefab = m_abilitySlotPrefab;
				if (ability.IsPushAbility)
					continue;

				// Special sprite for the star ability slot
				Transform parent;
				if (ability.IsStaticAbility)
				{
					if (monster == m_selectedMonsterObject)
					{
						// Only the selected monster's static ability decides whether the elemental
						// slot stays visible.
						hasElement = true;
					}
					// Target Element slot
					parent = m_abilityConsole.transform.FindChild("ElementalSlot/sprite_element_frame");

					// Set prefab
					ElementBehavior elementBehavior = monster.GetComponent<ElementBehavior>();
					// A monster without an ElementBehavior or element keeps the default slot
					// prefab.
					if (elementBehavior != null && elementBehavior.Element != null)
					{
						switch (elementBehavior.Element.ElementType)
						{
						case ElementType.ELEMENT_FIRE:
							buttonPrefab = AssetFactory.Instance().LoadAsset("UI/UI_AbilitySlotFire.prefab") as GameObject;
							break;

						case ElementType.ELEMENT_ICE:
							buttonPrefab = AssetFactory.Instance().LoadAsset("UI/UI_AbilitySlotIce.prefab") as GameObject;
							break;

						case ElementType.ELEMENT_VOLT:
							buttonPrefab = AssetFactory.Instance().LoadAsset("UI/UI_AbilitySlotVolt.prefab") as GameObject;
							break;

						default:
							buttonPrefab = null;
							break;
						}
					}
				}
				else
				{
					// Handle ability slot position
					string abilitySlotName = "AbilitySlot_" + (i + 1);
					parent = m_abilityConsole.transform.FindChild(abilitySlotName);

					// Some monster may not have the correct number of ability buttons, so simply ignore it
					if (parent == null)
					{
						continue;
					}
				}

				// Create the ability button
				GameObject abilitySlot = CreateAbilitySlot(buttonPrefab, parent, ability, dict);

				// Stupid hax to flip the ability slot abound.  when I multiply the parent anchor to -1 the effect is not completed. So we need to do this as we need to mentally flip the controls.
				if (parent.name == "AbilitySlot_2")
				{
					// The second slot's background is mirrored by negating its x offset and
					// turning it 180 degrees about Y.
					UISprite spriteBG = abilitySlot.GetComponentWithName<UISprite>("sprite_bg");
					if (spriteBG != null)
					{
						Transform bgTransform = spriteBG.transform;
						bgTransform.localPosition = new Vector3(bgTransform.localPosition.x * -1, bgTransform.localPosition.y, bgTransform.localPosition.z);
						bgTransform.localRotation = Quaternion.Euler(0, 180, 0);
					}
				}


				// Disable buttons if needed
				if (MonsterClient.Instance.GameManager.SectorData != null && MonsterClient.Instance.GameManager.SectorData.IsBreakoutSector)
				{
					// Breakout sectors still create the buttons but disable them.
					ability.DisableAbilityButton();
				}
			}

			// Add to dictionary
			m_monstersAbilitySlotDict.Add(monster, dict);

			// Set current monster
			if (monster == m_selectedMonsterObject)
			{
				// Toggle current monster ability buttons
				m_currentMonsterAbilitySlots = dict;
			}
			else
			{
				// Hide all non-current monster ability buttons
				SetMonsterAbilitiesActivation(monster, false);
			}
		}

		// Toggle Elemental slot
		if (!hasElement || ShouldHideElementUI())
		{
			// Moves the slots to their tween 'from' positions, the layout ToggleElementalSlot also
			// uses when the elemental slot is off.
			Transform ability1Slot = m_abilityConsole.transform.FindChild("AbilitySlot_1");
			if (ability1Slot != null)
			{
				TweenPosition tweenPosition1 = ability1Slot.GetComponent<TweenPosition>();
				if(tweenPosition1 != null)
				{
					ability1Slot.localPosition = tweenPosition1.from;
				}
			}

			Transform ability2Slot = m_abilityConsole.transform.FindChild("AbilitySlot_2");
			if (ability2Slot != null)
			{
				TweenPosition tweenPosition2 = ability2Slot.GetComponent<TweenPosition>();
				if(tweenPosition2 != null)
				{
					ability2Slot.localPosition = tweenPosition2.from;
				}
			}

			Transform elementalSlot = m_abilityConsole.transform.FindChild("ElementalSlot");
			if (elementalSlot != null)
			{
				elementalSlot.gameObject.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Returns null without creating anything when the ability or its template is missing.
	/// Otherwise the button is named after the template, registered as the ability's UI slot,
	/// parented, and keyed by AbilityId; a duplicate id for one monster throws from Dictionary.Add.
	/// </summary>
	private GameObject CreateAbilitySlot(GameObject a_buttonPrefab, Transform a_parent, AbilityInstance a_abilityInstance, Dictionary<int, GameObject> a_monsterDict)
	{
		if (a_abilityInstance == null || a_abilityInstance.Template == null)
		{
			return null;
		}
		
		// Instantiate
		GameObject goButton = Instantiate(a_buttonPrefab) as GameObject;
		goButton.name = "UI_AbilitySlot_" + a_abilityInstance.Template.name;
		a_abilityInstance.SetAbilityUISlot(goButton);

		// Parent
		UIUtils.SetParentKeepLocalTransform(goButton.transform, a_parent);

		a_monsterDict.Add(a_abilityInstance.Template.AbilityId, goButton);
		return goButton;
	}

	private bool ShouldHideElementUI()
	{
		// True only in breakout sectors.
		if (MonsterClient.Instance.GameManager.SectorData != null && MonsterClient.Instance.GameManager.SectorData.IsBreakoutSector)
		{
			return true;
		}

		return false;
	}

	public void PlayUnlockElementAnimation()
	{
		// Reactivates the elemental slot first so the unlock tween group can animate it in along
		// with the ability slots.
		Transform elementSlot = m_abilityConsole.gameObject.GetComponentWithName<Transform>("ElementalSlot");
		if (elementSlot != null)
		{
			elementSlot.gameObject.SetActive(true);
		}

		UIUtils.ReenableTweens(m_abilityConsole, TG_ELEMENT_ABILITY_UNLOCK, true);
	}

	/// <summary>
	/// True shows the elemental slot and moves both ability slots to their tween 'to' positions.
	/// False hides it and moves them to 'from'. Positions are set at once, without playing tweens.
	/// </summary>
	public void ToggleElementalSlot(bool a_state)
	{
		Transform elementSlot = m_abilityConsole.gameObject.GetComponentWithName<Transform>("ElementalSlot");
		if (elementSlot != null)
		{
			elementSlot.gameObject.SetActive(a_state);
		}

		Transform ability1Slot = m_abilityConsole.transform.FindChild("AbilitySlot_1");
		if (ability1Slot != null)
		{
			TweenPosition tweenPosition1 = ability1Slot.GetComponent<TweenPosition>();
			if (tweenPosition1 != null)
			{
				ability1Slot.localPosition = (a_state ? tweenPosition1.to : tweenPosition1.from);
			}
		}

		Transform ability2Slot = m_abilityConsole.transform.FindChild("AbilitySlot_2");
		if (ability2Slot != null)
		{
			TweenPosition tweenPosition2 = ability2Slot.GetComponent<TweenPosition>();
			if (tweenPosition2 != null)
			{
				ability2Slot.localPosition = (a_state ? tweenPosition2.to : tweenPosition2.from);
			}
		}
	}
	
	/// <summary>
	/// Looks for AbilityBehavior on the monster's root only, unlike InitializeAbilityConsole, which
	/// searches children. Returns true when any core ability is static.
	/// </summary>
	private bool HasElement(GameObject a_monster)
	{
		AbilityBehavior abBehavior = a_monster.GetComponent<AbilityBehavior>();
		if (!abBehavior) return false;
		
		foreach (AbilityInstance instance in abBehavior.CoreAbilities)
		{
			if (instance.IsStaticAbility)
			{
				return true;
			}
		}
		
		return false;
	}

	private void SetMonsterAbilitiesActivation(GameObject a_monster, bool a_activation)
	{
		// The monster must already be in m_monstersAbilitySlotDict; the indexer throws otherwise.
		Dictionary<int, GameObject> dict = m_monstersAbilitySlotDict[a_monster];
		foreach (KeyValuePair<int, GameObject> pair in dict)
		{
			pair.Value.SetActive(a_activation);
		}
	}


	public void OnMonsterHealthUpdate( GameObject a_monster, float a_healthPercent )
	{
		// Routes the update to whichever slot holds the monster; a monster in none of them is
		// ignored.
		if( m_selectedMonsterObject == a_monster )
		{
			OnCurrentMonsterHealthUpdate( a_healthPercent );
		}
		else if( m_firstBenchMonsterUIData.m_monsterObject == a_monster )
		{
			UpdateBenchMonsterHealthBar( m_firstBenchMonsterUIData, a_healthPercent );
		}
		else if( m_secondBenchMonsterUIData.m_monsterObject == a_monster )
		{
			UpdateBenchMonsterHealthBar( m_secondBenchMonsterUIData, a_healthPercent );
		}
		else
		{
			return;
		}
	}

	private void OnCurrentMonsterHealthUpdate( float a_healthPercent )
	{
		if( m_spriteMonsterHealthBar != null )
		{
			m_spriteMonsterHealthBar.fillAmount = a_healthPercent;
		}

		// Update health border
		float newThreshold = 1f;
		HealthWarningMessage newWarning = null;
		// Scans warnings in list order and keeps the lowest threshold at or above the health,
		// stopping at the first threshold below it. With thresholds 0.5 then 0.25 and health 0.3,
		// 0.5 is kept and the scan stops at 0.25.
		foreach (HealthWarningMessage warning in m_warningMessages)
		{
			if (a_healthPercent <= warning.m_healthThreshold)
			{
				if (newWarning == null ||
					warning.m_healthThreshold < newWarning.m_healthThreshold)
				{
					newWarning = warning;
					newThreshold = warning.m_healthThreshold;
				}
			}
			else
				break;
		}
		if (newThreshold != m_prevHealthThreshold || a_healthPercent == 0f)
		{
			// Back above every threshold (1) or dead: stop the border tween, sample it at its
			// start color and kill the warning sound timer.
			if (newThreshold == 1f || a_healthPercent == 0f)
			{
				if (m_spriteMonsterHealthBorder != null && m_tweenColorMonsterHealthBorder.enabled)
				{
					m_tweenColorMonsterHealthBorder.enabled = false;
					m_tweenColorMonsterHealthBorder.Sample(0f, false);
					TimerWheel.sm_Instance.KillTimer(m_healthWarningTimerID);
					m_healthWarningTimerID = 0;
				}
			}
			else if (newThreshold < m_prevHealthThreshold)
			{
				// Dropping into a lower band starts the flashing border if it is off, plays the
				// warning once and schedules it to repeat every two tween durations. Rising into a
				// higher band that is still below 1 changes only m_prevHealthThreshold.
				if (m_spriteMonsterHealthBorder != null && !m_tweenColorMonsterHealthBorder.enabled)
				{
					m_tweenColorMonsterHealthBorder.enabled = true;
					m_tweenColorMonsterHealthBorder.ResetToBeginning();
					m_tweenColorMonsterHealthBorder.Play(true);
					AudioManager.Instance().Play( MonsterClient.Instance.CurrentMonster.gameObject, MonsterClient.Instance.SectorConstants.m_lowHealthWarningSound.m_soundGroup);
					if (m_healthWarningTimerID != 0)
					{
						TimerWheel.sm_Instance.KillTimer(m_healthWarningTimerID);
					}
					m_healthWarningTimerID = TimerWheel.sm_Instance.AddTimer(m_tweenColorMonsterHealthBorder.duration * 2f, true, false, PlayLowHealthSound);
				}
			}
			m_prevHealthThreshold = newThreshold;
		}
		if (m_spriteMonsterHealthBorder != null && m_spriteMonsterHealthBorder.gameObject.activeInHierarchy)
		{
			// The border flashes faster at lower health: duration is health times
			// m_monsterHealthBorderDurMult, clamped to the min and max, so 0.3 times 2 gives 0.6
			// inside [0.2, 1]. A running sound timer is replaced so its period follows the new
			// duration.
			float actualDuration = a_healthPercent * MonsterClient.Instance.SectorConstants.m_monsterHealthBorderDurMult;
			m_tweenColorMonsterHealthBorder.duration = Mathf.Clamp(actualDuration, MonsterClient.Instance.SectorConstants.m_monsterHealthBorderMinDuration, MonsterClient.Instance.SectorConstants.m_monsterHealthBorderMaxDuration);
			if (m_healthWarningTimerID != 0 && m_tweenColorMonsterHealthBorder.enabled)
			{
				TimerWheel.sm_Instance.KillTimer(m_healthWarningTimerID);
				m_healthWarningTimerID = TimerWheel.sm_Instance.AddTimer(m_tweenColorMonsterHealthBorder.duration * 2f, true, false, PlayLowHealthSound);
			}
		}
	}

	/// <summary>
	/// Screenshot mode and null actors show nothing. The first call for an actor creates its bar;
	/// later calls refresh the fill from GetHealthRatio.
	/// </summary>
	public void DisplayHealthBar( ActorData a_actor )
	{
		if( a_actor == null || MonsterClient.Instance.ScreenshotMode)
		{
			return;
		}

		HealthBar healthBar;
		if( !m_buildingHealthBars.TryGetValue( a_actor, out healthBar ) )
		{
			CreateHealthBar( a_actor );
		}
		else
		{
			healthBar.Display( a_actor.GetHealthRatio() );
		}
	}

	public void RemoveHealthBar( ActorData a_actor )
	{
		if( a_actor == null )
		{
			return;
		}

		HealthBar healthBar;
		if( m_buildingHealthBars.TryGetValue( a_actor, out healthBar ) )
		{
			// The bar is told to remove itself before its entry is dropped.
			healthBar.Remove();
			m_buildingHealthBars.Remove( a_actor );
		}
	}

	/// <summary>
	/// Buildings, enemy humans and minions each get their own bar prefab. Other actor types get no
	/// bar and are not recorded, so every later DisplayHealthBar call for them tries again and
	/// returns.
	/// </summary>
	void CreateHealthBar( ActorData a_actor )
	{
		GameObject healthBarObject = null;
		switch( a_actor.m_ActorType )
		{
		case ActorType.AT_ComboBuilding:
		case ActorType.AT_HQBuilding:
		case ActorType.AT_TurretBuilding:
			healthBarObject = m_healthBarBuildingPrefab;
			break;

		case ActorType.AT_Enemy_Soldier:
		case ActorType.AT_Enemy_Goliath:
		case ActorType.AT_Enemy_Armored:
		case ActorType.AT_Enemy_Flying:
			healthBarObject = m_healthBarHumanPrefab;
			break;

		case ActorType.AT_Minion:
			healthBarObject = m_healthBarCreeplingPrefab;
			break;
		}
		
		if( healthBarObject == null )
		{
			return;
		}

		GameObject healthBar = MonsterClient.Instance.PoolManager.RequestObject(healthBarObject);
		// Bars live under the UI camera rather than under an anchor.
		UIUtils.AttachToUICamera( healthBar.transform );
		
		HealthBar healthBarComponent = healthBar.GetComponent<HealthBar>();
		healthBarComponent.SetTarget(a_actor);
		healthBarComponent.Display( a_actor.GetHealthRatio() );
		m_buildingHealthBars.Add( a_actor, healthBarComponent );
	}

	private void OnTargetChangeTargetHealth( GameObject a_targetObject )
	{
		// Only building-tagged, living, already damaged targets get a bar; a building at full
		// health shows none.
		if( a_targetObject != null && a_targetObject.CompareTag( Constants.TAG_BUILDING ) )
		{
			ActorData actorData = a_targetObject.GetComponent<ActorData>();
			if( actorData && !actorData.IsDead && actorData.GetHealthRatio() < 1f)
			{
				DisplayHealthBar( actorData );
			}
		}
	}

	public float GetElapsedTime()
	{
		return m_elapsedTime;
	}

	private void OnAllObjectivesComplete(EventParticipant _participant, Events _event)
	{
		// Victory needs the current monster alive or at least one other valid monster. Otherwise
		// nothing happens here, and OnMonstersRevived can finish the level later.
		bool currentMonsterIsAlive = !MonsterClient.Instance.CurrentMonster.ActorData.IsDead;
		bool otherMonstersAreAlive = MonsterClient.Instance.NumValidMonsters > 0;
		if (currentMonsterIsAlive || otherMonstersAreAlive)
		{
			EndLevel(false);
		}
	}

	private void OnMonstersRevived(EventParticipant _participant, Events _event)
	{
		// A revive bought after all objectives are complete ends the level as a victory at that
		// point.
		if (MonsterClient.Instance.ObjectiveTracker.AllObjectivesComplete())
		{
			EndLevel(false);
		}
	}
	
	/// <summary>
	/// Marks the game failed, then walks every tile object with ObjectiveData and compares each
	/// building in its ID list against each objective's ID object. Matching objectives flagged
	/// m_destroyBuildingsOnFail get an attack event on the tile object. The camera moves to the
	/// last matched object, and the level ends as failed.
	/// </summary>
	private void OnObjectiveFail(EventParticipant _participant, Events _event)
	{
		MonsterClient.Instance.GameManager.SetGameFailed( true );
		List<ObjectiveUpdateData> objList = MonsterClient.Instance.ObjectiveTracker.GetObjectives();
		GameObject objectiveToFocus = null;
		foreach( GameObject objBase in MonsterClient.Instance.TileMap.GetAllTileObjects())
		{
			ActorData data = objBase.GetComponent<ActorData>();
			if (data != null)
			{
				ObjectiveData oData = data.GetDataByType<ObjectiveData>();
				if (oData != null)
				{
					foreach (GameObject curBuilding in oData.m_IDList)
					{
						if (curBuilding == null)
							continue;
						foreach (ObjectiveUpdateData objData in objList)
						{
							// FadeToWhite is scheduled once per building and objective pair with a
							// positive fade time, so several calls may be queued; each one only
							// activates the fade sprite.
							if (objData.GetTimeToFadeToWhite() > 0)
								Invoke("FadeToWhite", objData.GetTimeToFadeToWhite());
							
							ObjectiveID obId = objData.GetObjectiveID();
							if (obId == null || obId.gameObject == null)
								continue;

							if (curBuilding == obId.gameObject && obId.m_destroyBuildingsOnFail)
							{
								// Kill it
								AttackData attackData = new AttackData();
								// The event carries the selected monster as attacker and target,
								// the tile object as source and originator, and the flags DF_LOSE
								// and DF_IGNORERESIST.
								attackData.SetAttacker(m_selectedMonsterObject);
								attackData.SetSource(objBase);
								attackData.SetDamage(100000000000.0f);
								attackData.SetDamageFlags(DamageFlag.DF_LOSE | DamageFlag.DF_IGNORERESIST);
								attackData.SetDamageDirection(Direction.North);

								EffectResultData resultData = new EffectResultData();
								resultData.SetEvent(Events.EVENT_ON_ATTACK);
								resultData.SetTarget(m_selectedMonsterObject);
								resultData.SetOriginator(objBase);

								EventManager.NotifyEvent(objBase, Events.EVENT_ON_ATTACK, new EventData[] { attackData, resultData, null });

								objectiveToFocus = objBase;
							}
						}
					}
				}
			}
		}

		if (objectiveToFocus != null)
		{
			MonsterClient.Instance.FollowGameCamera.SetTransition(objectiveToFocus.transform.position, objectiveToFocus);
		}

		EndLevel(true);
	}

	/// <summary>
	/// Freezes the level. It logs completion, stops scoring, and makes every human, minion and
	/// monster invulnerable and immune to knockback. On a victory with a TriggerObjectiveBehavior
	/// present, monsters walk to its position and OnMoveToTriggerCenter stops them there. Every
	/// other unit stops in place with zero speed, a locked Idle state, reset movement and no
	/// effects. Then markers are cleared, pinch is disabled and the game is marked ended.
	/// </summary>
	private void EndLevel(bool isFailed)
	{
		if (!isFailed)
			AudioManager.Instance().FireEvent("SND_Victory");
		MonsterClient.Instance.LogLevelCompletion(isFailed);
		MonsterClient.Instance.ScoringController.ScoringEnabled = false;
		TriggerObjectiveBehavior triggerObjective = GameObject.FindObjectOfType<TriggerObjectiveBehavior>();
		// Covers every active DataCacheBehavior in the scene.
		DataCacheBehavior[] dAr = GameObject.FindObjectsOfType(typeof(DataCacheBehavior)) as DataCacheBehavior[];
		foreach( DataCacheBehavior dc in dAr )
		{
			// Only brainpal units for now. 
			if( dc.CompareTag(Constants.TAG_HUMAN) ||
				dc.CompareTag(Constants.TAG_MINION) ||
				dc.CompareTag(Constants.TAG_MONSTER))
			{
				if (dc.CompareTag(Constants.TAG_MONSTER) && !isFailed && triggerObjective)
				{
					ActorData aData = dc.ActorData;
					if (aData)
					{
						aData.AddInvulnerable();
						aData.AddImmuneToKnockback();
					}

					MoveToBehavior moveBehavior = dc.MoveBehavior;
					if (moveBehavior)
						moveBehavior.MoveTo_V3(triggerObjective.gameObject.transform.position, OnMoveToTriggerCenter);

					if (dc.EffectBehavior)
						dc.EffectBehavior.RemoveAllEffects();
				}
				else
				{
					ActorData aData = dc.ActorData;
					if (aData)
					{
						aData.AddInvulnerable();
						aData.AddImmuneToKnockback();
						aData.BaseSpeedValue = 0.0f;
					}

					if (dc.AgentBehavior)
					{
						AgentBehavior agentBehavior = dc.AgentBehavior;
						agentBehavior.SwitchState(AgentState.Idle);
						agentBehavior.m_bStateLocked = true;
					}

					if (dc.MoveBehavior)
						dc.MoveBehavior.Reset();

					if (dc.EffectBehavior)
						dc.EffectBehavior.RemoveAllEffects();
				}
			}
		}

		//Make sure there aren't any target tiles/chains left on the screen
		TargetMarker.RemoveGroundTargetMarker(false);
		// Ground and chain target markers are cleared so none stay on screen after the end.
		TargetMarker.RemoveChainMarkers();

		m_followCamera.DisablePinch();
		MonsterClient.Instance.GameManager.SetGameEnded( true );
		MonsterClient.Instance.GameManager.OnLevelEnd();

		if (!isFailed)
		{
			// Victory waits m_victoryScreenDelay before the camera move; Invoke finds
			// TransitionCameraToMonster by its name string, so the method must keep that name.
			Invoke("TransitionCameraToMonster", m_victoryScreenDelay);
		}
		else
		{
			// Failure shows the end windows at once.
			DisplayEndLevelWindows();
		}
	}

	void FadeToWhite()
	{
		// Activates the fade sprite that InitializeHUD hid and HideHUD leaves alone.
		UISprite sprite = m_anchorCenter.gameObject.GetComponentWithName<UISprite>("sprite_white_fade");
		if(sprite)
		{
			sprite.gameObject.SetActive(true); 
		}
	}

	void OnMoveToTriggerCenter( GameObject movingObject, object dataObject = null, 
	                           bool newLocation = false, DamageActionTypes damageActionType = DamageActionTypes.DAT_DEATH )
	{
		// Arrival callback for monsters walking to the trigger. It makes them invulnerable with
		// zero speed and locks them Idle by setting CurrentState directly.
		DataCacheBehavior dc = movingObject.GetComponent<DataCacheBehavior>();
		ActorData aData = dc.ActorData;
		if (aData)
		{
			aData.AddInvulnerable();
			aData.BaseSpeedValue = 0.0f;
		}

		if (dc.AgentBehavior)
		{
			AgentBehavior agentBehavior = dc.AgentBehavior;
			agentBehavior.CurrentState = AgentState.Idle;
			agentBehavior.m_bStateLocked = true;
		}
	}

	public void DisplayEndLevelWindows()
	{
		// Trigger dialog
		if( MonsterClient.Instance.DialogManager )
		{
			// The level-end dialog plays first and calls ShowVictoryBanner when it finishes; with
			// no DialogManager the banner follows at once.
			MonsterClient.Instance.DialogManager.TriggerLevelEndDialog( ShowVictoryBanner );
		}
		else
		{
			ShowVictoryBanner();
		}
	}

	public void TransitionCameraToMonster()
	{
		FollowCamera gameCamera = MonoSingleton<BaseClient>.Instance.FollowGameCamera;
		// The camera moves to the selected monster and calls DisplayEndLevelWindows when the
		// transition finishes.
		m_followCamera.SetTransition(m_selectedMonsterObject.transform.position, m_selectedMonsterObject, 
			null, null, DisplayEndLevelWindows );
	}

	void InitMonsterMedal()
	{
		// With an active monster medal, queues the sector's medal description with the
		// medal-started icon as an in-game message.
		if( MonsterClient.Instance.ObjectiveTracker.ActiveMonsterMedal )
		{
			string text = MonsterClient.Instance.GameManager.SectorData.SectorDataTemp.m_monsterMedalDescription.Text;
			NGUITexture icon = MonsterClient.Instance.SectorConstants.m_monsterMedalStartedIcon;
			MonsterClient.Instance.InGameMessageManager.QueueMessage(text, icon, InGameMessageManager.IconType.Standalone);
		}
	}

	private void OnMonsterMedalFailed(EventParticipant a_participant, Events a_event )
	{
		MonsterClient.Instance.InGameMessageManager.QueueFailedMonsterMedalMessage();
	}

	/// <summary>
	/// Opens the end banner once. It hides the HUD, then resets the current monster by unlocking
	/// its state, clearing abilities and effects, resetting animation and removing attached
	/// objects, and makes it invulnerable and immune to knockback. On success the victory banner
	/// opens with ShowVictoryScreen as its callback and the monster celebrates. On failure the
	/// monster plays its failing state and the level goes straight to OnEndLevelButton.
	/// </summary>
	private void ShowVictoryBanner()
	{
		// Check if window is already open
		if (m_inVictoryWindows)
		{
			return;
		}

		// Hide In-Game HUD
		HideHUD(true, true);
		m_inVictoryWindows = true;

		GameObject currentMonster = (GameObject)MonsterClient.Instance.CurrentMonster;
		DataCacheBehavior dc = currentMonster.GetComponent<DataCacheBehavior>();
		if (dc)
		{
			if (dc.AgentBehavior)
			{
				// Force Unlocked
				dc.AgentBehavior.m_bStateLocked = false;
			}

			if (dc.AbilityBehavior)
			{
				// Reset to idle state
				dc.AbilityBehavior.ClearActiveAbility(true);
				dc.AbilityBehavior.ClearPassiveAbilities(true, false);
				
				// Forcefully remove outstanding effects and actions (e.g. Burn)
				dc.AbilityBehavior.ForceEnd( false );
			}

			if (dc.AnimationBehavior)
			{
				dc.AnimationBehavior.ResetData();
			}

			// Attached objects are removed and returned before the celebration starts.
			dc.RemoveAndReturnAllAttachedObjects();

			dc.AgentBehavior.m_bStateLocked = false;
			
			dc.ActorData.AddInvulnerable();
			dc.ActorData.AddImmuneToKnockback();
		}

		if (!MonsterClient.Instance.GameManager.IsGameFailed())
		{
			VictoryBanner.Open( ShowVictoryScreen );
			
			if (dc && dc.AgentBehavior)
			{
				// Trigger Monster Dance
				AudioManager.Instance().Play( MonsterClient.Instance.CurrentMonster.gameObject, MonsterClient.Instance.SectorConstants.m_celebrationFireworksSound.m_soundGroup);
				// Repeats the fireworks sound every 6 seconds; the id is kept so CleanUpLevel can
				// stop it.
				m_fireworksTimer = TimerWheel.sm_Instance.AddTimer(6.0f, true, false, PlayFireworksSFX);
				dc.AgentBehavior.StartCelebrating();
				// The state is locked after StartCelebrating so the celebration is not replaced.
				dc.AgentBehavior.m_bStateLocked = true;
			}
		}
		else
		{
			if (dc && dc.AgentBehavior)
			{
				// Trigger Monster Dance
				dc.AgentBehavior.StartFailing();
				dc.AgentBehavior.m_bStateLocked = true;
			}
			OnEndLevelButton();
		}
	}

	/// <summary>
	/// Builds the victory window with OnEndLevelButton as its exit. It records stars and score on
	/// the sector, pays resources for the stars and rolls one gift per earned star. Finally it
	/// plays the teleport effect and shrinks the monster to zero scale.
	/// </summary>
	private void ShowVictoryScreen()
	{		
		// Create Window
		SectorDataInstance sectorDataInstance = MonsterClient.Instance.GameManager.SectorData;
		uint sectorId = sectorDataInstance.SectorId;

		VictoryWindow victoryWindow = VictoryWindow.CreateVictoryWindow( OnEndLevelButton );
		int totalScore = MonsterClient.Instance.ScoringController.ScoreTotal;
		victoryWindow.SetScore( totalScore );

		float stars = MonsterClient.Instance.GameManager.GetStarsForScore( totalScore );
		// GetStarsForScore gives a fractional count; 2.6 gives starValue 2 and a partial 0.6 for
		// the window.
		int starValue = Mathf.FloorToInt(stars);

		// Stays -1 when there is no scoring data, which is also what SetStars and the payout then
		// receive.
		int previousStarCount = -1;
		bool isMonsterMedal = false;
		bool hasMonsterMedal = false;
		string monsterMedalText = string.Empty;
		
		int[] bonus = new int[4];
		
		if( m_currentLevelScoringData != null )
		{
			if( sectorDataInstance != null )
			{
				previousStarCount = sectorDataInstance.StarCount;
				hasMonsterMedal = sectorDataInstance.SectorDataTemp.m_hasMonsterMedal;
				monsterMedalText = sectorDataInstance.SectorDataTemp.m_monsterMedalDescription.Text;
			}
			
			//Check Monster Medal
			if( MonsterClient.Instance.ObjectiveTracker.IsMonsterMedaled() && sectorDataInstance.UnlockedMonsterMedal)
			{
				isMonsterMedal = true;
			}

			// Bonus order is one star, two stars, three stars, then monster medal.
			bonus = new int[4];
			bonus[0] = m_currentLevelScoringData.m_oneStarBonusReward;
			bonus[1] = m_currentLevelScoringData.m_twoStarBonusReward;
			bonus[2] = m_currentLevelScoringData.m_threeStarBonusReward;
			bonus[3] = m_currentLevelScoringData.m_monsterMedalBonus;

			if( sectorDataInstance != null )
			{
				// The saved count never drops: a medal records 4, otherwise starValue, and the
				// larger of that and the previous count is stored. With a previous count of 3 and
				// 2 stars now, 3 stays.
				sectorDataInstance.UpdateDataInstance(
					Mathf.Max( ( isMonsterMedal ? 4 : starValue ), previousStarCount ), totalScore );
				MonsterClient.Instance.PlayerDataManager.SaveAllSectorData();
			}
		} 
		victoryWindow.SetStars( starValue, stars - starValue, hasMonsterMedal, isMonsterMedal, previousStarCount, monsterMedalText, bonus);

		//Update player inventory. 
		int resourcePayout = MonsterClient.Instance.GameManager.GetPayoutForStars(starValue, previousStarCount, isMonsterMedal);

		MonsterClient.Instance.PlayerDataManager.AddResource (PlayerDataManager.ResourceType.RESOURCE_BASIC, resourcePayout, 
			sectorId, "StarReward", string.Empty, string.Empty);

		MonsterClient.Instance.PlayerDataManager.SaveResourceData (PlayerDataManager.ResourceType.RESOURCE_BASIC);

		//add the loot for the level.
		string monsterName = sectorDataInstance.SectorDataTemp.gameObject.name;
		// Zone and level are read from fixed character positions in the template object's name:
		// one digit at index 4 and three digits starting at index 12. Substring throws if the name
		// is too short, and int.Parse throws if those characters are not digits.
		int zone = int.Parse(monsterName.Substring(4, 1));
		int level = int.Parse(monsterName.Substring(12, 3));
		
		// One gift roll per earned star, passing the star number i.
		for (int i=1; i<= starValue; i++)
		{
			GiftManager.GiftRewardData gift = GiftManager.GetRandomGift(zone, level, i, sectorId, "CrateReward");
			if (gift != null)
			{
				victoryWindow.AddPrize(gift);
			}
		}

		PlayTeleportEffect((GameObject)MonsterClient.Instance.CurrentMonster);
		MonsterClient.Instance.CurrentMonster.gameObject.transform.localScale = new Vector3(0f, 0f, 0f);
	}

	// Reinforcements Timer ***	// Coroutine needed because while the game is over, UI elements still need to animate
	public void OnReinforcementsWarning( ReinforcementWaveBehavior a_waveBehavior )
	{
		// Waves without a positive warning time show no countdown.
		if( a_waveBehavior.CurrentWarningTime <= 0.0f )
		{
			return;
		}

		// The coroutine is started by name so that Unity's StopCoroutine(string) can stop it; only
		// one countdown runs at a time.
		StopCoroutine("ReinforcementsCountDown");		// Kill other countdowns
		m_reinforcementsObject.SetActive( true );
		m_reinforcementsSpriteTimer.fillAmount = 0f;
		StartCoroutine("ReinforcementsCountDown", a_waveBehavior);
	}

	public void OnReinforcementsWarningEnd()
	{
		StopCoroutine("ReinforcementsCountDown");		// Kill other countdowns
		m_reinforcementsObject.SetActive( false );
	}

	private IEnumerator ReinforcementsCountDown( ReinforcementWaveBehavior a_waveBehavior )
	{
		while( a_waveBehavior.CurrentWarningTime > 0.0f )
		{
			// Fill is 1 minus remaining over warning time: with a warning of 10 and 4 remaining,
			// it shows 0.6. The loop ends only when CurrentWarningTime falls to 0 or below, or
			// when the coroutine is stopped.
			m_reinforcementsSpriteTimer.fillAmount = 1 - a_waveBehavior.TimeRemaining / a_waveBehavior.CurrentWarningTime;
			NGUITools.SetActive(m_reinforcementEnhancedIcon.gameObject, (a_waveBehavior.RateModifier > 0.0f));
			// Yielding 0 waits one frame.
			yield return 0;
		}
	}

	private void OnPauseGameButton()
	{
		// The first press creates the pause menu; later presses toggle it.
		if( m_pauseMenuWindow == null )
		{
			m_pauseMenuWindow = PauseMenuWindow.DisplayPauseMenu(PauseMenuWindow.PauseMenuType.Sector);
		}
		else
		{
			m_pauseMenuWindow.Toggle();
		}
	}

	/// <summary>
	/// Takes a pooled ring, parents it to the center anchor and hooks its colliders to
	/// OnTargetingArrowPressed. When a_hookMiddlePress is set, the middle ring is also hooked to
	/// OnTargetingRingMiddlePressed.
	/// </summary>
	public void InitializeTargetingRing(bool a_hookMiddlePress = true)
	{
		GameObject targetingRing = MonoSingleton<BaseClient>.Instance.PoolManager.RequestObject(m_targetingRingPrefab);
		if (!targetingRing)
		{
			return;
		}

		m_targetingRingPanel = targetingRing.GetComponent<UIPanel>();
		// Setting transform.parent keeps the world transform, which changes localScale, so the
		// saved scale is written back after reparenting.
		Vector3 localScale = m_targetingRingPanel.transform.localScale;
		m_targetingRingPanel.transform.parent = m_anchorCenter;
		m_targetingRingPanel.transform.localScale = localScale;
		NGUITools.MarkParentAsChanged(targetingRing);

		BoxCollider[] cols = m_targetingRingPanel.gameObject.GetComponentsInChildren<BoxCollider>();
		foreach (BoxCollider col in cols)
		{
			// Every BoxCollider in the ring gets the arrow press handler.
			UIEventListener listener = UIEventListener.Get(col.gameObject);
			listener.onPress += OnTargetingArrowPressed;
		}

		// NOTE we also need to add an option for "Hook In game Logic" so we don't try to do funky input maps for the breakouts where they are technically part of the UI.
		// some input handler might be a potential solution to this, for now I am ducktaping a solution. 
		// Just don't hook up input in pvp. 
		if (a_hookMiddlePress)
		{
			UIEventListener listener = m_targetingRingPanel.gameObject.GetComponentWithName<UIEventListener>("MiddleTargetingRing", false);
			listener.onPress += OnTargetingRingMiddlePressed;
		}
	}
	
	public void PlaceTargetingRing( Vector2 a_touchPosition )
	{
		if (MonsterClient.Instance.ScreenshotMode)
		{
			return;
		}

		if (m_targetingRingPanel == null)
		{
			return;
		}
		
		// The fade-in tween plays only when the ring is fully hidden, so repeated touches just
		// move it.
		if (m_targetingRingPanel.alpha == 0.0f)
		{
			UIUtils.ReenableTweens(m_targetingRingPanel.gameObject, c_TG_TARGET_RING_ACTIVATE);
		}
		
		// The touch point is converted to world space through the UI camera.
		m_targetingRingPanel.transform.position = MonsterClient.Instance.UICamera.ScreenToWorldPoint(a_touchPosition);
	}

	public void SetTargetingArrowState( Direction a_direction, bool? a_state )
	{
		if( m_targetingRingPanel )
		{
			// Arrow sprites are named by camera-relative direction, so the game direction is
			// rotated first.
			Direction monsterLocalDirection = ConvertGameDirectionToCamera(a_direction);
        	
			string spriteName = string.Empty;
			switch( monsterLocalDirection )
			{
				case Direction.North:		spriteName = "targeting_sprite_north";		break;
				case Direction.NorthEast:	spriteName = "targeting_sprite_north_east";	break;
				case Direction.NorthWest:	spriteName = "targeting_sprite_north_west";	break;
				case Direction.South:		spriteName = "targeting_sprite_south";		break;
				case Direction.SouthEast:	spriteName = "targeting_sprite_south_east";	break;
				case Direction.SouthWest:	spriteName = "targeting_sprite_south_west";	break;
				case Direction.East:		spriteName = "targeting_sprite_east";		break;
				case Direction.West:		spriteName = "targeting_sprite_west";		break;
			}

			UISprite sprite = m_targetingRingPanel.gameObject.GetComponentWithName<UISprite>(spriteName);

			// stupid ngui
			if (!a_state.HasValue)
			{
				sprite.transform.parent.gameObject.SetActive(false);
				return;
			}

			sprite.transform.parent.gameObject.SetActive(true);

			string spriteSheet;
			if (!a_state.Value)
			{
				spriteSheet = m_targetingArrowAvailableDirectionSN;
			}
			else
			{
				spriteSheet = m_targetingArrowSelectedDirectionSN;
			}

			sprite.spriteName = spriteSheet;
			sprite.MakePixelPerfect();
		}
	}

	public void RemoveTargetingArrow()
	{
		if( m_targetingRingPanel != null )
		{
			// The fade-out plays only from full visibility, which TargetingRingEnabled also
			// requires.
			if (m_targetingRingPanel.alpha == 1f)
			{
				UIUtils.ReenableTweens(m_targetingRingPanel.gameObject, c_TG_TARGET_RING_REMOVE); 
			}
		}
	}

	public bool TargetingRingEnabled()
	{
		return ( m_targetingRingPanel != null && m_targetingRingPanel.alpha == 1f );
	}

	public void OnTargetingArrowPressed( GameObject a_arrowObject, bool a_state )
	{
		// A press-down goes to the input handler. A release, or any press when there is no input
		// handler, counts as a click and attacks in that arrow's direction.
		if( a_state && m_inputHandler != null )
		{
			m_inputHandler.OnTargetingArrowPressed();
		}
		else
		{
			OnTargetingArrowClicked( a_arrowObject );
		}
	}

	public void OnTargetingArrowClicked( GameObject a_arrowObject )
	{
		// Maps the arrow's sprite name back to a camera-relative direction and rotates it to a
		// game direction. An unknown name gives Invalid, which the conversion passes through
		// unchanged.
		UISprite sprite = a_arrowObject.GetComponentInChildren<UISprite>();
		if (!sprite)
			return;
        
		// Map out direction to arrow
		Direction monsterLocalDirection = Direction.Invalid;
		switch (sprite.name)
		{
			case "targeting_sprite_north":		monsterLocalDirection = Direction.North;		break;
			case "targeting_sprite_north_east":	monsterLocalDirection = Direction.NorthEast;	break;
			case "targeting_sprite_north_west":	monsterLocalDirection = Direction.NorthWest;	break;
			case "targeting_sprite_south":		monsterLocalDirection = Direction.South;		break;
			case "targeting_sprite_south_east":	monsterLocalDirection = Direction.SouthEast;	break;
			case "targeting_sprite_south_west":	monsterLocalDirection = Direction.SouthWest;	break;
			case "targeting_sprite_east":		monsterLocalDirection = Direction.East;			break;
			case "targeting_sprite_west":		monsterLocalDirection = Direction.West;			break;
		}

		Direction gameDirection = ConvertCameraDirectionToGame(monsterLocalDirection);

		if (m_inputHandler)
		{
			m_inputHandler.OnAttackFromDirection(gameDirection);
		}

		if( m_previewModeTooltipManager != null )
		{
			m_previewModeTooltipManager.OnTargetingArrowClicked( gameDirection );
		}
	}

	private void OnTargetingRingMiddlePressed( GameObject a_uiObject, bool a_state )
	{
		// Holding the middle puts the input handler into ring-moving mode and plays the moving
		// tween. Releasing leaves that mode, stops the moving tween and plays the finished one.
		if( a_state )
		{
			if (m_inputHandler)
			{
				m_inputHandler.SetMovingTargetingRing(true);
			}
			UIUtils.ReenableTweens(m_targetingRingPanel.gameObject, c_TG_TARGET_RING_MOVING); 
		}
		else
		{
			if (m_inputHandler)
			{
				m_inputHandler.SetMovingTargetingRing(false);
			}
			UIUtils.StopTweens(m_targetingRingPanel.gameObject, c_TG_TARGET_RING_MOVING);
			UIUtils.ReenableTweens(m_targetingRingPanel.gameObject, c_TG_TARGET_RING_MOVING_FINISHED);
		}
	}

	public void DisplayObjectiveRotatingArrow(bool a_enable)
	{
		// The helper arrow is created on first use, parented to the center anchor.
		if(m_helperArrow == null)
		{
			GameObject modelObject = AssetFactory.Instance().LoadAsset("UI/UI_TargetingArrow.prefab") as GameObject;
			if(modelObject)
			{
				GameObject gameObject = (GameObject)Instantiate( modelObject );
				if( gameObject )
				{
					m_helperArrow = gameObject.transform;
					UIUtils.SetParentKeepLocalTransform(m_helperArrow, m_anchorCenter);
					m_helperArrowSprite = m_helperArrow.GetComponentInChildren<UISprite>();
				}
			}
		}
		
		if( m_helperArrow != null )
		{
			if(a_enable)
			{
				// The opposite tween group is stopped first so the enable and disable tweens never
				// run together.
				UIUtils.StopTweens(m_helperArrow.gameObject, ObjectiveHelperBehavior.TG_ARROW_DISABLE);
				UIUtils.ReenableTweens(m_helperArrow.gameObject, ObjectiveHelperBehavior.TG_ARROW_ENABLE);
			}
			else
			{
				UIUtils.StopTweens(m_helperArrow.gameObject, ObjectiveHelperBehavior.TG_ARROW_ENABLE);
				UIUtils.ReenableTweens(m_helperArrow.gameObject, ObjectiveHelperBehavior.TG_ARROW_DISABLE);
			}
		}
	}

	public void UpdateObjectiveRotatingArrow(float a_distance, float a_angle, Vector2 a_direction, 
	                                         float a_screenXMult, float a_screenYMult, float a_arrowScaleDivisor, 
	                                         float a_arrowMinScale, float a_arrowMaxScale)
	{
		// Rotate Arrow
		if (m_helperArrowSprite) 
		{
			// Rotates the sprite about Z by a_angle degrees.
			m_helperArrowSprite.transform.rotation = Quaternion.Euler(0f, 0f, a_angle);
		}
		
		// Scale Arrow
		if (m_helperArrowSprite)
		{
			// Distance
			float distance = Mathf.Max(a_distance, 1f);
			
			// Fix Distance Relative Arrow Scale
			float arrowScale = a_arrowScaleDivisor / distance;
			// Scale shrinks with distance as the divisor over max(distance, 1), then is clamped. A
			// divisor of 10 at distance 20 gives 0.5; distances below 1 count as 1, so it never
			// divides by zero.
			arrowScale = Mathf.Clamp( arrowScale, a_arrowMinScale, a_arrowMaxScale);
			m_helperArrowSprite.cachedTransform.localScale = new Vector3(arrowScale, arrowScale, arrowScale);
		}
		
		// Set Local Position
		if (m_helperArrow)
		{
			// Position in anchor space: screen x comes from -direction.y scaled by the right
			// anchor's x, and screen y from direction.x scaled by the top anchor's y. Direction
			// (1, 0) puts the arrow at (0, topY times yMult).
			float localToScreenXMult, localToScreenYMult;
			Vector3 rightAnchorPos = m_anchorRight.localPosition;
			localToScreenXMult = rightAnchorPos.x * a_screenXMult;
			
			Vector3 topAnchorPos = m_anchorTop.localPosition;
			localToScreenYMult = topAnchorPos.y * a_screenYMult;
			
			m_helperArrow.transform.localPosition = new Vector3( -a_direction.y * localToScreenXMult, a_direction.x * localToScreenYMult, 0f );
		}
	}

	private MonsterObjectData CreateMonsterAvatarObjectData( GameObject m_uiObject )
	{
		// Builds a bench slot from its widget root, collecting the icon, cooldown, health and KO
		// overlay sprites by name. It hooks presses to OnBenchMonsterPressed and attaches a
		// refresh flash effect.
		MonsterObjectData benchMonsterObj = new MonsterObjectData();
		benchMonsterObj.m_baseObject = m_uiObject;
		// Find the individual components
		UISprite[] spriteArray = m_uiObject.GetComponentsInChildren<UISprite>();
		foreach( UISprite sprite in spriteArray)
		{
			// Any sprite whose name starts with "sprite_bench_monster" becomes the icon; if
			// several match, the last one found wins.
			if( sprite.name.StartsWith("sprite_bench_monster") )
			{
				benchMonsterObj.m_spriteMainIcon = sprite;
			}
			else if( sprite.name == "sprite_monster_cooldown" )
			{
				benchMonsterObj.m_spriteCooldown = sprite;
			}
			else if( sprite.name == "sprite_monster_health" )
			{
				benchMonsterObj.m_spriteHealthBar = sprite;
			}
			else if( sprite.name == "sprite_ko_overlay" )
			{
				benchMonsterObj.m_redOverlay = sprite;
				benchMonsterObj.m_redOverlay.enabled = false;
			}
		}

		// Presses on the base object reach OnBenchMonsterPressed, which identifies the slot by
		// that object's name.
		UIEventListener listener = UIEventListener.Get(benchMonsterObj.m_baseObject);
		listener.onPress += OnBenchMonsterPressed;

		// hook in refresh flash anchor
		GameObject refreshFlashPrefab = UIUtils.InstantiateFromString("UI/UI_RefreshFlash");
		if (refreshFlashPrefab != null)
		{
			// The refresh flash is parented under "Parent_RefreshFlash" when that child exists;
			// otherwise it stays where it was created.
			Transform refreshFlashAnchor = m_uiObject.GetComponentWithName<Transform>("Parent_RefreshFlash");
			if (refreshFlashAnchor != null)
				UIUtils.SetParentKeepLocalTransform( refreshFlashPrefab.transform, refreshFlashAnchor);
		}
		
		return benchMonsterObj;
	}

	private void InitializeMonsterAvatars()
	{
		// Needs both bench slots from InitializeHUD. It fills the slots from MonsterObjects and
		// then builds the ability console.
		if (m_firstBenchMonsterUIData == null || m_secondBenchMonsterUIData == null)
		{
			return;
		}

		// Get monsters
		GameObject[] monstersArray = MonsterClient.Instance.MonsterObjects;
		
		// Go in order to align HUD elements with game objects
		MonsterObjectData activeUIData = m_selectedMonsterUIData;
		bool benchMonsterPresent = false;
		// Monsters map to slots by index: 0 to the selected slot, 1 to the first bench, 2 to the
		// second bench. A null entry hides its slot's base object.
		for (int index = 0; index < monstersArray.Length; ++index)
		{
			GameObject monsterObject = monstersArray[index];
			if (monsterObject == null)
			{
				activeUIData.m_baseObject.SetActive( false );
			}
			else
			{
				if (activeUIData == m_firstBenchMonsterUIData || activeUIData == m_secondBenchMonsterUIData)
				{
					// The bench tween plays only if at least one bench slot received a monster.
					benchMonsterPresent = true;
				}

				// Store ActorData
				ActorData actorData = monsterObject.GetComponentInChildren<ActorData>();
				activeUIData.m_monsterActorData = actorData;

				// Set icon
				MonsterDataTemplate monsterDataTemplate = monsterObject.GetComponent<MonsterLevelingBehaviorTemplate>().m_monsterDataTemplate.GetComponent<MonsterDataTemplate>();
				MonsterDataInstance monsterDataInstance = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance( monsterDataTemplate );
				activeUIData.m_monsterDataInstance = monsterDataInstance;
				NGUITexture icon;
				// The selected slot gets a silhouette icon and sets the level label; bench slots
				// get a circular icon.
				if( activeUIData == m_selectedMonsterUIData )
				{
					icon = monsterDataInstance.MonsterDataTemp.GetSilhouetteIconFromLevel( monsterDataInstance.Level );
					m_labelMonsterLevel.text = activeUIData.m_monsterDataInstance.Level.ToString();
				}
				else
				{
					icon = monsterDataInstance.MonsterDataTemp.GetCircularIconFromLevel( monsterDataInstance.Level );
				}
				NGUITexture.SetSprite( activeUIData.m_spriteMainIcon, icon );
				
				// Keep a reference of game object
				activeUIData.m_monsterObject = monsterObject;
			}

			// Switch to next UIData
			if( activeUIData == m_selectedMonsterUIData )
			{
				activeUIData = m_firstBenchMonsterUIData;
			}
			else if( activeUIData == m_firstBenchMonsterUIData )
			{
				activeUIData = m_secondBenchMonsterUIData;
			}
		}

		if( benchMonsterPresent )
		{
			// Reveals the bench avatars.
			UIUtils.ReenableTweens(m_monsterAvatars.gameObject, TG_SHOW_BENCH_MONSTERS, true );
		}

		// Initialize all monster ability slots
		InitializeAbilityConsole( null );
	}

	private void OnBenchMonsterPressed( GameObject a_benchObject, bool a_pressed )
	{
		// Acts on press-down only.
		if( !a_pressed )
		{
			return;
		}

		MonsterObjectData benchMonsterData;
		// Any name other than "bench_monster_1" counts as the second slot.
		if( a_benchObject.name == "bench_monster_1" )
		{
			benchMonsterData = m_firstBenchMonsterUIData;
		}
		else
		{
			benchMonsterData = m_secondBenchMonsterUIData;
		}

		// Fire EVENT_ON_SWAP_MONSTER
		if( MonsterClient.Instance.MonsterTeleporter.OnMonsterSwapRequest( benchMonsterData.m_monsterObject ) )
		{
			// The teleporter's answer picks the accepted or refused click tween.
			UIUtils.ReenableTweens(benchMonsterData.m_baseObject, TG_SWAP_CLICK_VALID);
		}
		else
		{
			UIUtils.ReenableTweens(benchMonsterData.m_baseObject, TG_SWAP_CLICK_INVALID);
		}
	}

	private void OnMonsterSwap( EventParticipant _participant, Events _event )
	{
		// Swaps are ignored once the game has ended or failed, or when the event carries no swap
		// data.
		if( MonsterClient.Instance.GameManager.IsGameEnded() ||
			MonsterClient.Instance.GameManager.IsGameFailed() )
		{
			return;
		}
		if (_participant == null)
		{
			return;
		}
		MonsterSwapData monsterSwapData = _participant.GetDataByType<MonsterSwapData>();
		if (monsterSwapData == null)
		{
			return;
		}
		// Find the UIData from the new monster
		MonsterObjectData newMonsterUIData = null;
		// Only a monster currently in a bench slot can be swapped in; any other monster is
		// ignored.
		if( m_firstBenchMonsterUIData.m_monsterObject == monsterSwapData.NewMonster )
		{
			newMonsterUIData = m_firstBenchMonsterUIData;
		}
		else if( m_secondBenchMonsterUIData.m_monsterObject == monsterSwapData.NewMonster )
		{
			newMonsterUIData = m_secondBenchMonsterUIData;
		}
		else
		{
			return;
		}

		// After this call the selected slot holds the new monster and newMonsterUIData holds the
		// one that left play.
		SwapMonsterUIData( m_selectedMonsterUIData, newMonsterUIData );

		// Hide ability slots of current monster
		SetMonsterAbilitiesActivation(m_selectedMonsterObject, false);

		// Player object
		m_selectedMonsterObject = monsterSwapData.NewMonster;
		// m_selectedMonsterObject has to point at the new monster before this lookup.
		m_currentMonsterAbilitySlots = m_monstersAbilitySlotDict[m_selectedMonsterObject];

		// Show ability slot of current monster
		SetMonsterAbilitiesActivation(m_selectedMonsterObject, true);

		// Move camera to new monster
		m_followCamera.SetTransition( m_selectedMonsterObject.transform.position, 
		                             m_selectedMonsterObject, null, null, null, null, true, null, true );

		// Unregister events
		UnregisterMonsterEventHandlers();
		// Unregistering happened while m_monsterEventManager still pointed at the old monster.
		// This call replaces it, so the registration that follows targets the new monster.
		GetSelectedMonsterReferences();
		RegisterMonsterEventHandlers();
		
		// Update avatar bars on HUD
		OnCurrentMonsterHealthUpdate( m_selectedMonsterUIData.m_monsterActorData.GetHealthRatio() );
		// The bench slot now shows the health of the monster that left play.
		UpdateBenchMonsterHealthBar( newMonsterUIData, newMonsterUIData.m_monsterActorData.GetHealthRatio() );
		m_labelMonsterLevel.text = m_selectedMonsterUIData.m_monsterDataInstance.Level.ToString();
		// hide the element pip if the monster doesn't have an element.
		ToggleElementalSlot(HasElement(m_selectedMonsterObject));
	}

	/// <summary>
	/// Exchanges only the monster object, actor data and data instance between the two slots, then
	/// refreshes both icons: circular for the bench slot, silhouette for the selected one. The
	/// widgets themselves stay in place.
	/// </summary>
	private void SwapMonsterUIData( MonsterObjectData m_objectToSelected, MonsterObjectData m_objectToBench )
	{	
		// Store temporary copy of the parameters
		GameObject tempMonsterObject = m_objectToBench.m_monsterObject;
		ActorData tempActorData = m_objectToBench.m_monsterActorData;
		MonsterDataInstance tempDataInstance = m_objectToBench.m_monsterDataInstance;
		
		// Swap the parameters
		m_objectToBench.m_monsterObject = m_objectToSelected.m_monsterObject;
		m_objectToBench.m_monsterActorData = m_objectToSelected.m_monsterActorData;
		m_objectToBench.m_monsterDataInstance = m_objectToSelected.m_monsterDataInstance;
		NGUITexture.SetSprite( m_objectToBench.m_spriteMainIcon, 
		                      m_objectToBench.m_monsterDataInstance.MonsterDataTemp.GetCircularIconFromLevel(
			m_objectToBench.m_monsterDataInstance.Level ) );
		
		m_objectToSelected.m_monsterObject = tempMonsterObject;
		m_objectToSelected.m_monsterActorData = tempActorData;
		m_objectToSelected.m_monsterDataInstance = tempDataInstance;
		NGUITexture.SetSprite( m_objectToSelected.m_spriteMainIcon, 
		                      m_objectToSelected.m_monsterDataInstance.MonsterDataTemp.GetSilhouetteIconFromLevel(
			m_objectToSelected.m_monsterDataInstance.Level ) );
	}

	private void UpdateMonsterSwapCooldown()
	{
		// Check for necessary references
		if( MonsterClient.Instance == null ||
			MonsterClient.Instance.MonsterTeleporter == null ||
			m_firstBenchMonsterUIData == null ||
			m_secondBenchMonsterUIData == null ||
			m_firstBenchMonsterUIData.m_spriteCooldown == null ||
			m_secondBenchMonsterUIData.m_spriteCooldown == null )
		{
			return;
		}

		// Avoid update unless cooldown is active in some way
		if( MonsterClient.Instance.MonsterTeleporter.CoolDown == 0.0f &&
			m_firstBenchMonsterUIData.m_spriteCooldown.fillAmount == 0.0f &&
		    m_secondBenchMonsterUIData.m_spriteCooldown.fillAmount == 0.0f )
		{
			// Idle when the cooldown is 0 and both fills are already 0, so once a finished
			// cooldown has dropped both fills to 0, later frames return here.
			return;
		}

		// Update cooldown
		MonsterTeleporter monsterTeleporter = MonsterClient.Instance.MonsterTeleporter;
		if( monsterTeleporter.BaseCoolDown == 0f )
		{
			return;
		}

		// CoolDown 3 of BaseCoolDown 6 gives 0.5; a BaseCoolDown of 0 already returned above.
		float percent = monsterTeleporter.CoolDown / monsterTeleporter.BaseCoolDown;
		// Dead or empty bench slots keep their old fill and get no finished tween.
		bool firstMonsterAlive = m_firstBenchMonsterUIData.m_monsterActorData != null ? ( !m_firstBenchMonsterUIData.m_monsterActorData.IsDead ) : false;
		bool secondMonsterAlive = m_secondBenchMonsterUIData.m_monsterActorData != null ? ( !m_secondBenchMonsterUIData.m_monsterActorData.IsDead ) : false;
		if (firstMonsterAlive)
		{
			m_firstBenchMonsterUIData.m_spriteCooldown.fillAmount = percent;
			if( percent <= 0.0f )
			{
				UIUtils.ReenableTweens( m_firstBenchMonsterUIData.m_baseObject, TG_SWAP_COOLDOWN_FINISHED );
			}
		}
		if (secondMonsterAlive)
		{
			m_secondBenchMonsterUIData.m_spriteCooldown.fillAmount = percent;
			if( percent <= 0.0f )
			{
				UIUtils.ReenableTweens( m_secondBenchMonsterUIData.m_baseObject, TG_SWAP_COOLDOWN_FINISHED );
			}
		}
	}

	public void SetMonsterSwapEnabled( bool a_enabled )
	{
		// Plays the swap enabled or disabled tween group on the avatar panel.
		if( a_enabled )
		{
			UIUtils.ReenableTweens(m_monsterAvatars.gameObject, TG_SWAP_ENABLED);
		}
		else
		{
			UIUtils.ReenableTweens(m_monsterAvatars.gameObject, TG_SWAP_DISABLED);
		}
	}

	private void UpdateBenchMonsterHealthBar( MonsterObjectData a_uiObjData, float a_healthRatio )
	{
		// Ignores slots without a monster, health sprite or actor data.
		if( a_uiObjData == null ||
			a_uiObjData.m_monsterObject == null ||
			a_uiObjData.m_spriteHealthBar == null ||
			a_uiObjData.m_monsterActorData == null )
		{
			return;
		}

		// The KO overlay shows only at exactly zero health.
		a_uiObjData.m_redOverlay.enabled = a_healthRatio == 0f;
		a_uiObjData.m_spriteHealthBar.fillAmount = a_healthRatio;
	}

	public void OnMonsterRevived(GameObject a_monster)
	{
		// Fanfare plays on the bench icon of a revived bench monster; any other monster, including
		// the selected one, gets the second fanfare at the bottom-left anchor.
		if (a_monster == m_firstBenchMonsterUIData.m_monsterObject)
		{
			// play extra fanfare on monster avatar
			UIUtils.PlayPrefabEffect( "UI/UI_Monsterite_Fanfare1", m_firstBenchMonsterUIData.m_spriteMainIcon.gameObject );
		}
		else if (a_monster == m_secondBenchMonsterUIData.m_monsterObject)
		{
			UIUtils.PlayPrefabEffect( "UI/UI_Monsterite_Fanfare1", m_secondBenchMonsterUIData.m_spriteMainIcon.gameObject );
		}
		else
		{
			// play extra fanfare on main monster avatar
			UIUtils.PlayPrefabEffect( "UI/UI_Monsterite_Fanfare2", m_anchorBottomLeft.gameObject );
		}
	}
	
	public void PlayTeleportEffect(GameObject a_monster)
	{
		// Skipped when there is no effect or its lifetime is 0.
		if (MonsterClient.Instance.SectorConstants.m_teleportEffect == null || MonsterClient.Instance.SectorConstants.m_teleportLifetime == 0f)
		{
			return;
		}
		
		GameObject teleportEffect = MonoSingleton<BaseClient>.Instance.PoolManager.RequestObject( MonsterClient.Instance.SectorConstants.m_teleportEffect );
		// The pooled effect gets the monster's position with identity rotation and unit scale
		// before its particles restart.
		teleportEffect.transform.position = a_monster.transform.position;
		teleportEffect.transform.localRotation = Quaternion.identity;
		teleportEffect.transform.localScale = Vector3.one;
		PoolManager.RestartParticleSystems(teleportEffect);
		AudioManager.Instance().Play(teleportEffect, "UI_MonsterLevelUp_Particles");
		// The effect and its lifetime are handed to a TimedReturnObject.
		new PoolManager.TimedReturnObject( teleportEffect, MonsterClient.Instance.SectorConstants.m_teleportLifetime );
	}

	/// <summary>
	/// Configures the game camera's TweenShake from the shake data and plays it from the start. A
	/// null shake data, client, camera or shaker is logged and skipped.
	/// </summary>
	public void PlayCameraShake(ShakeCameraData a_shakeData)
	{
		if (a_shakeData == null)
		{
			Logger.LogError("MonsterActorView", "[PlayCameraShake] -- ShakeCameraData is null.");
			return;
		}
		
		if (MonsterClient.Instance == null)
		{
			Logger.LogError("MonsterActorView", "[PlayCameraShake] -- MonsterClient is null.");
			return;
		}
		
		Camera gameCamera = MonsterClient.Instance.GameCamera;
		if (gameCamera == null)
		{
			Logger.LogError("MonsterActorView", "[PlayCameraShake] -- GameCamera is null.");
			return;
		}
		
		// Only the first of overlapping shakes captures the home rotation, so later shakes do not
		// store a rotation that is already shaken.
		if (!m_cachedCameraRotationSet)
		{
			m_cachedCameraRotation = gameCamera.transform.localRotation.eulerAngles;
			m_cachedCameraRotationSet = true;
		}
		
		TweenShake shaker = gameCamera.GetComponent<TweenShake>();
		if (shaker == null)
		{
			Logger.LogError("MonsterActorView", "[PlayCameraShake] -- Camera doesn't have a TweenShake.");
			return;
		}
		
		shaker.animationCurve = a_shakeData.m_shakeAnimCurve;
		shaker.magnitudes = a_shakeData.m_magnitude;
		shaker.ShakeStyle = a_shakeData.m_shakeStyle;
		shaker.duration = a_shakeData.m_shakeDuration;
		shaker.HomeRotation = Quaternion.Euler(m_cachedCameraRotation);
		// The completion handler is added for each shake and removes itself from the tweener that
		// finished.
		EventDelegate.Add(shaker.onFinished, OnCameraShakeComplete);
		shaker.ResetToBeginning();
		shaker.PlayForward();
	}
	
	private void OnCameraShakeComplete()
	{
		EventDelegate.Remove(UITweener.current.onFinished, OnCameraShakeComplete);
		
		Camera gameCamera = MonsterClient.Instance.GameCamera;
		if (gameCamera == null)
		{
			return;
		}
		
		// Restores the cached rotation and clears the flag so the next shake captures afresh.
		gameCamera.transform.localRotation = Quaternion.Euler(m_cachedCameraRotation);
		m_cachedCameraRotationSet = false;
	}

	/// <summary>
	/// Hides gameplay UI under the UI camera and records each object it deactivates in
	/// m_hiddenHUDElements for ShowHUD. Under each anchor, every active panel is hidden except
	/// three kept as containers: the top-right panel when the menu button should stay, the top-left
	/// panel when the resource window should stay, and the center panel. Inside those, only the
	/// kept widgets stay visible. Children that are not anchors are hidden except the loading
	/// screen and debug display. It also stops the low-health border and sound and hides popups.
	/// </summary>
	public void HideHUD(bool a_hideMenuButton, bool a_hideResourceWindow)
	{
		// cache off all UI elements that were displayed but should be hidden during non-gameplay
		Transform uiroot_content = MonoSingleton<BaseClient>.Instance.UICamera.transform;
		for (int i = 0; i < uiroot_content.childCount; ++i)
		{
			Transform child = uiroot_content.GetChild(i);
			// Only children whose names contain "Anchor" are searched one level deeper.
			if (child.name.Contains("Anchor"))
			{
				// hide the UI elements within the Anchor if they are currently active
				for(int j = 0; j < child.childCount; ++j)
				{
					Transform childchild = child.GetChild(j);

						// construct whe whitelisted items.
					if (!a_hideMenuButton &&
					    childchild.name == "panel_hud_top_right")
					{
						for(int k = 0; k < childchild.childCount; ++k)
						{
							Transform grandChild = childchild.GetChild(k);
							if (grandChild.name != "button_game_menu" &&
							    grandChild.gameObject.activeInHierarchy)
							{
								grandChild.gameObject.SetActive(false);
								m_hiddenHUDElements.Add(grandChild.gameObject);
							}
						}
					}
					else if (!a_hideResourceWindow &&
					    childchild.name == "panel_hud_top_left")
					{
						for(int k = 0; k < childchild.childCount; ++k)
						{
							Transform grandChild = childchild.GetChild(k);
							if (grandChild.name != "UI_ResourceWindow" &&
							    grandChild.gameObject.activeInHierarchy)
							{
								grandChild.gameObject.SetActive(false);
								m_hiddenHUDElements.Add(grandChild.gameObject);
							}
						}
					}
					else if (childchild.name == "panel_hud_center")
					{
						for(int k = 0; k < childchild.childCount; ++k)
						{
							Transform grandChild = childchild.GetChild(k);
							// The low-health border and white fade stay active so FadeToWhite and
							// the health border still work while the HUD is hidden.
							if (grandChild.name != "sprite_low_health_border" && grandChild.name != "sprite_white_fade" &&
							    grandChild.gameObject.activeInHierarchy)
							{
								grandChild.gameObject.SetActive(false);
								m_hiddenHUDElements.Add(grandChild.gameObject);
							}
						}
					}
					else if (childchild.gameObject.activeInHierarchy)
					{
						childchild.gameObject.SetActive(false);
						m_hiddenHUDElements.Add(childchild.gameObject);
					}
				}
			}
			else if (child.name.Contains("LoadingScreen") == false &&
			         child.name.Contains("DEBUG_CurrentDisplay(Clone)") == false &&
			         child.gameObject.activeInHierarchy)
			{
				// Children that are not anchors are hidden unless they are the loading screen or
				// the debug display.
				child.gameObject.SetActive(false);
				m_hiddenHUDElements.Add(child.gameObject);
			}
		}
		
		// The low-health sound timer and the flashing border are stopped along with the HUD.
		if (m_healthWarningTimerID != 0)
		{
			TimerWheel.sm_Instance.KillTimer(m_healthWarningTimerID);
		}
		m_tweenColorMonsterHealthBorder.enabled = false;
		m_tweenColorMonsterHealthBorder.Sample(0f, false);
		
		// hide any popups
		InstructionPopup.HidePopups();
	}
	
	public void ShowHUD()
	{
		// re-enable all elements that were disabled when we hid them
		foreach (GameObject obj in m_hiddenHUDElements)
		{
			// some objects may have been destroyed, so make sure they still exist.
			if (obj == null ||
			    (obj == m_creeplingAvatars.gameObject && CreeplingDataInstance.CreeplingsUnlocked() == false && CreeplingDataInstance.IsCreeplingTutorial() == false) ||
			    MonsterClient.Instance.PoolManager.IsCurrentlyInPool(obj))
			{
				continue;
			}

			obj.SetActive(true);
		}
		
		// The list is cleared so the next HideHUD starts fresh.
		m_hiddenHUDElements.Clear();

		InstructionPopup.ShowPopups();
	}

	/// <summary>
	/// Turns the colliders of every UIButton under the UI camera on or off, which changes whether
	/// they take clicks without hiding them.
	/// </summary>
	private void SetButtonsEnabled(bool a_enabled)
	{
		UIButton[] buttons = MonoSingleton<BaseClient>.Instance.UICamera.GetComponentsInChildren<UIButton>();
		foreach (UIButton button in buttons)
		{
			Collider collider = button.GetComponent<Collider>();
			if (collider)
				collider.enabled = a_enabled;
		}
	}

	/// <summary>
	/// Rotates a game direction into the camera's frame by subtracting 2 and wrapping modulo 8, so
	/// values 0 to 7 are expected. Underlying value 1 becomes 7 (1 - 2 = -1, plus 8). Invalid
	/// passes through unchanged.
	/// </summary>
	public static Direction ConvertGameDirectionToCamera(Direction a_gameDirection)
	{
		if (a_gameDirection == Direction.Invalid)
		{
			return a_gameDirection;
		}

		int iCamDirection = (int)a_gameDirection;
		iCamDirection -= 2;
		if (iCamDirection < 0)
		{
			iCamDirection += 8;
		}
		return (Direction)iCamDirection;
	}
	
	/// <summary>
	/// Inverse of ConvertGameDirectionToCamera: adds 2 and wraps above 7, so 7 becomes 1 (7 + 2 =
	/// 9, minus 8). Invalid passes through unchanged.
	/// </summary>
	public static Direction ConvertCameraDirectionToGame(Direction a_cameraDirection)
	{
		if (a_cameraDirection == Direction.Invalid)
		{
			return a_cameraDirection;
		}

		int iDirection = (int)a_cameraDirection;
		iDirection += 2;
		if (iDirection > 7)
		{
			iDirection -= 8;
		}
		return (Direction)iDirection;
	}

	/// <summary>
	/// Input is blocked while the pause menu is open, a dialog is playing, the victory windows are
	/// up, or the shop window is open.
	/// </summary>
	public bool IsBlockingInput()
	{
		// Check if pause menu is open
		if (InPauseMenu())
		{
			return true;
		}

		// Check if we are playing/waiting for dialog
		if (MonsterClient.Instance.DialogManager &&
			MonsterClient.Instance.DialogManager.IsDialogPlaying())
		{
			return true;
		}

		if (m_inVictoryWindows)
		{
			return true;
		}

		// Check if shop window is opened
		if (ShopWindow.IsOpen())
		{
			return true;
		}

		return false;
	}
	
	public bool InPauseMenu()
	{
		// Counts as open only while the pause window's object is active in the hierarchy.
		if (m_pauseMenuWindow != null && m_pauseMenuWindow.gameObject.activeInHierarchy)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Timer callback that stops the low-health sound on the current monster and starts it again,
	/// so each tick replays it from the beginning.
	/// </summary>
	public void PlayLowHealthSound(TimerWheel.Timer a_timer)
	{
		AudioManager.Instance().Stop( MonsterClient.Instance.CurrentMonster.gameObject, MonsterClient.Instance.SectorConstants.m_lowHealthWarningSound.m_soundGroup, 0.1f );
		AudioManager.Instance().Play( MonsterClient.Instance.CurrentMonster.gameObject, MonsterClient.Instance.SectorConstants.m_lowHealthWarningSound.m_soundGroup);
	}

	public void LoadObjectiveGUIElements()
	{
		// Needs a ThickSkinObjective and an unlocked monster medal for the loaded level; the
		// marker is parented under the main health bar.
		if (MonsterClient.Instance.ObjectiveTracker.GetObjectiveByType<ThickSkinObjective>() != null &&
			MonsterClient.Instance.PlayerDataManager.GetSectorDataInstance(MonsterClient.Instance.LoadedLevelName).UnlockedMonsterMedal )
		{
			GameObject go = Instantiate(m_spriteHealthThresholdMarkerPrefab) as GameObject;
			if (!go)
				return;
			
			m_spriteHealthThresholdMarker = go.GetComponent<UIPanel>();
			m_spriteHealthThresholdMarker.gameObject.SetActive(true);
			UISlider tSlider = m_spriteHealthThresholdMarker.GetComponentInChildren<UISlider>();
			UIUtils.SetParentKeepLocalTransform(m_spriteHealthThresholdMarker.transform, m_spriteMonsterHealthBar.transform);
			// Places the slider at the objective's m_minHealth.
			tSlider.value = MonsterClient.Instance.ObjectiveTracker.GetObjectiveByType<ThickSkinObjective>().m_minHealth;
		}
	}

	/// <summary>
	/// Timer callback that replays the celebration fireworks sound on the current monster.
	/// </summary>
	public void PlayFireworksSFX( TimerWheel.Timer a_timer )
	{
		AudioManager.Instance().Play( MonsterClient.Instance.CurrentMonster.gameObject, MonsterClient.Instance.SectorConstants.m_celebrationFireworksSound.m_soundGroup);
	}
}
