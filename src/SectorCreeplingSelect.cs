using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// This class handles the display of the creepling slots in the sector select window. It is in charge of
/// cloning the creeplings, as well as refreshing the creepling slots when the cloner gets upgraded.
/// </summary>
public class SectorCreeplingSelect : MonoBehaviour
{
    #region Tween Groups

    /// <summary>
    /// Tween group ids are looked up on the slot's cost parent and its "Anim" child, so each value
    /// must match the group number set on those tweens in the scene. Down and up are two halves of
    /// one clone animation, with 1 finishing before 3 starts.
    /// </summary>
    private static readonly int TG_CLONE_CREEPLING_DOWN = 1;  // Plays when purchasing a new Creepling
    private static readonly int TG_CLONE_CREEPLING_UP = 3;  // Plays when purchasing a new Creepling
    private static readonly int TG_FULL_CREEPLING = 2;  // Plays when a creepling is full
    /// <summary>
    /// Anim in and out run on the same glow and label objects. Out is only started after in is
    /// stopped, so the two never play together.
    /// </summary>
    private static readonly int TG_EMPTY_CREEPLING_ANIM_IN = 6;  // Plays tween to celebrate a new empty creepling
    private static readonly int TG_EMPTY_CREEPLING_ANIM_OUT = 7;  // Play tween to stop animationg after the empty creepling has been purchased
    /// <summary>
    /// Open and close target the banner object. Close is played only after open has been stopped.
    /// </summary>
    private static readonly int TG_EMPTY_CREEPLING_POPUP_OPEN = 4;  // Plays if any unlocked creeplings are empty
    private static readonly int TG_EMPTY_CREEPLING_POPUP_CLOSE = 5;  // Play when we are not in an empty creepling state

    #endregion
    /// <summary>
    /// Class that holds all the Slots data for the creeplings. This includes the UI parents
    /// that will be parents when the clone button is pressed, as well as the creepling data
    /// it self.
    /// </summary>
    [System.Serializable]
    public class CreeplingSelectData
    {
        // Holds the creepling data that is associated with this slot (clone button, portrait, cost, etc.)
        public CreeplingDataInstance CreeplingInstance
        {
            get; 
            set;
        }

        // References the portrait created by the CharacterSelectionWindow.CreateCharacterPortraitButton
        public GameObject CharacterPortrait
        {
            get; 
            set;
        }

        // Reference to where to create and parent the Character Portrait button.
        public Transform m_characterPortraitParent;

        // Holds the cost parent object. The character button will be parented
        // to this when the button is pressed
        public Transform m_costParent;

        // Glow indicator that creepling slot is empty
        public Transform m_glowParent;

        // Holds the total amount label. This shows the # creepling you have over the maximum amount allowed.
        public UILabel m_totalAmountLabel;

        // Label for the cost of the creepling.
        public UILabel m_cloneCostLabel;
    }

    /// <summary>
    /// One entry per creepling shown. Entries beyond the number of owned creepling types stay
    /// without a CreeplingInstance, which HasEmptyCreepling skips.
    /// </summary>
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public List<CreeplingSelectData> m_creeplingSlots = new List<CreeplingSelectData>();

    // Reference to this texture is needed to swap the character portrait selection values
    public NGUITexture m_creeplingOutline;

    public LocalizationText m_creeplingFullText;
    public LocalizationText m_creeplingSlotEmptyText;

    public GameObject m_emptyCreeplingBanner;
    public UILabel m_emptyCreeplingLabel;

    // Keeps track of the CloningSlot equipment
    private EquipmentDataInstance m_clonerInstance;

    // Keeps track of empty creepling state
    private bool m_emptyCreeplingSlot = false;


    /// <summary>
    /// The cloner instance outlives this window, so the handler must be removed or upgrades would
    /// call into a destroyed component.
    /// </summary>
    private void OnDestroy()
    {
        // Make sure to unregister for the event
        if (m_clonerInstance != null)
        {
            m_clonerInstance.OnEquipmentUpgradeComplete -= OnClonerUpgraded;
        }
    }

    /// <summary>
    /// Initializes the creepling slots. This creates all the Character Portraits,
    /// updates the total quantity label, and sets the appropriate creepling costs.
    /// </summary>
    public void Initialize()
    {
        // Ensure the participants needed to configure the creeplings have been
        // specified
        if (MonsterClient.Instance == null
            || MonsterClient.Instance.PlayerDataManager == null)
        {
            Platform.Logging.Logger.LogError("SectorCreeplingSelect", "Unable to initialize because MonsterClient/PlayerDataManager is null");
            return;
        }

        // Subscribing here is not guarded against repeats, so calling Initialize twice adds
        // OnClonerUpgraded twice and every upgrade then refreshes the slots twice.
        EquipmentBehaviorTemplate cloner = MonsterClient.Instance.ClientConstants.m_cloner;
        m_clonerInstance = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(cloner);
        m_clonerInstance.OnEquipmentUpgradeComplete += OnClonerUpgraded;

        // Create a order list of creepling slots.
        List<CreeplingDataInstance> orderedList = new List<CreeplingDataInstance>();
        orderedList.AddRange(MonsterClient.Instance.PlayerDataManager.CreeplingDataMap.Values);
        // Sorting fixes which creepling lands in which slot. Without it the dictionary order would
        // decide, and that order is not defined.
        orderedList.Sort(new CreeplingOrderComparer());
        // Create the creepling slots
        int numSlots = m_creeplingSlots.Count;
        // Stops at whichever list is shorter. With 4 slots and 3 creeplings, slot 3 is left
        // uninitialized.
        for(int currentSlot = 0; currentSlot < numSlots && currentSlot < orderedList.Count; currentSlot++)
        {
            CreeplingSelectData slot = m_creeplingSlots[currentSlot];
            CreeplingDataInstance creeplingInstance = orderedList[currentSlot];

            // The creepling slot and initialize it (create portrait button, set total quantity, etc.)
            InitializeCreeplingSlot(slot, creeplingInstance);
        }

        // The cached flag lets OnCreeplingButtonClicked close the banner only once, on the change
        // from some empty slot to none.
        m_emptyCreeplingSlot = HasEmptyCreepling();
        if(m_emptyCreeplingSlot)
        {
            m_emptyCreeplingLabel.text = m_creeplingSlotEmptyText.Text;
            UIUtils.ReenableTweens(m_emptyCreeplingBanner, TG_EMPTY_CREEPLING_POPUP_OPEN, true, true, true, false);           
        }
    }

    /// <summary>
    /// Initializes a creepling slot by updating the value, create the portrait button
    /// and associating the slot callbacks.
    /// </summary>
    /// <param name="a_dataInstance"></param>Reference to the creepling data to associate with this slot
    /// <param name="a_selectData"></param>Reference to slot data to associate
    private void InitializeCreeplingSlot(CreeplingSelectData a_selectData, CreeplingDataInstance a_dataInstance)
    {
        // Make a reference to the associated slot data
        a_selectData.CreeplingInstance = a_dataInstance;

        // The creepling is unlocked, create a character portrait button for the associated creepling
        a_selectData.CharacterPortrait = CharacterSelectionWindow.CreateCharacterPortraitButton(a_dataInstance,
                                                                                                a_selectData.m_characterPortraitParent,        // Parent this portrait button to the character portrait parent.
                                                                                                CharacterSelectionWindow.PORTRAIT_DEFAULT_SCALE, // Use the default portrait scale
                                                                                                () => { OnCreeplingButtonClicked(a_selectData); },
                                                                                                null,
                                                                                                null);
        // The portrait is built for a list screen, so its dynamic button and selection outline are
        // cleared before it is shown here.
        CharacterSelectionWindow.UpdateDynamicButton(a_selectData.CharacterPortrait, CharacterSelectionWindow.DynamicButtonType.None, null);

        CharacterSelectionWindow.UpdatePortraitButtonSelection(a_selectData.CharacterPortrait, false, m_creeplingOutline);

        // Don't show the contents icon
        UIUtils.SetGameObjectActive(a_selectData.CharacterPortrait, "amt_creepling_contents", false);
        
        // Set the animation callback for swapping back the Cost and Portrait parents.
        Transform anim = a_selectData.m_costParent.gameObject.GetComponentWithName<Transform>("Anim", false);

        // The callback must be on the last tween of the down group. When it finishes,
        // OnCoinDisappear decides whether the up half plays.
        TweenScale tween = UIUtils.GetTweenByGroup<TweenScale>(anim.gameObject, TG_CLONE_CREEPLING_DOWN);
        EventDelegate.Set(tween.onFinished, () => { OnCoinDisappear(a_selectData); });

        // Hide the coin cost icon if the player already has the alloted amount for the creepling
        a_selectData.m_costParent.gameObject.SetActive(!IsCreeplingFull(a_selectData.CreeplingInstance));
        UpdateCreeplingSlot(a_selectData);
    }

    /// <summary>
    /// Refreshes the labels and plays the state tween for one slot. It expects CreeplingInstance to
    /// be set, so only initialized slots may be passed.
    /// </summary>
    private void UpdateCreeplingSlot(CreeplingSelectData a_selectData)
    {
        // If the creepling is unlocked, show the total amount and get the cost for the creeplings
        if(a_selectData.CreeplingInstance.Unlocked)
        {
            // Total amount of creeplings allocated is the current amount the player has and the allowable amount they can have
            string totalAmount = a_selectData.CreeplingInstance.NumOwned + "/" + MonsterClient.Instance.PlayerDataManager.CreeplingCapacity;
            // For example, 2 owned with a capacity of 5 shows "2/5". Capacity is shared by every
            // creepling and can change when the cloner is upgraded.
            a_selectData.m_totalAmountLabel.text = totalAmount;
            a_selectData.m_cloneCostLabel.text = a_selectData.CreeplingInstance.GetCurrentRankData().m_cloneCost.ToString();

            // Show the total creeplings in white if the count does not meet capacity, red if we are full
            if(IsCreeplingFull(a_selectData.CreeplingInstance))
            {
                UIUtils.ReenableTweens(a_selectData.m_totalAmountLabel.gameObject, TG_FULL_CREEPLING, false, true, true, false);
            }
            else if(a_selectData.CreeplingInstance.NumOwned == 0)
            {                
                UIUtils.ReenableTweens(a_selectData.m_glowParent.gameObject, TG_EMPTY_CREEPLING_ANIM_IN, true, true, true, false);
                UIUtils.ReenableTweens(a_selectData.m_totalAmountLabel.gameObject, TG_EMPTY_CREEPLING_ANIM_IN, true, true, true, false);
            }
            else if(a_selectData.CreeplingInstance.NumOwned == 1)
            {
                // If previous amount was 0, stop animation
                if(UIUtils.IsTweenPlaying(a_selectData.m_glowParent.gameObject, TG_EMPTY_CREEPLING_ANIM_IN))
                {
                    UIUtils.StopTweens(a_selectData.m_glowParent.gameObject, TG_EMPTY_CREEPLING_ANIM_IN, true, true, true, false);
                    UIUtils.ReenableTweens(a_selectData.m_glowParent.gameObject, TG_EMPTY_CREEPLING_ANIM_OUT, true, true, true, false);

                    UIUtils.StopTweens(a_selectData.m_totalAmountLabel.gameObject, TG_EMPTY_CREEPLING_ANIM_IN, true, true, true, false);
                    UIUtils.ReenableTweens(a_selectData.m_totalAmountLabel.gameObject, TG_EMPTY_CREEPLING_ANIM_OUT, true, true, true, false);
                }
            }
        }
        else
        {
            // Locked, no total amount or cost should be displayed
            a_selectData.m_totalAmountLabel.text = string.Empty;
            a_selectData.m_costParent.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Callback when the creepling's button is pressed. This will determine whether or not
    /// a the creepling can be cloned by two ways:
    /// 1) Is the creepling unlocked and below capacity.
    /// 2) Can the player afford it
    /// 
    /// If both satisfy then the animations are played and the clone alloted is increased for
    /// the creepling.
    /// </summary>
    /// <param name="a_selectData"></param>Contains the reference to the creepling data
    private void OnCreeplingButtonClicked(CreeplingSelectData a_selectData)
    {
        // Ensure we have a slot data to reference
        if(a_selectData == null)
        {
            return;
        }

        // The checks run in order: locked, then full, then purchase. A locked slot shows its lock
        // text even when it is also at capacity.
        if(!a_selectData.CreeplingInstance.Unlocked)
        {
            // Not unlocked, so show the users why
            Tooltip.ShowTooltip(a_selectData.CharacterPortrait.transform, a_selectData.CreeplingInstance.CreeplingDataTemp.m_lockText.Text);
        }
        else if(IsCreeplingFull(a_selectData.CreeplingInstance))
        {
            // Can't purchase, we are full, show the tooltip saying so
            Tooltip.ShowTooltip(a_selectData.CharacterPortrait.transform, m_creeplingFullText.Text);

            AudioManager.Instance().Play(MonsterClient.Instance.ClientConstants.m_purchaseCreeplingCoinsFullSound.m_soundGroup);
        }
        else
        {
            TemplateID templateId = a_selectData.CreeplingInstance.CreeplingDataTemp.m_characterRef.GetComponent<TemplateID>();
            Accounting.Ledger.ItemType creeplingType = Accounting.Ledger.ItemType.GetItemType(a_selectData.CreeplingInstance.CreeplingDataTemp.ResourceId);
            // Properly unlocked and not at capacity, now attempt to do the purchase
            bool purchased = CurrencyPurchaseMessageBox.DoPurchase(a_selectData.CreeplingInstance.GetCurrentRankData().m_cloneCost,
                                                                   1,
                                                                   PlayerDataManager.ResourceType.RESOURCE_BASIC,
                                                                   null,
                                                                   (uint)templateId,
                                                                   creeplingType);
            // Did the purchase
            if(purchased)
            {
                // We cloned the selected creepling, update amount
                a_selectData.CreeplingInstance.CloneCreepling("Cloning from PreviewMode");

                // Play the Cloning Animation
                AudioManager.Instance().Play(MonsterClient.Instance.ClientConstants.m_purchaseCreeplingCoinsSound.m_soundGroup);
                // Starts the down half. Its finish callback, OnCoinDisappear, decides whether the
                // cost comes back up.
                UIUtils.ReenableTweens(a_selectData.m_costParent.gameObject, TG_CLONE_CREEPLING_DOWN, false, true, true, false);   
                UpdateCreeplingSlot(a_selectData);
            }

            // Checked after every attempt, even a failed purchase, so the banner closes as soon as
            // no unlocked slot has zero owned.
            if(m_emptyCreeplingSlot && !HasEmptyCreepling())
            {
                m_emptyCreeplingSlot = false;
                UIUtils.StopTweens(m_emptyCreeplingBanner, TG_EMPTY_CREEPLING_POPUP_OPEN, true, true, true, false);
                UIUtils.ReenableTweens(m_emptyCreeplingBanner, TG_EMPTY_CREEPLING_POPUP_CLOSE, true, true, true, false);
            }
        }
    }
    
    /// <summary>
    /// Callback for when the text showing the cost of the creepling disappears. This will play
    /// the animation that brings the cost back up, unless the slot is now full.
    /// </summary>
    /// <param name="a_selectData"></param>Slot data of the creepling
    private void OnCoinDisappear(CreeplingSelectData a_selectData)
    {
        // If a creepling clone is created but the max is clone has been reached, disregard
        // the next part of animation where it shifts the portrait up.
        if(!IsCreeplingFull(a_selectData.CreeplingInstance))
        {
            UIUtils.ReenableTweens(a_selectData.m_costParent.gameObject, TG_CLONE_CREEPLING_UP, false, true, true, false);   
        }
    }
    
    /// <summary>
    /// Callback for when the cloner is upgraded. This applies the cloner upgrades and
    /// refreshes every creepling slot.
    /// </summary>
    private void OnClonerUpgraded()
    {
        // The upgrade can change the capacity and costs, so ApplyEquipmentUpgrades runs before the
        // slots read them again.
        CloningSlotEquipmentBehavior cloner = MonsterClient.Instance.ClientConstants.m_cloner.GetComponent<CloningSlotEquipmentBehavior>();
        cloner.ApplyEquipmentUpgrades(null, m_clonerInstance.CurrentRank);

        // Loop through each slot and update the costs
        foreach (CreeplingSelectData slot in m_creeplingSlots)
        {
            // Update the creepling slot (set total amount, creepling, portrait, etc.)
            if (slot.CreeplingInstance != null)
            {
                UpdateCreeplingSlot(slot);
            }
        }
    }

    /// <summary>
    /// Is the creepling slot at its max?
    /// </summary>
    /// <param name="a_creepling"></param>Creepling data
    /// <returns>Returns true if full</returns>
    private bool IsCreeplingFull(CreeplingDataInstance a_creepling)
    {
        // Uses >= so that a count above capacity, for example after capacity drops, still counts
        // as full.
        return a_creepling.NumOwned >= MonsterClient.Instance.PlayerDataManager.CreeplingCapacity;
    }

    /// <summary>
    /// Returns true if any unlocked, initialized slot owns zero creeplings. Locked or unused slots
    /// never count.
    /// </summary>
    private bool HasEmptyCreepling()
    {
        foreach(CreeplingSelectData selectData in m_creeplingSlots)
        {
            if(selectData.CreeplingInstance != null)
            {
                if(selectData.CreeplingInstance.Unlocked && selectData.CreeplingInstance.NumOwned <= 0)
                {
                    return true;
                }
            }
        }

        return false;
    }
}
