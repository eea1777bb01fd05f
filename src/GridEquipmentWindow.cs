/*
 * Displays grid equipment items as selectable slots next to a character rollout.
 * CreateGridEquipmentWindow instantiates the prefab under the UI camera and calls Init, which
 * creates the rollout and subscribes to the equipment upgrade event. Clicking a slot marks it as
 * selected, slides the window left and opens the rollout for that slot's character. RemoveWindow
 * returns the slot objects to the pool, unsubscribes from the upgrade event and tears down the
 * rollout.
 */
using UnityEngine;
using System.Collections.Generic;
using Platform.Logging;

public class GridEquipmentWindow : EquipmentWindow
{
	/// <summary>
	/// One grid entry: the character it shows, its portrait button, and the pooled UI object whose
	/// background colour shows whether it is selected.
	/// </summary>
	public class SlotData
	{
		public CharacterDataInstance m_character;
		public GameObject m_portraitButton;
		public GameObject m_uiObject;
		public bool m_playingUpradeFanfare = false;
	}
	
	public GameObject m_characterPortraitPrefab;
	public NGUITexture m_defaultPortaitOutline;
	public NGUITexture m_selectedPortaitOutline;
	
	public UIGrid m_mainGrid;
	public UIScrollView m_mainGridScrollView;
	public UILabel m_mainTabLabel;
	public UIButton m_dynamicGridButton;
	[PropertyFlags(PropertyFlags.PF_SAVE)]public LocalizationText m_emptyGridText;
	public Color m_unselectedItemBackgroundColor;
	public Color m_selectedItemBackgroundColor;
	
	public List<SlotData> GridItems {get; set;}
	public SlotData SelectedSlot {get; set;}
	
	protected GridEquipmentBehavior m_equipment;
	protected CharacterRolloutWindow m_rollout;
	
	public static GridEquipmentWindow CreateGridEquipmentWindow(GridEquipmentBehavior a_equipment)
	{
		GameObject equipmentWindowObject = UIUtils.InstantiateFromString("UI/Cave/UI_GridEquipmentWindow", false);
		UIUtils.AttachToUICamera(equipmentWindowObject.transform);
		equipmentWindowObject.transform.localPosition = Vector3.zero;
		GridEquipmentWindow equipmentWindow = equipmentWindowObject.GetComponent<GridEquipmentWindow>();
		
		equipmentWindow.Init(a_equipment);
		
		return equipmentWindow;
	}
	
	public override void Init(EquipmentBehaviorTemplate a_equipment)
	{
		base.Init(a_equipment);
		// Init expects a GridEquipmentBehavior; the as-cast gives null for any other behaviour,
		// and m_equipment is used on the following lines.
		m_equipment = a_equipment as GridEquipmentBehavior;
		UIUtils.SetLabelText(this.gameObject, "label_empty_grid", m_emptyGridText.Text);
		
		m_mainTabLabel.text = m_equipment.m_tabTitle.Text;
		
		GridItems = new List<SlotData>();
		
		m_rollout = CharacterRolloutWindow.CreateRollout(this.gameObject);
		
		// Upgrades on the equipment instance refresh the items through OnGridEquipmentUpgraded;
		// RemoveWindow detaches this handler.
		m_equipmentInstance.OnEquipmentUpgradeComplete += OnGridEquipmentUpgraded;
	}
	
	/// <summary>
	/// Selects the first slot when one exists and hides the empty-grid label; with no slots it
	/// closes the rollout and shows that label instead.
	/// </summary>
	public void TryAutoSelect()
	{
		if(GridItems != null && GridItems.Count > 0)
	  	{
			GridEquipmentWindow.SlotData data = GridItems[0];
			OnGridObjectClicked(data);
			UIUtils.SetGameObjectActive(this.gameObject, "label_empty_grid", false);
		}
		else
		{
			CloseRollout();
			UIUtils.SetGameObjectActive(this.gameObject, "label_empty_grid", true);
		}
	}
	
	public override void RemoveWindow()
	{
		if(m_equipment != null)
		{
			m_equipment.OnWindowClosed();	
		}
		
		// Resets the selected portrait's outline before the slots are returned, passing null when
		// nothing is selected.
		CharacterSelectionWindow.UpdatePortraitButtonSelection(SelectedSlot == null ? null : SelectedSlot.m_portraitButton, false, m_defaultPortaitOutline);
		
		if(GridItems != null)
		{
			foreach(GridEquipmentWindow.SlotData data in GridItems)
			{
				RemoveGridItem(data);
			}
			
			GridItems.Clear();
		}
		
		SelectedSlot = null;
		
		UIUtils.StopTweens(this.gameObject,UIUtils.ALL_TWEEN_GROUPS,false, true, true, false);
		
		TweenPosition tweenPosition = this.gameObject.GetComponentWithName<TweenPosition>("WindowContents", false);
		
		if(tweenPosition != null)
		{
			tweenPosition.ResetToBeginning();
		}
		
		if(m_rollout != null)
		{
			m_rollout.RemoveWindow();
		}
		
		if(m_equipmentInstance != null)
		{
			m_equipmentInstance.OnEquipmentUpgradeComplete -= OnGridEquipmentUpgraded;
		}
		
		base.RemoveWindow();
	}
	
	/// <summary>
	/// Restores the unselected background colour and the prefab's name before pooling, so a reused
	/// object does not keep the old selection colour or instance name.
	/// </summary>
	public void RemoveGridItem(GridEquipmentWindow.SlotData a_slotData)
	{
		CharacterSelectionWindow.RemovePortraitButton(a_slotData.m_portraitButton);
		
		if(a_slotData.m_uiObject != null)
		{
			UIUtils.SetWidgetColor(a_slotData.m_uiObject, "sprite_slot_background", m_unselectedItemBackgroundColor);
			if(m_equipment != null && m_equipment.m_uiGridItemPrefab != null)
				a_slotData.m_uiObject.name = m_equipment.m_uiGridItemPrefab.name;
			MonsterClient.Instance.PoolManager.ReturnObject(a_slotData.m_uiObject);
		}
	}
	
	public void RepositionGrid()
	{
		if(m_mainGrid)
			m_mainGrid.Reposition();
		if(m_mainGridScrollView)
			m_mainGridScrollView.ResetPosition();
	}
	
	public void OnGridEquipmentUpgraded()
	{
		m_equipment.UpdateItems();
	}
	
	public void OnGridObjectClicked(SlotData item)
	{
		SetSelectedItem(item);
		OpenRollout(item.m_character);
	}
	
	private void SetSelectedItem(SlotData newSlot, EventDelegate.Callback a_cancelButtonCallback = null)
	{
		// Have we selected a new slot?
		if(SelectedSlot != null && newSlot != null && SelectedSlot.m_portraitButton == newSlot.m_portraitButton)
			return;
		
		if(SelectedSlot != null && SelectedSlot.m_portraitButton != null)
		{
			CharacterSelectionWindow.UpdatePortraitButtonSelection(SelectedSlot.m_portraitButton, false, m_defaultPortaitOutline);
			UIUtils.SetWidgetColor(SelectedSlot.m_uiObject, "sprite_slot_background", m_unselectedItemBackgroundColor);
		}
		
		if(newSlot != null && newSlot.m_portraitButton != null)
		{
			CharacterSelectionWindow.UpdatePortraitButtonSelection(newSlot.m_portraitButton, true, m_selectedPortaitOutline);
			UIUtils.SetWidgetColor(newSlot.m_uiObject, "sprite_slot_background", m_selectedItemBackgroundColor);
		}
			
			
		SelectedSlot = newSlot;
	}
	
	public override void SetTabPage(GameObject a_tabButton)
	{
		base.SetTabPage(a_tabButton);
		
		// On the upgrade tab the rollout is closed and the selection is cleared; on any other tab
		// the first slot is selected automatically.
		if(m_currentTabData != null && m_currentTabData.m_tabPageToDisplay.name == "Tab_Upgrade_Parent" && m_rollout != null)
		{
			m_rollout.AnimateClosed();
			
			SlideWindowRight();
			
			SetSelectedItem(null);
		}
		else
		{
			TryAutoSelect();
		}
	}

	public virtual void OpenRollout(CharacterDataInstance a_character, bool a_showEffect = false)
	{
		SlideWindowLeft();
		
		// The equipment behaviour is told about the selection before the rollout opens with that
		// character.
		m_equipment.OnItemSelected(this, a_character);
		
		m_rollout.OpenEquipment(m_equipment, a_character, a_showEffect);
	}
	
	public void CloseRollout()
	{
		SlideWindowRight();
		
		if(m_rollout != null)
		{
			m_rollout.AnimateClosed();
		}
	}
}
