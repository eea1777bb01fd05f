/*
 * Shows a pause popup after a failed level that offers a retry, a return to the map or a return to
 * the cave. Open picks the prefab by whether a tip is given, chooses the title, and calls Init,
 * which reads the retry cost from the sector data, fills the labels, pauses the client and embeds
 * a ResourceWindow. If the healer equipment is locked, the cost is zeroed and the cost, map and
 * cave elements are hidden. Instance is set at the end of Init and cleared in OnDestroy, which
 * also unpauses the client. Retrying with fewer healing charges than the cost opens
 * RefillEnergyWindow instead.
 */
using UnityEngine;
using Platform;

public class RetryWindow : MonoBehaviour 
{
    #region Instance Variables

	public LocalizationText	m_title;
	public LocalizationText	m_retryText;

	public UILabel			m_titleLabel;
	public UILabel 		    m_retryLabel;
	public UILabel			m_retryCostLabel;

    public GameObject       m_resourceRoot;

    #endregion //Instance Variables

    #region Private Variables

    /// <summary>
    /// Healing charges needed to retry; forced to 0 while the healer is locked, which makes
    /// OnRetryButton skip the charge check.
    /// </summary>
    private int m_retryCost;

    #endregion //Private Variables

    #region Properties

    public static RetryWindow Instance { get; private set; }

    #endregion //Properties

    #region Private Methods

    private void Init(string a_titleText)
    {
        SectorDataInstance sectorData = MonsterClient.Instance.GameManager.SectorData;
        // Cost is looked up for the current sector number, with true passed to GetCost.
        m_retryCost = sectorData.SharedDataTemp.GetCost(sectorData.SectorNumber, true);

        if(m_titleLabel)
        {
            m_titleLabel.text = a_titleText.Trim();
            UIUtils.WrapForPunctuation(m_titleLabel);
        }
        if(m_retryLabel)
            m_retryLabel.text = m_retryText.Text;

        if(m_retryCostLabel)
            m_retryCostLabel.text = m_retryCost.ToString();

        // Paired with Unpause in OnDestroy, so the client stays paused for as long as this window
        // exists.
        MonsterClient.Instance.Pause();

        GameObject resourcesObj = UIUtils.InstantiateFromString("UI/UI_ResourceWindow", false);
        UIUtils.SetParentKeepLocalTransform(resourcesObj.transform, m_resourceRoot.transform);

        //Check if healer was unlocked 
        HealingSlotEquipmentBehavior healer = MonsterClient.Instance.ClientConstants.m_healer.GetComponent<HealingSlotEquipmentBehavior>();
        EquipmentDataInstance eq = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(healer);
        // With the healer locked, the embedded ResourceWindow hides its healing charge area
        // through OnPreviewModeDone.
        if(!eq.Unlocked)
        { 
            ResourceWindow rw = resourcesObj.GetComponent<ResourceWindow>();
            rw.OnPreviewModeDone(null, Events.EVENT_ON_PREVIEW_MODE_DONE);
            UIUtils.SetGameObjectActive(gameObject, "Cost", false);
            UIUtils.SetGameObjectActive(gameObject, "btn_cave", false);
            UIUtils.SetGameObjectActive(gameObject, "btn_map", false);
            // Zeroed after the cost label was written; that label's "Cost" object is hidden just
            // above.
            m_retryCost = 0;
        }

		// Any queued level pieces are shown through BlueprintAddedWindow.
		if(BlueprintAddedWindow.m_levelPieces.Count > 0)
		{
			BlueprintAddedWindow.OpenLevelPieces(null);
		}

        Instance = this;
    }

    void Update()
    {
		MonsterClient.Instance.PlayerDataManager.UpdateChargeTimer(false);
    }

    void OnDestroy()
    {
        if(MonsterClient.Instance)
            MonsterClient.Instance.Unpause();

        Instance = null;
    }

    #region Actions
    public void OnRetryButton()
    {
        // For a cost of 3 and 2 charges, the refill window opens and no retry happens; a cost of 0
        // always retries.
        if(m_retryCost > 0 && m_retryCost > MonsterClient.Instance.PlayerDataManager.HealingCharges)
        {
            if(MonsterClient.Instance != null && MonsterClient.Instance.PlayerDataManager != null)
            {
                RefillEnergyWindow.Open();
            }
            return;
        }

        // The flag pairs used by CleanUpLevel: retry passes (false, true), map passes (false,
        // false) and cave passes (true, false).
        MonsterClient.Instance.MonsterActorView.CleanUpLevel(false, true);
    }

    public void OnMapButton()
    {
        MonsterClient.Instance.MonsterActorView.CleanUpLevel(false, false);
    }

    public void OnCaveButton()
    {
        MonsterClient.Instance.MonsterActorView.CleanUpLevel(true, false);
    }

    #endregion //Actions

    #endregion //Private Methods

    #region Public Methods

    public static void Open(string a_recommendationTip = null)
    {
        GameObject obj;
        if(!string.IsNullOrEmpty(a_recommendationTip))
            obj = UIUtils.InstantiateFromString("UI/UI_RetryWindowSmartTip", false);
        else
            obj = UIUtils.InstantiateFromString("UI/UI_RetryWindow", false);
            
        UIUtils.AttachToUICamera(obj.transform);

        RetryWindow window = obj.GetComponent<RetryWindow>();

        // The map will mark the sector that was just played.
        GlobalMapManager.SectorToIndicate = MonsterClient.Instance.PreviouslyPlayedSector;

        // A non-empty tip replaces the localized title text.
        string titleText = !string.IsNullOrEmpty(a_recommendationTip) ? a_recommendationTip : window.m_title.Text;
        window.Init(titleText);
    }

    public static bool IsOpen()
    {
        return Instance != null;
    }

    #endregion //Public Methods
}
