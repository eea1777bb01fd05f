using Accounting;
using Platform.Logging;
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Behavior attached to equipment with a grid of toggles for cloning creepling blueprints.
/// </summary>
public class CloningSlotEquipmentBehavior : GridEquipmentBehavior
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public LocalizationText m_clonerFullTitle;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public LocalizationText m_clonerFullDescription;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public LocalizationText m_clonerGeneralLockedLabel;

    public override EquipmentWindow CreateWindow()
    {
        base.CreateWindow();

        // subscribe to event that is fired when any creepling blueprint is obtained
        CreeplingDataInstance.OnCreeplingBlueprintObtained += OnBlueprintChange;

        return m_window;
    }

    public override void OnWindowClosed()
    {
        base.OnWindowClosed();

        CreeplingDataInstance.OnCreeplingBlueprintObtained -= OnBlueprintChange;
    }

    /// <summary>
    /// Update the rollout items. 
    /// </summary>
    public override void OnRolloutOpen(CharacterDataInstance character, CharacterRolloutWindow window, UITable infoTable)
    {
        ZoomView.AddCreeplingDescriptionPanel(character as CreeplingDataInstance, infoTable);
    }

    
    public override int GetCost(CharacterDataInstance character)
    {
        CreeplingDataInstance creepling = character as CreeplingDataInstance;

        // Assumes the character is a CreeplingDataInstance; any other type becomes null here and
        // throws.
        return creepling.GetCurrentRankData().m_cloneCost;
    }

    /// <summary>
    /// Displays a warning message if the user is at capacity, otherwise purchases and starts the clone.
    /// </summary>
    public bool OnStartCloneRequest(CreeplingDataInstance a_creepling)
    {
        if (!CanClone(a_creepling))
        {
            MessageBox.OpenOkMessageBox(m_clonerFullTitle.Text, m_clonerFullDescription.Text);
            return false;
        }

        //Attempt to do a purchase without a window popping up.
        TemplateID tempId = a_creepling.CreeplingDataTemp.m_characterRef.GetComponent<TemplateID>();
        Accounting.Ledger.ItemType purchaseType = Accounting.Ledger.ItemType.GetItemType(a_creepling.CreeplingDataTemp.ResourceId);
        // The cost is charged in basic currency, and the purchase is tied to the creepling's
        // template id and resource item type.
        bool purchaseSucceed = CurrencyPurchaseMessageBox.DoPurchase(GetCost(a_creepling), 1, PlayerDataManager.ResourceType.RESOURCE_BASIC, null, (uint)tempId, purchaseType, true, null);

        //Start cloning once the purchase went through
        if (purchaseSucceed)
        {
            a_creepling.CloneCreepling("Cloning from Equipment");
        }

        return purchaseSucceed;

    }
    
    /// <summary>
    /// Whether or not this blueprint can be cloned.
    /// </summary>
    private bool CanClone(CreeplingDataInstance a_creepling)
    {
        // Capacity is checked per creepling type against one shared player limit; reaching the
        // limit exactly also blocks cloning.
        if (a_creepling.NumOwned >= MonsterClient.Instance.PlayerDataManager.CreeplingCapacity)
            return false;
        return true;
    }


	/// <summary>
	/// Initializes (or re-inits) the grid objects.
	/// </summary>
	protected override void InitGrid()
	{        
        // order items
        List<CreeplingDataInstance> creeplingDataList = new List<CreeplingDataInstance>();
        creeplingDataList.AddRange(MonsterClient.Instance.PlayerDataManager.CreeplingDataMap.Values);
        // Items are sorted before the pool objects are requested, so the numeric name suffix
        // follows display order.
        creeplingDataList.Sort(new CreeplingOrderComparer());
		
		// create objects
        int i = 0;
		foreach (CreeplingDataInstance creepling in creeplingDataList)
		{   
			GameObject uiObject = MonsterClient.Instance.PoolManager.RequestObject(m_uiGridItemPrefab, parent: null, localScale: null);
			// Three-digit suffix, for example 7 becomes "007", so names sort correctly up to 999
			// items.
			uiObject.name = m_uiGridItemPrefab.name + i++.ToString("D3");
			InitCreepling(creepling, uiObject);
			// The object is parented only after InitCreepling has finished, keeping its local
			// transform, and RepositionGrid then lays it out.
			uiObject.transform.SetParentKeepLocalTransform(m_window.m_mainGrid.transform);
		}		
		
		// position correctly
		m_window.RepositionGrid();
	}

    /// <summary>
    /// Updates the creepling items.
    /// </summary>
    public override void UpdateItems()
    {
        foreach (GridEquipmentWindow.SlotData slot in m_window.GridItems)
        {
            // update creepling
            UpdateCreepling(slot);
        }
    }

    /// <summary>
    /// Sets up the creepling item.
    /// </summary>
    protected void InitCreepling(CreeplingDataInstance a_creepling, GameObject a_uiObject)
    {        
        // save slot data
        GridEquipmentWindow.SlotData slotData = new GridEquipmentWindow.SlotData();
        slotData.m_uiObject = a_uiObject;
        slotData.m_character = a_creepling;        

        // add portrait
        Transform portraitParent = a_uiObject.GetComponentWithName<Transform>("CharacterPortraitParent", true);
        // Both the portrait and the whole item route clicks to the same selection handler through
        // the captured slotData.
        slotData.m_portraitButton = CharacterSelectionWindow.CreateCharacterPortraitButton(a_creepling, portraitParent, CharacterSelectionWindow.PORTRAIT_DEFAULT_SCALE, () => m_window.OnGridObjectClicked(slotData), m_window.m_mainGridScrollView);
        CharacterSelectionWindow.UpdateDynamicButton(slotData.m_portraitButton, CharacterSelectionWindow.DynamicButtonType.None, null);
        CharacterSelectionWindow.UpdatePortraitButtonSelection(slotData.m_portraitButton, false, m_window.m_defaultPortaitOutline);

        // button press
        UIButton button = a_uiObject.GetComponent<UIButton>();
        EventDelegate.Set(button.onClick, () => m_window.OnGridObjectClicked(slotData));

        // cloning
		UIButton cloneButton = a_uiObject.GetComponentWithName<UIButton>("button_purchase", true);
		EventDelegate.Set(cloneButton.onClick, () => OnCloneButtonClicked(slotData));

        // purchase details
        a_uiObject.SetGameObjectActive("purchase_details", a_creepling.Unlocked);
        a_uiObject.SetLabelText("label_name", a_creepling.LocalizedName);

        // sprite color/other things
        UpdateCreepling(slotData);

        // save slot
        m_window.GridItems.Add(slotData);
    }

    /// <summary>
    /// Updates the creepling item.
    /// </summary>
    protected void UpdateCreepling(GridEquipmentWindow.SlotData a_slot)
    {
		// access data
		CreeplingDataInstance creepling = a_slot.m_character as CreeplingDataInstance;
        CharacterSelectionWindow.UpdatePortraitButton(a_slot.m_portraitButton, creepling);

        // labels
        a_slot.m_uiObject.SetGameObjectActive("label_cloning", creepling.Unlocked);
        if (creepling.Unlocked)
        {
            a_slot.m_uiObject.SetLabelText("label_creepling_rank", creepling.GetRankMedalString(creepling.CurrentRank));
            // The total label is only used to show lock text, so it is cleared for unlocked
            // creeplings.
            a_slot.m_uiObject.SetLabelText("label_total", string.Empty);

            DisplayPurchaseDetails(a_slot);
        }
        else
        {
            a_slot.m_uiObject.SetLabelText("label_creepling_rank", m_clonerGeneralLockedLabel.Text);
            a_slot.m_uiObject.SetLabelText("label_total", creepling.CreeplingDataTemp.m_lockText.Text);
        }
    }

    /// <summary>
    /// Displays purchase details and handles button enabled/disabled state.
    /// </summary>
    protected void DisplayPurchaseDetails(GridEquipmentWindow.SlotData a_slotData)
    {
        // purchase amount
        a_slotData.m_uiObject.SetLabelText("label_purchase_cost", GetCost(a_slotData.m_character).ToString());
		NGUITexture.SetSprite(a_slotData.m_uiObject, "sprite_currency", MonsterClient.Instance.ClientConstants.m_basicCurrencyIcon);
        
		// button and icon state
		bool canClone = CanClone(a_slotData.m_character as CreeplingDataInstance);
        UIButton cloneButton = a_slotData.m_uiObject.GetComponentWithName<UIButton>("button_purchase", true);
        // The button's disabled state mirrors CanClone, and OnStartCloneRequest checks capacity
        // again in case the count changed since.
        cloneButton.isEnabled = canClone;
        UISprite buttonIcon = a_slotData.m_uiObject.GetComponentWithName<UISprite>("sprite_button_icon", true);
        buttonIcon.color = canClone ? Color.white : Color.gray;
	}

    /// <summary>
    /// Called when the clone purchase button in the grid is clicked.
    /// </summary>
    protected void OnCloneButtonClicked(GridEquipmentWindow.SlotData a_slotData)
    {
        if (a_slotData == null || a_slotData.m_character == null)
            return;

        CreeplingDataInstance creepling = a_slotData.m_character as CreeplingDataInstance;
        if (OnStartCloneRequest(creepling))
        {
            // update to make sure purchase button disappears
            CharacterSelectionWindow.UpdatePortraitButton(a_slotData.m_portraitButton, a_slotData.m_character);
            UpdateCreepling(a_slotData);
        }
    }

    /// <summary>
    /// Called whenever any blueprint changes.
    /// </summary>
    private void OnBlueprintChange(CreeplingDataInstance creepling)
    {
		// update grid (this implicity updates the window too)
		foreach (GridEquipmentWindow.SlotData slotData in m_window.GridItems) 
		{
			if (slotData != null && slotData.m_character == creepling)
			{
				// Only the first matching slot is refreshed, since each creepling appears once in
				// the grid.
				UpdateCreepling(slotData);
				break;
			}
		}

        // update rollout window
        if (m_window.SelectedSlot.m_character == creepling)
            m_window.OpenRollout(creepling);
    }
}
