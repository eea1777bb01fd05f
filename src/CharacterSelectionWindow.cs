/*
 * Builds and drives a pooled monster-picking window: a scrollable grid of portrait buttons for
 * every unlocked monster, plus a stats panel for the one last clicked. A static factory loads the
 * prefab and calls Initialize, which fills the grid, hooks the static purchase event, and shows
 * the first monster's stats. The window slides vertically with TweenPosition; UpdateWindowSize
 * opens it on first call and later resizes it when the row count changes, and CloseWindow slides
 * it back to zero. Clicks and presses are forwarded to the caller's callback. The static portrait
 * helpers build, refresh, clear and recycle portrait buttons by looking up named children, and
 * other screens can use them too.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class CharacterSelectionWindow : MonoBehaviour
{
	/// <summary>
	/// Inspector-filled references for the stats panel. CharacterPortrait is an auto-property, so
	/// Unity does not serialize it; it is assigned at runtime by InitializeMonsterStatsObject.
	/// </summary>
	[Serializable]
	public class SelectedMonsterStatRefs
	{
		public Transform m_characterStatsParent;

		public UILabel m_labelHealth;

		public UILabel m_labelStrength;

		public UILabel m_labelDefense;

		public UILabel m_labelAgility;

		public UILabel m_labelSpeed;

		public UISprite m_spriteElement;

		public TooltipBehavior m_elementTooltip;

		public GameObject CharacterPortrait { get; set; }
	}

	/// <summary>
	/// Which overlay the portrait's "button_dynamic" child shows; None hides it.
	/// </summary>
	public enum DynamicButtonType
	{
		None = 0,
		ClearSlot = 1,
		Swap = 2
	}

	/// <summary>
	/// Receives the portrait clicked or pressed, or null when the window is closed. Every call in
	/// this class passes false for a_playFanfare.
	/// </summary>
	public delegate void SelectedCharacterCallback(GameObject a_portraitButton, bool a_playFanfare);

	/// <summary>
	/// Tween group numbers passed to UIUtils.ReenableTweens; OpenWindow, OnWindowOpened and
	/// CloseWindow pass the literals 1, 2 and 3 that match these.
	/// </summary>
	private const int TG_WINDOW_START_OPEN = 1;

	public const int TG_WINDOW_OPENED = 2;

	public const int TG_WINDOW_START_CLOSE = 3;

	private const int TG_WINDOW_SHIFTING = 4;

	/// <summary>
	/// Tween group replayed on a portrait by PlayUnlockAnimation.
	/// </summary>
	private static readonly int TG_UNLOCK_ANIM = 20;

	/// <summary>
	/// Applied to each portrait's inner "ButtonTrans" child, not to its root, which stays at scale
	/// one.
	/// </summary>
	public static readonly Vector3 PORTRAIT_DEFAULT_SCALE = new Vector3(0.5f, 0.5f, 0.5f);

	public GameObject m_portraitPrefab;

	public UIGrid m_portraitGrid;

	public UIScrollView m_scrollView;

	public UILabel m_titleLabel;

	public LocalizationText m_monsterSelectTitle;

	public LocalizationText m_fireElementTooltip;

	public LocalizationText m_voltElementTooltip;

	public LocalizationText m_iceElementTooltip;

	public SelectedMonsterStatRefs m_monsterStatsRefs = new SelectedMonsterStatRefs();

	/// <summary>
	/// Window height beyond the grid rows, added to the row height total in GetWindowPosition.
	/// </summary>
	public int m_windowHeightMinusGrid = 150;

	/// <summary>
	/// Slide distance covered per second of tween; see GetWindowTweenDuration for the clamp.
	/// </summary>
	public float m_differenceDividerForSpeed = 500f;

	public float m_windowTweenDurationMin = 0.2f;

	public float m_windowTweenDurationMax = 3f;

	/// <summary>
	/// Upper bound on the rows the window grows to, however many portraits the grid holds.
	/// </summary>
	public int m_maxCharacterRows = 4;

	public AnimationCurve m_openWindowAnimCurve;

	public AnimationCurve m_closeWindowAnimCurve;

	public AnimationCurve m_shiftWindowAnimCurve;

	private SelectedCharacterCallback m_callback;

	/// <summary>
	/// Maps each monster to its grid button; the same lookup serves selection, sorting and purchase
	/// updates.
	/// </summary>
	private Dictionary<CharacterDataInstance, GameObject> m_characterButtonDict = new Dictionary<CharacterDataInstance, GameObject>();

	private Transform m_portraitGridTrans;

	/// <summary>
	/// Rows the open window is currently sized for; reset to 0 on close so resizing compares
	/// against a fresh value.
	/// </summary>
	private int m_currentRowCount;

	private bool m_isOpened;

	private TweenPosition m_windowTweenPosition;

	/// <summary>
	/// Monster whose stats are showing, used to skip redundant refreshes in
	/// UpdateMonsterStatObject.
	/// </summary>
	private MonsterDataInstance m_currentStatMonsterDisplayed;

	public static CharacterSelectionWindow CreateMonsterSelectWindow(Transform a_parent, SelectedCharacterCallback a_callback, List<CharacterDataInstance> a_monstersToIgnore = null)
	{
		return CreateSelectionWindow(a_parent, a_callback, a_monstersToIgnore);
	}

	/// <summary>
	/// Takes the window from the pool rather than instantiating it, then parents it with its local
	/// transform kept and initializes it before returning.
	/// </summary>
	private static CharacterSelectionWindow CreateSelectionWindow(Transform a_parent, SelectedCharacterCallback a_callback, List<CharacterDataInstance> a_charactersToIgnore)
	{
		GameObject original = AssetFactory.Instance().LoadAsset("UI/UI_Map/UI_CharacterSelectionWindow.prefab") as GameObject;
		GameObject gameObject = MonsterClient.Instance.PoolManager.RequestObject(original);
		UIUtils.SetParentKeepLocalTransform(gameObject.transform, a_parent);
		CharacterSelectionWindow component = gameObject.GetComponent<CharacterSelectionWindow>();
		component.Initialize(a_callback, a_charactersToIgnore);
		return component;
	}

	/// <summary>
	/// Only unlocked monsters get buttons, sorted by MonsterDataInstanceComparer. Purchased ones
	/// get drag-and-drop; unpurchased ones get an onPress handler instead, which OnMonsterPurchased
	/// later swaps out. Dictionary.Add throws if the same monster is added twice.
	/// </summary>
	private void Initialize(SelectedCharacterCallback a_callback, List<CharacterDataInstance> a_charactersToIgnore)
	{
		m_callback = a_callback;
		m_titleLabel.text = m_monsterSelectTitle.Text;
		m_portraitGridTrans = m_portraitGrid.transform;
		m_windowTweenPosition = base.gameObject.GetComponentWithName<TweenPosition>("WindowContents");
		// Static event, so OnDestroy must remove this handler or the event keeps calling a
		// destroyed window.
		MonsterDataInstance.OnMonsterPurchased += OnMonsterPurchased;
		List<MonsterDataInstance> list = new List<MonsterDataInstance>();
		foreach (KeyValuePair<string, MonsterDataInstance> monsterData in MonsterClient.Instance.PlayerDataManager.MonsterDataMap)
		{
			if (monsterData.Value.Unlocked)
			{
				list.Add(monsterData.Value);
			}
		}
		list.Sort(new MonsterDataInstance.MonsterDataInstanceComparer());
		int index = 0;
		foreach (MonsterDataInstance item in list)
		{
			GameObject gameObject = CreateCharacterPortraitButton(item, m_portraitGridTrans, PORTRAIT_DEFAULT_SCALE, OnCharacterButtonClicked);
			// Zero-padded index, e.g. 7 becomes "_007", so alphabetical name order matches sort
			// order for up to 1000 portraits.
			gameObject.name = gameObject.name + "_" + index.ToString("000");
			index++;
			UpdateDynamicButton(gameObject, DynamicButtonType.None);
			if (item.Purchased)
			{
				gameObject.GetOrAddComponent<CharacterGridDragDropItem>();
			}
			else
			{
				UIEventListener uIEventListener = UIEventListener.Get(gameObject);
				uIEventListener.onPress += OnUnpurchasedMonsterPressed;
			}
			m_characterButtonDict.Add(item, gameObject);
		}
		m_portraitGrid.Reposition();
		m_scrollView.ResetPosition();
		MonsterDataInstance a_defaultMonsterToDisplay = null;
		// The first sorted monster is shown by default; with no unlocked monsters the stats panel
		// gets null and no portrait is built.
		if (list != null && list.Count >= 1)
		{
			a_defaultMonsterToDisplay = list[0];
		}
		InitializeMonsterStatsObject(a_defaultMonsterToDisplay);
	}

	/// <summary>
	/// Slides the window from wherever it is now up to the height for the current row count.
	/// m_isOpened is set here so later UpdateWindowSize calls resize instead of reopening.
	/// </summary>
	private void OpenWindow()
	{
		// oneShot removes the delegate after it fires, so OnWindowOpened runs once per open even
		// though the same tween is reused for shifting and closing.
		EventDelegate eventDelegate = EventDelegate.Add(m_windowTweenPosition.onFinished, OnWindowOpened);
		eventDelegate.oneShot = true;
		m_isOpened = true;
		int gridRows = GetGridRows();
		int windowPosition = GetWindowPosition(gridRows);
		m_windowTweenPosition.from = m_windowTweenPosition.cachedTransform.localPosition;
		m_windowTweenPosition.to = new Vector3(0f, windowPosition);
		m_windowTweenPosition.animationCurve = m_openWindowAnimCurve;
		m_windowTweenPosition.duration = GetWindowTweenDuration();
		m_windowTweenPosition.ResetToBeginning();
		m_windowTweenPosition.PlayForward();
		UIUtils.ReenableTweens(base.gameObject, 1, false);
		AudioManager.Instance().Play(MonsterClient.Instance.ClientConstants.m_openSelectMonsterWindowSound.m_soundGroup);
		m_currentRowCount = gridRows;
	}

	/// <summary>
	/// Runs when the open slide ends. The scroll view is reset, then moved up and back down by one
	/// unit, which leaves its position unchanged while still passing it through a move.
	/// </summary>
	public void OnWindowOpened()
	{
		m_scrollView.ResetPosition();
		m_scrollView.MoveRelative(new Vector3(0f, 1f, 0f));
		m_scrollView.MoveRelative(new Vector3(0f, -1f, 0f));
		UIUtils.ReenableTweens(base.gameObject, 2, false);
	}

	/// <summary>
	/// Ceiling of portraits over portraits per line, clamped to m_maxCharacterRows; maxPerLine must
	/// be nonzero. Example: 10 portraits at 4 per line gives 2 full rows plus a partial one, so 3;
	/// 20 portraits gives 5, clamped to 4.
	/// </summary>
	private int GetGridRows()
	{
		int fullRows = m_portraitGridTrans.childCount / m_portraitGrid.maxPerLine;
		bool hasPartialRow = m_portraitGridTrans.childCount % m_portraitGrid.maxPerLine != 0;
		int rowCount = (hasPartialRow ? (fullRows + 1) : fullRows);
		return Mathf.Clamp(rowCount, 0, m_maxCharacterRows);
	}

	/// <summary>
	/// Row height is cellHeight scaled by the grid's x scale. Example: cellHeight 200 at scale 0.5
	/// gives 100 per row, so 3 rows give 300 + 150 = 450.
	/// </summary>
	private int GetWindowPosition(int a_numRows)
	{
		float rowHeight = m_portraitGrid.cellHeight * m_portraitGrid.transform.localScale.x;
		int position = (int)((float)a_numRows * rowHeight) + m_windowHeightMinusGrid;
		return position;
	}

	/// <summary>
	/// Duration grows with slide distance. Example: sliding 450 units with divider 500 gives 0.9s;
	/// sliding 50 gives 0.1s, raised to the 0.2s minimum.
	/// </summary>
	private float GetWindowTweenDuration()
	{
		float a = Mathf.Abs(m_windowTweenPosition.from.y - m_windowTweenPosition.to.y);
		return Mathf.Clamp(a / m_differenceDividerForSpeed, m_windowTweenDurationMin, m_windowTweenDurationMax);
	}

	/// <summary>
	/// The first call after creation or close opens the window. Later calls only animate, with the
	/// shift curve, when the row count has changed.
	/// </summary>
	public void UpdateWindowSize()
	{
		if (!m_isOpened)
		{
			OpenWindow();
			return;
		}
		int gridRows = GetGridRows();
		if (gridRows != m_currentRowCount)
		{
			int windowPosition = GetWindowPosition(gridRows);
			m_windowTweenPosition.from = m_windowTweenPosition.cachedTransform.localPosition;
			m_windowTweenPosition.to = new Vector3(0f, windowPosition);
			m_windowTweenPosition.animationCurve = m_shiftWindowAnimCurve;
			m_windowTweenPosition.duration = GetWindowTweenDuration();
			m_windowTweenPosition.ResetToBeginning();
			m_windowTweenPosition.PlayForward();
			m_currentRowCount = gridRows;
		}
	}

	/// <summary>
	/// Slides back to local zero with the close curve and resets the row count; the next
	/// UpdateWindowSize reopens because m_isOpened is now false.
	/// </summary>
	private void CloseWindow()
	{
		m_isOpened = false;
		m_windowTweenPosition.from = m_windowTweenPosition.cachedTransform.localPosition;
		m_windowTweenPosition.to = Vector3.zero;
		m_windowTweenPosition.animationCurve = m_closeWindowAnimCurve;
		m_windowTweenPosition.duration = GetWindowTweenDuration();
		m_windowTweenPosition.ResetToBeginning();
		m_windowTweenPosition.PlayForward();
		AudioManager.Instance().Play(MonsterClient.Instance.ClientConstants.m_closeSelectMonsterWindowSound.m_soundGroup);
		UIUtils.ReenableTweens(base.gameObject, 3, false);
		m_currentRowCount = 0;
	}

	private void OnDestroy()
	{
		MonsterDataInstance.OnMonsterPurchased -= OnMonsterPurchased;
	}

	/// <summary>
	/// True only for characters that have a button in this grid, are monsters, and are flagged
	/// valid to select.
	/// </summary>
	public bool IsValidGridCharacter(CharacterDataInstance a_character)
	{
		if (a_character == null)
		{
			return false;
		}
		if (m_characterButtonDict != null && m_characterButtonDict.ContainsKey(a_character))
		{
			MonsterDataInstance monsterDataInstance = a_character as MonsterDataInstance;
			if (monsterDataInstance != null)
			{
				return monsterDataInstance.IsValidToSelect;
			}
		}
		return false;
	}

	/// <summary>
	/// Renumbers button names in comparer order over every monster in the dictionary, then
	/// repositions the grid. Pass true to also resize or open the window for the new row count.
	/// </summary>
	public void SortPortraitGrid(bool a_allowWindowSizeUpdate = false)
	{
		List<MonsterDataInstance> list = new List<MonsterDataInstance>();
		foreach (KeyValuePair<CharacterDataInstance, GameObject> item in m_characterButtonDict)
		{
			if (item.Key != null)
			{
				MonsterDataInstance monsterDataInstance = item.Key as MonsterDataInstance;
				if (monsterDataInstance != null)
				{
					list.Add(monsterDataInstance);
				}
			}
		}
		if (list.Count > 0)
		{
			list.Sort(new MonsterDataInstance.MonsterDataInstanceComparer());
			int index = 0;
			foreach (MonsterDataInstance item2 in list)
			{
				GameObject value;
				if (m_characterButtonDict.TryGetValue(item2, out value))
				{
					value.name = "UI_CharacterPortrait_" + index.ToString("000");
					index++;
				}
			}
		}
		m_portraitGrid.Reposition();
		if (a_allowWindowSizeUpdate)
		{
			UpdateWindowSize();
		}
	}

	/// <summary>
	/// Selection is stored as the fill of the "sprite_character_cooldown" child, 1 for selected and
	/// 0 for not; IsSelectedCharacter reads it back.
	/// </summary>
	public void SetMonsterButtonSelected(GameObject a_portraitButton, bool a_selected)
	{
		if (!(a_portraitButton == null))
		{
			UISprite componentWithName = a_portraitButton.GetComponentWithName<UISprite>("sprite_character_cooldown");
			if (componentWithName != null)
			{
				componentWithName.fillAmount = ((!a_selected) ? 0f : 1f);
			}
		}
	}

	public void SetCharacterSelected(CharacterDataInstance a_character, bool a_selected)
	{
		if (a_character != null)
		{
			GameObject value;
			if (m_characterButtonDict.TryGetValue(a_character, out value))
			{
				SetMonsterButtonSelected(value, a_selected);
			}
		}
	}

	/// <summary>
	/// False for null characters, characters without a button, and buttons lacking the cooldown
	/// sprite.
	/// </summary>
	public bool IsSelectedCharacter(CharacterDataInstance a_character)
	{
		if (a_character == null)
		{
			return false;
		}
		bool result = false;
		GameObject value;
		if (m_characterButtonDict.TryGetValue(a_character, out value))
		{
			UISprite componentWithName = value.GetComponentWithName<UISprite>("sprite_character_cooldown");
			if (componentWithName != null)
			{
				result = componentWithName.fillAmount == 1f;
			}
		}
		return result;
	}

	/// <summary>
	/// Passes a null button to the callback so the caller can tell closing apart from a selection.
	/// </summary>
	private void OnCloseButton()
	{
		CloseWindow();
		if (m_callback != null)
		{
			m_callback(null, false);
		}
	}

	private void SendButtonCallback(GameObject a_button)
	{
		if (m_callback != null)
		{
			m_callback(a_button, false);
		}
	}

	/// <summary>
	/// UIButton.current is the portrait that fired. Its DataHolder holds the monster, set by
	/// UpdatePortraitButton. The stats panel refreshes before the caller is told, and the callback
	/// fires even when the held data is not a monster.
	/// </summary>
	private void OnCharacterButtonClicked()
	{
		MonsterDataInstance monsterDataInstance = UIButton.current.gameObject.GetComponent<DataHolder>().m_data as MonsterDataInstance;
		if (monsterDataInstance != null)
		{
			UpdateMonsterStatObject(monsterDataInstance);
		}
		SendButtonCallback(UIButton.current.gameObject);
	}

	/// <summary>
	/// Fires on press down only, not on release, for portraits not yet purchased.
	/// </summary>
	private void OnUnpurchasedMonsterPressed(GameObject a_button, bool a_pressed)
	{
		if (a_pressed)
		{
			SendButtonCallback(a_button);
		}
	}

	/// <summary>
	/// Turns an unpurchased grid button into a purchased one: hides the status icon, refreshes it,
	/// adds drag-and-drop, and clears onPress so presses stop reaching OnUnpurchasedMonsterPressed.
	/// </summary>
	private void OnMonsterPurchased(MonsterDataInstance a_monster)
	{
		GameObject value;
		if (m_characterButtonDict.TryGetValue(a_monster, out value))
		{
			UIUtils.SetMonoBehaviorEnabled<UISprite>(value, "sprite_character_status", false);
			UpdatePortraitButton(value, a_monster, a_monster);
			value.GetOrAddComponent<CharacterGridDragDropItem>();
			UIEventListener uIEventListener = UIEventListener.Get(value);
			uIEventListener.onPress = null;
		}
	}

	/// <summary>
	/// The stats portrait has no click callback and its collider is disabled, so it only displays
	/// and cannot be clicked.
	/// </summary>
	private void InitializeMonsterStatsObject(MonsterDataInstance a_defaultMonsterToDisplay)
	{
		m_monsterStatsRefs.CharacterPortrait = CreateCharacterPortraitButton(a_defaultMonsterToDisplay, m_monsterStatsRefs.m_characterStatsParent, PORTRAIT_DEFAULT_SCALE, null);
		UpdateDynamicButton(m_monsterStatsRefs.CharacterPortrait, DynamicButtonType.None);
		Collider component = (m_monsterStatsRefs.CharacterPortrait != null) ? m_monsterStatsRefs.CharacterPortrait.GetComponent<Collider>() : null;
		if (component != null)
		{
			component.enabled = false;
		}
		UpdateMonsterStatObject(a_defaultMonsterToDisplay);
	}

	/// <summary>
	/// Overload for a portrait button; logs and returns if it has no DataHolder, and does nothing
	/// if the held data is not a monster.
	/// </summary>
	public void UpdateMonsterStatObject(GameObject a_portraitButton)
	{
		if (!(a_portraitButton == null))
		{
			DataHolder dataHolder = a_portraitButton.GetComponent<DataHolder>();
			if (dataHolder == null)
			{
				Platform.Logging.Logger.LogError("CharacterSelectionWindow", "UpdateMonsterStatObject called with object that doesn't have DataHolder - " + a_portraitButton);
				return;
			}
			MonsterDataInstance monsterDataInstance = dataHolder.m_data as MonsterDataInstance;
			if (!(monsterDataInstance == null))
			{
				UpdateMonsterStatObject(monsterDataInstance);
			}
		}
	}

	/// <summary>
	/// Unpurchased monsters are never shown. The same monster is skipped unless a_forceUpdate is
	/// true, e.g. after its level changes. Each stat label shows the template's value for the
	/// monster's current level.
	/// </summary>
	public void UpdateMonsterStatObject(MonsterDataInstance a_monster, bool a_forceUpdate = false)
	{
		if (a_monster != null && a_monster.Purchased && (a_forceUpdate || !(m_currentStatMonsterDisplayed == a_monster)))
		{
			m_currentStatMonsterDisplayed = a_monster;
			MonsterLevelDataTemplate component = a_monster.MonsterDataTemp.GetComponent<MonsterLevelDataTemplate>();
			UpdatePortraitButton(m_monsterStatsRefs.CharacterPortrait, a_monster, null);
			SetMonsterElementIcon(a_monster);
			SetMonsterStatValue(m_monsterStatsRefs.m_labelHealth, component.GetHPLevel(a_monster.Level));
			SetMonsterStatValue(m_monsterStatsRefs.m_labelStrength, component.GetStrengthLevel(a_monster.Level));
			SetMonsterStatValue(m_monsterStatsRefs.m_labelDefense, component.GetDefenseLevel(a_monster.Level));
			SetMonsterStatValue(m_monsterStatsRefs.m_labelAgility, component.GetAgilityLevel(a_monster.Level));
			SetMonsterStatValue(m_monsterStatsRefs.m_labelSpeed, component.GetMovementLevel(a_monster.Level));
		}
	}

	/// <summary>
	/// Icon and tooltip are set independently. An element other than fire, volt or ice leaves the
	/// previous tooltip text in place.
	/// </summary>
	private void SetMonsterElementIcon(MonsterDataInstance a_monster)
	{
		if (m_monsterStatsRefs.m_spriteElement != null)
		{
			NGUITexture.SetSprite(m_monsterStatsRefs.m_spriteElement, MonsterClientUtility.GetElementIcon(a_monster));
		}
		if (!(m_monsterStatsRefs.m_elementTooltip != null))
		{
			return;
		}
		LocalizationText localizationText = null;
		switch (a_monster.MonsterDataTemp.m_elementType)
		{
		case ElementType.ELEMENT_FIRE:
			localizationText = m_fireElementTooltip;
			break;
		case ElementType.ELEMENT_VOLT:
			localizationText = m_voltElementTooltip;
			break;
		case ElementType.ELEMENT_ICE:
			localizationText = m_iceElementTooltip;
			break;
		}
		if (localizationText != null)
		{
			m_monsterStatsRefs.m_elementTooltip.m_toolTipText = localizationText;
		}
	}

	private void SetMonsterStatValue(UILabel a_statLabel, int a_value)
	{
		if (a_statLabel != null)
		{
			a_statLabel.text = a_value.ToString();
		}
	}

	/// <summary>
	/// Returns null for null data, so callers must check before using the button. With a_dataToHold
	/// null, the button's DataHolder holds the character itself.
	/// </summary>
	public static GameObject CreateCharacterPortraitButton(CharacterDataInstance a_characterData, Transform a_parent, Vector3 a_scale, EventDelegate.Callback a_callback = null, UIScrollView a_scrollViewToDrag = null, object a_dataToHold = null)
	{
		if (a_characterData == null)
		{
			return null;
		}
		GameObject gameObject = CreatePortraitButton(a_parent, a_scale, a_callback, a_scrollViewToDrag);
		UpdatePortraitButton(gameObject, a_characterData, a_dataToHold);
		return gameObject;
	}

	/// <summary>
	/// Builds a portrait with no character, showing a_emptyIcon and holding a_dataToHold for the
	/// click handler.
	/// </summary>
	public static GameObject CreateEmptyButton(Transform a_parent, Vector3 a_scale, NGUITexture a_emptyIcon, object a_dataToHold, EventDelegate.Callback a_callback)
	{
		GameObject gameObject = CreatePortraitButton(a_parent, a_scale, a_callback);
		ClearPortraitButton(gameObject, a_emptyIcon, a_dataToHold);
		return gameObject;
	}

	/// <summary>
	/// The inner "ButtonTrans" gets a_scale while the root is reset to scale one at the origin
	/// before parenting, so the portrait lands at the parent's origin. EventDelegate.Set replaces
	/// any existing click handlers.
	/// </summary>
	private static GameObject CreatePortraitButton(Transform a_parent, Vector3 a_scale, EventDelegate.Callback a_callback, UIScrollView a_scrollViewToDrag = null)
	{
		GameObject gameObject = UIUtils.InstantiateFromString("UI/UI_Map/UI_CharacterPortrait");
		UpdatePortraitButtonInput(gameObject, true);
		UIButton component = gameObject.GetComponent<UIButton>();
		EventDelegate.Set(component.onClick, a_callback);
		if (a_scrollViewToDrag != null)
		{
			UIDragScrollView orAddComponent = gameObject.GetOrAddComponent<UIDragScrollView>();
			orAddComponent.scrollView = a_scrollViewToDrag;
		}
		// The extra false argument to GetComponentWithName is kept as in the other lookups; this
		// child must exist, since its transform is used without a null check.
		Transform componentWithName = gameObject.gameObject.GetComponentWithName<Transform>("ButtonTrans", false);
		componentWithName.localScale = a_scale;
		gameObject.transform.localScale = Vector3.one;
		gameObject.transform.localPosition = Vector3.zero;
		UIUtils.SetParentKeepLocalTransform(gameObject.transform, a_parent);
		return gameObject;
	}

	/// <summary>
	/// Resets a portrait to its default state before returning it to the pool: the dynamic button
	/// colour is refreshed, the drag target is detached, data and visuals are cleared, and the base
	/// name is restored so a later reuse can add a fresh index suffix.
	/// </summary>
	public static void RemovePortraitButton(GameObject a_button)
	{
		UIButton componentWithName = a_button.gameObject.GetComponentWithName<UIButton>("button_dynamic");
		componentWithName.UpdateColor(true);
		UIDragScrollView component = a_button.GetComponent<UIDragScrollView>();
		if ((bool)component)
		{
			component.scrollView = null;
		}
		ClearPortraitButton(a_button, null, null);
		a_button.name = "UI_CharacterPortrait";
		MonsterClient.Instance.PoolManager.ReturnObject(a_button);
	}

	/// <summary>
	/// Icon starts as the template's default icon; monsters override it with the level-specific
	/// circular icon. Monsters show level and never a lock. Creeplings show owned/capacity, e.g.
	/// "3/10", a rank badge when rank is above 0, and a lock while still locked.
	/// </summary>
	public static void UpdatePortraitButton(GameObject a_button, CharacterDataInstance a_characterData, object a_dataToHold = null)
	{
		if (a_characterData == null)
		{
			return;
		}
		NGUITexture nGUITexture = null;
		if (a_characterData.Template != null)
		{
			nGUITexture = a_characterData.Template.m_defaultIcon;
		}
		MonsterDataInstance monsterDataInstance = a_characterData as MonsterDataInstance;
		CreeplingDataInstance creeplingDataInstance = a_characterData as CreeplingDataInstance;
		UIUtils.SetGameObjectActive(a_button, "amt_creepling_contents", creeplingDataInstance != null && creeplingDataInstance.Unlocked);
		UIUtils.SetGameObjectActive(a_button, "level_contents", monsterDataInstance != null);
		if (monsterDataInstance != null)
		{
			if ((bool)monsterDataInstance.MonsterDataTemp)
			{
				nGUITexture = monsterDataInstance.MonsterDataTemp.GetCircularIconFromLevel(monsterDataInstance.Level);
			}
			UIUtils.SetLabelText(a_button, "label_level", monsterDataInstance.Level.ToString());
			UIUtils.SetMonoBehaviorEnabled<UISprite>(a_button, "sprite_character_lock", false);
		}
		else if (creeplingDataInstance != null)
		{
			UIUtils.SetLabelText(a_button, "label_amt", string.Concat(creeplingDataInstance.NumOwned, "/", MonsterClient.Instance.PlayerDataManager.CreeplingCapacity));
			UIUtils.SetMonoBehaviorEnabled<UISprite>(a_button, "sprite_badge", creeplingDataInstance.CurrentRank > 0);
			NGUITexture.SetSprite(a_button, "sprite_badge", creeplingDataInstance.GetRankIcon());
			UIUtils.SetMonoBehaviorEnabled<UISprite>(a_button, "sprite_character_lock", !creeplingDataInstance.Unlocked);
		}
		if (nGUITexture != null)
		{
			UISprite componentWithName = a_button.GetComponentWithName<UISprite>("sprite_character_icon");
			NGUITexture.SetSprite(componentWithName, nGUITexture);
		}
		// With no explicit data, the button holds the character itself, which is what
		// OnCharacterButtonClicked reads.
		if (a_dataToHold == null)
		{
			a_dataToHold = a_characterData;
		}
		DataHolder orAddComponent = a_button.GetOrAddComponent<DataHolder>();
		orAddComponent.m_data = a_dataToHold;
		SetCharacterOutlineSprite(a_button, a_characterData);
		UpdatePortaitButtonStatusIcon(a_button, a_characterData);
	}

	public static void SetCharacterOutlineSprite(GameObject a_portraitButton, CharacterDataInstance a_characterData)
	{
		if (!(a_portraitButton == null))
		{
			UISprite componentWithName = a_portraitButton.GetComponentWithName<UISprite>("sprite_character_outline");
			if (componentWithName != null)
			{
				SetCharacterOutlineSprite(componentWithName, a_characterData);
			}
		}
	}

	/// <summary>
	/// Non-premium monsters get the basic outline, premium ones an outline per element, and
	/// creeplings the outline for their current rank. When no outline was chosen, such as null
	/// data, a premium monster of another element, or missing rank data, the shared basic outline
	/// is used if the client and its data exist; otherwise the sprite is set to null.
	/// </summary>
	public static void SetCharacterOutlineSprite(UISprite a_outlineSprite, CharacterDataInstance a_characterData)
	{
		if (a_outlineSprite == null)
		{
			return;
		}
		NGUITexture nGUITexture = null;
		if (a_characterData != null)
		{
			MonsterDataInstance monsterDataInstance = a_characterData as MonsterDataInstance;
			CreeplingDataInstance creeplingDataInstance = a_characterData as CreeplingDataInstance;
			if (monsterDataInstance != null)
			{
				if (!monsterDataInstance.MonsterDataTemp.m_premiumMonster)
				{
					nGUITexture = monsterDataInstance.SharedMonsterDataTemp.m_outlineIconBasic;
				}
				else
				{
					switch (monsterDataInstance.MonsterDataTemp.m_elementType)
					{
					case ElementType.ELEMENT_FIRE:
						nGUITexture = monsterDataInstance.SharedMonsterDataTemp.m_outlineIconPremiumFire;
						break;
					case ElementType.ELEMENT_VOLT:
						nGUITexture = monsterDataInstance.SharedMonsterDataTemp.m_outlineIconPremiumVolt;
						break;
					case ElementType.ELEMENT_ICE:
						nGUITexture = monsterDataInstance.SharedMonsterDataTemp.m_outlineIconPremiumIce;
						break;
					}
				}
			}
			else if (creeplingDataInstance != null)
			{
				SharedCreeplingRankData sharedRankData = creeplingDataInstance.GetSharedRankData(creeplingDataInstance.CurrentRank);
				if (sharedRankData != null)
				{
					nGUITexture = sharedRankData.m_portraitOutlineIcon;
				}
			}
		}
		if (nGUITexture == null && MonoSingleton<BaseClient>.HasInstance && MonsterClient.Instance.PlayerDataManager != null && MonsterClient.Instance.PlayerDataManager.SharedMonsterData != null)
		{
			nGUITexture = MonsterClient.Instance.PlayerDataManager.SharedMonsterData.m_outlineIconBasic;
		}
		NGUITexture.SetSprite(a_outlineSprite, nGUITexture);
	}

	/// <summary>
	/// Hides both content groups and the lock, stores a_dataToHold even when null, and falls back
	/// to the basic outline with no status icon. The icon is kept unless a_emptyIcon is given.
	/// </summary>
	public static void ClearPortraitButton(GameObject a_button, NGUITexture a_emptyIcon, object a_dataToHold)
	{
		UIUtils.SetGameObjectActive(a_button, "amt_creepling_contents", false);
		UIUtils.SetGameObjectActive(a_button, "level_contents", false);
		if (a_emptyIcon != null)
		{
			NGUITexture.SetSprite(a_button, "sprite_character_icon", a_emptyIcon);
		}
		DataHolder orAddComponent = a_button.GetOrAddComponent<DataHolder>();
		orAddComponent.m_data = a_dataToHold;
		UIUtils.SetMonoBehaviorEnabled<UISprite>(a_button, "sprite_character_lock", false);
		SetCharacterOutlineSprite(a_button, (CharacterDataInstance)null);
		UpdatePortaitButtonStatusIcon(a_button, null);
	}

	/// <summary>
	/// The dynamic button's own DataHolder points back to its portrait, so a click handler can find
	/// the portrait it belongs to. A null callback clears existing handlers, and the mouse-down
	/// sound is set on every call.
	/// </summary>
	public static void UpdateDynamicButton(GameObject a_portraitButton, DynamicButtonType a_type, EventDelegate.Callback a_callback = null)
	{
		if (!(a_portraitButton == null))
		{
			UIButton componentWithName = a_portraitButton.GetComponentWithName<UIButton>("button_dynamic");
			EventDelegate.Set(componentWithName.onClick, a_callback);
			DataHolder orAddComponent = componentWithName.gameObject.GetOrAddComponent<DataHolder>();
			orAddComponent.m_data = a_portraitButton;
			UISprite dynamicSprite = componentWithName.gameObject.GetComponentWithName<UISprite>("sprite_dynamic_button");
			ButtonClicker component = componentWithName.gameObject.GetComponent<ButtonClicker>();
			if (component != null)
			{
				component.mouseDownSound = MonsterClient.Instance.ClientConstants.m_portraitButtonMouseDownSound.m_soundGroup;
			}
			switch (a_type)
			{
			// None hides the button but keeps the previous sprite name, which is still copied to
			// normalSprite below.
			case DynamicButtonType.None:
				if (componentWithName.gameObject.activeSelf)
				{
					NGUITools.SetActive(componentWithName.gameObject, false);
				}
				break;
			case DynamicButtonType.ClearSlot:
				if (!componentWithName.gameObject.activeSelf)
				{
					NGUITools.SetActive(componentWithName.gameObject, true);
				}
				dynamicSprite.spriteName = "UI_Cancel2";
				componentWithName.transform.localPosition = new Vector3(100f, 100f);
				break;
			case DynamicButtonType.Swap:
				if (!componentWithName.gameObject.activeSelf)
				{
					NGUITools.SetActive(componentWithName.gameObject, true);
				}
				dynamicSprite.spriteName = "UI_swap";
				componentWithName.transform.localPosition = new Vector3(100f, 100f);
				break;
			}
			// Copies the shown sprite to normalSprite so the button's normal state keeps the
			// chosen icon instead of reverting to the prefab's.
			componentWithName.normalSprite = dynamicSprite.spriteName;
		}
	}

	/// <summary>
	/// Selecting starts the spinning "Active_Selection" tween. Deselecting hides it, resets the
	/// rotation and disables the tween so it does not keep running while hidden.
	/// </summary>
	public static void UpdatePortraitButtonSelection(GameObject a_portraitButton, bool a_isSelected, NGUITexture a_outlineSprite)
	{
		if (!(a_portraitButton == null))
		{
			TweenRotation componentWithName = a_portraitButton.GetComponentWithName<TweenRotation>("Active_Selection");
			if (!(componentWithName == null))
			{
				if (a_isSelected)
				{
					componentWithName.gameObject.SetActive(true);
					componentWithName.PlayForward();
				}
				else
				{
					componentWithName.gameObject.SetActive(false);
					componentWithName.transform.localRotation = Quaternion.identity;
					componentWithName.enabled = false;
				}
			}
		}
	}

	/// <summary>
	/// Button, press-scale effect and button audio are switched together so a disabled portrait
	/// neither reacts visually nor plays sounds. Both components must be present on the root.
	/// </summary>
	public static void UpdatePortraitButtonInput(GameObject a_portraitButton, bool a_enabled)
	{
		UIButton component = a_portraitButton.GetComponent<UIButton>();
		component.enabled = a_enabled;
		UIButtonScale component2 = a_portraitButton.GetComponent<UIButtonScale>();
		component2.enabled = a_enabled;
		AudioManager.EnableButtonEventHandler(a_portraitButton, a_enabled);
	}

	/// <summary>
	/// Only unpurchased monsters show a status icon; for anything else, including null, the sprite
	/// is disabled and cleared.
	/// </summary>
	public static void UpdatePortaitButtonStatusIcon(GameObject a_portraitButton, CharacterDataInstance a_character)
	{
		UISprite componentWithName = a_portraitButton.GetComponentWithName<UISprite>("sprite_character_status");
		if (componentWithName == null)
		{
			return;
		}
		MonsterDataInstance monsterDataInstance = a_character as MonsterDataInstance;
		NGUITexture nGUITexture = null;
		if (monsterDataInstance != null && !monsterDataInstance.Purchased)
		{
			nGUITexture = MonsterClient.Instance.ClientConstants.m_statusIconUnpurchased;
		}
		componentWithName.enabled = nGUITexture != null;
		NGUITexture.SetSprite(componentWithName, nGUITexture);
	}

	/// <summary>
	/// Shows the unlock effect, attaches a_callback to the last tween in group 20, then replays
	/// that group so the callback fires when the animation ends.
	/// </summary>
	public static void PlayUnlockAnimation(GameObject a_portraitButton, EventDelegate.Callback a_callback)
	{
		if (!(a_portraitButton == null))
		{
			UIUtils.SetGameObjectActive(a_portraitButton, "fx_unlock", true);
			UIUtils.SetLastTweenCallback(a_portraitButton, TG_UNLOCK_ANIM, a_callback, false);
			UIUtils.ReenableTweens(a_portraitButton, TG_UNLOCK_ANIM, false);
		}
	}
}
