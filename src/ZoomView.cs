/*
 * Builds and drives a detail window for one purchased monster. Open instantiates the window prefab
 * under the UI camera, fills the header, selects the default tab and points the character camera
 * at a pooled render texture. OpenMonster then fills the bio, ability and stat panels, spawns the
 * 3D model and wires the next/previous arrows. Cycling opens a fresh window for the neighbouring
 * monster, copies the selected tab by index and destroys the current window through OnButton,
 * which also releases the texture. The public static helpers get their table, spawn point or
 * window as arguments, so they can fill any matching layout.
 */
using UnityEngine;
using System.Collections.Generic;
using Platform.Logging;

public class ZoomView : MonoBehaviour {
	public UILabel m_headerTitle;
	public UILabel m_headerSub;
	public UILabel m_levelLabel;
	public UILabel m_buyNewLabel;
	public UIButton m_backButton;
	public UIScrollView m_scrollView;

	public GameObject m_defaultTabButton;
	public List<UITabData> m_tabDataList = new List<UITabData>();

	/// <summary>
	/// Sets the cycling order used by GetValidMonsters: monsters appear in the order of this list,
	/// with unpurchased ones skipped.
	/// </summary>
	[AssetRef.Set(new int[] { 2 })]
	public List<AssetRef> m_monsterOrder = new List<AssetRef>();

	public Camera m_characterCamera;
	public UITexture m_characterTexture;
	/// <summary>
	/// Taken from m_renderTextureData in InitCamera and given back in OnButton; it must be released
	/// before the window is destroyed or the temporary texture stays allocated.
	/// </summary>
	private RenderTexture m_renderTexture;

	public UIButton m_nextMonsterButton;
	public UIButton m_previousMonsterButton;

	public LocalizationText m_levelHeaderText;
	public LocalizationText m_buyNewMonstersText;
	public LocalizationText m_levelUpText;
	public LocalizationText m_monsterMaxLevelText;

	public RenderTextureData m_renderTextureData;
	private UITable m_sidePanelTable;
	private UITable m_abilityTable;

	/// <summary>
	/// Tween group ids passed to UIUtils.ReenableTweens. The same numbers are reused across groups
	/// because each group is used on a different kind of object: ability panels, pip children or
	/// creepling rank parents.
	/// </summary>
	private static readonly int TG_MONSTER_ABILITY_UPGRADED = 1;
	private static readonly int TG_MONSTER_ABILITY_NOT_UPGRADED = 2;
	private static readonly int TG_PENDING_PIP = 1;
	private static readonly int TG_CREEPLING_DESC_UNLOCK_ANIM = 1;
	private static readonly int TG_CREEPLING_DESC_UNLOCK = 2;
	private static readonly int TG_CREEPLING_DESC_LOCKED = 3;

	private UITabData m_currentTabData = null;
	/// <summary>
	/// Blocks a second arrow click while a neighbour window is being opened. It is never reset,
	/// because the window that set it is destroyed at the end of the same call.
	/// </summary>
	private bool m_openingNewMonster;
	private MonsterDataInstance m_currentMonsterInstance;

	/// <summary>
	/// Closes the window. The temporary texture is released first and the field cleared, so it is
	/// not released twice. The back callback is not run here.
	/// </summary>
	public void OnButton() {
		if(m_renderTexture != null) {
			RenderTexture.ReleaseTemporary(m_renderTexture);
			m_renderTexture = null;
		}

		Destroy(gameObject);
	}

	/// <summary>
	/// UIButton.current is only set while NGUI dispatches a button click, so this must be bound to
	/// a tab button's onClick.
	/// </summary>
	public void OnTabButton() {
		SetTabPage(UIButton.current.gameObject);
	}

	/// <summary>
	/// Runs the stored back callback at most once; clearing it stops a later call from running it
	/// again.
	/// </summary>
	public void CallCallback() {
		if(m_backCallback != null) {
			m_backCallback();
			m_backCallback = null;
		}
	}

	/// <summary>
	/// Switches the visible tab. Example with tabs A, B and C and no current tab (the first call
	/// from Open), asked for B: the loop does not break, A and C are disabled and B is enabled. A
	/// later call for C breaks at C, disables B, enables C and resets the scroll view. A button
	/// that matches no tab, or the tab already shown, changes nothing.
	/// </summary>
	private void SetTabPage(GameObject a_tabButton) {
		
		UITabData newTabData = null;
		foreach(UITabData tabData in m_tabDataList) {
			if(tabData.m_tabButton == a_tabButton) {
				newTabData = tabData;
				if(m_currentTabData != null) break;
			} else if(m_currentTabData == null) {
				tabData.DisableTab();
			}
		}

		if( newTabData == null ) {
			return;
		}

		if( m_currentTabData == newTabData ) {
			return;
		}

		if ( m_currentTabData != null ) {
			m_currentTabData.DisableTab ();
		}

		newTabData.EnableTab();
		m_currentTabData = newTabData;
		m_scrollView.ResetPosition ();
	}

	/// <summary>
	/// Renders the character camera once into the pooled texture and shows that texture on the UI.
	/// If no texture is returned, neither the camera nor the UITexture is touched.
	/// </summary>
	void InitCamera () {
		m_renderTexture = m_renderTextureData.GetTemporaryTexture();
		if ( m_renderTexture != null ) {
			if(m_characterCamera != null) {
				m_characterCamera.targetTexture = m_renderTexture;
				m_characterCamera.Render();
			}
			if( m_characterTexture != null ) {
				m_characterTexture.mainTexture = m_renderTexture;
			}
		}
	}
	
	/// <summary>
	/// Opens the next valid monster, wrapping around. With three valid monsters, index 2 goes to
	/// index 0. If the current monster is not in the list, FindIndex gives -1 and the first monster
	/// is chosen.
	/// </summary>
	public void OpenNextMonster(MonsterDataInstance a_currentMonster, EventDelegate.Callback a_backCallback) {
		if(m_openingNewMonster) {
			return;
		}

		m_openingNewMonster = true;

		List<MonsterDataInstance> validMonsters = GetValidMonsters();
		int currentIndex = validMonsters.FindIndex(monster => monster == a_currentMonster);
		MonsterDataInstance nextMonster = (currentIndex == validMonsters.Count - 1) ? validMonsters[0] : validMonsters[currentIndex + 1];

		ZoomView newMonsterZoom = ZoomView.OpenMonster(nextMonster, a_backCallback);
		// The new window becomes the cave view's current window before this one is destroyed.
		MonsterClient.Instance.CaveMan.CaveView.CurrentWindow = newMonsterZoom.gameObject;
		// Copies the tab by position. This only works because both windows come from the same
		// prefab, so their tab lists line up index for index.
		for(int i = 0; i < m_tabDataList.Count; i++) {
			if(m_tabDataList[i] == m_currentTabData) {
				newMonsterZoom.SetTabPage(newMonsterZoom.m_tabDataList[i].m_tabButton);
			}
		}
		// Destroys this window and releases its texture; the new window has already taken its own
		// texture in Open.
		OnButton();
	}

	/// <summary>
	/// Opens the previous valid monster, wrapping around. With three valid monsters, index 0 goes
	/// to index 2. Unlike OpenNextMonster, it plays a tab click sound before closing.
	/// </summary>
	public void OpenPreviousMonster(MonsterDataInstance a_currentMonster, EventDelegate.Callback a_backCallback) {
		if(m_openingNewMonster) {
			return;
		}

		m_openingNewMonster = true;
		
		List<MonsterDataInstance> validMonsters = GetValidMonsters();
		int currentIndex = validMonsters.FindIndex(monster => monster == a_currentMonster);
		MonsterDataInstance previousMonster = (currentIndex == 0) ? validMonsters[validMonsters.Count - 1] : validMonsters[currentIndex - 1];

		ZoomView newMonsterZoom = ZoomView.OpenMonster(previousMonster, a_backCallback);
		MonsterClient.Instance.CaveMan.CaveView.CurrentWindow = newMonsterZoom.gameObject;
		for(int i = 0; i < m_tabDataList.Count; i++) {
			if(m_tabDataList[i] == m_currentTabData) {
				newMonsterZoom.SetTabPage(newMonsterZoom.m_tabDataList[i].m_tabButton);
			}
		}
		AudioManager.Instance().Play("UI_Servo_ClickTab");
		OnButton();
	}

	/// <summary>
	/// Rebuilds the list on each call from m_monsterOrder, keeping only templates for which the
	/// player has an instance marked Purchased.
	/// </summary>
	public List<MonsterDataInstance> GetValidMonsters() {
		List<MonsterDataInstance> monsterList = new List<MonsterDataInstance>();
		foreach(AssetRef monsterAssetRef in m_monsterOrder) {
			MonsterDataTemplate monsterTemplate = monsterAssetRef.GetComponent<MonsterDataTemplate>();
			MonsterDataInstance monsterInstance = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(monsterTemplate);
			if(monsterInstance != null && monsterInstance.Purchased) {
				monsterList.Add(monsterInstance);
			}
		}
		return monsterList;
	}

	/// <summary>
	/// Does nothing without a cave manager. Otherwise it runs the back callback first, then hands
	/// the current monster to the leveling screen as its preselection and navigates to the leveler
	/// equipment.
	/// </summary>
	public void OnLevelerButton() {
		if(MonsterClient.Instance.CaveMan != null) {
			CallCallback();

			LevelingSlotEquipmentBehavior.PreselectedMonster = m_currentMonsterInstance;
			MonsterClient.Instance.CaveMan.GoToEquipment(MonsterClient.Instance.ClientConstants.m_leveler, true);
		}
	}

	public void OnShopButton() {
		ShopWindow.OpenShop("Monster", null);
	}

	private Transform m_currentMonsterModel;
	private EventDelegate.Callback m_backCallback;
	
	/// <summary>
	/// Shared setup for the window. Local position is zeroed, then the object is parented keeping
	/// that local transform, so it sits at the UI camera's origin. The level header fills the count
	/// token with monsterLevel. The back callback is both added to the back button and stored for
	/// CallCallback. Both tables are looked up by name here because OpenMonster fills them right
	/// after. The default tab is chosen before the camera is set up.
	/// </summary>
	private static ZoomView Open(string headerTitle, int monsterLevel, EventDelegate.Callback backCallback) {
		GameObject windowObject = UIUtils.InstantiateFromString("UI/Cave/UI_Zoom_View");

		windowObject.transform.localPosition = Vector3.zero;
		UIUtils.SetParentKeepLocalTransform(windowObject.transform, MonsterClient.Instance.UICamera.transform);

		ZoomView window = windowObject.GetComponent<ZoomView>();
		
		//set up the header
		window.m_headerTitle.text = headerTitle;
		L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
		madlibBlock.AddArg<int>(Constants.TOKEN_COUNT, monsterLevel);
		window.m_headerSub.text = window.m_levelHeaderText.GetStringWithFormat(madlibBlock);
		window.m_buyNewLabel.text = window.m_buyNewMonstersText.Text;
		window.m_levelLabel.text = window.m_levelUpText.Text;
		window.m_backButton.onClick.Add( new EventDelegate(backCallback));
		window.m_backCallback = backCallback;
		window.m_sidePanelTable = windowObject.GetComponentWithName<UITable>("table_zoom_side");
		window.m_abilityTable = windowObject.GetComponentWithName<UITable>("table_zoom_abilities");

		//set up tabs
		foreach(UITabData tabData in window.m_tabDataList ) {
			UIUtils.SetLabelText( tabData.m_tabButton, "label_tab", tabData.m_tabText.Text );
		}
		window.SetTabPage(window.m_defaultTabButton);

		window.InitCamera ();

		return window;
	}
	
	/// <summary>
	/// Opens a window for one monster. The ability panel goes into the ability table and the stat
	/// panel into the side table, with pips scaled against the absolute max level. Each arrow
	/// lambda captures this monster and the same back callback, so every window in a cycle passes
	/// the callback on. EventDelegate.Set replaces any handlers already on the arrows. The arrows
	/// are shown only when more than one monster is valid.
	/// </summary>
	public static ZoomView OpenMonster(MonsterDataInstance monster, EventDelegate.Callback backCallback) {
		ZoomView menu;
		menu = Open(monster.LocalizedName, monster.Level, backCallback);
		
		bool reachedAbsoluteMaxLevel = monster.IsAbsoluteMaxLevel();
		Transform maxLevel = menu.gameObject.GetComponentWithName<Transform>("MaxLevelParent");
		// Without a MaxLevelParent object, the level subheader is left as Open set it.
		if(maxLevel != null) {
			maxLevel.gameObject.SetActive(reachedAbsoluteMaxLevel);
			menu.m_headerSub.gameObject.SetActive(!reachedAbsoluteMaxLevel);
			if(reachedAbsoluteMaxLevel) {
				UIUtils.SetLabelText(maxLevel.gameObject, "label_maxlevel", menu.m_monsterMaxLevelText.Text);
			}
		}

		SetBio(monster.MonsterDataTemp, menu);
		ZoomView.AddSkillPanel(monster.MonsterDataTemp.m_characterPrefab, monster.Level, menu.m_abilityTable);
		ZoomView.AddStatPanel(monster.MonsterDataTemp.m_characterPrefab, menu.m_sidePanelTable, monster.Level, monster.GetAbsoluteMaxLevel());

		CharacterWindowData windowData = GetCharacterWindowData(monster, false);
		menu.m_currentMonsterModel = ZoomView.SpawnMonsterModel(menu.gameObject, monster.MonsterDataTemp, monster.Level, windowData);
		menu.m_currentMonsterInstance = monster;
		menu.m_scrollView.ResetPosition();

		bool showNextArrow = menu.GetValidMonsters().Count > 1;
		menu.m_previousMonsterButton.gameObject.SetActive(showNextArrow);
		EventDelegate.Set(menu.m_previousMonsterButton.onClick, () => {
			menu.OpenPreviousMonster(monster, backCallback);
		});

		menu.m_nextMonsterButton.gameObject.SetActive(showNextArrow);
		EventDelegate.Set(menu.m_nextMonsterButton.onClick, () => {
			menu.OpenNextMonster(monster, backCallback);
		});

		return menu;
	}

	/// <summary>
	/// Spawns a display-only copy of a character. Returns null for a null prefab. A skin template
	/// swaps the prefab for the skin asset of the given rank. The hierarchy parent, attach
	/// behaviour, blob projector and animation event components are switched off, so the model does
	/// not run its gameplay-side behaviour in the window.
	/// </summary>
	public static Transform SpawnModel(GameObject characterPrefab, Transform spawnPoint, int rank, float scale = 1.0f, CharacterWindowData a_windowData = null) {
		if(characterPrefab == null) {
			return null;
		}

		GameObject characterToSpawn = characterPrefab;
		
		//Attach the correct skin.
		SkinBehaviorTemplate skinTemplate = characterPrefab.GetComponent<SkinBehaviorTemplate>();
		if(skinTemplate) {
			int skinID = skinTemplate.GetSkinTierID(rank);
			characterToSpawn = AssetFactory.Instance().LoadAssetByID(skinID) as GameObject;
		}

		GameObject characterModel = (GameObject)GameObject.Instantiate(characterToSpawn);

		//turn off the hierarchy parent scaling hackery
		HierarchyParent characterParent = characterModel.GetComponent<HierarchyParent>();
		if(characterParent != null) {
			characterParent.enabled = false;
		}

		UIUtils.SetParentKeepLocalTransform(characterModel.transform, spawnPoint);
		// Multiplies the prefab's own scale: a prefab at scale 2 with scale 0.5 ends up at 1.
		characterModel.transform.localScale *= scale;

		if(a_windowData != null) {
			// The window data moves and rotates the spawn point, not the model, so these values
			// stay on the spawn point after the call.
			spawnPoint.localPosition = a_windowData.m_characterTransData.m_characterPostion;
			spawnPoint.localRotation = Quaternion.Euler(a_windowData.m_characterTransData.m_characterRotation);
		}

		AttachPrefabToTransform attachPrefab = characterModel.GetComponent<AttachPrefabToTransform>();
		if(attachPrefab != null) {
			attachPrefab.enabled = false;
		}

		

		Projector cameraBlob = characterModel.GetComponentInChildren<Projector>();
		if(cameraBlob) {
			cameraBlob.enabled = false;
		}

		AnimationEventListener animEventListener = characterModel.GetComponentInChildren<AnimationEventListener>();
		if(animEventListener) {
			animEventListener.enabled = false;
		}

		AnimationEventManager animEventManager = characterModel.GetComponentInChildren<AnimationEventManager>();
		if(animEventManager) {
			animEventManager.enabled = false;
		}

		SetCharacterAnimation(characterModel, a_windowData);

		return characterModel.transform;
	}

	/// <summary>
	/// Finds the spawn point named model_spawn_point and scales the model by the tier data for the
	/// given rank. It expects the player to own an instance of the template, because the instance
	/// is dereferenced without a check. Without window data, it builds the monster's current-level
	/// data. Trail renderers on the spawned model are switched off.
	/// </summary>
	public static Transform SpawnMonsterModel(GameObject a_windowObject, MonsterDataTemplate monster, int rank, CharacterWindowData a_windowData = null) {
		Transform spawnPoint = a_windowObject.GetComponentWithName<Transform>("model_spawn_point", false);
		// Scale the model based on the rank data of the monster.
		MonsterDataInstance monsterData = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(monster);
		MonsterTierData monsterTierData = monsterData.GetTierData(rank);
		if (a_windowData == null) {
			a_windowData = GetCharacterWindowData(monsterData, false, true);
		}
		Transform spawnedModel = SpawnModel(monster.m_characterPrefab, spawnPoint, rank, monsterTierData.m_zoomWindowScale, a_windowData);

		TrailRenderer[] rend = spawnedModel.gameObject.GetComponentsInChildren<TrailRenderer>();
		foreach (TrailRenderer tr in rend) {
			tr.enabled = false;
		}
		return spawnedModel;
	}

	/// <summary>
	/// Returns quietly when there is no animation name, and logs an error when the model has no
	/// Animator. Otherwise it sets the Cinematic flag and plays the named state on layer 0 from the
	/// stored normalized start time.
	/// </summary>
	public static void SetCharacterAnimation(GameObject a_characterModel, CharacterWindowData a_windowData) {
		if(a_windowData == null || string.IsNullOrEmpty(a_windowData.m_animationToPlay)) {
			return;
		}

		var animator = a_characterModel.GetComponentInChildren<Animator>();
		if (animator == null) {
			Platform.Logging.Logger.LogError("ZoomView", "Unable to set character animation because there is no Animator on model - " + a_characterModel);
			return;
		}

		animator.SetBool("Cinematic", true);
		animator.Play(a_windowData.m_animationToPlay, 0, a_windowData.m_animationStartPos);
	}

	/// <summary>
	/// Prefixes the new object's name with the table's current child count as three digits. For
	/// example, with two children the name gets the prefix 002, which keeps insertion order in the
	/// name. It then repositions the table. Returns null if the prefab fails to instantiate.
	/// </summary>
	public static GameObject AddToSidePanel(string a_prefabToCreate, UITable a_table) {
		GameObject go = UIUtils.InstantiateFromString(a_prefabToCreate);
		if(go != null) {
			go.name = a_table.GetChildList().Count.ToString("D3") + go.name; // keep table positions the same across monsters (helpful when cycling between them)
			UIUtils.SetParentKeepLocalTransform(go.transform, a_table.transform);
			a_table.Reposition();
		}
		return go;
	}

	/// <summary>
	/// Sorts abilities into Element, first and second slot whatever their order in the list. A
	/// later ability in the same slot overwrites an earlier one. The element ability uses its own
	/// prefab, and empty slots add no panel.
	/// </summary>
	public static void AddSkillPanel(GameObject a_characterPrefab, int a_characterLevel, UITable a_table) {
		AbilityBehaviorTemplate abilityTemplate = a_characterPrefab.GetComponent<AbilityBehaviorTemplate>();
		
		//need to pull out abilities by slot to be in order Element, A, B
		// there is an assumption that only one ability exists at each slot
		AbilityDataTemplate elementAbility = null;
		AbilityDataTemplate ability_1 = null;
		AbilityDataTemplate ability_2 = null;
		foreach(AbilityDataTemplate abilityData in abilityTemplate.GetAbilityDataList()) {
			if( abilityData.m_abilitySlot == AbilityDataTemplate.AbilitySlot.Element ) {
				elementAbility = abilityData;
			} else if( abilityData.m_abilitySlot == AbilityDataTemplate.AbilitySlot.Ability_One ) {
				ability_1 = abilityData;
			} else if( abilityData.m_abilitySlot == AbilityDataTemplate.AbilitySlot.Ability_Two ) {
				ability_2 = abilityData;
			}
		}
		if(elementAbility!=null) {
			GameObject uiObject = AddToSidePanel("UI/Cave/UI_Zoom_Ability_Element", a_table);
			AddAbilityDataToTable(elementAbility, uiObject, a_characterLevel);
		}
		if(ability_1!=null) {
			GameObject uiObject = AddToSidePanel("UI/Cave/UI_Zoom_Ability", a_table);
			AddAbilityDataToTable(ability_1, uiObject, a_characterLevel);
		}
		if(ability_2!=null) {
			GameObject uiObject = AddToSidePanel("UI/Cave/UI_Zoom_Ability", a_table);
			AddAbilityDataToTable(ability_2, uiObject, a_characterLevel);
		}
	}

	/// <summary>
	/// Fills one ability panel. The icon is the override when it has an atlas; otherwise it is the
	/// first ability template's icon, or none. The highest-level ability decides the upgrade mark.
	/// At character level 12 with a level 10 upgrade, the upgrade is earned and gets a checkmark.
	/// At level 7, the level 10 icon is shown. Unearned upgrades at other levels, or no upgrade at
	/// all, show no icon and use the not-upgraded tween group.
	/// </summary>
	private static void AddAbilityDataToTable(AbilityDataTemplate a_abilityData, GameObject a_uiObject, int a_characterLevel) {
		if(a_abilityData == null || a_uiObject == null ) {
			return;
		}

		AbilityDataTemplate.AbilityUIData uiData = a_abilityData.m_abilityUIData;
		if(uiData != null) {
			if(uiData.m_abilityName != null) {
				UIUtils.SetLabelText( a_uiObject, "label_ability_name", uiData.m_abilityName.Text);
			}
			if(uiData.m_abilityDescription != null) {
				UIUtils.SetLabelText( a_uiObject, "label_ability_desc", uiData.m_abilityDescription.Text);
			}
			if(uiData.m_upgradeDescription != null) {
				UIUtils.SetLabelText( a_uiObject, "label_ability_upgrade", uiData.m_upgradeDescription.Text);
			}

			
			//set ability icon sprite
			NGUITexture iconToUse = null;
			if(uiData.m_abilityIconOverride != null && uiData.m_abilityIconOverride.atlas != null) {
				iconToUse = uiData.m_abilityIconOverride;
			} else if(a_abilityData.m_AbilityTemplates != null && a_abilityData.m_AbilityTemplates.Count > 0) {
				AbilityInstanceData ability = a_abilityData.m_AbilityTemplates[0];
				if(ability != null && ability.m_ability != null) {
					iconToUse = new NGUITexture();
					iconToUse.atlas = ability.m_ability.m_iconAtlas;
					iconToUse.spriteName = ability.m_ability.m_iconSpriteName;
				}
			}
			NGUITexture.SetSprite( a_uiObject, "sprite_ability", iconToUse );

			AbilityInstanceData abilityLevel = a_abilityData.GetHighestLevelAbility();
			bool upgradeEarned = false;
			NGUITexture iconNeeded = null;
			if(abilityLevel!=null) {
				upgradeEarned = a_characterLevel >= abilityLevel.m_level;
				if(upgradeEarned) {
					iconNeeded = MonsterClient.Instance.ClientConstants.m_checkmarkIcon;
				} else if(abilityLevel.m_level==5) {
					iconNeeded = MonsterClient.Instance.ClientConstants.m_monsterAbilityUpgrade5Icon;
				} else if(abilityLevel.m_level==10) {
					iconNeeded = MonsterClient.Instance.ClientConstants.m_monsterAbilityUpgrade10Icon;
				}
			}
			NGUITexture.SetSprite( a_uiObject, "sprite_upgrade", iconNeeded );
			// set is-upgraded state
			if(upgradeEarned) {
				UIUtils.ReenableTweens(a_uiObject, TG_MONSTER_ABILITY_UPGRADED, true, true, true, false);
			} else {
				UIUtils.ReenableTweens(a_uiObject, TG_MONSTER_ABILITY_NOT_UPGRADED, true, true, true, false);
			}
		}
	}

	/// <summary>
	/// Adds one stat block with five pip rows, filled against the max rank, and scales it in x and
	/// y. If the prefab has no leveling behaviour, the block is still added but its pips are left
	/// as in the prefab.
	/// </summary>
	public static void AddStatPanel(GameObject a_characterPrefab, UITable a_table, int rank, int maxRank, float scale = 1.0f) {

		
		GameObject go = AddToSidePanel("UI/Cave/UI_Zoom_Stat_Comparison", a_table);
		Transform root = go.transform.FindChild("table_zoom_stats");
		root.localScale = new Vector3(scale, scale, 1.0f);

		MonsterLevelingBehaviorTemplate levelingBehavior = a_characterPrefab.GetComponent<MonsterLevelingBehaviorTemplate>();
		if(levelingBehavior) {
			MonsterLevelDataTemplate monsterLevelData = levelingBehavior.m_monsterDataTemplate.GetComponent<MonsterLevelDataTemplate>();
			SetPips(go.transform.FindChild("table_zoom_stats/1_Health").gameObject, monsterLevelData.GetHPLevel(rank), monsterLevelData.GetHPLevel(maxRank));
			SetPips(go.transform.FindChild("table_zoom_stats/2_Attack").gameObject, monsterLevelData.GetStrengthLevel(rank), monsterLevelData.GetStrengthLevel(maxRank));
			SetPips(go.transform.FindChild("table_zoom_stats/3_Defense").gameObject, monsterLevelData.GetDefenseLevel(rank), monsterLevelData.GetDefenseLevel(maxRank));
			SetPips(go.transform.FindChild("table_zoom_stats/4_Agility").gameObject, monsterLevelData.GetAgilityLevel(rank), monsterLevelData.GetAgilityLevel(maxRank));
			SetPips(go.transform.FindChild("table_zoom_stats/5_Speed").gameObject, monsterLevelData.GetMovementLevel(rank), monsterLevelData.GetMovementLevel(maxRank));
		}
	}

	/// <summary>
	/// Like AddStatPanel, but it also shows what the next rank adds. Example: HP level 3 now, 4 at
	/// rank+1 and 6 at max. Pips 0–2 stay solid, pip 3 plays the pending tween, pips 4–5 hide their
	/// sprite and pips from 6 on are deactivated. It expects a leveling behaviour on the prefab.
	/// </summary>
	public static void AddStatUpgradePanel(GameObject a_characterPrefab, UITable a_table, int rank, int maxRank, float scale = 1.0f) {
		
		GameObject go = AddToSidePanel("UI/Cave/UI_Zoom_Stat_Comparison", a_table);
		Transform root = go.transform.FindChild("table_zoom_stats");
		root.localScale = new Vector3(scale, scale, 1.0f);

		MonsterLevelingBehaviorTemplate levelingBehavior = a_characterPrefab.GetComponent<MonsterLevelingBehaviorTemplate>();
		MonsterLevelDataTemplate monsterLevelData = levelingBehavior.m_monsterDataTemplate.GetComponent<MonsterLevelDataTemplate>();
			
		GameObject healthPips = go.transform.FindChild("table_zoom_stats/1_Health").gameObject;
		SetPips(healthPips, monsterLevelData.GetHPLevel(rank), monsterLevelData.GetHPLevel(rank+1), monsterLevelData.GetHPLevel(maxRank));
			
		GameObject attackPips = go.transform.FindChild("table_zoom_stats/2_Attack").gameObject;
		SetPips(attackPips, monsterLevelData.GetStrengthLevel(rank), monsterLevelData.GetStrengthLevel(rank+1), monsterLevelData.GetStrengthLevel(maxRank));

		GameObject defensePips = go.transform.FindChild("table_zoom_stats/3_Defense").gameObject;
		SetPips(defensePips, monsterLevelData.GetDefenseLevel(rank), monsterLevelData.GetDefenseLevel(rank+1), monsterLevelData.GetDefenseLevel(maxRank));

		GameObject agilityPips = go.transform.FindChild("table_zoom_stats/4_Agility").gameObject;
		SetPips(agilityPips, monsterLevelData.GetAgilityLevel(rank), monsterLevelData.GetAgilityLevel(rank+1), monsterLevelData.GetAgilityLevel(maxRank));

		GameObject movementPips = go.transform.FindChild("table_zoom_stats/5_Speed").gameObject;
		SetPips(movementPips, monsterLevelData.GetMovementLevel(rank), monsterLevelData.GetMovementLevel(rank+1), monsterLevelData.GetMovementLevel(maxRank));
	}

	/// <summary>
	/// Rank 1 is always shown unlocked and has no piece count. Ranks 2 and 3 go through
	/// SetCreeplingDescription. A press on any rank's collider opens the blueprint window for that
	/// rank.
	/// </summary>
	public static void AddCreeplingDescriptionPanel(CreeplingDataInstance a_creepling, UITable a_table) {
		GameObject go = AddToSidePanel("UI/Cave/UI_Zoom_Creepling_Description", a_table);
		if(go == null) {
			return;
		}

		Transform bronzeRank = go.GetComponentWithName<Transform>("rank1", true);
		UILabel rank1Description = bronzeRank.gameObject.GetComponentWithName<UILabel>("label_bronze_rank_description", true);
		if(rank1Description) {
			CreeplingRankData rank = a_creepling.GetRankData(1);
			if(rank != null) {
				rank1Description.text = rank.m_description.Text;
				UIUtils.ReenableTweens(bronzeRank.gameObject,TG_CREEPLING_DESC_UNLOCK, false, true, true, false);

				BoxCollider bronzeRankCollider = bronzeRank.GetComponentInChildren<BoxCollider>();
				UIEventListener bronzeListener = UIEventListener.Get(bronzeRankCollider.gameObject);
				bronzeListener.onPress += (GameObject g, bool s) => {
					OnBlueprintButton(s,a_creepling,1);
				};
			}
		}

		Transform silverRank = go.GetComponentWithName<Transform>("rank2", true);
		UILabel rank2Description = silverRank.gameObject.GetComponentWithName<UILabel>("label_silver_rank_description", true);
		if(rank2Description) {
			SetCreeplingDescription(a_creepling, silverRank, rank2Description, 2);

			BoxCollider silverRankCollider = silverRank.GetComponentInChildren<BoxCollider>();
			UIEventListener silverListener = UIEventListener.Get(silverRankCollider.gameObject);
			silverListener.onPress += (GameObject g, bool s) => {
				OnBlueprintButton(s,a_creepling,2);
			};
		}

		Transform goldRank = go.GetComponentWithName<Transform>("rank3", true);
		UILabel rank3Description = goldRank.gameObject.GetComponentWithName<UILabel>("label_gold_rank_description", true);
		if(rank3Description) {
			SetCreeplingDescription(a_creepling, goldRank, rank3Description, 3);

			BoxCollider goldRankCollider = goldRank.GetComponentInChildren<BoxCollider>();
			UIEventListener goldListener = UIEventListener.Get(goldRankCollider.gameObject);
			goldListener.onPress += (GameObject g, bool s) => {
				OnBlueprintButton(s,a_creepling,3);
			};
		}
	}

	/// <summary>
	/// onPress fires on both press and release; only the press opens the window, so each tap opens
	/// it once.
	/// </summary>
	private static void OnBlueprintButton(bool a_state, CreeplingDataInstance a_creepling, int a_rank) {
		if(a_state) {
			BlueprintWindow.Open(a_creepling, a_rank);
		}
	}

	/// <summary>
	/// Shows a rank's description and its pieces as owned/total, e.g. 3/10. With CurrentRank 2 and
	/// an unseen level-up, rank 2 plays the unlock animation once, clears the flag and saves all
	/// creepling data so it does not replay. Rank 3 shows as locked.
	/// </summary>
	private static void SetCreeplingDescription(CreeplingDataInstance a_creepling, Transform a_rankParent, UILabel a_descriptionlabel, int a_rank) {
		CreeplingRankData creeplingRankData = a_creepling.GetRankData(a_rank);
		if(creeplingRankData == null) {
			return;
		}

		a_descriptionlabel.text = creeplingRankData.m_description.Text;
		UILabel amountLabel = a_rankParent.gameObject.GetComponentWithName<UILabel>("label_amt", true);
		if(amountLabel) {
			amountLabel.text = a_creepling.GetBlueprintPieces(a_rank) + "/" + a_creepling.GetSharedRankData(a_rank).TotalBlueprintPieces;
		}
			
		if(a_creepling.CurrentRank >= a_rank) {
			if(a_creepling.CurrentRank == a_rank && a_creepling.HasUnseenLevelUp) {
				UIUtils.ReenableTweens(a_rankParent.gameObject,TG_CREEPLING_DESC_UNLOCK_ANIM, false, true, true, false);
				a_creepling.HasUnseenLevelUp = false;
				MonsterClient.Instance.PlayerDataManager.SaveAllCreeplingData();
			} else {
				UIUtils.ReenableTweens(a_rankParent.gameObject,TG_CREEPLING_DESC_UNLOCK, false, true, true, false);
			}
		} else {
			UIUtils.ReenableTweens(a_rankParent.gameObject,TG_CREEPLING_DESC_LOCKED, false, true, true, false);
		}
	}
	
	/// <summary>
	/// Converts newline sequences in the bio, trims it and wraps it for punctuation before it is
	/// shown.
	/// </summary>
	public static void SetBio(CharacterDataTemplate a_characterTemplate, ZoomView a_window) {
		UILabel uiLabel = a_window.gameObject.GetComponentWithName<UILabel>("label_zoom_text_body", true);
		if(uiLabel!=null) {
			uiLabel.text = UIUtils.ConvertNewLineCharacters(a_characterTemplate.m_bio.Text).Trim();
			UIUtils.WrapForPunctuation(uiLabel);
			
			// Give it a collider so we can allow drag scrolling on it
			NGUITools.AddWidgetCollider(uiLabel.gameObject);
		}
	}
	
	/// <summary>
	/// Passes the active count as the pending count, so no pip is shown as pending.
	/// </summary>
	private static void SetPips(GameObject a_root, int a_active, int a_total) {
		SetPips(a_root, a_active, a_active, a_total);
	}

	/// <summary>
	/// For each pip child, it hides children at or past the total, hides the sprite at or past
	/// pending and plays the pending tween between active and pending. It prefixes each child name
	/// with its three-digit index and repositions the grid.
	/// </summary>
	private static void SetPips(GameObject a_root, int a_active, int a_pending, int a_total) {
		Transform pipsRoot = a_root.GetComponentWithName<Transform>("grid_pips", false);
		for(int i = 0; i < pipsRoot.childCount; i++) {
			Transform child = pipsRoot.GetChild(i);
			if(i >= a_total) {
				child.gameObject.SetActive(false);
			}
			if(i >= a_pending) {
				UIUtils.SetMonoBehaviorEnabled<UISprite>(child.gameObject, "sprite_pip", false);
			} else if(i >= a_active) {
				UIUtils.ReenableTweens(child.gameObject, TG_PENDING_PIP, false, true, true, false);
			}
			child.name = string.Format("{0:D3}", i) + child.name;
		}
		pipsRoot.GetComponent<UIGrid>().Reposition();
	}

	/// <summary>
	/// Returns null for a null character. A monster gets the Idle animation from time 0 and the
	/// idle camera data of its current tier, or the next tier when a_useNextLevel is set. A
	/// creepling gets only its template's camera data. Any other character gets empty data.
	/// </summary>
	public static CharacterWindowData GetCharacterWindowData(CharacterDataInstance a_character, bool a_useNextLevel, bool a_forceIdle = false) {
		if(a_character == null) {
			return null;
		}

		CharacterWindowData windowData = new CharacterWindowData();
		MonsterDataInstance monster = a_character as MonsterDataInstance;
		if(monster != null) {
			// Set animation for monster
			MonsterTierData tierData = monster.GetTierData(a_useNextLevel ? monster.Level+1 : monster.Level);
			windowData.m_animationToPlay = "Idle";
			windowData.m_animationStartPos = 0.0f;
			windowData.m_characterTransData = tierData.m_idleCameraData;
		} else {
			CreeplingDataInstance creepling = a_character as CreeplingDataInstance;
			if(creepling != null) {
				windowData.m_characterTransData = creepling.CreeplingDataTemp.m_cameraData;
			}
		}

		return windowData;
	}
}
