/*
 * Drives the slot row of a team picker: a grid of three portrait slots that the player fills from
 * a separate CharacterSelectionWindow list by clicking, dragging between slots or dragging in from
 * the list. Initialize must run first; it creates the list window, builds the slots from the
 * stored or previous monster picks, picks a starting slot and subscribes to teleporter upgrades.
 * The active slot is kept in m_selectedCharacterButton, and click, drag and button callbacks
 * rewrite slot portraits, mark characters selected in the window, refresh the per-slot dynamic
 * buttons and save the picks. Teleporter ranks decide how many slots are unlocked, and an unlock
 * animation followed by a popup runs when a new slot becomes usable.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// MonoBehaviour that owns the slot grid and routes every slot and list interaction through shared
/// state: the grid's children, their DataHolder payloads and the currently active slot.
/// </summary>
public class SectorCharacterSelect : MonoBehaviour
{
	public enum CharacterSelectType
	{
		Monsters,
		Creeplings,
	}

	public UIGrid							m_selectedCharactersGrid;
	public Transform						m_characterListTrans;

	public NGUITexture						m_emptyMonsterPortraitIcon;
	public NGUITexture						m_emptyCreeplingPortraitIcon;

	public NGUITexture						m_defaultPortaitOutline;
	public NGUITexture						m_selectedPortaitOutline;

	/// <summary>
	/// Delay in seconds before CheckTeleporterUpgrade runs, so the slot unlock animation starts
	/// after the screen has built.
	/// </summary>
	public float							m_waitTimeToShowSlotUnlock = 1f;
	public UIPopupController				m_slot2UnlockPopup;
	public UIPopupController				m_slot3UnlockPopup;

	private Transform						m_selectedCharsGridTrans;
	private CharacterSelectionWindow		m_characterSelectionWindow;
	private CharacterSelectType				m_characterType					= CharacterSelectType.Monsters;
	/// <summary>
	/// Slot currently targeted by list picks and outlined; null while no slot is active, which also
	/// hides the clear-slot buttons.
	/// </summary>
	private GameObject						m_selectedCharacterButton;
	private EquipmentDataInstance 	m_teleporterInstance;
	/// <summary>
	/// Cached locked-slot tooltip text, rebuilt only when the tooltip moves to a different slot.
	/// </summary>
	private string							m_tooltipDisplayText;

	public CharacterSelectionWindow CharacterSelectWindow
	{
		get { return m_characterSelectionWindow; }
	}

#region Initialization
	/// <summary>
	/// Removes the teleporter subscription added in Initialize, so a destroyed component is not
	/// called back after an upgrade.
	/// </summary>
	private void OnDestroy()
	{
		Tooltip.DestroyTooltip();

		if (m_teleporterInstance != null)
		{
			m_teleporterInstance.OnEquipmentUpgradeComplete -= OnTeleporterUpgraded;
		}
	}

	/// <summary>
	/// The window is created before the slots because InitializeMonsters marks characters as
	/// selected in it. Only the Monsters type builds slots here.
	/// </summary>
	public void Initialize(CharacterSelectType a_characterType)
	{
		m_characterType = a_characterType;
		m_selectedCharsGridTrans = m_selectedCharactersGrid.transform;

		CreateCharacterSelectWindow();

		// initialize the slot grid
		if (m_characterType == CharacterSelectType.Monsters)
		{
			InitializeMonsters();
		}

		// Picks the first empty unlocked slot, since no slot is active yet.
		AutoSelectNextOpenSlot();

		m_teleporterInstance = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(MonsterClient.Instance.MonsterTeleporter.m_teleporterEquipment);
		if (m_teleporterInstance != null)
		{
			m_teleporterInstance.OnEquipmentUpgradeComplete += OnTeleporterUpgraded;
		}
	}

	/// <summary>
	/// Works out the three starting picks, builds one button per slot (locked, empty or portrait),
	/// saves the picks and schedules the delayed unlock check.
	/// </summary>
	private void InitializeMonsters()
	{
		PlayerDataManager playerDataManager = MonsterClient.Instance.PlayerDataManager;

		MonsterDataTemplate[] currentMonsters = MonsterClient.Instance.SelectedMonsterTemplates;

		// use the previous monsters if for some reason the selected monsters are null
		if (currentMonsters == null || currentMonsters.Length != 3)
		{
			// A missing or wrongly sized selection falls back to three empty entries so the slot
			// loop below can always index 0..2.
			currentMonsters = new MonsterDataTemplate[3];
		}
		// Previous monsters override the current picks by index; an unpurchased one clears that
		// slot and a missing instance leaves the entry as it was.
		if (playerDataManager.PreviousMonsters != null)
		{
			for (int i = 0; i < playerDataManager.PreviousMonsters.Length; i++)
			{
				MonsterDataInstance monsterDataInstance = playerDataManager.GetMonsterDataInstance(playerDataManager.PreviousMonsters[i]);
				if (playerDataManager.PreviousMonsters[i] != null && monsterDataInstance != null)
				{
					MonsterDataTemplate monsterDataTemplate = monsterDataInstance.MonsterDataTemp;
					if (monsterDataInstance.Purchased)
					{
						currentMonsters[i] = monsterDataTemplate;
					}
					else
					{
						currentMonsters[i] = null;
					}
				}
			}
		}

		// create the character button at the correct slot
		int monsterSlots = MonsterClient.Instance.MonsterTeleporter.MonsterSlots;
		// A slot unlocked but not yet seen is built locked here so CheckTeleporterUpgrade can
		// animate it open. Example: MonsterSlots 2 with an unseen unlock gives monsterSlots 1, so
		// slots 1 and 2 start locked and slot 1 is animated later.
		if (MonsterClient.Instance.MonsterTeleporter.HasUnseenSlotUnlock())
		{
			monsterSlots--;
		}
		for (int i = 0; i < 3; i++)
		{
			bool bLocked = i >= monsterSlots;

			MonsterDataTemplate monsterDataTemplate = currentMonsters[i];
			GameObject buttonObj;
			if (monsterDataTemplate == null || bLocked)
			{
				if (bLocked)
				{
					// Slot numbers passed here are 1-based, so index 2 asks which teleporter rank
					// grants the third slot; that rank becomes the slot's data and is what the
					// locked tooltip shows.
					int teleporterRankNeeded = GetTeleporterRankNeeded(i + 1, CharacterSelectType.Monsters);

					buttonObj = CreateEmptyMonsterSlot(m_selectedCharsGridTrans, OnCharacterButton, teleporterRankNeeded);
					UIUtils.SetMonoBehaviorEnabled<UISprite>(buttonObj, "sprite_character_lock", true);
				}
				else
				{
					buttonObj = CreateEmptyMonsterSlot(m_selectedCharsGridTrans, OnCharacterButton);

					// Only unlocked slots get the drag component; locked slots receive it when
					// their unlock animation completes.
					buttonObj.GetOrAddComponent<CharacterSlotDragDropItem>();
				}
			}
			else
			{
				MonsterDataInstance monsterDataInstance = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(monsterDataTemplate);
				buttonObj = CharacterSelectionWindow.CreateCharacterPortraitButton(	monsterDataInstance
					, m_selectedCharsGridTrans
					, CharacterSelectionWindow.PORTRAIT_DEFAULT_SCALE
					, OnCharacterButton );
				buttonObj.GetOrAddComponent<CharacterSlotDragDropItem>();
				// Marks the monster as in use in the list so it cannot be placed twice.
				m_characterSelectionWindow.SetCharacterSelected(monsterDataInstance, true);
				RemoveDynamicButton(buttonObj);
			}
		}

		SaveSelectedCharacters();

		// Invoked by method name, so renaming CheckTeleporterUpgrade needs this string changed
		// too.
		Invoke("CheckTeleporterUpgrade", m_waitTimeToShowSlotUnlock);
	}
	private void CreateCharacterSelectWindow()
	{
		// Characters already sitting in grid slots are passed as an exclude list when the monster
		// list window is built.
		List<CharacterDataInstance> excludeList = new List<CharacterDataInstance>();
		for (int i = 0; i < m_selectedCharsGridTrans.childCount; ++i)
		{
			GameObject currentObj = m_selectedCharsGridTrans.GetChild(i).gameObject;
			if (currentObj == null)
			{
				continue;
			}

			var data = currentObj.GetComponent<DataHolder>();
			CharacterDataInstance characterDataInstance = data.m_data as CharacterDataInstance;
			excludeList.Add(characterDataInstance);
		}

		if (m_characterType == CharacterSelectType.Monsters)
		{
			m_characterSelectionWindow = CharacterSelectionWindow.CreateMonsterSelectWindow(m_characterListTrans, OnMonsterSelectedCallback, excludeList);
		}
	}
#endregion

#region Dynamic Buttons
	/// <summary>
	/// Waits one frame before refreshing so the list window has finished resetting its own entries;
	/// callers start it as a coroutine to stay out of their current call stack.
	/// </summary>
	private IEnumerator UpdateDynamicButtonsNextFrame(bool a_forceRemove = false, bool a_hideStatusIcon = true)
	{
		// wait until the character window resets its list.( its on a 1 frame delay for some reason )
		yield return 0;

		// then update the slot dyamic buttons
		UpdateSelectedCharactersDynamicButtons(a_forceRemove, a_hideStatusIcon);
	}
	/// <summary>
	/// Per slot: an empty slot or a forced refresh gets no dynamic button, a filled slot gets none
	/// while no slot is active, and otherwise a clear-slot button. The status icon shows the slot's
	/// monster only when a_hideStatusIcon is false.
	/// </summary>
	private void UpdateSelectedCharactersDynamicButtons(bool a_forceRemove = false, bool a_hideStatusIcon = true)
	{
		for (int i = 0; i < m_selectedCharsGridTrans.childCount; ++i)
		{
			GameObject currentObj = m_selectedCharsGridTrans.GetChild(i).gameObject;
			if (currentObj == null)
			{
				continue;
			}

			var data = currentObj.GetComponent<DataHolder>();
			MonsterDataInstance monsterDataInstance = data.m_data as MonsterDataInstance;

			// INIT BUTTON
			if (monsterDataInstance == null || a_forceRemove)
			{
				RemoveDynamicButton(currentObj);
			}

			// WAITING SELECTION OF MONSTER
			else if (m_selectedCharacterButton == null)
			{
				RemoveDynamicButton(currentObj);
			}

			// SELECTION OF SWAP/SELECT-EMPTY
			else
			{
				AddClearSlotDynamicButton(currentObj);
			}

			// UPDATE THE STATUS ICON IF THE SET TO
			CharacterSelectionWindow.UpdatePortaitButtonStatusIcon(currentObj, (!a_hideStatusIcon) ? monsterDataInstance : null );
		}
	}
	private void RemoveDynamicButton(GameObject a_portraitButton)
	{
		CharacterSelectionWindow.UpdateDynamicButton(a_portraitButton, CharacterSelectionWindow.DynamicButtonType.None, null);
	}
	private void AddClearSlotDynamicButton(GameObject a_portraitButton)
	{
		CharacterSelectionWindow.UpdateDynamicButton(a_portraitButton, CharacterSelectionWindow.DynamicButtonType.ClearSlot, OnClearSlot);
	}
	private void AddSwapDynamicButton(GameObject a_portraitButton)
	{
		CharacterSelectionWindow.UpdateDynamicButton(a_portraitButton, CharacterSelectionWindow.DynamicButtonType.Swap, OnSwapSlot);
	}

#endregion

#region Character Data & Selection
	/// <summary>
	/// Grid order maps to team position: child 0 is center, 1 is left and 2 is right. Empty or
	/// non-monster slots are saved as null.
	/// </summary>
	private void SaveSelectedCharacters()
	{
		if (m_characterType == CharacterSelectType.Monsters)
		{
			MonsterDataTemplate monsterCenter = null;
			MonsterDataTemplate monsterLeft = null;
			MonsterDataTemplate monsterRight = null;
			for ( int i = 0; i < m_selectedCharsGridTrans.childCount; ++i )
			{
				var charObj = m_selectedCharsGridTrans.GetChild(i).gameObject;
				if ( charObj == null )
				{
					continue;
				}

				var data = charObj.GetComponent<DataHolder>();
				if ( data == null )
				{
					continue;
				}

				MonsterDataInstance monsterDataInstance = data.m_data as MonsterDataInstance;
				if ( monsterDataInstance == null )
				{
					continue;
				}

				if (i == 0)
				{
					monsterCenter = monsterDataInstance.MonsterDataTemp;
				}
				else if (i == 1)
				{
					monsterLeft = monsterDataInstance.MonsterDataTemp;
				}
				else if (i == 2)
				{
					monsterRight = monsterDataInstance.MonsterDataTemp;
				}
			}

			MonsterClient.Instance.SetSelectedMonsterTemplates( monsterCenter, monsterLeft, monsterRight );
		}
	}
	/// <summary>
	/// Searches forward from the slot after the active one, wrapping to the start, for an unlocked
	/// slot whose data is not a character. Example: three slots with slot 1 active checks 2, then
	/// wraps to 0, and stops on reaching 1. With no active slot it checks 0, 1, 2 without wrapping.
	/// </summary>
	private void AutoSelectNextOpenSlot()
	{
		int slotStartIndex = 0;
		int slotEndIndex = m_selectedCharsGridTrans.childCount;
		if ( m_selectedCharacterButton != null )
		{
			for (int i = 0; i < m_selectedCharsGridTrans.childCount; ++i)
			{
				GameObject currentObj = m_selectedCharsGridTrans.GetChild(i).gameObject;
				if (m_selectedCharacterButton == currentObj)
				{
					// found our start index, begin the search in the next index
					slotStartIndex = i + 1;
					// The active slot itself is the end marker, so it is never reselected by the
					// search.
					slotEndIndex = i;
					break;
				}
			}
		}
		for (int i = slotStartIndex; i != slotEndIndex; ++i)
		{
			// wrap around
			if ( i >= m_selectedCharsGridTrans.childCount  )
			{
				i = 0;
			}

			// cant find any empty slots..
			if (i == slotEndIndex)
			{
				return;
			}

			GameObject currentObj = m_selectedCharsGridTrans.GetChild(i).gameObject;

			// is looked?
			UISprite lockTexture = currentObj.GetComponentWithName<UISprite>("sprite_character_lock");
			// Locked slots are skipped even though they hold no character.
			if (lockTexture.enabled)
			{
				continue;
			}

			DataHolder monsterData = currentObj.GetComponent<DataHolder>();
			// A slot is chosen only when it has a DataHolder and that DataHolder does not hold a
			// character, so an empty slot with null data qualifies.
			if (monsterData == null || monsterData.m_data is CharacterDataInstance)
			{
				continue;
			}
			SetSelectedCharacter(currentObj);
			break;
		}
	}
	/// <summary>
	/// Makes a slot active: moves the outline, resizes the list window and refreshes dynamic
	/// buttons. Clicking the already active slot does nothing.
	/// </summary>
	private void SetSelectedCharacter( GameObject a_portraitButton )
	{
		DataHolder data = a_portraitButton.GetComponent<DataHolder>();
		if (data == null)
		{
			return;
		}

		MonsterDataInstance monData = a_portraitButton.GetComponent<DataHolder>().m_data as MonsterDataInstance;

		// An int payload marks a locked slot; it shows a tooltip with the stored number and the
		// slot is never made active.
		if (data.m_data is int)
		{
			if (m_tooltipDisplayText == null || !Tooltip.IsSameTarget(a_portraitButton.transform))
			{
					int chapterToUnlock = (int)data.m_data;
					L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
					madlibBlock.AddArg(Constants.TOKEN_COUNT, chapterToUnlock);
					m_tooltipDisplayText = MonsterClient.Instance.SectorConstants.m_tooltipCharacterSelectLocked.GetStringWithFormat(madlibBlock);
			}
			Tooltip.ShowTooltip(a_portraitButton.transform, m_tooltipDisplayText, false);	// show the tooltip
			return;
		}

		if (m_selectedCharacterButton == a_portraitButton)
		{
			return;
		}

		// The old outline is removed before the field changes because the outline helpers act on
		// m_selectedCharacterButton.
		if (m_selectedCharacterButton != null && a_portraitButton != m_selectedCharacterButton)
		{
			RemoveSelectionOutline(m_selectedCharacterButton);
		}

		m_selectedCharacterButton = a_portraitButton;
		AddSelectionOutline(m_selectedCharacterButton);

		m_characterSelectionWindow.UpdateWindowSize();

		// update the dynamic buttons
		UpdateSelectedCharactersDynamicButtons();
	}
#endregion

#region Teleporter Logic
	/// <summary>
	/// Plays the unlock animation for the newest unlocked slot once the delay has passed; returns
	/// quietly if the client is gone or no unlock is waiting.
	/// </summary>
	private void CheckTeleporterUpgrade()
	{
		if (!MonoSingleton<BaseClient>.HasInstance)
		{
			return;
		}

		MonsterTeleporter monsterTeleporter = MonsterClient.Instance.MonsterTeleporter;
		if (monsterTeleporter == null)
		{
			return;
		}

		if (!monsterTeleporter.HasUnseenSlotUnlock())
		{
			return;
		}

		// MonsterSlots is a count, so the newest unlocked slot is at index MonsterSlots - 1; for
		// example 3 slots animates child 2.
		int unlockedSlot = MonsterClient.Instance.MonsterTeleporter.MonsterSlots - 1;
		Transform characterSlotButton = m_selectedCharsGridTrans.GetChild(unlockedSlot);

		CharacterSelectionWindow.PlayUnlockAnimation(characterSlotButton.gameObject, delegate()
		{
			OnUnlockSlotAnimationComplete(characterSlotButton.gameObject);
		});
	}
	/// <summary>
	/// A drop target counts as a slot only if it is one of the grid children and its lock sprite
	/// exists and is either disabled or fully transparent.
	/// </summary>
	private bool IsValidCharacterSlot(GameObject a_buttonObj)
	{
		for ( int i = 0; i < m_selectedCharsGridTrans.childCount; ++i )
		{
			GameObject currentObj = m_selectedCharsGridTrans.GetChild(i).gameObject;
			if (currentObj == null || a_buttonObj != currentObj )
			{
				continue;
			}

			// locked equates to invalid
			UISprite lockTexture = currentObj.GetComponentWithName<UISprite>("sprite_character_lock");
			return (lockTexture != null && (!lockTexture.enabled || lockTexture.alpha == 0));
		}
		return false;
	}
	/// <summary>
	/// Walks the teleporter ranks that have an upgrade, adding MonsterSlotModifier rewards, and
	/// returns the 1-based count of such ranks once the total reaches a_slot. Example: slot rewards
	/// 1, 0, 1, 1 with a_slot 3 totals 1, 1, 2, 3 and returns 4. If the total never reaches a_slot,
	/// the number of counted ranks is returned; -1 means no teleporter equipment.
	/// </summary>
	private int GetTeleporterRankNeeded(int a_slot, CharacterSelectType a_characterType)
	{
		if (MonsterClient.Instance.MonsterTeleporter == null || MonsterClient.Instance.MonsterTeleporter.m_teleporterEquipment == null)
		{
			return -1;
		}

		int newSlots = 0;
		int rankIndex = 0;
		foreach (EquipmentRankData rankData in MonsterClient.Instance.MonsterTeleporter.m_teleporterEquipment.m_ranks)
		{
			// next rank
			if (rankData == null || rankData.m_equipmentUpgrade == null)
			{
				continue;
			}

			++rankIndex;

			// find the rewards for each teleporter rank up
			foreach (EquipmentModifier equipmentModifier in rankData.m_equipmentUpgrade.m_rewardList)
			{
				if (a_characterType == CharacterSelectType.Monsters)
				{
					var monsterSlotModifier = equipmentModifier as MonsterSlotModifier;
					if (monsterSlotModifier != null)
					{
						newSlots += monsterSlotModifier.m_slotsToAdd;
					}
				}
			}

			if (newSlots >= a_slot)
			{
				break;
			}
		}

		return rankIndex;
	}
#endregion

#region Control Callbacks
	/// <summary>
	/// Empties the dragged slot as soon as the drag begins; OnSelectedCharDragEnd either refills
	/// it, swaps it or leaves it empty.
	/// </summary>
	public void OnSelectedCharDragStart( GameObject a_draggingSlot )
	{
		m_characterSelectionWindow.UpdateMonsterStatObject(a_draggingSlot);
		ConvertToEmptyMonsterSlot(a_draggingSlot);
	}
	/// <summary>
	/// Resolves what the slot was dropped on, then swaps with another slot, swaps with an unused
	/// list character, deselects when dropped anywhere inside the list window, or otherwise
	/// restores the dragged character.
	/// </summary>
	public void OnSelectedCharDragEnd( GameObject a_draggingSlot, CharacterDataInstance a_draggingChar, GameObject a_objectDroppedOn )
	{
		// invalid drop - reset
		bool resetSlotCharacter = a_objectDroppedOn == null;
		if (!resetSlotCharacter)
		{
			// data is stored in 2 spots, the dragdropobject or the dropobject...
			CharacterDataInstance droppedMonster = null;
			DataHolder droppedObjData = a_objectDroppedOn.GetComponent<DataHolder>();
			if (droppedObjData != null)
			{
				// 1. data on typical gameobject
				droppedMonster = droppedObjData.m_data as CharacterDataInstance;

				// 2. is storage is on the gameobject ( typcial case for uiwidgets )
				if (droppedMonster == null)
				{
					// When the DataHolder holds a GameObject, the character and the real drop
					// target come from that object's DataHolder.
					var gameObjectData = droppedObjData.m_data as GameObject;
					if (gameObjectData != null)
					{
						DataHolder gameObjectDataHolder = gameObjectData.GetComponent<DataHolder>();
						if (gameObjectDataHolder)
						{
							droppedMonster = gameObjectDataHolder.m_data as CharacterDataInstance;
							a_objectDroppedOn = gameObjectData;
						}
					}
				}
			}

			if (IsValidCharacterSlot(a_objectDroppedOn))
			{
				SwapSlots(a_draggingSlot, a_draggingChar, a_objectDroppedOn, droppedMonster);
			}
			else if (m_characterSelectionWindow.IsValidGridCharacter(droppedMonster) && !m_characterSelectionWindow.IsSelectedCharacter(droppedMonster))
			{
				SwapWithGridCharacter(a_draggingSlot, a_draggingChar, a_objectDroppedOn, droppedMonster);
			}
			else if (NGUITools.FindInParents<CharacterSelectionWindow>(a_objectDroppedOn) != null)
			{
				StartCoroutine(UpdateDynamicButtonsNextFrame());	// update the selected monster icons, not in the current call stack of this function...

				// dragged to the window, de-select the character
				m_characterSelectionWindow.SetCharacterSelected(a_draggingChar, false);

				SaveSelectedCharacters();
				AudioManager.Instance().Play(MonsterClient.Instance.ClientConstants.m_deselectMonsterSound.m_soundGroup);
			}
			else
			{
				resetSlotCharacter = true;
			}
		}

		// reset the monster if we didnt do something above
		if (resetSlotCharacter)
		{
			// Puts the dragged character back into its slot. The status icon stays hidden while a
			// slot is active, matching the refresh that runs with an active slot.
			CharacterSelectionWindow.UpdatePortraitButton(a_draggingSlot, a_draggingChar, a_draggingChar);

			bool dynamicButtonVisible = m_selectedCharacterButton != null;
			bool hideStatusIcon = dynamicButtonVisible;
			StartCoroutine(UpdateDynamicButtonsNextFrame(false, hideStatusIcon));

			AudioManager.Instance().Play(MonsterClient.Instance.ClientConstants.m_invalidSelectSound.m_soundGroup);
		}
	}

	/// <summary>
	/// Pressing a list entry only updates the stat panel.
	/// </summary>
	public void OnDragDropGridCharacterPressed( GameObject a_pressedObject )
	{
		m_characterSelectionWindow.UpdateMonsterStatObject(a_pressedObject);
	}
	public void OnDragDropGridCharacterStart( GameObject a_draggingObject )
	{
		m_characterSelectionWindow.SetMonsterButtonSelected(a_draggingObject, true);
		m_characterSelectionWindow.UpdateMonsterStatObject(a_draggingObject);
	}
	/// <summary>
	/// Handles a list entry dropped on the grid. It returns true only when the drop landed on an
	/// unlocked slot and the swap ran; every failure plays the invalid sound and clears the entry's
	/// selected state.
	/// </summary>
	public bool OnDragDropGridCharacterEnd( GameObject a_draggingObject, GameObject a_objectDroppedOn )
	{
		if (a_draggingObject == null || a_objectDroppedOn == null)
		{
			AudioManager.Instance().Play(MonsterClient.Instance.ClientConstants.m_invalidSelectSound.m_soundGroup);
			m_characterSelectionWindow.SetMonsterButtonSelected(a_draggingObject, false);
			return false;
		}

		// if the object is a image, the parent holds the data
		DataHolder droppedObjData = a_objectDroppedOn.GetComponent<DataHolder>();
		if (droppedObjData)
		{
			// A DataHolder holding a GameObject points to the slot itself, so the drop target is
			// replaced with it.
			var gameObjectData = droppedObjData.m_data as GameObject;
			if (gameObjectData != null)
			{
				a_objectDroppedOn = gameObjectData;
			}
		}

		if (!IsValidCharacterSlot(a_objectDroppedOn))
		{
			AudioManager.Instance().Play(MonsterClient.Instance.ClientConstants.m_invalidSelectSound.m_soundGroup);
			m_characterSelectionWindow.SetMonsterButtonSelected(a_draggingObject, false);
			return false;
		}

		CharacterDataInstance draggingChar = a_draggingObject.GetComponent<DataHolder>().m_data as CharacterDataInstance;
		CharacterDataInstance selectedChar = a_objectDroppedOn.GetComponent<DataHolder>().m_data as CharacterDataInstance;
		// The dropped-on slot takes the dragged list character, and the slot's previous character
		// is deselected in the list.
		SwapWithGridCharacter(a_objectDroppedOn, selectedChar, a_draggingObject, draggingChar);
		return true;
	}

	/// <summary>
	/// Shared click handler for all slot buttons; it reads the clicked button from
	/// UIButton.current, so it works only inside an NGUI button callback.
	/// </summary>
	private void OnCharacterButton()
	{
		m_characterSelectionWindow.UpdateMonsterStatObject(UIButton.current.gameObject);

		SetSelectedCharacter(UIButton.current.gameObject);
	}
	/// <summary>
	/// A null button means the list window closed. Unpurchased monsters open the shop instead of
	/// being placed.
	/// </summary>
	private void OnMonsterSelectedCallback( GameObject a_portraitButton, bool a_playFanfare )
	{
		if (a_portraitButton == null)
		{
			OnCharacterSelectWindowClosed();
			return;
		}

		MonsterDataInstance clickedCharacter = a_portraitButton.GetComponent<DataHolder>().m_data as MonsterDataInstance;
		if (!clickedCharacter.Purchased)
		{
			ShopWindow.OpenShop("Monster", clickedCharacter.MonsterDataTemp);
		}
		else
		{
			OnCharacterSelectedCallback(a_portraitButton, a_playFanfare);
		}
	}
	/// <summary>
	/// Places the clicked list character into the active slot. Nothing happens with no active slot
	/// or when the character is already in a slot.
	/// </summary>
	private void OnCharacterSelectedCallback(GameObject a_portraitButton, bool a_playFanfare = false)
	{
		if (a_portraitButton == null)
		{
			OnCharacterSelectWindowClosed();
			return;
		}

		if (m_selectedCharacterButton == null)
		{
			return;
		}

		CharacterDataInstance clickedCharacter = a_portraitButton.GetComponent<DataHolder>().m_data as CharacterDataInstance;

		// is already swapped in, do nothing...
		if (m_characterSelectionWindow.IsSelectedCharacter(clickedCharacter))
		{
			return;
		}

		// get the selected character
		CharacterDataInstance selectedChar = m_selectedCharacterButton.GetComponent<DataHolder>().m_data as CharacterDataInstance;

		SwapWithGridCharacter(m_selectedCharacterButton, selectedChar, a_portraitButton, clickedCharacter);

		if (a_playFanfare)
		{
			UIUtils.PlayPrefabEffect("UI/UI_CharacterPortrait_Fanfare1", m_selectedCharacterButton);
		}
	}

	/// <summary>
	/// Clears the active slot and forces every dynamic button off while showing status icons.
	/// </summary>
	private void OnCharacterSelectWindowClosed()
	{
		RemoveSelectionOutline(m_selectedCharacterButton);
		m_selectedCharacterButton = null;

		// remove the dynamic button
		UpdateSelectedCharactersDynamicButtons(true, a_hideStatusIcon : false);
	}

	/// <summary>
	/// The clear-slot button's DataHolder holds its slot, which gives this callback both the button
	/// and the slot's character.
	/// </summary>
	private void OnClearSlot()
	{
		var data = UIButton.current.GetComponent<DataHolder>();
		GameObject slotButton = data.m_data as GameObject;		// get the character from the ClearSlot button since this call has control over both objects
		CharacterDataInstance selectedChar = slotButton.GetComponent<DataHolder>().m_data as CharacterDataInstance;

		m_characterSelectionWindow.SetCharacterSelected(selectedChar, false);

		if (m_characterType == CharacterSelectType.Monsters)
		{
			ConvertToEmptyMonsterSlot(slotButton);
			AudioManager.Instance().Play(MonsterClient.Instance.ClientConstants.m_deselectMonsterSound.m_soundGroup);
		}
		else if (m_characterType == CharacterSelectType.Creeplings)
		{
			ConvertToEmptyCreeplingSlot(slotButton);
		}

		// if there is no selected object, select this one...
		if (m_selectedCharacterButton == null)
		{
			SetSelectedCharacter(slotButton);	// reset the clicked object
		}

		SaveSelectedCharacters();
	}
	/// <summary>
	/// Swaps the character of the slot owning the pressed button with the active slot's character;
	/// it needs an active slot.
	/// </summary>
	private void OnSwapSlot()
	{
		var data = UIButton.current.GetComponent<DataHolder>();
		GameObject characterButton = data.m_data as GameObject;		// get the character from the ClearSlot button since this call has control over both objects

		var charData = characterButton.GetComponent<DataHolder>();
		CharacterDataInstance characterClicked = charData.m_data as CharacterDataInstance;

		var monsterData = m_selectedCharacterButton.GetComponent<DataHolder>();
		CharacterDataInstance selectedCharacter = monsterData.m_data as CharacterDataInstance;

		// rearrange the slots
		SwapSlots(characterButton, characterClicked, m_selectedCharacterButton, selectedCharacter);
	}

	/// <summary>
	/// Exchanges the contents of two slots. If the second slot is empty, the first is cleared using
	/// the second slot's current icon sprite, and the second takes the first slot's character.
	/// Picks are saved before the dynamic buttons refresh on the next frame.
	/// </summary>
	private void SwapSlots(GameObject a_slot1, CharacterDataInstance a_slot1Char, GameObject a_slot2, CharacterDataInstance a_slot2Char)
	{
		// rearrange the slots
		if (a_slot2Char == null)
		{
			var emptyIcon = NGUITexture.FromSprite(a_slot2, "sprite_character_icon");
			CharacterSelectionWindow.ClearPortraitButton(a_slot1, emptyIcon, null);
		}
		else
		{
			CharacterSelectionWindow.UpdatePortraitButton(a_slot1, a_slot2Char);
		}
		CharacterSelectionWindow.UpdatePortraitButton(a_slot2, a_slot1Char);

		AudioManager.Instance().Play(MonsterClient.Instance.ClientConstants.m_swapMonsterPositionSound.m_soundGroup);

		SaveSelectedCharacters();

		StartCoroutine(UpdateDynamicButtonsNextFrame());	// update the selected monster icons, not in the current call stack of this function...
	}
	/// <summary>
	/// The slot's previous character is deselected before the new one is marked selected, so the
	/// list always reflects which characters are in slots. Selection then moves on to the next open
	/// slot before buttons refresh and picks are saved.
	/// </summary>
	private void SwapWithGridCharacter( GameObject a_slot, CharacterDataInstance a_slotChar, GameObject a_gridButton, CharacterDataInstance a_gridChar )
	{
		// de-select the swapped character
		if (a_slotChar != null)
		{
			m_characterSelectionWindow.SetCharacterSelected(a_slotChar, false);
		}

		CharacterSelectionWindow.UpdatePortraitButton(a_slot, a_gridChar, a_gridChar);

		AudioManager.Instance().Play(MonsterClient.Instance.ClientConstants.m_selectMonsterSound.m_soundGroup);

		// select the character in the slot
		m_characterSelectionWindow.SetCharacterSelected(a_gridChar, true);

		// auto select the slot beside it
		AutoSelectNextOpenSlot();

		// update the selected monster icons, not in the current call stack of this function...
		UpdateSelectedCharactersDynamicButtons();

		// save the newly selected characters
		SaveSelectedCharacters();
	}

	/// <summary>
	/// Recounts teleporter slots after an upgrade and animates every slot within the new count that
	/// still shows an enabled lock. Example: three slots, new count 2, slot 1 still locked, so slot
	/// 1 animates.
	/// </summary>
	private void OnTeleporterUpgraded()
	{
		MonsterTeleporter monsterTeleporter = MonsterClient.Instance.MonsterTeleporter;
		monsterTeleporter.UpdateSlots();

		int newSlotAmount = (m_characterType == CharacterSelectType.Monsters) ? monsterTeleporter.MonsterSlots : monsterTeleporter.CreeplingSlots;
		NGUITexture a_emptyIcon = (m_characterType == CharacterSelectType.Monsters) ? m_emptyMonsterPortraitIcon : m_emptyCreeplingPortraitIcon;
		for (int i = 0; i < Mathf.Min(m_selectedCharsGridTrans.childCount, newSlotAmount); ++i)
		{
			GameObject characterButton = m_selectedCharsGridTrans.GetChild(i).gameObject;
			var lockIconObj = characterButton.GetComponentWithName<UISprite>("sprite_character_lock", false);	// just get the first bg icon for now...
			if (lockIconObj && lockIconObj.enabled)
			{
				CharacterSelectionWindow.PlayUnlockAnimation(characterButton, delegate()
				{
					OnUnlockSlotAnimationComplete(characterButton);
				});
			}
		}
	}
	/// <summary>
	/// Finishes an unlock: clears the unseen upgrade flag and saves equipment data, clears the
	/// slot's data so the stored rank no longer marks it locked, shows the popup for the new slot
	/// count and makes the slot draggable.
	/// </summary>
	private void OnUnlockSlotAnimationComplete(GameObject a_unlockedSlot)
	{
		if (a_unlockedSlot == null)
		{
			return;
		}

		MonsterTeleporter monsterTeleporter = null;
		if (MonoSingleton<BaseClient>.HasInstance)
		{
			monsterTeleporter = MonsterClient.Instance.MonsterTeleporter;
			if (monsterTeleporter != null && monsterTeleporter.TeleporterDataInstance != null)
			{
				monsterTeleporter.TeleporterDataInstance.HasUnseenUIGenericUpgrade = false;
				MonsterClient.Instance.PlayerDataManager.SaveAllEquipmentData();
			}
		}

		// remove the populated tag if its still on this button
		var monsterSlot = a_unlockedSlot.GetOrAddComponent<DataHolder>();
		monsterSlot.m_data = null;

		// show popup
		if (monsterTeleporter != null)
		{
			UIPopupController popup = null;
			// Only counts of 2 or 3 have a popup; any other count shows none.
			if (monsterTeleporter.MonsterSlots == 2)
			{
				popup = m_slot2UnlockPopup;
			}
			else if (monsterTeleporter.MonsterSlots == 3)
			{
				popup = m_slot3UnlockPopup;
			}
			if (popup != null)
			{
				popup.gameObject.SetActive(true);
				popup.ForceStart();
			}
		}

		// add the drag drop component
		a_unlockedSlot.GetOrAddComponent<CharacterSlotDragDropItem>();
	}
#endregion

#region Character Portraits
	// monsters
	private GameObject CreateEmptyMonsterSlot(Transform a_parent, EventDelegate.Callback a_callback, object a_dataToHold = null)
	{
		return CreateEmptySlot(a_parent, a_callback, m_emptyMonsterPortraitIcon, a_dataToHold);
	}
	private void ConvertToEmptyMonsterSlot(GameObject a_portraitButton)
	{
		ConvertToEmptySlot(a_portraitButton, m_emptyMonsterPortraitIcon);
	}

	// creeplings
	private GameObject CreateEmptyCreeplingSlot(Transform a_parent, EventDelegate.Callback a_callback, object a_dataToHold = null)
	{
		return CreateEmptySlot(a_parent, a_callback, m_emptyCreeplingPortraitIcon, a_dataToHold);
	}
	private void ConvertToEmptyCreeplingSlot(GameObject a_portraitButton)
	{
		ConvertToEmptySlot(a_portraitButton, m_emptyCreeplingPortraitIcon);
	}

	/// <summary>
	/// Builds a slot button with the given empty icon and optional data and starts it with no
	/// dynamic button.
	/// </summary>
	private GameObject CreateEmptySlot(Transform a_parent, EventDelegate.Callback a_callback, NGUITexture a_emptyIcon, object a_dataToHold = null)
	{
		GameObject portraitButton = CharacterSelectionWindow.CreateEmptyButton(
				a_parent
				, CharacterSelectionWindow.PORTRAIT_DEFAULT_SCALE
				, a_emptyIcon
				, a_dataToHold
				, a_callback );
		RemoveDynamicButton(portraitButton);
		return portraitButton;
	}
	/// <summary>
	/// Turns a filled slot back into an empty one, removing its status icon and dynamic button
	/// along with the portrait.
	/// </summary>
	private void ConvertToEmptySlot(GameObject a_portraitButton, NGUITexture a_emptyIcon, object a_dataToHold = null)
	{
		CharacterSelectionWindow.ClearPortraitButton(a_portraitButton, a_emptyIcon, a_dataToHold);
		CharacterSelectionWindow.UpdatePortaitButtonStatusIcon(a_portraitButton, null);

		RemoveDynamicButton(a_portraitButton);
	}
	/// <summary>
	/// Outlines the button in m_selectedCharacterButton, so it must be called after that field is
	/// set.
	/// </summary>
	private void AddSelectionOutline(GameObject a_portraitButton)
	{
		CharacterSelectionWindow.UpdatePortraitButtonSelection(m_selectedCharacterButton, true, m_selectedPortaitOutline);
	}
	/// <summary>
	/// Resets the outline of the button in m_selectedCharacterButton, so it must be called before
	/// that field changes.
	/// </summary>
	private void RemoveSelectionOutline(GameObject a_portraitButton)
	{
		CharacterSelectionWindow.UpdatePortraitButtonSelection(m_selectedCharacterButton, false, m_defaultPortaitOutline);
	}
#endregion
}
