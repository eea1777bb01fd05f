/*
 * Builds and runs a grid window for leveling monsters, where each slot shows a portrait, a name,
 * and either the level-up cost or a max-level notice. InitGrid chooses and orders the monsters,
 * and InitLevelingSlot wires each slot's buttons before UpdateLevelingSlot fills in its labels. A
 * purchase goes OnUpgradeButtonClicked, then DoPurchase's callback OnUpgradePurchased, then the
 * fanfare tween end OnItemCompleteTweenEnd, then the evolution window's close callback
 * OnLevelWindowClosed. The per-slot m_playingUpradeFanfare flag and the two InputLocked flags are
 * set at purchase and cleared only at that last step. The static PreselectedMonster is used up by
 * a single InitGrid call.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LevelingSlotEquipmentBehavior : GridEquipmentBehavior
{
    /// <summary>
    /// Shown when the monster is at its current cap but a higher cap exists; its count token is
    /// filled with the rank number computed in UpdateLevelingSlot.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public LocalizationText m_levelLockedText;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public LocalizationText m_maxLevelText;

    /// <summary>
    /// While a tutorial is active, the MonsterDataTemplate on this prefab picks the only monster
    /// the grid shows.
    /// </summary>
    [AssetRef.Set(AssetRef.PrefabType.InGameAssorted)]
    public AssetRef m_tutorialMonster;

    /// <summary>
    /// InitGrid moves the monster with the same DebugName into the first slot and then resets this
    /// to null, so one assignment affects only the next grid build.
    /// </summary>
    public static MonsterDataInstance PreselectedMonster = null;

    /// <summary>
    /// At the absolute max level, the panel gets the current level as both levels. Otherwise it
    /// gets the current level and the absolute max level.
    /// </summary>
    public override void OnRolloutOpen(CharacterDataInstance character, CharacterRolloutWindow window, UITable infoTable)
    {
        MonsterDataInstance monster = character as MonsterDataInstance;
        if (monster.IsAbsoluteMaxLevel())
        {
            ZoomView.AddStatPanel(monster.Template.m_characterPrefab, infoTable, monster.Level, monster.Level, 0.85f);
        }
        else
        {
            ZoomView.AddStatUpgradePanel(monster.Template.m_characterPrefab, infoTable, monster.Level, monster.GetAbsoluteMaxLevel(), 0.85f);
        }
    }

    /// <summary>
    /// The upgrade cost stored on the current level's data is the price of moving from that level
    /// to the next.
    /// </summary>
    public override int GetCost(CharacterDataInstance character)
    {
        MonsterDataInstance monster = character as MonsterDataInstance;
        SharedMonsterLevelData curLevelData = monster.GetCurrentLevelData();

        // return the cost of the current level because we are going to level up
        return curLevelData.m_upgradeCost;
    }

    /// <summary>
    /// In a tutorial the list holds only the tutorial monster, or nothing if the player has no
    /// instance of it. Otherwise it holds every monster that is both unlocked and purchased.
    /// </summary>
    protected override void InitGrid()
    {
        List<MonsterDataInstance> monsters = new List<MonsterDataInstance>();
        if (UIPopupController.TutorialActive())
        {
            MonsterDataTemplate monster = m_tutorialMonster.GetComponent<MonsterDataTemplate>();
            MonsterDataInstance tutorialMonster = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(monster);
            if (tutorialMonster != null)
            {
                monsters.Add(tutorialMonster);
            }
        }
        else
        {

            foreach (MonsterDataInstance monster in MonsterClient.Instance.PlayerDataManager.MonsterDataMap.Values)
            {
                if (monster.Unlocked && monster.Purchased)
                {
                    monsters.Add(monster);
                }
            }
        }

        // Sorting runs before the preselection swap, so the preselected monster takes slot 0 and
        // the monster it displaces takes its old index.
        monsters.Sort(new MonsterDataInstance.MonsterLevelerComparer());

        if(PreselectedMonster != null)
        {
            // For example, with sorted [A, B, C] and C preselected, i = 2 swaps slots 0 and 2,
            // giving [C, B, A]. A match at i = 0 swaps the slot with itself.
            for (int i = 0; i < monsters.Count; i++)
            {
                if(monsters[i].DebugName == PreselectedMonster.DebugName)
                {
                    MonsterDataInstance monster = monsters[0];
                    monsters[0] = monsters[i];
                    monsters[i] = monster;
                }
            }
            PreselectedMonster = null;
        }

        int count = 0;
        foreach (MonsterDataInstance monster in monsters)
        {
            GameObject uiObject = MonsterClient.Instance.PoolManager.RequestObject(m_uiGridItemPrefab);
            // The counter is zero-padded to three digits, so the eighth item gets the suffix "007"
            // and names follow list order. SortGrid renames items with the same scheme.
            uiObject.name = m_uiGridItemPrefab.name + (count++).ToString("D3");
            InitLevelingSlot(monster, uiObject);
            UIUtils.SetParentKeepLocalTransform(uiObject.transform, m_window.m_mainGrid.transform);
        }

        // Runs once, after every item has been parented under the main grid.
        m_window.RepositionGrid();
    }

    public override void UpdateItems()
    {
        foreach (GridEquipmentWindow.SlotData slot in m_window.GridItems)
        {
            UpdateLevelingSlot(slot);
        }
    }

    /// <summary>
    /// Re-sorts the existing slots without recreating their UI objects. Each sorted monster is
    /// matched back to its slot by reference, renamed with its new index, and the rebuilt list
    /// replaces GridItems before the grid is repositioned.
    /// </summary>
    protected void SortGrid()
    {
        List<MonsterDataInstance> monsters = new List<MonsterDataInstance>();
        foreach (GridEquipmentWindow.SlotData slot in m_window.GridItems)
        {
            monsters.Add(slot.m_character as MonsterDataInstance);
        }

        monsters.Sort(new MonsterDataInstance.MonsterLevelerComparer());

        List<GridEquipmentWindow.SlotData> newGrid = new List<GridEquipmentWindow.SlotData>();

        int count = 0;
        foreach (MonsterDataInstance monster in monsters)
        {
            foreach (GridEquipmentWindow.SlotData slot in m_window.GridItems)
            {
                if (slot.m_character == monster)
                {
                    slot.m_uiObject.name = m_uiGridItemPrefab.name + (count++).ToString("D3");
                    newGrid.Add(slot);
                    break;
                }
            }
        }

        m_window.GridItems = newGrid;
        m_window.RepositionGrid();

    }

    protected void InitLevelingSlot(MonsterDataInstance a_monster, GameObject a_uiObject)
    {
        // The click delegates below capture this one slotData, so the portrait, the main button
        // and the purchase button all act on the same slot.
        GridEquipmentWindow.SlotData slotData = new GridEquipmentWindow.SlotData();
        slotData.m_uiObject = a_uiObject;
        slotData.m_character = a_monster;

        Transform parent = a_uiObject.GetComponentWithName<Transform>("CharacterPortraitParent");
        GameObject portraitButton = CharacterSelectionWindow.CreateCharacterPortraitButton(
            a_monster, 
            parent, 
            CharacterSelectionWindow.PORTRAIT_DEFAULT_SCALE, 
            delegate { m_window.OnGridObjectClicked(slotData); }, 
            m_window.m_mainGridScrollView, 
            null);

        CharacterSelectionWindow.UpdateDynamicButton(portraitButton, CharacterSelectionWindow.DynamicButtonType.None);
        CharacterSelectionWindow.UpdatePortraitButtonSelection(portraitButton, false, m_window.m_defaultPortaitOutline);

        UIButton mainButton = a_uiObject.GetComponent<UIButton>();
        
        EventDelegate.Set(mainButton.onClick, delegate { m_window.OnGridObjectClicked(slotData); });

        // The purchase button is optional. Without it, the slot can be selected but offers no
        // upgrade click.
        UIButton purchaseButton = slotData.m_uiObject.GetComponentWithName<UIButton>("button_purchase");
        if (purchaseButton)
        {
            EventDelegate.Set
                (
                    purchaseButton.onClick,
                    delegate { OnUpgradeButtonClicked(slotData); }
                );
        }

        // Must be assigned before UpdateLevelingSlot, which passes m_portraitButton to
        // UpdatePortraitButton. The slot joins GridItems only after its first update.
        slotData.m_portraitButton = portraitButton;

        UpdateLevelingSlot(slotData);
        m_window.GridItems.Add(slotData);
    }

    protected void UpdateLevelingSlot(GridEquipmentWindow.SlotData a_slot)
    {
        MonsterDataInstance monster = a_slot.m_character as MonsterDataInstance;
        CharacterSelectionWindow.UpdatePortraitButton(a_slot.m_portraitButton, monster);

        UIUtils.SetLabelText(a_slot.m_uiObject, "label_name", monster.LocalizedName);

        // The max-level group is visible only while the monster sits at its current cap.
        UIUtils.SetGameObjectActive(a_slot.m_uiObject, "MaxLevelParent", monster.IsCurrentMaxLevel());
        if (monster.IsCurrentMaxLevel())
        {
            if (monster.IsAbsoluteMaxLevel())
            {
                UIUtils.SetLabelText(a_slot.m_uiObject, "label_maxlevel", m_maxLevelText.Text);
            }
            else
            {
                // Finds the first rank whose MonsterMaxLevelModifier raises the cap above the
                // current one and stores its 1-based position. For example, with rank caps [9, 12,
                // 15] and a current cap of 9, i = 1 matches and the count is 2. If no rank raises
                // the cap, the count stays 0.
                int rankCount = 0;
                for (int i = 0; i < m_ranks.Count; i++)
                {
                    MonsterMaxLevelModifier newMaxLevel = m_ranks[i].m_equipmentUpgrade.GetRewardByType<MonsterMaxLevelModifier>();
                    if (newMaxLevel != null && newMaxLevel.m_newMaxLevel > monster.GetCurrentMaxLevel())
                    {
                        rankCount = i + 1;
                        break;
                    }
                }

                L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
                madlibBlock.AddArg<int>(Constants.TOKEN_COUNT, rankCount);
                UIUtils.SetLabelText(a_slot.m_uiObject, "label_maxlevel", m_levelLockedText.GetStringWithFormat(madlibBlock));
            }

            // The max-level sprite is shown for the absolute cap and the lock sprite for a cap
            // that a rank can still raise.
            UIUtils.SetGameObjectActive(a_slot.m_uiObject, "sprite_maxlevel", monster.IsAbsoluteMaxLevel());
            UIUtils.SetGameObjectActive(a_slot.m_uiObject, "sprite_maxlock", !monster.IsAbsoluteMaxLevel());
        }

        Transform purchaseDetails = a_slot.m_uiObject.GetComponentWithName<Transform>("purchase_details");
        // At the current cap the cost panel is hidden. Otherwise the panel is shown and its cost
        // label is refreshed from GetCost.
        if (monster.IsCurrentMaxLevel())
        {
            purchaseDetails.gameObject.SetActive(false);
        }
        else
        {
            purchaseDetails.gameObject.SetActive(true);
            DisplayLevelUpPurchaseDetails(a_slot);
        }

    }

    protected void DisplayLevelUpPurchaseDetails(GridEquipmentWindow.SlotData a_slotData)
    {
        MonsterDataInstance monster = a_slotData.m_character as MonsterDataInstance;
        UIUtils.SetLabelText(a_slotData.m_uiObject, "label_purchase_cost", GetCost(monster).ToString());
    }

    /// <summary>
    /// Returns without buying if the slot is empty, if any slot is still playing its fanfare, or if
    /// the monster is at its current cap.
    /// </summary>
    protected void OnUpgradeButtonClicked(GridEquipmentWindow.SlotData a_slotData)
    {
        if (a_slotData == null ||
            a_slotData.m_character == null)
        {
            return;
        }

        foreach (GridEquipmentWindow.SlotData eachSlot in m_window.GridItems)
        {
            if (eachSlot.m_playingUpradeFanfare)
            {
                // only one fanfare at a time
                return;
            }
        }

        MonsterDataInstance monster = a_slotData.m_character as MonsterDataInstance;
        if (monster.IsCurrentMaxLevel())
        {
            return;
        }

        // The monster's TemplateID, cast to uint, and the "MonsterLeveling" item type go to
        // DoPurchase with the cost. The button sound plays only when DoPurchase returns true, and
        // the level-up itself waits for the success callback.
        TemplateID monsterID = monster.MonsterDataTemp.m_characterRef.GetComponent<TemplateID>();
        Accounting.Ledger.ItemType itemType = Accounting.Ledger.ItemType.GetItemType("MonsterLeveling");
        if
        (
            CurrencyPurchaseMessageBox.DoPurchase
            (
                GetCost(monster),
                1, //quantity
                PlayerDataManager.ResourceType.RESOURCE_BASIC,
                delegate { OnUpgradePurchased(a_slotData); },
                (uint)monsterID,
                itemType
            )
        )
        {
            AudioManager.Instance().Play(MonsterClient.Instance.ClientConstants.m_monsterLevelUpButtonSound.m_soundGroup);
        }
    }

    /// <summary>
    /// Levels the monster up right away, then sets the fanfare flag and locks input on both this
    /// window and the cave view. OnLevelWindowClosed releases these.
    /// </summary>
    protected void OnUpgradePurchased(GridEquipmentWindow.SlotData a_slotData)
    {
        MonsterDataInstance monster = a_slotData.m_character as MonsterDataInstance;

        monster.LevelUp();
        a_slotData.m_playingUpradeFanfare = true;
        m_window.InputLocked = true;
        MonsterClient.Instance.CaveMan.CaveView.InputLocked = true;

        // Disable cave view raycast and play the fanfare.
        GameObject fanFare = UIUtils.InstantiateFromString("UI/UI_CharacterPortrait_Fanfare1", false);
        UIPanel panel = fanFare.GetOrAddComponent<UIPanel>();
        // During a tutorial the fanfare panel sits two above the tutorial panel depth, so it draws
        // over the tutorial; otherwise it uses depth 5.
        if(UIPopupController.TutorialActive())
        {
            panel.depth = UIPopupController.TUTORIAL_PANEL_DEPTH + 2;
        }
        else
        {
            panel.depth = 5;
        }
        UIUtils.AttachToUICamera(fanFare.transform);
        fanFare.transform.position = a_slotData.m_portraitButton.transform.position;
        // When the last tween in the fanfare group ends, the slot is refreshed and the fanfare
        // object is handed over to be destroyed.
        UIUtils.SetLastTweenCallback(fanFare, TG_ITEM_FANFARE, delegate {
            OnItemCompleteTweenEnd(a_slotData, fanFare);
        }, false); 

        // Reenable to start tween.
        UIUtils.ReenableTweens(a_slotData.m_portraitButton, TG_ITEM_COMPLETE, false, true);
    }

    /// <summary>
    /// Refreshes the slot's labels for the new level, reopens the rollout if this slot is the
    /// selected one, destroys the fanfare, and then opens the evolution window.
    /// </summary>
    public void OnItemCompleteTweenEnd(GridEquipmentWindow.SlotData a_slotData, GameObject a_fanfare)
    {
        if (a_slotData == null ||
            a_slotData.m_character == null)
        {
            return;
        }

        UpdateLevelingSlot(a_slotData);

        // Update the roll out, we need a bool that tells us if it should reopen.
        if (m_window.SelectedSlot.m_character == (a_slotData.m_character as CharacterDataInstance))
        {
            m_window.OpenRollout(a_slotData.m_character, true);
        }

        Destroy(a_fanfare);

        MonsterDataInstance mon = a_slotData.m_character as MonsterDataInstance;
        // Checks IsNewTierLevel against the level just reached. Input stays locked until this
        // window's close callback runs.
        MonsterEvolutionWindow.Open(mon, mon.IsNewTierLevel(mon.Level), delegate { OnLevelWindowClosed(a_slotData); });
    }

    /// <summary>
    /// Ends the purchase sequence by clearing the slot's fanfare flag, which lets the next upgrade
    /// click through, and unlocking input on both views.
    /// </summary>
    private void OnLevelWindowClosed(GridEquipmentWindow.SlotData a_slotData)
    {
        a_slotData.m_playingUpradeFanfare = false;
        m_window.InputLocked = false;
        MonsterClient.Instance.CaveMan.CaveView.InputLocked = false;
    }
}
