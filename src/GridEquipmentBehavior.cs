/// <summary>
/// This class was created for the purposes of cloning slot and increases the capactiy for decoder stations.  
/// This is the base class for creating a GridWindow for equipment
/// </summary>
using UnityEngine;
using Platform.Logging;

public class GridEquipmentBehavior : UsableEquipmentBehavior
{
	// UI
	public GameObject m_uiGridItemPrefab;
	
    // animation tokens
    protected static readonly int TG_ITEM_COMPLETE = 5;
    protected static readonly int TG_ITEM_FANFARE;

	// settings
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public LocalizationText m_tabTitle;

	// for equipment purposes
	protected GridEquipmentWindow m_window;

    /// <summary>
    /// Called whenever an item is chosen.
    /// </summary>
    public virtual void OnItemSelected(GridEquipmentWindow window, CharacterDataInstance character)
    {
    }

	/// <summary>
	/// Initializes (or re-inits) the grid objects.
	/// </summary>
	protected virtual void InitGrid()
	{
	}

    /// <summary>
    /// Whether to use the dynamic button in the window.
    /// </summary>
    protected virtual bool UseDynamicGridButton()
    {
        return false;
    }

    /// <summary>
    /// Called when the dynamic button in the window if pressed.
    /// </summary>
    protected virtual void OnDynamicGridButtonClicked()
    {
    }    

    /// <summary>
    /// Update items.
    /// </summary>
    public virtual void UpdateItems()
	{
	}

    /// <summary>
    /// Builds and returns a window representing this equipment option.
    /// </summary>
    /// <returns>The window.</returns>
    public override EquipmentWindow CreateWindow()
    {
        m_window = GridEquipmentWindow.CreateGridEquipmentWindow(this);

        // init grid
        if (m_uiGridItemPrefab == null)
        {
            Logger.LogError("GridEquipment", "[GridEquipment] CreateWindow - No gridItemPrefab selected to use for the ui. Link the correct ui prefab in the template. " + this.gameObject);
        }
        else
        {
            InitGrid();
        }

        // dynamic buttons
        InitDynamicGridButton();

        // The empty check runs after auto-select, and when the grid has no items the window
        // switches to the second tab, so at least two tabs must exist.
        m_window.TryAutoSelect();

		if (m_window.GridItems.Count == 0) 
		{
			m_window.SetTabPage(m_window.m_tabDataList[1].m_tabButton);
		}

        return m_window;
    }

    /// <summary>
    /// Called when the window is closed.
    /// </summary>
    public virtual void OnWindowClosed()
    {
        // This must run before m_window is cleared, because it needs the window's button to remove
        // the handler.
        ClearDynamicGridButton();

        m_window = null;
    }

    // helper

    /// <summary>
    /// Configures the dynamic button in the window.
    /// </summary>
    protected void InitDynamicGridButton()
    {
        if (m_window == null || m_window.m_dynamicGridButton == null)
            return;

        if (UseDynamicGridButton())
        {
            m_window.m_dynamicGridButton.gameObject.SetActive(true);
            // The same UseDynamicGridButton result decides removal in ClearDynamicGridButton, so
            // the override should return a constant.
            EventDelegate.Add(m_window.m_dynamicGridButton.onClick, OnDynamicGridButtonClicked);
        }
        else
        {
            m_window.m_dynamicGridButton.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Cleans up the dynamic button in the window.
    /// </summary>
    protected void ClearDynamicGridButton()
    {
        if (m_window == null || m_window.m_dynamicGridButton == null)
            return;

        if (UseDynamicGridButton())
        {
            EventDelegate.Remove(m_window.m_dynamicGridButton.onClick, OnDynamicGridButtonClicked);
        }
    }
}
