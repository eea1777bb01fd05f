using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Base class for all equipment window behaviors
/// </summary>
public class EquipmentWindow : MonoBehaviour
{
	// ranks
	private const int TG_RANK_INFO_COMPLETED_ANIM = 1;
	/// <summary>
	/// Rank info tween groups; the upgrade groups below reuse 3 and 4, which is harmless only
	/// because they play on the purchase panel, not the info parent.
	/// </summary>
	private const int TG_RANK_INFO_COMPLETED = 2;
	private const int TG_RANK_INFO_CURRENT = 3;
	private const int TG_RANK_INFO_LOCKED = 4;
	// upgrade
	private const int TG_RANK_UPGRADE_COMPLETED_ANIM = 3;
	private const int TG_RANK_UPGRADE_COMPLETED = 4;

	/// <summary>
	/// Gets or sets a value indicating whether the tab clicks are ignored.
	/// </summary>
	/// <value><c>true</c> if input locked; otherwise, <c>false</c>.</value>
	public bool InputLocked
	{
		get;
		set;
	}
	
	/// <summary>
	/// The holder for the info on how to apply ranks
	/// </summary>
	public struct UIRankUpgradeData
	{
		public GameObject m_rankBaseObject;
		public GameObject m_rankInfoParent;
		public GameObject m_rankUpgradeParent;
		public GameObject m_rankUpgradeObject;
		public GameObject m_rankLockedParent;
		public GameObject m_rankLockObject;
		public UIButton m_rankUpButton;
		public UILabel m_rankUpCostLabel;
	};

	public Transform m_upgradeTabParent;
	public GameObject m_defaultTabButton;
	public UILabel m_upgradeTabLabel;
	public UILabel m_rankLabel;
	public LocalizationText m_rankText;
	public LocalizationText m_rankDescriptionTitle;

	/// <summary>
	/// Looked up from the player data in Init and cleared in RemoveWindow; the upgrade click
	/// handler checks it for null so that late clicks after removal do nothing.
	/// </summary>
	protected EquipmentDataInstance m_equipmentInstance = null;
	protected EquipmentBehaviorTemplate m_equipmentBehavior = null;

	protected GameObject m_equipmentObject = null;

	protected UITabData m_currentTabData = null;
	protected GameObject m_upgradeTabObject = null;

	public List<UITabData> m_tabDataList = new List<UITabData>();
	protected List<UIRankUpgradeData> m_rankUpgradeList = new List<UIRankUpgradeData>();

	/// <summary>
	/// Tween group ids used to slide the window; the two groups must differ from the tab and damage
	/// tween groups so that stopping one slide leaves other animations running.
	/// </summary>
	private static readonly int slide_left_group = 50;
	private static readonly int slide_right_group = 51;
	private static readonly string SUBSYSTEM = "EquipmentWindow";

	/// <summary>
	/// True while the window sits in its slid-left position; the slide methods use it to ignore
	/// repeated requests in the same direction.
	/// </summary>
	protected bool m_windowMoved = false;
	/// <summary>
	/// Setup the equipment window
	/// </summary>
	/// <param name="a_equipment">Equipment data</param>
	public virtual void Init(EquipmentBehaviorTemplate a_equipment)
	{
		m_equipmentBehavior = a_equipment;
		// Per-player state such as the current and max rank; every later rank calculation reads
		// this, so it must be set before SetRankText and CreateUpgradeTab run.
		m_equipmentInstance = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(m_equipmentBehavior);
		m_equipmentObject = a_equipment.gameObject;
		
		// set the text based on our data
		UIUtils.SetLabelText(gameObject, "label_equipment_name", m_equipmentBehavior.m_equipmentNameLocalized.Text);
		
		m_upgradeTabLabel.text = m_equipmentBehavior.m_upgradeTabTitle.Text;
		
		SetRankText();
		
		// replace the escape character
		string description = m_equipmentBehavior.m_description.Text;
		UIUtils.SetLabelText(gameObject, "label_description", UIUtils.ConvertNewLineCharacters(description));
		
		// inialize
		if (m_equipmentBehavior.m_ranks.Count > 1)
		{
			CreateUpgradeTab();
		}
		// hide the second tab
		else if (m_tabDataList.Count > 1)
		{
			m_tabDataList[1].m_tabButton.SetActive(false);
		}

		// Run last so the default tab is enabled only after the optional upgrade tab exists.
		SetTabPage(m_defaultTabButton);
	}

	/// <summary>
	/// Remove all game hooks and objects for this equipment window
	/// </summary>
	public virtual void RemoveWindow()
	{
		// stop all the tweens as they will frequently be left on when they get destroyed mid-transition to the next shop page
		UIUtils.StopTweens(gameObject, UIUtils.ALL_TWEEN_GROUPS, false, true, true);

		if (m_upgradeTabObject != null)
		{
			UIButton upgradeButton = m_upgradeTabObject.GetComponentWithName<UIButton>("btn_levelup");
			if (upgradeButton)
			{
				EventDelegate.Remove(upgradeButton.onClick, OnUpgradeButtonClicked);
			}
		}
		
		// Pooled objects can only be returned while the client and its pool still exist; during
		// shutdown this block is skipped and only the tab buttons are re-shown.
		if ((MonsterClient.HasInstance == true) && (MonsterClient.Instance.PoolManager != null))
		{
			// clear the skills list since the object will be removed
			foreach (UIRankUpgradeData data in m_rankUpgradeList)
			{
				// Purchase panels are instantiated per rank, not pooled, so they are destroyed
				// here, while the tab prefab is returned to the pool.
				Destroy(data.m_rankUpgradeObject);
			}
			
			m_rankUpgradeList.Clear();
			m_currentTabData = null;
			m_equipmentInstance = null;
			
			// return the tab object
			MonsterClient.Instance.PoolManager.ReturnObject(m_upgradeTabObject);
			m_upgradeTabObject = null;
			
			// return the window object
			MonsterClient.Instance.PoolManager.ReturnObject(gameObject);
		}

		// return all hidden tabs
		foreach (UITabData tabData in m_tabDataList)
		{
			if (tabData != null && tabData.m_tabButton != null)
			{
				tabData.m_tabButton.SetActive(true);
			}
		}
	}
	
	public void OnCloseAreaClicked()
	{
		if (InputLocked)
		{
			return;
		}

		MonsterClient.Instance.CaveMan.CaveView.OnWindowClosed();
	}

	public void OnTabButton()
	{
		// Tab clicks during a slide are dropped so that the tab state does not change while the
		// window is moving.
		if (WindowMoving())
		{
			return;
		}
		
		if (InputLocked)
		{
			return;
		}

		SetTabPage(UIButton.current.gameObject);
	}

	public virtual void SetTabPage(GameObject a_tabButton)
	{
		if (a_tabButton == null)
		{
			return;
		}

		// On the first call no tab is current, so the loop disables every tab except the target;
		// after that only the previously current tab is disabled, further down.
		UITabData tabToEnable = null;
		foreach (UITabData data in m_tabDataList)
		{
			if (data.m_tabButton == a_tabButton)
			{
				tabToEnable = data;
				// Already pointed at the right tab, nothing else to do.
				if (m_currentTabData != null)
				{
					break;
				}
			}
			else if (m_currentTabData == null)
			{
				// No tab is active yet, so disable every other tab.
				data.DisableTab();
			}
		}
		
		if (tabToEnable == null)
		{
			return;
		}
		
		// Clicking the tab that is already open does nothing, so its enable tweens do not replay.
		if (m_currentTabData == tabToEnable)
		{
			return;
		}

		if (m_currentTabData != null)
		{
			m_currentTabData.DisableTab();
		}

		tabToEnable.EnableTab();
		m_currentTabData = tabToEnable;
	}

	/// <summary>
	/// do the actual upgrade on a callback after purchasing
	/// </summary>
	private void DoUpgrade()
	{
		// Runs only as the purchase success callback; CurrentRank is read after Upgrade so the
		// animation targets the new rank.
		m_equipmentInstance.Upgrade();
		PlayUpgradeRankEnabled(m_equipmentInstance.CurrentRank);
	}
	
	/// <summary>
	/// Slides the window to the left
	/// </summary>
	public void SlideWindowLeft()
	{
		if (m_windowMoved)
		{
			return;
		}
		
		// Stopping the opposite group first keeps the two slides from running at once; the final
		// false keeps damage tweens untouched.
		UIUtils.StopTweens(gameObject, slide_right_group, false, true, true, false); // don't overwrite damage tweens!
		UIUtils.ReenableTweens(gameObject, slide_left_group, true, true, true, false); // don't overwrite damage tweens!
		m_windowMoved = true;
	}
	
	/// <summary>
	/// Slides the window to the right
	/// </summary>
	public void SlideWindowRight()
	{
		if (!m_windowMoved)
		{
			return;
		}
		
		UIUtils.StopTweens(gameObject, slide_left_group, false, true, true, false); // don't overwrite damage tweens!
		UIUtils.ReenableTweens(gameObject, slide_right_group, true, true, true, false); // don't overwrite damage tweens!
		m_windowMoved = false;
	}
	
	/// <summary>
	/// Returns true if the window is currently sliding
	/// </summary>
	public bool WindowMoving()
	{
		return UIUtils.IsTweenPlaying(gameObject, slide_left_group) || UIUtils.IsTweenPlaying(gameObject, slide_right_group);
	}

	/// <summary>
	/// Creates the gameObjects for the upgrade portion
	/// </summary>
	protected void CreateUpgradeTab()
	{
		// Without a parent the tab is never created, so m_upgradeTabObject stays null and
		// RemoveWindow returns null to the pool.
		if (m_upgradeTabParent == null)
		{
			// don't want to continue if there's no obhect to parent to
			return;
		}

		m_upgradeTabObject = UIUtils.InstantiateFromString("UI/Cave/UI_Tab_Equipment_Upgrade", false);
		UIUtils.SetParentKeepLocalTransform(m_upgradeTabObject.transform, m_upgradeTabParent);
		m_upgradeTabObject.transform.localPosition = Vector3.zero;
		
		Transform ranksParent = m_upgradeTabObject.GetComponentWithName<Transform>("upgrade_ranks");

		// Bounded by both the prefab's rank slots and the configured ranks, so extra slots or
		// extra ranks are ignored rather than throwing.
		for (int i = 0; i < ranksParent.childCount && i < m_equipmentBehavior.m_ranks.Count; i++)
		{
			UIRankUpgradeData newData = new UIRankUpgradeData();

			Transform rankBaseTransform = ranksParent.GetChild(i);
			newData.m_rankBaseObject = rankBaseTransform.gameObject;

			EquipmentRankData equipmentRank = m_equipmentBehavior.m_ranks[i];

			if (equipmentRank == null)
			{
				// A null rank is skipped without being added to m_rankUpgradeList, which shifts
				// later list indices against rank numbers.
				continue;
			}
		
			UILabel rankLabel = rankBaseTransform.gameObject.GetComponentWithName<UILabel>("label_rank");
			if (rankLabel != null)
			{
				L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
				// Ranks are shown 1-based: slot 0 is displayed as rank 1.
				madlibBlock.AddArg<int>(Constants.TOKEN_COUNT, i + 1);
				rankLabel.text = m_rankDescriptionTitle.GetStringWithFormat(madlibBlock);
			}

			UILabel rankDescriptionLabel = rankBaseTransform.gameObject.GetComponentWithName<UILabel>("label_rank_description");
			if (rankDescriptionLabel != null)
			{
				rankDescriptionLabel.text = equipmentRank.m_rankDescription.Text;
			}

			// load in the purchase panel now
			GameObject rankUpgradeObject = UIUtils.InstantiateFromString("UI/Cave/UI_Equipment_Upgrade_Purchase", false);

			Transform rankUpgradeTransform = rankBaseTransform.gameObject.GetComponentWithName<Transform>("upgrade_parent");
			GameObject rankUpgradeGameObject = rankUpgradeTransform.gameObject;
			newData.m_rankUpgradeParent = rankUpgradeGameObject;
			newData.m_rankUpgradeObject = rankUpgradeObject;
	
			UIUtils.SetParentKeepLocalTransform(rankUpgradeObject.transform, rankUpgradeTransform);

			Transform rankInfoTransform = rankBaseTransform.gameObject.GetComponentWithName<Transform>("info_parent");
			newData.m_rankInfoParent = rankInfoTransform.gameObject;

			Transform lockedTransform = rankBaseTransform.gameObject.GetComponentWithName<Transform>("level_locked");
			newData.m_rankLockedParent = lockedTransform.gameObject;

			// The same purchase panel is reparented a second time, so it ends up under
			// level_locked rather than upgrade_parent.
			UIUtils.SetParentKeepLocalTransform(rankUpgradeObject.transform, lockedTransform);
		
			// And a nice price label for the button too.
			UpdateUpgradePurchaseDetails(rankUpgradeGameObject, i);

			UIButton upgradeButton = rankUpgradeObject.GetComponentWithName<UIButton>("btn_levelup");
			if (upgradeButton)
			{
				EventDelegate.Add(upgradeButton.onClick, OnUpgradeButtonClicked);
			}
			UILabel amountLabel = rankUpgradeObject.GetComponentWithName<UILabel>("label_amount");
			
			//add the object to the list of children
			newData.m_rankUpCostLabel = amountLabel;
			newData.m_rankUpButton = upgradeButton;

			// this is the max level we're at
			if (m_equipmentInstance.CurrentRank == m_equipmentInstance.MaxRank && m_equipmentInstance.MaxRank == i)
			{
				rankUpgradeTransform.gameObject.SetActive(true);
				lockedTransform.gameObject.SetActive(true);
				newData.m_rankUpButton.gameObject.SetActive(false);
				rankUpgradeObject.GetComponentWithName<UILabel>("label_amount").gameObject.SetActive(false);
				rankUpgradeObject.GetComponentWithName<UISprite>("sprite_currency").gameObject.SetActive(false);

				UILabel lockedLabel = rankUpgradeObject.GetComponentWithName<UILabel>("label_locked");
				
				// get the locked level text for this rank
				GameObject sharedData = AssetFactory.Instance().LoadAsset((AssetPath)"Prefabs/Data/EquipmentData/Shared_Equipment_Data.prefab") as GameObject;
				
				SharedEquipmentDataTemplate shareEquipment = sharedData != null ? sharedData.GetComponent<SharedEquipmentDataTemplate>() : null;
				// shareEquipment is dereferenced without a null check, so the shared data asset
				// and its component must exist.
				foreach (EquipmentLevelUnlockData data in shareEquipment.m_levelLockedText)
				{
					if (data.m_equipmentLockedLevel == i + 1)
					{
						lockedLabel.text = data.m_levelLockedText.Text;
						break;
					}
				}
				
				// open up the ranks
				UIUtils.ReenableTweens(rankInfoTransform.gameObject, TG_RANK_INFO_CURRENT, true);
			}
			// we've levels to go from here
			else if (m_equipmentInstance.CurrentRank + 1 == i + 1)
			{
				rankUpgradeTransform.gameObject.SetActive(true);
				
				UIUtils.ReenableTweens(rankInfoTransform.gameObject, TG_RANK_INFO_CURRENT, true);
			}
			// just already done this one
			else if (m_equipmentInstance.CurrentRank >= i + 1)
			{
				rankUpgradeTransform.gameObject.SetActive(true);
				newData.m_rankUpButton.gameObject.SetActive(false);
				
				UIUtils.ReenableTweens(newData.m_rankUpgradeObject, TG_RANK_UPGRADE_COMPLETED, true);
				UIUtils.ReenableTweens(rankInfoTransform.gameObject, TG_RANK_INFO_COMPLETED, true);
			}
			else if (m_equipmentInstance.CurrentRank < i + 1)
			{
				rankUpgradeTransform.gameObject.SetActive(false);
				
				UIUtils.ReenableTweens(rankInfoTransform.gameObject, TG_RANK_INFO_LOCKED, true);
			}
			
			m_rankUpgradeList.Add(newData);
		}
	}
	
	/// <summary>
	/// Updates the purchase details.
	/// </summary>
	/// <param name="a_upgradeObject">UpgradeObject.</param>
	/// <param name="a_rank">Rank.</param>
	protected void UpdateUpgradePurchaseDetails(GameObject a_upgradeObject, int a_rank)
	{
		if (a_upgradeObject != null)
		{
			EquipmentRankData data = m_equipmentInstance.GetRankData(a_rank);
			if (data != null)
			{
                // The price comes from the rank data for this slot index; no label is set when
                // that data is null.
                UIUtils.SetLabelText(a_upgradeObject, "label_amount", data.m_upgradeCost.ToString());
				NGUITexture.SetSprite(a_upgradeObject, "sprite_currency", MonsterClientUtility.GetCurrencyIcon(data.m_upgradeCurrency));
			}
		}
	}
	
	/// <summary>
	/// Plays the upgrade rank tween for the current upgrade.
	/// </summary>
	/// <param name="a_rank">Rank.</param>
	protected void PlayUpgradeRankEnabled(int a_rank)
	{
		// complete the tweens on the completed ranks
		if (m_rankUpgradeList.Count > a_rank - 1)
		{	
			UIRankUpgradeData data = m_rankUpgradeList[a_rank - 1]; // index will always be one behind since first skill is already "complete"
			UIUtils.ReenableTweens(data.m_rankInfoParent.gameObject, TG_RANK_INFO_COMPLETED_ANIM, false, true, true);
			UIUtils.ReenableTweens(data.m_rankUpgradeParent.gameObject, TG_RANK_UPGRADE_COMPLETED_ANIM, false, true, true);
			
			data.m_rankUpButton.gameObject.SetActive(false);
		}
		
		// setup the new tweens for animation
		if (m_rankUpgradeList.Count > a_rank)
		{
			// Find the current skill.
			UIRankUpgradeData data = m_rankUpgradeList[a_rank];
			UIUtils.ReenableTweens(data.m_rankInfoParent.gameObject, TG_RANK_INFO_CURRENT, false, true, true);
			data.m_rankUpgradeParent.gameObject.SetActive(true);
			
			// The rank just reached is the max, so the next slot shows its lock text instead of a
			// buy button.
			if (m_equipmentInstance.CurrentRank == m_equipmentInstance.MaxRank && m_equipmentInstance.MaxRank == a_rank)
			{
				data.m_rankUpButton.gameObject.SetActive(false);
				data.m_rankLockedParent.gameObject.SetActive(true);
				data.m_rankUpgradeObject.GetComponentWithName<UILabel>("label_amount").gameObject.SetActive(false);
				data.m_rankUpgradeObject.GetComponentWithName<UILabel>("label_time").gameObject.SetActive(false);
				data.m_rankUpgradeObject.GetComponentWithName<UISprite>("sprite_currency").gameObject.SetActive(false);
				data.m_rankUpgradeObject.GetComponentWithName<UISprite>("sprite_time").gameObject.SetActive(false);

				UILabel lockedLabel = data.m_rankUpgradeObject.GetComponentWithName<UILabel>("label_locked");
				
				// get the locked level text for this rank
				GameObject sharedData = AssetFactory.Instance().LoadAsset((AssetPath)"Prefabs/Data/EquipmentData/Shared_Equipment_Data.prefab") as GameObject;
				
				SharedEquipmentDataTemplate shareEquipment = sharedData != null ? sharedData.GetComponent<SharedEquipmentDataTemplate>() : null;
				foreach (EquipmentLevelUnlockData unlockData in shareEquipment.m_levelLockedText)
				{
					if (unlockData.m_equipmentLockedLevel == a_rank + 1)
					{
						lockedLabel.text = unlockData.m_levelLockedText.Text;
						break;
					}
				}
			}
			else
			{
				data.m_rankUpButton.gameObject.SetActive(true);
			}
		}

		SetRankText();
	}

	/// <summary>
	/// what happens when you upgrade button is clicked
	/// </summary>
	public void OnUpgradeButtonClicked()
	{
		if (m_equipmentInstance == null)
		{
			return;
		}
		
		if (InputLocked)
		{
			return;
		}
		
		EquipmentRankData equipmentRank = m_equipmentInstance.GetCurrentRankData();
		
		if (equipmentRank != null)
		{
			TemplateID id = m_equipmentObject.GetComponent<TemplateID>();

			Accounting.Ledger.ItemType equipmentUpgradeType = Accounting.Ledger.ItemType.GetItemType("EquipmentUpgrade");
			// The upgrade is applied in the DoUpgrade callback; the true return only gates the
			// sound here.
			if (CurrencyPurchaseMessageBox.DoPurchase(equipmentRank.m_upgradeCost, 1, equipmentRank.m_upgradeCurrency, DoUpgrade,
				(uint)id, equipmentUpgradeType))
			{
				// Play the equipment upgrade sound
				if (MonsterClient.Instance.ClientConstants.m_equipmentWindowUpgradeSound != null)
				{
					AudioManager.Instance().Play(MonsterClient.Instance.ClientConstants.m_equipmentWindowUpgradeSound.m_soundGroup);
				}
			}
		}
	}
	// new rank
	private void SetRankText()
	{
		if (m_rankLabel)
		{
			L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
			madlibBlock.AddArg<int>(Constants.TOKEN_COUNT, m_equipmentInstance.CurrentRank);
			m_rankLabel.text = m_rankText.GetStringWithFormat(madlibBlock);
		}
	}
}
