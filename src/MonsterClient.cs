using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Platform.Analytics;
using Logger = Platform.Logging.Logger;

/// <summary>
/// The running game. It owns the player data (PersistenceManager, PlayerDataManager), the shop, the
/// push-notification client and the in-game messages, finds the objects of each loaded scene, runs a
/// MonsterGameManager per sector, spawns the selected monsters, and raises the client events that only
/// it raises (player data loaded, all objects ready, teleporter ready, selected monsters ready, scene
/// change, back button, revive purchased).
/// </summary>
public class MonsterClient : BaseClient
{
	private const string SUB_SYSTEM = "MonsterClient";

	/// <summary>
	/// The data prefab holding ClientConstants, SectorConstants (unless the scene has its own), the
	/// BaseStatsData components, AgilityDataTable and GiftContainerDataTable.
	/// </summary>
	public const string CLIENT_DATA_PREFAB = "Game/UIDataPrefab.prefab";
	public const string IN_GAME_MESSAGE_PREFAB = "Game/InGameMessageManager.prefab";
	public const string LOADING_ANIM_PREFAB = "UI/UI_LoadingAnim";
	/// <summary>
	/// Scene object whose position is where the monsters start in a sector.
	/// </summary>
	public const string MONSTER_START_OBJECT = "MonsterStart";
	private const string UNLOCK_CODES_KEY = "UnlockCodes";
	private const string UNLOCK_CODE_PREFIX = "zone";
	private const string WELCOME_BACK_KEY = "WelcomeBackTime";

	public static new MonsterClient Instance
	{
		get { return MonoSingleton<BaseClient>.Instance as MonsterClient; }
	}

	public static new bool HasInstance
	{
		get { return MonoSingleton<BaseClient>.HasInstance && MonoSingleton<BaseClient>.Instance is MonsterClient; }
	}

	// Owned for the whole run.
	private EventManager m_eventManager;
	private KIClientPN m_pushNotification;
	private InGameMessageManager m_inGameMessageManager;
	private GameObject m_clientData;
	private ClientConstants m_clientConstants;

	// Found in the loaded scene.
	private GameTileMap m_tileMap;
	private CaveManager m_caveMan;
	private DialogManagerBehavior m_dialogManager;
	private ObjectiveTrackerBehavior m_objectiveTracker;
	private ScoringController m_scoringController;
	private MonsterActorView m_monsterActorView;
	private ReinforcementWaveBehavior m_reinforcementWave;
	private MonsterTeleporter m_monsterTeleporter;
	private SceneDataTemplate m_sceneData;
	private SectorConstants m_sectorConstants;

	// The sector being played.
	private MonsterGameManager m_gameManager;
	private MonsterDataTemplate[] m_selectedMonsterTemplates;
	private GameObject[] m_monsterObjects = new GameObject[0];
	private MonsterObject m_currentMonster;
	private readonly Dictionary<GameObject, MonsterDataTemplate> m_spawnedTemplates = new Dictionary<GameObject, MonsterDataTemplate>();

	private int m_loadingAnimCount;
	private GameObject m_loadingAnim;
	private bool m_playerDataLoaded;

	public event Action<UIPatching_Monster.Status_Monster> UpdateLoadingStatus;

	/// <summary>
	/// Run when the player data is loaded (and by the login manager when the player goes online again).
	/// </summary>
	public Action OnPlayerDataManagerReady;

	public PersistenceManager PersistenceManager { get; private set; }
	public PlayerDataManager PlayerDataManager { get; private set; }
	public ShopManager ShopManager { get; private set; }
	public MonsterGameManager GameManager { get { return m_gameManager; } }
	public SpawnManagerBehavior SpawnManager { get; set; }
	public CreeplingManager CreeplingManager { get; set; }
	public SectorDataInstance PreviouslyPlayedSector { get; private set; }
	public float CurrentDPI { get; set; }
	public bool ScreenshotMode { get; set; }
	public bool AllowSceneChange { get; set; }

	public bool AdsEnabled
	{
		get { return m_playerDataLoaded && MonsterMarketingManager.HasInstance; }
	}

	public EventManager ClientEventManager
	{
		get
		{
			if (m_eventManager == null)
			{
				m_eventManager = GetComponent<EventManager>() ?? gameObject.AddComponent<EventManager>();
			}
			return m_eventManager;
		}
	}

	public KIClientPN PushNotification { get { return m_pushNotification; } }
	public InGameMessageManager InGameMessageManager { get { return m_inGameMessageManager; } }
	public ClientConstants ClientConstants { get { return m_clientConstants; } }

	public SectorConstants SectorConstants
	{
		get { return Find(ref m_sectorConstants) ?? (m_sectorConstants = DataComponent<SectorConstants>()); }
	}

	public GameTileMap TileMap { get { return Find(ref m_tileMap); } }
	public CaveManager CaveMan { get { return Find(ref m_caveMan); } }
	public DialogManagerBehavior DialogManager { get { return Find(ref m_dialogManager); } }
	public ObjectiveTrackerBehavior ObjectiveTracker { get { return Find(ref m_objectiveTracker); } }
	public ScoringController ScoringController { get { return Find(ref m_scoringController); } }
	public MonsterActorView MonsterActorView { get { return Find(ref m_monsterActorView); } }
	public ReinforcementWaveBehavior ReinforcementWaveBehavior { get { return Find(ref m_reinforcementWave); } }
	public MonsterTeleporter MonsterTeleporter { get { return Find(ref m_monsterTeleporter); } }
	public SceneDataTemplate SceneData { get { return Find(ref m_sceneData); } }

	public BaseStatsData BaseStatsData_Monster
	{
		get
		{
			GameObject holder = GetBaseStatsComponent();
			if (holder != null)
			{
				foreach (BaseStatsData stats in holder.GetComponents<BaseStatsData>())
				{
					if (stats.m_statsActorType == ActorType.AT_Monster)
					{
						return stats;
					}
				}
			}
			return null;
		}
	}

	public AgilityDataTable AgilityDataTable { get { return DataComponent<AgilityDataTable>(); } }
	public GiftContainerDataTable GiftContainerDataTable { get { return DataComponent<GiftContainerDataTable>(); } }

	public GameObject GetBaseStatsComponent()
	{
		return m_clientData;
	}

	public MonsterObject CurrentMonster { get { return m_currentMonster; } }

	public DataCacheBehavior MonsterDataCache
	{
		get { return m_currentMonster != null ? m_currentMonster.DataCacheBehavior : null; }
	}

	/// <summary>
	/// The sector's monsters, the active one first, then the bench.
	/// </summary>
	public GameObject[] MonsterObjects { get { return m_monsterObjects; } }

	/// <summary>
	/// The bench monsters still alive.
	/// </summary>
	public int NumValidMonsters
	{
		get
		{
			int count = 0;
			for (int i = 1; i < m_monsterObjects.Length; ++i)
			{
				if (m_monsterObjects[i] != null && !MonsterClientUtility.ActorIsDead(m_monsterObjects[i]))
				{
					++count;
				}
			}
			return count;
		}
	}

	public MonsterDataTemplate[] SelectedMonsterTemplates
	{
		get
		{
			if (m_selectedMonsterTemplates == null && PlayerDataManager != null && PlayerDataManager.PreviousMonsters != null)
			{
				string[] names = PlayerDataManager.PreviousMonsters;
				m_selectedMonsterTemplates = new MonsterDataTemplate[3];
				for (int i = 0; i < names.Length && i < 3; ++i)
				{
					m_selectedMonsterTemplates[i] = MonsterClientUtility.GetMonsterDataTemplate(names[i]);
				}
			}
			return m_selectedMonsterTemplates;
		}
	}

	public Vector3 MonsterStartPosition
	{
		get
		{
			GameObject start = GameObject.Find(MONSTER_START_OBJECT);
			return start != null ? start.transform.position : Vector3.zero;
		}
	}

	/// <summary>
	/// The height of the sector's ground (the tile map's plane).
	/// </summary>
	public float GroundHeight
	{
		get { return TileMap != null ? TileMap.transform.position.y : 0f; }
	}

	public float? LoadLevelProgress
	{
		get { return MonoSingleton<SceneLoader>.HasInstance ? MonoSingleton<SceneLoader>.Instance.LoadLevelProgress : null; }
	}

	#region Life cycle

	protected override void Init()
	{
		base.Init();
		CurrentDPI = Screen.dpi > 0f ? Screen.dpi : 160f;

		m_clientData = AssetFactory.Instance().LoadAsset(CLIENT_DATA_PREFAB) as GameObject;
		m_clientConstants = DataComponent<ClientConstants>();
		if (m_clientConstants == null)
		{
			Logger.LogError(SUB_SYSTEM, "No ClientConstants on " + CLIENT_DATA_PREFAB);
		}

		PersistenceManager = new PersistenceManager();
		PlayerDataManager = new PlayerDataManager(PersistenceManager);
		ShopManager = new ShopManager();
		m_pushNotification = gameObject.AddComponent<KIClientPN>();

		m_inGameMessageManager = AssetFactory.Instance().InstantiateComponent<InGameMessageManager>((AssetPath)IN_GAME_MESSAGE_PREFAB);
		if (m_inGameMessageManager == null)
		{
			m_inGameMessageManager = gameObject.AddComponent<InGameMessageManager>();
		}
		else
		{
			m_inGameMessageManager.transform.parent = transform;
		}
	}

	public override void Start()
	{
		base.Start();
		// Timers (the credits' return, ability delays) fire only once the wheel runs.
		m_pTimerWheel.Start(Time.time);
		ClientEventManager.RegisterForEvent(Events.EVENT_ON_PREVIEW_MODE_DONE, OnPreviewModeDone);
		StartCoroutine(OpenStore());
	}

	private IEnumerator OpenStore()
	{
		while (!Accounting.Exchange.IsInitialized)
		{
			yield return null;
		}
		Store.Manager.OpenStore();
		while (!Store.Manager.IsOpen)
		{
			yield return null;
		}
		ShopManager.LoadShopCatalog();
	}

	public override void Update()
	{
		base.Update();
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			ClientEventManager.NotifyEvent(Events.EVENT_ON_ANDROID_BACK_BUTTON, null);
		}
	}

	public override void OnLevelWasLoaded()
	{
		base.OnLevelWasLoaded();
		m_levelLoadedName = Application.loadedLevelName;
		Logger.LogStatus(SUB_SYSTEM, "Level loaded: " + m_levelLoadedName);

		m_tileMap = null; m_caveMan = null; m_dialogManager = null; m_objectiveTracker = null;
		m_scoringController = null; m_monsterActorView = null; m_reinforcementWave = null;
		m_monsterTeleporter = null; m_sceneData = null; m_sectorConstants = null;
		m_loadingAnimCount = 0;
		m_loadingAnim = null;

		FollowCamera follow = FindObjectOfType<FollowCamera>();
		m_followCamera = follow;
		m_gameCamera = follow != null && follow.GetComponent<Camera>() != null ? follow.GetComponent<Camera>() : Camera.main;
		m_uiCamera = null;
		foreach (global::UICamera uiCamera in global::UICamera.list)
		{
			if (uiCamera != null && uiCamera.GetComponent<Camera>() != null)
			{
				m_uiCamera = uiCamera.GetComponent<Camera>();
				break;
			}
		}

		if (MonsterClientUtility.IsZone(m_levelLoadedName))
		{
			m_gameManager = new MonsterGameManager();
			PreviouslyPlayedSector = m_gameManager.SectorData;
			InitializeSceneObjects();
		}
		else if (m_levelLoadedName == Constants.GLOBAL_MAP || m_levelLoadedName == Constants.CAVE)
		{
			// The map's and the cave's dialog manager (a won sector's completion dialog, a scene dialog trigger's dialog) is a core object.
			InitializeSceneObjects();
		}

		if (m_levelLoadedName != Constants.PATCHING)
		{
			StartCoroutine(NotifyWhenSceneReady());
		}

		// A shutdown is finished at the main menu (ProcessShutDownEvent): one sent back here from another
		// scene, or one whose prompt went with the scene it opened on.
		if (m_levelLoadedName == Constants.MAIN_MENU && MonsterLoginManager.HasInstance && MonsterLoginManager.Instance.ClientMustShutDown)
		{
			MonsterLoginManager.Instance.ProcessShutDownEvent();
		}
	}

	/// <summary>
	/// Waits for the scene's objects (the tile map of a sector, the cave's manager) and then tells the
	/// listeners that everything is in place.
	/// </summary>
	private IEnumerator NotifyWhenSceneReady()
	{
		yield return null;
		while (TileMap != null && !TileMap.IsMapReady)
		{
			yield return null;
		}
		while (CaveMan != null && CaveMan.ManagerState != CaveManager.CaveManagerState.InitDone)
		{
			yield return null;
		}
		if (MonsterTeleporter != null)
		{
			ClientEventManager.NotifyEvent(Events.EVENT_ON_MONSTER_TELEPORTER_READY, null);
		}
		// Broadcast: the client's own manager and the scene's (dialog triggers, tutorial popups) listen for it.
		EventManager.NotifyEventAll(Events.EVENT_ON_ALL_OBJECTS_READY, null);
	}

	protected virtual void OnApplicationPause(bool a_paused)
	{
		if (!a_paused)
		{
			PlayerPrefs.DeleteKey(Constants.SAVED_SCENE_KEY);
			return;
		}
		// A sector is resumed from the global map; the cave and the map themselves are resumed as they are.
		string scene = LoadedLevelName;
		if (MonsterClientUtility.IsZone(scene))
		{
			scene = Constants.GLOBAL_MAP;
		}
		if (MonsterClientUtility.IsCaveScene(scene) || MonsterClientUtility.IsMapScene(scene))
		{
			PlayerPrefs.SetString(Constants.SAVED_SCENE_KEY, scene);
		}
		else
		{
			PlayerPrefs.DeleteKey(Constants.SAVED_SCENE_KEY);
		}
		PlayerPrefs.Save();
		if (m_playerDataLoaded)
		{
			PlayerDataManager.SaveStoredData();
			PersistClient.Instance().FlushWeb();
		}
	}

	protected override void OnApplicationQuit()
	{
		PlayerPrefs.DeleteKey(Constants.SAVED_SCENE_KEY);
		base.OnApplicationQuit();
	}

	#endregion

	#region Scenes

	/// <summary>
	/// Leaves the current scene for a_sceneName through the scene loader, by way of the patching scene
	/// when the scene's bundles still have to be fetched.
	/// </summary>
	public void StartZone(string a_sceneName)
	{
		if (MonsterLoginManager.HasInstance && MonsterLoginManager.Instance.ClientMustShutDown && !AllowSceneChange)
		{
			Logger.LogWarning(SUB_SYSTEM, "StartZone refused while the client must shut down: " + a_sceneName);
			return;
		}
		AllowSceneChange = false;

		if (a_sceneName != Constants.PATCHING && SceneLoader.IsPatchingNeededForScene(a_sceneName))
		{
			SceneLoader.LoadPatchingScene(LoadedLevelName, a_sceneName);
			return;
		}

		Logger.LogStatus(SUB_SYSTEM, "StartZone " + a_sceneName);
		m_isLevelReloaded = a_sceneName == LoadedLevelName;
		ClientEventManager.NotifyEvent(Events.EVENT_ON_SCENE_CHANGE, null);
		ClearSector();
		Unpause();
		MonoSingleton<SceneLoader>.Instance.LoadScene(a_sceneName, true);
	}

	private void ClearSector()
	{
		if (m_gameManager != null)
		{
			m_gameManager.Destroy();
			m_gameManager = null;
		}
		m_currentMonster = null;
		m_monsterObjects = new GameObject[0];
		m_spawnedTemplates.Clear();
		SpawnManager = null;
		CreeplingManager = null;
	}

	public void PostMarketingSceneChange()
	{
		MonsterMarketingManager.Instance.PostEvent("sceneChange", LoadedLevelName);
	}

	public bool CanUseBackButton()
	{
		if (LoadLevelProgress != null || UIPopupController.TutorialActive())
		{
			return false;
		}
		return !(DialogManager != null && DialogManager.IsDialogPlaying());
	}

	public void OpenQuitConfirmDialog()
	{
		string body = m_clientConstants != null && m_clientConstants.m_quitMsgBody != null ? m_clientConstants.m_quitMsgBody.Text : string.Empty;
		MessageBox.OpenYesNoMessageBox(string.Empty, body, true, delegate
		{
			if (MonsterActorView != null)
			{
				MonsterActorView.OnQuitLevel();
			}
			else
			{
				Quit();
			}
		}, null);
	}

	/// <summary>
	/// The player leaves the sector: the monsters stop listening and the level is logged as quit when it
	/// was still running.
	/// </summary>
	public void OnLevelQuit()
	{
		if (m_gameManager != null && m_gameManager.IsGameStarted() && !m_gameManager.IsGameEnded())
		{
			Analytics.Instance().LogEvent("LEVELQUIT", LoadedLevelName, Time.timeSinceLevelLoad);
		}
		foreach (GameObject monster in m_monsterObjects)
		{
			EventManager events = monster != null ? monster.GetComponent<EventManager>() : null;
			if (events != null)
			{
				events.UnregisterEvent(Events.EVENT_DEATH, OnMonsterDeath);
			}
		}
		ReviveMonstersMessageBox box = ReviveMonstersMessageBox.Instance;
		if (box != null)
		{
			box.CloseWindow();
		}
	}

	#endregion

	#region Player data

	public void DoLoadingStatusUpdate(UIPatching_Monster.Status_Monster a_status)
	{
		if (UpdateLoadingStatus != null)
		{
			UpdateLoadingStatus(a_status);
		}
	}

	public void RegisterPushNotifications()
	{
		m_pushNotification.RegisterForPushNotifications();
	}

	/// <summary>
	/// Loads the logged-in account's data (a new game with a_startOver) and then the player data from it.
	/// </summary>
	public void SetupPersistence(AuthenProvider a_provider, LoginResult a_loginState, bool a_startOver)
	{
		DoLoadingStatusUpdate(UIPatching_Monster.Status_Monster.Loading);
		m_playerDataLoaded = false;
		m_selectedMonsterTemplates = null;
		PersistenceManager.Setup(a_provider, a_loginState, a_startOver, delegate(List<PersistObjectWrap> a_objects)
		{
			StartCoroutine(PlayerDataManager.loadStoredData(OnPlayerDataLoaded, a_objects));
		});
	}

	private void OnPlayerDataLoaded()
	{
		m_playerDataLoaded = true;
		Logger.LogStatus(SUB_SYSTEM, "Player data loaded");
		SetSoundValuesFromSavedData();
		DoLoadingStatusUpdate(UIPatching_Monster.Status_Monster.Starting);
		ClientEventManager.NotifyEvent(Events.EVENT_ON_PLAYER_DATA_LOADED, null);
		if (OnPlayerDataManagerReady != null)
		{
			OnPlayerDataManagerReady();
		}
		RemoveLoadingAnim();
	}

	public void SetSoundValuesFromSavedData()
	{
		// A muted channel plays at volume 0, so muting everything for a while (the intro) and
		// unmuting again keeps the player's choice.
		AudioManager.Instance().SetVolumes(PlayerDataManager.MuteSound ? 0f : PlayerDataManager.SoundVolume, PlayerDataManager.MuteMusic ? 0f : PlayerDataManager.MusicVolume);
	}

	public void ScheduleInactivityNotifications()
	{
		if (m_clientConstants == null || !PlayerDataManager.PushNotificationsEnabled)
		{
			return;
		}
		if (m_clientConstants.m_ShortInactivityNotification != null)
		{
			m_clientConstants.m_ShortInactivityNotification.Schedule(m_clientConstants.SHORT_INACT_ID, m_clientConstants.m_iShortInactivityTime, (L10N.MadlibBlock)null, null);
		}
		if (m_clientConstants.m_LongInactivityNotification != null)
		{
			m_clientConstants.m_LongInactivityNotification.Schedule(m_clientConstants.LONG_INACT_ID, m_clientConstants.m_iLongInactivityTime, (L10N.MadlibBlock)null, null);
		}
	}

	public void CancelInactivityNotifications()
	{
		if (m_clientConstants != null)
		{
			MonsterNotification.Cancel(m_clientConstants.SHORT_INACT_ID);
			MonsterNotification.Cancel(m_clientConstants.LONG_INACT_ID);
		}
	}

	/// <summary>
	/// Greets a signed-in player at most once per welcome-back timeout.
	/// </summary>
	public void DoWelcomeBackMessage()
	{
		LoginClient login = LoginClient.Instance();
		if (!login.IsLoggedIn() || login.GetAuthenProvider() == AuthenProvider.AP_ANON || string.IsNullOrEmpty(login.GetUserName()))
		{
			return;
		}
		long now = DateTime.UtcNow.Ticks;
		long last;
		long.TryParse(PlayerPrefs.GetString(WELCOME_BACK_KEY, "0"), out last);
		int timeout = m_clientConstants != null ? m_clientConstants.m_welcomeBackTimeout : 1200;
		if (TimeSpan.FromTicks(now - last).TotalSeconds < timeout)
		{
			return;
		}
		PlayerPrefs.SetString(WELCOME_BACK_KEY, now.ToString());
		WelcomeBackWindow.OpenWelcomeBackWindow();
	}

	public void DisplayLoadingAnim()
	{
		if (m_loadingAnimCount++ == 0 && m_loadingAnim == null)
		{
			m_loadingAnim = UIUtils.InstantiateFromString(LOADING_ANIM_PREFAB, false);
			if (m_loadingAnim != null)
			{
				UIUtils.AttachToUICamera(m_loadingAnim.transform);
			}
		}
	}

	/// <summary>
	/// Takes the loading animation away; a_all false only undoes one DisplayLoadingAnim.
	/// </summary>
	public void RemoveLoadingAnim(bool a_all = true)
	{
		m_loadingAnimCount = a_all ? 0 : Mathf.Max(0, m_loadingAnimCount - 1);
		if (m_loadingAnimCount == 0 && m_loadingAnim != null)
		{
			Destroy(m_loadingAnim);
			m_loadingAnim = null;
		}
	}

	public static string GetMemoryDump()
	{
		return string.Format("Memory: managed {0} KB, system {1} MB", GC.GetTotalMemory(false) / 1024, SystemInfo.systemMemorySize);
	}

	/// <summary>
	/// The bundle unlock codes of the zones unlocked on this device.
	/// </summary>
	public static List<string> GetUnlockCodes()
	{
		List<string> codes = new List<string>();
		foreach (string code in PlayerPrefs.GetString(UNLOCK_CODES_KEY, string.Empty).Split(';'))
		{
			if (!string.IsNullOrEmpty(code))
			{
				codes.Add(code);
			}
		}
		return codes;
	}

	public static void SetPlayerPrefUnlockCode(int a_zoneIndex)
	{
		List<string> codes = GetUnlockCodes();
		string code = UNLOCK_CODE_PREFIX + a_zoneIndex;
		if (!codes.Contains(code))
		{
			codes.Add(code);
			PlayerPrefs.SetString(UNLOCK_CODES_KEY, string.Join(";", codes.ToArray()));
			PlayerPrefs.Save();
		}
	}

	#endregion

	#region Monsters

	public void SetSelectedMonsterTemplates(MonsterDataTemplate a_active, MonsterDataTemplate a_bench1, MonsterDataTemplate a_bench2)
	{
		m_selectedMonsterTemplates = new MonsterDataTemplate[] { a_active, a_bench1, a_bench2 };
		if (PlayerDataManager != null)
		{
			string[] names = new string[3];
			for (int i = 0; i < 3; ++i)
			{
				names[i] = m_selectedMonsterTemplates[i] != null ? m_selectedMonsterTemplates[i].m_characterName : null;
			}
			PlayerDataManager.PreviousMonsters = names;
			if (m_playerDataLoaded)
			{
				PlayerDataManager.SaveStoredData();
			}
		}
		ClientEventManager.NotifyEvent(Events.EVENT_ON_MONSTERS_SELECTED, null);
	}

	public MonsterDataTemplate GetSelectedMonsterTemplate(GameObject a_monster)
	{
		MonsterDataTemplate template;
		return a_monster != null && m_spawnedTemplates.TryGetValue(a_monster, out template) ? template : null;
	}

	public GameObject GetSelectedMonster(MonsterDataTemplate a_template)
	{
		foreach (KeyValuePair<GameObject, MonsterDataTemplate> pair in m_spawnedTemplates)
		{
			if (pair.Value == a_template)
			{
				return pair.Key;
			}
		}
		return null;
	}

	/// <summary>
	/// The object holding the player's camera rig (the follow camera's root).
	/// </summary>
	public GameObject GetPlayerGameObject()
	{
		if (m_followCamera == null)
		{
			m_followCamera = FindObjectOfType<FollowCamera>();
		}
		return m_followCamera != null ? m_followCamera.transform.root.gameObject : null;
	}

	/// <summary>
	/// Once the preview is over, the selected monsters are put at the start: the first active, the
	/// others on the bench.
	/// </summary>
	private void OnPreviewModeDone(EventParticipant a_participant, Events a_event)
	{
		if (m_gameManager == null || m_currentMonster != null)
		{
			return;
		}
		List<GameObject> spawned = new List<GameObject>();
		MonsterDataTemplate[] templates = SelectedMonsterTemplates ?? new MonsterDataTemplate[0];
		foreach (MonsterDataTemplate template in templates)
		{
			GameObject prefab = template != null ? template.m_characterPrefab : null;
			if (prefab == null)
			{
				continue;
			}
			GameObject monster = (GameObject)Instantiate(prefab, MonsterStartPosition, Quaternion.identity);
			CoreObjectFactory.cofSingleton.CreateCoreObject(monster);
			m_spawnedTemplates[monster] = template;
			EventManager events = monster.GetComponent<EventManager>();
			if (events != null)
			{
				events.RegisterForEvent(Events.EVENT_DEATH, OnMonsterDeath);
			}
			spawned.Add(monster);
		}
		if (spawned.Count == 0)
		{
			Logger.LogError(SUB_SYSTEM, "No selected monster to spawn in " + LoadedLevelName);
			return;
		}
		// Three slots, empty ones null: the HUD hides a null slot and the player assessor reads all three.
		while (spawned.Count < 3)
		{
			spawned.Add(null);
		}
		m_monsterObjects = spawned.ToArray();
		m_currentMonster = MonsterObject.Create(spawned[0]);

		EventManager teleporterEvents = MonsterTeleporter != null ? MonsterTeleporter.GetComponentInChildren<EventManager>() : null;
		if (teleporterEvents != null)
		{
			teleporterEvents.RegisterForEvent(Events.EVENT_ON_MONSTER_SWAP, OnMonsterSwap);
		}
		ClientEventManager.NotifyEvent(Events.EVENT_ON_SELECTED_MONSTERS_READY, null);
		StartCoroutine(BenchLeavesPlay(spawned));
	}

	/// <summary>
	/// The HUD reads every monster's behaviours (found on active objects only) as they get ready, and each ability slot
	/// waits a frame on its monster before it takes presses; then the bench leaves play.
	/// </summary>
	private IEnumerator BenchLeavesPlay(List<GameObject> a_spawned)
	{
		yield return null;
		for (int i = 1; i < a_spawned.Count; ++i)
		{
			if (a_spawned[i] != null)
			{
				a_spawned[i].SetActive(false);
			}
		}
	}

	/// <summary>
	/// The teleporter swapped monsters: the new one becomes the active one, first in MonsterObjects.
	/// </summary>
	private void OnMonsterSwap(EventParticipant a_participant, Events a_event)
	{
		MonsterSwapData swap = a_participant != null ? a_participant.GetDataByType<MonsterSwapData>() : null;
		if (swap == null || swap.NewMonster == null)
		{
			return;
		}
		int index = Array.IndexOf(m_monsterObjects, swap.NewMonster);
		if (index > 0)
		{
			m_monsterObjects[index] = m_monsterObjects[0];
			m_monsterObjects[0] = swap.NewMonster;
		}
		m_currentMonster = MonsterObject.Create(swap.NewMonster);
	}

	/// <summary>
	/// A dead active monster is swapped for a living bench monster; with none left the revive is offered.
	/// </summary>
	private void OnMonsterDeath(EventParticipant a_participant, Events a_event)
	{
		if (m_gameManager == null || m_gameManager.IsGameEnded() || m_currentMonster == null)
		{
			return;
		}
		for (int i = 1; i < m_monsterObjects.Length; ++i)
		{
			if (m_monsterObjects[i] != null && !MonsterClientUtility.ActorIsDead(m_monsterObjects[i]) && MonsterTeleporter != null
				&& MonsterTeleporter.OnMonsterSwapRequest(m_monsterObjects[i]))
			{
				return;
			}
		}
		if (NumValidMonsters > 0)
		{
			return;
		}
		ClientEventManager.NotifyEvent(Events.EVENT_ON_ALL_MONSTERS_DEAD, null);
		m_gameManager.MonsterDeathPause(true);
		ReviveMonstersMessageBox.Open(OnRevivePurchased, OnRevivePurchased, OnReviveDeclined, AdsEnabled);
	}

	private void OnRevivePurchased()
	{
		MonsterClientUtility.ReviveActiveMonsters();
		if (m_gameManager != null)
		{
			m_gameManager.MonsterDeathPause(false);
		}
		ClientEventManager.NotifyEvent(Events.EVENT_ON_REVIVE_PURCHASED, null);
	}

	private void OnReviveDeclined()
	{
		ClientEventManager.NotifyEvent(Events.EVENT_ON_OBJECTIVE_FAILED, null);
	}

	public static bool Teleporter_RegisterForEvent(Events a_event, EventManager.EventHandler a_handler)
	{
		EventManager events = TeleporterEvents();
		if (events == null)
		{
			return false;
		}
		events.RegisterForEvent(a_event, a_handler);
		return true;
	}

	public static bool Teleporter_UnregisterEvent(Events a_event, EventManager.EventHandler a_handler)
	{
		EventManager events = TeleporterEvents();
		if (events == null)
		{
			return false;
		}
		events.UnregisterEvent(a_event, a_handler);
		return true;
	}

	private static EventManager TeleporterEvents()
	{
		MonsterTeleporter teleporter = HasInstance ? Instance.MonsterTeleporter : null;
		return teleporter != null ? teleporter.GetComponentInChildren<EventManager>() : null;
	}

	#endregion

	#region Analytics

	public void LogLevelStart()
	{
		Analytics.Instance().LogEvent("LEVELSTART", LoadedLevelName, MonsterNames());
	}

	public void LogLevelCompletion(bool a_failed)
	{
		int score = ScoringController != null ? ScoringController.ScoreTotal : 0;
		float time = m_gameManager != null ? Time.time - m_gameManager.LevelStartTime : 0f;
		Analytics.Instance().LogEvent(a_failed ? "LEVELFAIL" : "LEVELCOMPLETE", LoadedLevelName, score, time, MonsterNames());
	}

	public void LogRevive(GameObject a_monster)
	{
		MonsterDataTemplate template = GetSelectedMonsterTemplate(a_monster);
		Analytics.Instance().LogEvent("REVIVE", LoadedLevelName, template != null ? template.m_characterName : string.Empty);
	}

	private string MonsterNames()
	{
		List<string> names = new List<string>();
		foreach (MonsterDataTemplate template in SelectedMonsterTemplates ?? new MonsterDataTemplate[0])
		{
			if (template != null)
			{
				names.Add(template.m_characterName);
			}
		}
		return string.Join(",", names.ToArray());
	}

	#endregion

	private T DataComponent<T>() where T : Component
	{
		return m_clientData != null ? m_clientData.GetComponent<T>() : null;
	}

	private static T Find<T>(ref T a_cache) where T : UnityEngine.Object
	{
		if (a_cache == null)
		{
			a_cache = FindObjectOfType<T>();
		}
		return a_cache;
	}
}
