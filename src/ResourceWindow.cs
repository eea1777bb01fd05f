/*
 * Keeps a HUD for the basic and premium currencies and for healing charges, and animates each
 * change as a +/- label tween before the count settles on the new value. Awake registers four
 * client event handlers and fills the labels; OnDestroy removes the same four handlers. Currency
 * totals shown are the stored count plus a per-type losable amount cached in
 * m_losableResourceCounts. Healing charges are shown as current/max, minus any energy held back
 * through AddDelayedEnergy and ReleaseDelayedEnergy, with a countdown to the next charge. The
 * buttons open the shop or RefillEnergyWindow while InputEnabled is true.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ResourceWindow : MonoBehaviour 
{
    #region Instance Variables

    public UILabel      m_labelAtomiumCount;
    public UILabel      m_labelAtomiumAdd;
    public UILabel      m_labelAtomiumSubtract;
    public UILabel      m_labelMonsteriteCount;
    public UILabel      m_labelMonsteriteAdd;
    public UILabel      m_labelMonsteriteSubtract;
    public UILabel      m_labelHealingChargeCount;
    public UILabel      m_labelHealingChargeTime;
    public UILabel      m_labelHealingChargeAdd;
    public UILabel      m_labelHealingChargeSubtract;
    /// <summary>
    /// When set, both currency handlers return at once; healing charge updates are still processed.
    /// </summary>
    public bool         m_ignoreUpdates;

    public GameObject   m_healingChargeRoot;

    #endregion //Instance Variables

    #region Private Variables

    /// <summary>
    /// Tween group IDs passed to UIUtils, so the add and subtract animations can be restarted or
    /// stopped separately.
    /// </summary>
    private static readonly int              TG_ADD_RESOURCE                   = 1;
    private static readonly int              TG_SUBTRACT_RESOURCE              = 2;

    /// <summary>
    /// Last losable amount reported for each resource type; Awake seeds every enum value with 0 so
    /// the lookup in OnResourceAmountChanged always finds a key.
    /// </summary>
    private Dictionary<PlayerDataManager.ResourceType, int> m_losableResourceCounts;

    /// <summary>
    /// Null hides the time label; the timer is fetched again after it completes and after every
    /// healing charge update.
    /// </summary>
    private PersistentUseTimer m_healingChargeTimer;
    /// <summary>
    /// Count last drawn on the label; it is the baseline for the +/- difference in
    /// OnHealingChargeAmountChanged.
    /// </summary>
    private int m_healingCharges;
    /// <summary>
    /// Charges held out of the displayed count until ReleaseDelayedEnergy gives them back.
    /// </summary>
    private int m_waitingEnergy;

    #endregion //Private Variables

    #region Properties

    /// <summary>
    /// Gates the three button handlers; Awake sets it to true.
    /// </summary>
    public bool InputEnabled { get; set; }

    #endregion //Properties

    #region Unity Functions
    void Awake() 
    {
        InputEnabled = true;

        // Without a client or event manager nothing is set up or registered, so the event handlers
        // that read the dictionary are never called.
        if(MonsterClient.Instance != null && MonsterClient.Instance.ClientEventManager != null)
        {
            m_losableResourceCounts = new Dictionary<PlayerDataManager.ResourceType, int>(); 
            foreach(PlayerDataManager.ResourceType resource in Enum.GetValues(typeof(PlayerDataManager.ResourceType)))
            {
                m_losableResourceCounts[resource] = 0;
            }

            MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_RESOURCE_UPDATE, OnResourceAmountChanged);
            MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_LOSABLE_RESOURCE_UPDATE, OnLosableResourceAmountChanged);
            MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_HEALING_CHARGE_UPDATE, OnHealingChargeAmountChanged);
            MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_PREVIEW_MODE_DONE, OnPreviewModeDone);

            m_healingChargeTimer = MonsterClient.Instance.PlayerDataManager.GetTimer(MonsterClient.Instance.PlayerDataManager.HealingChargeTimerID);

            if(m_labelAtomiumCount)
                m_labelAtomiumCount.text = MonsterClient.Instance.PlayerDataManager.GetResourceCount(PlayerDataManager.ResourceType.RESOURCE_BASIC).ToString();

            if(m_labelMonsteriteCount)
                m_labelMonsteriteCount.text = MonsterClient.Instance.PlayerDataManager.GetResourceCount(PlayerDataManager.ResourceType.RESOURCE_PREMIUM).ToString();
            
            if(m_labelHealingChargeCount)
                OnHealingChargeTweenFinish();

            // Called once here so the time label is correct before the first frame.
            Update();

            if(MonsterClient.Instance.GameManager != null)
            {
                // Hides the healing charge area during a running level once preview mode is done,
                // matching what OnPreviewModeDone does later.
                if(!MonsterClient.Instance.GameManager.IsGameEnded() && MonsterClient.Instance.GameManager.IsPreviewModeDone())
                    m_healingChargeRoot.SetActive(false);
            }
        }
    }

    void OnDestroy()
    {
        if(MonsterClient.Instance != null && MonsterClient.Instance.ClientEventManager != null)
        {
            MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_RESOURCE_UPDATE, OnResourceAmountChanged);
            MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_LOSABLE_RESOURCE_UPDATE, OnLosableResourceAmountChanged);
            MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_HEALING_CHARGE_UPDATE, OnHealingChargeAmountChanged);
            MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_PREVIEW_MODE_DONE, OnPreviewModeDone);
        }
    }
    #endregion //Unity Functions

    #region Private Methods
    
    private void PoolManagerReset()
    {
        m_healingChargeRoot.SetActive(true);
    }

    void Update()
    {
        if(m_labelHealingChargeTime != null)
        {
            // The time label is shown only while a charge timer exists.
            m_labelHealingChargeTime.gameObject.SetActive(m_healingChargeTimer != null);
            if(m_healingChargeTimer != null)
            {
                m_labelHealingChargeTime.text = m_healingChargeTimer.GetTimeLeftString();

                // Once done, UpdateChargeTimer runs and the timer is looked up again by
                // HealingChargeTimerID, so the label follows whatever timer is now stored under
                // that ID.
                if(m_healingChargeTimer.IsDone())
                {
                    MonsterClient.Instance.PlayerDataManager.UpdateChargeTimer(false);
                    m_healingChargeTimer = MonsterClient.Instance.PlayerDataManager.GetTimer(MonsterClient.Instance.PlayerDataManager.HealingChargeTimerID);
                }
            }
        }

    }

    #region Actions
    #region Atomium
    public void OnAtomiumUpgrade()
    {
        if(!InputEnabled || !MonoSingleton<BaseClient>.HasInstance)
            return;

        // The shop opens only outside active play: with no game manager, before preview mode is
        // done, or while a retry or victory window is open.
        if(MonsterClient.Instance.GameManager == null || !MonsterClient.Instance.GameManager.IsPreviewModeDone() || RetryWindow.IsOpen() || VictoryWindow.IsOpen())
        {
            ShopWindow.OpenShop("BasicCurrency", null);
        }
    }
    #endregion //Atomium
    
    #region Monsterite
    public void OnMonsteriteUpgrade()
    {
        if(!InputEnabled || !MonoSingleton<BaseClient>.HasInstance)
            return;

        if(MonsterClient.Instance.GameManager == null || !MonsterClient.Instance.GameManager.IsPreviewModeDone() || RetryWindow.IsOpen() || VictoryWindow.IsOpen())
        {
            ShopWindow.OpenShop("PremiumCurrency", null);
        }
    }
    #endregion //Monsterite
    
    #region Healing Charges
    public void OnHealingChargesPressed()
    {
        if(!InputEnabled || !MonoSingleton<BaseClient>.HasInstance)
            return;

        // Open returns the existing refill window if one is already open.
        RefillEnergyWindow.Open();
    }

    #endregion //Healing Charges

    #endregion //Actions

    #region Events

    public void OnResourceAmountChanged(EventParticipant a_participant, Events a_event)
    {
        if(m_ignoreUpdates)
        {
            return;
        }

        ResourceData rd = a_participant.GetDataByType<ResourceData>();
        // Events with no change are ignored, so nothing animates for them.
        if(rd != null && rd.ResourceChange != 0)
        {
            // The shown total adds the cached losable amount; for an amount of 100, a losable
            // amount of 20 and a change of +10, newTotal is 120 and the animation runs from 110.
            int newTotal = rd.ResourceAmount + m_losableResourceCounts[rd.ResourceType];
            PlayResourceChange(rd.ResourceType, newTotal, rd.ResourceChange);
        }
    }

    public void OnLosableResourceAmountChanged(EventParticipant a_participant, Events a_event)
    {
        if(m_ignoreUpdates)
            return;
        
        ResourceData rd = a_participant.GetDataByType<ResourceData>();
        if(rd != null && rd.ResourceChange != 0)
        {
            // The losable amount is cached first and then added to the stored count, so later
            // regular updates include it.
            m_losableResourceCounts[rd.ResourceType] = rd.ResourceAmount;

            int newTotal = rd.ResourceAmount + MonsterClient.Instance.PlayerDataManager.GetResourceCount(rd.ResourceType);
            PlayResourceChange(rd.ResourceType, newTotal, rd.ResourceChange);
        }
    }

    private void PlayResourceChange(PlayerDataManager.ResourceType a_resourceType, int a_newTotal, int a_resourceChange)
    {
        // For a newTotal of 50 and a change of -8, startingAmount is 58.
        int startingAmount = a_newTotal - a_resourceChange;

        // Only the basic and premium types animate; any other resource type is ignored. Zero
        // changes are filtered out by both callers, so the sign alone picks add or subtract.
        switch(a_resourceType)
        {
            case PlayerDataManager.ResourceType.RESOURCE_BASIC:
            {
                if(a_resourceChange >= 0)
                    AddAtomium(a_resourceChange, startingAmount);
                else
                    SubtractAtomium(a_resourceChange, startingAmount);
                break;
            }
            case PlayerDataManager.ResourceType.RESOURCE_PREMIUM:
            {
                if(a_resourceChange > 0)
                    AddMonsterite(a_resourceChange, startingAmount);
                else
                    SubtractMonsterite(a_resourceChange, startingAmount);
                break;
            }
        }
    }

	public void OnHealingChargeAmountChanged(EventParticipant a_participant, Events a_event)
    {
		// The target excludes waiting energy; with 7 charges, 2 waiting and 3 shown, newTotal is 5
		// and a "+2" tween plays before the count is redrawn.
		int newTotal = MonsterClient.Instance.PlayerDataManager.HealingCharges - m_waitingEnergy;
        if(m_labelHealingChargeCount)
        {
            if(this.m_healingCharges > newTotal)
            {
                this.m_labelHealingChargeSubtract.text = "-" + (m_healingCharges - newTotal).ToString();
                UIUtils.SetLastTweenCallback(m_labelHealingChargeSubtract.gameObject, TG_SUBTRACT_RESOURCE, () =>
                {
                    OnHealingChargeTweenFinish();
                });

                UIUtils.ReenableTweens(m_labelHealingChargeSubtract.transform.parent.gameObject, TG_SUBTRACT_RESOURCE, false, true, true, false);
            }
            else if(this.m_healingCharges < newTotal)
            {
                this.m_labelHealingChargeAdd.text = "+" + (newTotal - m_healingCharges).ToString();
                UIUtils.SetLastTweenCallback(m_labelHealingChargeAdd.gameObject, TG_ADD_RESOURCE, () =>
                {
                    OnHealingChargeTweenFinish();
                });
                UIUtils.ReenableTweens(m_labelHealingChargeAdd.transform.parent.gameObject, TG_ADD_RESOURCE, false, true, true, false);
            }
            else
            {
                // If nothing changed, the count is redrawn at once with no tween.
                OnHealingChargeTweenFinish();
            }
        }

        // The timer is fetched again on every charge update, since the charge count and the timer
        // can change together.
        m_healingChargeTimer = MonsterClient.Instance.PlayerDataManager.GetTimer(MonsterClient.Instance.PlayerDataManager.HealingChargeTimerID);
    }


    private void OnHealingChargeTweenFinish()
    {
        // Recomputes the baseline from PlayerDataManager, so the drawn value is always current
        // charges minus waiting energy.
        m_healingCharges = MonsterClient.Instance.PlayerDataManager.HealingCharges - m_waitingEnergy;

        int maxHealingCharges = MonsterClient.Instance.PlayerDataManager.MaxHealingCharges;
        // The full colour is used only above the maximum, so 6/5 is coloured and 5/5 keeps the
        // label's own colour.
        Color textColor = m_healingCharges > maxHealingCharges ? MonsterClient.Instance.ClientConstants.m_energyFullColor : m_labelHealingChargeCount.color;

        // Uses NGUI colour markup: the count is wrapped in an encoded colour tag and closed with
        // "[-]" before "/max".
        m_labelHealingChargeCount.text = "[" + NGUIText.EncodeColor(textColor) + "]" + m_healingCharges + "[-]/" + maxHealingCharges;
    }

    public void OnPreviewModeDone(EventParticipant a_participant, Events a_event)
    {
        m_healingChargeRoot.SetActive(false);
    }
    #endregion //Events

    /// <summary>
    /// A_StartAmount -> A_NewTotal
    /// </summary>
    public void AddAtomium(int a_amount, int a_start)
    {
        AddResource(m_labelAtomiumCount, m_labelAtomiumAdd, a_amount, a_start, a_amount + a_start);
    }

    /// <summary>
    /// M_StartAmount -> M_NewTotal
    /// </summary>
    public void AddMonsterite(int a_amount, int a_start)
    {
        AddResource(m_labelMonsteriteCount, m_labelMonsteriteAdd, a_amount, a_start, a_amount + a_start);
    }

    /// <summary>
    /// A_StartAmount -> A_NewTotal
    /// </summary>
    public void SubtractAtomium(int a_amount, int a_start)
    {
        SubtractResource(m_labelAtomiumCount, m_labelAtomiumSubtract, a_amount, a_start, a_amount + a_start);
    }

    /// <summary>
    /// M_StartAmount -> M_NewTotal
    /// </summary>
    public void SubtractMonsterite(int a_amount, int a_start)
    {
        SubtractResource(m_labelMonsteriteCount, m_labelMonsteriteSubtract, a_amount, a_start, a_amount + a_start);
    }
    
    /// <summary>
    /// S_StartAmount -> S_NewTotal
    /// </summary>
    private void AddResource(UILabel a_labelCount, UILabel a_labelAdd, int a_diffAmount, int a_start, int a_newTotal)
    {
        // During an add, the count shows the starting value until the tween callback writes the
        // new total; for a start of 110 and +10 it shows 110, then 120.
        if(a_labelCount)
            a_labelCount.text = a_start.ToString();

        if(a_labelAdd)
        {
            a_labelAdd.text     = "+" + a_diffAmount.ToString();
            UIUtils.SetLastTweenCallback(a_labelAdd.gameObject, TG_ADD_RESOURCE, () =>
            {
                OnResourceChangeComplete(a_newTotal, a_labelCount);
            });
			// The tween group is restarted on the label's parent, so the whole add indicator
			// animates.
			UIUtils.ReenableTweens(a_labelAdd.transform.parent.gameObject, TG_ADD_RESOURCE, false, true, true, false);
        }
    }

    /// <summary>
    /// S_StartAmount -> S_NewTotal
    /// </summary>
    private void SubtractResource(UILabel a_labelCount, UILabel a_labelSubtract, int a_diffAmount, int a_start, int a_newTotal)
    {
        // During a subtract, the count shows the new total at once.
        if(a_labelCount)
            a_labelCount.text = a_newTotal.ToString();

        if(a_labelSubtract)
        {
            // The difference is already negative, so ToString supplies the minus sign, for example
            // "-8".
            a_labelSubtract.text     = a_diffAmount.ToString();
            UIUtils.SetLastTweenCallback(a_labelSubtract.gameObject, TG_SUBTRACT_RESOURCE, () =>
            {
                OnResourceChangeComplete(a_newTotal, a_labelCount);
            });

			UIUtils.ReenableTweens(a_labelSubtract.transform.parent.gameObject, TG_SUBTRACT_RESOURCE, false, true, true, false);
        }
    }

    private void OnResourceChangeComplete(int a_total, UILabel a_labelCount)
    {
        if(a_labelCount)
            a_labelCount.text = a_total.ToString();
    }

    public void AddDelayedEnergy(int amount)
    {
        m_waitingEnergy += amount;
        // Stops the add tweens and samples them at 1 before redrawing the lower count.
        UIUtils.StopTweens(m_healingChargeRoot.gameObject, TG_ADD_RESOURCE, false, true, true, false);
        UIUtils.SampleTweens(m_healingChargeRoot.gameObject, TG_ADD_RESOURCE, 1f, true, false);
        OnHealingChargeTweenFinish();
    }

    public void ReleaseDelayedEnergy(int amount)
    {
        // Redraws with the old waiting amount to set the baseline, then lowers it, so the change
        // handler animates the released amount; with 10 charges and 3 waiting, it shows 7, then
        // "+3".
        OnHealingChargeTweenFinish();
        m_waitingEnergy -= amount;
        OnHealingChargeAmountChanged(null, Events.EVENT_ON_HEALING_CHARGE_UPDATE);
    }

    #endregion //Private Methods
}
