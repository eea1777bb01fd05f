/*
 * Runs the daily reward flow: open the window from a prefab, ping the server, reveal five cards,
 * let the player pick one, then fetch the rewards from the server and show them on the cards. The
 * window stays hidden behind a loading animation until the ping answers, and a failed or limited
 * connection shows an error and removes it. A pick disables all cards and requests the rewards.
 * The reply waits for the reveal coroutine to set m_prizesReady, then puts the chosen reward on
 * the pressed card and the rest on the other cards. Removal unregisters the back button, clears
 * sm_instance and, after the close tween, runs the received or close callback depending on whether
 * the server call succeeded.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Store;

public class DailyRewardWindow : MonoBehaviour
{
    // Static tween groups for use by other controllers
    static readonly int TG_CLOSE = 1;
    /// <summary>
    /// Group ids passed to ReenableTweens: the cards group replays the reveal, celebration marks
    /// the picked card and header labels, and comeback marks the cards not picked.
    /// </summary>
    static readonly int TG_CARDS = 10;
    static readonly int TG_CELEBRATION = 11;
    static readonly int TG_COMEBACK = 12;

    public UILabel m_titleLabel; 
    public UILabel m_celebrationLabel; 
    public UILabel m_comebackLabel; 
    public UILabel m_instructionLabel; 
    public NGUITexture m_coinSprite; 
    public NGUITexture m_jewelSprite; 
    public NGUITexture m_healingChargeSprite; 
  
    public LocalizationText m_dailyRewardTitle;
    public LocalizationText m_celebrationText;
    public LocalizationText m_comeBackText;
    public LocalizationText m_instructionText;

    UIGrid m_gridCardsRoot;
    /// <summary>
    /// Five card slots; Init fills them in order and leaves a slot null if its prefab fails to
    /// instantiate.
    /// </summary>
    GameObject[] m_gridCards = new GameObject[5];
    /// <summary>
    /// Guards ShowRewards so rewards are granted at most once even if it runs again.
    /// </summary>
    bool m_prizeGiven;
    /// <summary>
    /// Set from the server reply; DestroyWindow uses it to choose between the received and close
    /// callbacks.
    /// </summary>
    bool m_getRewardsServerSuccess;

    EventDelegate.Callback m_receivedCallback;
    EventDelegate.Callback m_closeCallback;

    public float m_cardTweenDelay = 0.21f;
    
    /// <summary>
    /// Set by ShowPrizes after the last card has started its tween; ShowRewards waits on it.
    /// </summary>
    bool m_prizesReady;

    string m_rewardKey;
    GameObject m_pressedButton;
    List<DailyReward> m_chosenRewards;
    List<DailyReward> m_notChosenRewards;

    /// <summary>
    /// Set by OpenDailyRewardWindow and cleared by RemoveWindow; IsOpen checks only this field.
    /// </summary>
    public static DailyRewardWindow sm_instance;

    // OPEN
    //
    // Instantiates this nebulous window objects
    public static DailyRewardWindow OpenDailyRewardWindow(   EventDelegate.Callback a_receivedCallback,
                                                                    EventDelegate.Callback a_closeCallback = null)
    {
        // Pop it open
        GameObject windowGO = UIUtils.InstantiateFromString(    "UI/UI_DailyRewardWindow",
                                                                false);

        // On failure no instance is set and null is returned, so callers must check the result.
        if(windowGO == null)
        {
            Platform.Logging.Logger.LogError("DailyRewardWindow","OpenDailyRewardWindow - Unable to instantiate pay gate object from prefab");
            return null;
        }

        UIUtils.AttachToUICamera(windowGO.transform);

        DailyRewardWindow newWindow = windowGO.GetComponent<DailyRewardWindow>();
        newWindow.Init(     a_receivedCallback,
                            a_closeCallback);

        // Set it to instance
        sm_instance = newWindow;

        return newWindow;
    }

    public static bool IsOpen()
    {
        return (sm_instance != null);
    }

    void Init( EventDelegate.Callback a_receivedCallback,
               EventDelegate.Callback a_closeCallback)
    {
        m_receivedCallback = a_receivedCallback;
        m_closeCallback = a_closeCallback;

        // Label text comes from the localized fields set on the component.
        m_titleLabel.text = m_dailyRewardTitle.Text;
        m_celebrationLabel.text = m_celebrationText.Text;
        m_comebackLabel.text = m_comeBackText.Text;
        m_instructionLabel.text = m_instructionText.Text;

        m_gridCardsRoot = gameObject.GetComponentWithName<UIGrid>("GridCards");


        for (int i = 0; i < m_gridCards.Length; i++ )
        {
            // Each card is parented under the GridCards grid and gets OnCardPressed as its click
            // handler.
            GameObject card = UIUtils.InstantiateFromString("UI/UI_DailyBonusCard", false);

            if (card)
            {

                card.transform.SetParentKeepLocalTransform(m_gridCardsRoot.transform);
                m_gridCards[i] = card;

                UIEventListener listener = UIEventListener.Get(card);
                listener.onClick += OnCardPressed;              
            }
        }

        // Register to Android Back Button
        MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton);

        // The window stays inactive until the ping succeeds, with the loading animation shown
        // meanwhile.
        gameObject.SetActive(false);

        MonsterClient.Instance.DisplayLoadingAnim();
        MonsterLoginManager.Instance.PingServer(PingServerCallback);
    }

    void PingServerCallback(PingService a_ping, ReachabilityStatus a_status)
    {
        // The loading animation is removed on every outcome, before the status is checked.
        MonsterClient.Instance.RemoveLoadingAnim();

        switch(a_status)
        {
                // Any missing or limited connection shows the reachability error and removes the
                // window without asking for rewards.
                case ReachabilityStatus.No_Connection:
                case ReachabilityStatus.WiFi_Limited:
                case ReachabilityStatus.Mobile_Limited:
                {
                    MessageBox.OpenOkMessageBox(MonsterClient.Instance.ClientConstants.m_deviceReachabilityErrorTitle.Text,
                                                MonsterClient.Instance.ClientConstants.m_deviceReachabilityErrorText.Text);
                    RemoveWindow();
                    break;
                }
                default:
                {
                    // A reachable but failed ping shows the server error; only a successful ping
                    // shows the window and starts the card reveal.
                    if (!a_ping.IsSuccessful)
                    {
                        MessageBox.OpenOkMessageBox (MonsterClient.Instance.ClientConstants.m_dailyRewardServerErrorTitle.Text,
                                                     MonsterClient.Instance.ClientConstants.m_dailyRewardServerErrorBody.Text);
                        RemoveWindow();
                    }
                    else
                    {
                        gameObject.SetActive(true);

                        // show all prizes as locked
                        StartCoroutine(ShowPrizes());
                    }

                    break;
                }
                 
        }
    }

    void GetDailyRewardsCallback(bool a_success, string a_rewardKey, List<DailyReward> a_chosenRewards, List<DailyReward> a_notChosenRewards)
    {
        Platform.Logging.Logger.LogStatus("DailyReward",string.Format("DailyRewardCallback - success[{0}] rewardKey[{1}] chosenRewards[{2}] notChosen[{3}]",
            a_success,a_rewardKey,a_chosenRewards.Count,a_notChosenRewards.Count));

		// Hands off to a coroutine so reward display can wait for the card reveal to finish.
		StartCoroutine(ShowRewards(a_success, a_rewardKey, a_chosenRewards, a_notChosenRewards));
    }

	// When we show the rewards they are being chosen from the server
	IEnumerator ShowRewards(bool a_success, string a_rewardKey, List<DailyReward> a_chosenRewards, List<DailyReward> a_notChosenRewards)
    {
        m_getRewardsServerSuccess = a_success;

		// Needs success and at least one chosen reward; otherwise it shows the server error and
		// removes the window. m_getRewardsServerSuccess is set first, so it holds a_success even
		// on that error path.
		if (a_success && (a_chosenRewards.Count >= 1) )
		{
            m_chosenRewards = a_chosenRewards;
            m_notChosenRewards = a_notChosenRewards;
            m_rewardKey = a_rewardKey;
            
            //showing the prizes has to be done first...before the prizes are chosen / reward received
            while(!m_prizesReady)
            {
                yield return null;
            }

            if (!m_prizeGiven)
            {
                m_prizeGiven = true;

                // Index into the not-chosen list, advanced only for cards other than the pressed
                // one.
                int notChoseni = 0;

                for(int cardI = 0; cardI < m_gridCards.Length; cardI++)
                {

                    GameObject cardGO = m_gridCards[cardI];

                    DailyReward reward = null;

                    // The pressed card gets the first chosen reward, granted here through its
                    // Creator with the daily reward ledger reason. Any further chosen rewards are
                    // neither shown nor granted in this loop.
                    if (cardGO == m_pressedButton) //what you pressed and got
                    {
                        reward = m_chosenRewards[0];
                        cardGO.ReenableTweens(TG_CELEBRATION, false, true, true, true);

                        if (reward.Creator != null)
                        {
                            reward.Creator.Create(reward.Quantity,string.Empty, Accounting.Ledger.Reason.Reward, Constants.ETL_DAILY_REWARD_STRING);
                        }
                        else
                        {
                            Platform.Logging.Logger.LogError("DailyRewardWindow","Creator not found for reward: " + reward.TemplateId);
                        }
                    }
                    else //the leaving behind rewards...
                    {
                        // Not-chosen rewards fill the other cards in grid order. With two
                        // not-chosen rewards and four other cards, the last two cards get no
                        // reward, no icon and no comeback tween.
                        if (notChoseni < m_notChosenRewards.Count)
                        {
                            cardGO.ReenableTweens(TG_COMEBACK, false, true, true, true);

                            reward = m_notChosenRewards[notChoseni];
                            notChoseni++;
                        }

                    }

                    if (reward != null)
                    {
                        // The icon is picked by matching a CurrencyCreator's Name against three
                        // fixed names; any other creator leaves the card's icon and amount label
                        // unchanged.
                        if (reward.Creator is CurrencyCreator && ((CurrencyCreator)reward.Creator).Name == "KI-RAD-BASIC-1")
                        {
                            NGUITexture.SetSprite(cardGO,"sprite_icon", m_coinSprite);
                            UIUtils.SetLabelText(cardGO, "label_amt", "x" + reward.Quantity);
                        }
                        else if (reward.Creator is CurrencyCreator && ((CurrencyCreator)reward.Creator).Name == "KI-RAD-PREMIUM-1")
                        {
                            NGUITexture.SetSprite(cardGO, "sprite_icon", m_jewelSprite);
                            UIUtils.SetLabelText(cardGO, "label_amt", "x" + reward.Quantity);
                        }
                        else if( reward.Creator is CurrencyCreator && ((CurrencyCreator)reward.Creator).Name == "KI-RAD-RESOURCE-1")
                        {
                            NGUITexture.SetSprite(cardGO, "sprite_icon", m_healingChargeSprite);
                            UIUtils.SetLabelText(cardGO, "label_amt", "x" + reward.Quantity);
                        }
                    }
                }

                m_pressedButton.ReenableTweens(TG_CELEBRATION, false, true, true, true);
                // The header labels are found by name under the window and tweened with the
                // celebration or comeback group.
                gameObject.GetComponentWithName<UILabel>("label_yay",false).gameObject.ReenableTweens(TG_CELEBRATION, false, true, true, true);
                gameObject.GetComponentWithName<UILabel>("label_instruction",false).gameObject.ReenableTweens(TG_CELEBRATION, false, true, true, true);
                gameObject.GetComponentWithName<UILabel>("label_comeback",false).gameObject.ReenableTweens(TG_COMEBACK, false, true, true, true);
            }
		}
		else
		{
			MessageBox.OpenOkMessageBox (MonsterClient.Instance.ClientConstants.m_dailyRewardServerErrorTitle.Text,
				MonsterClient.Instance.ClientConstants.m_dailyRewardServerErrorBody.Text);

			RemoveWindow();
		}

		yield break;
    }

    // Card pressed
    void OnCardPressed(GameObject a_buttonObject)
    {
        // The pressed card is stored before the request so ShowRewards can find it when the reply
        // arrives.
        m_pressedButton = a_buttonObject;

        //send off call to server...upon back successfully with the rewards and message, it will do the reward given
        DailyRewardClient.Instance().GetDailyRewards(GetDailyRewardsCallback);

        //disable the cards now...
        DisableCards();
    }

	// Pop out the prizes
	IEnumerator ShowPrizes()
	{
        // A 0.8 s pause comes first, then each card starts its reveal tween m_cardTweenDelay
        // apart. With the default 0.21 s, m_prizesReady is set about 0.8 + 5 × 0.21 = 1.85 s after
        // the start.
        yield return new WaitForSeconds(0.8f);

        for (int i = 0; i < 5; i++)
        {
            m_gridCards[i].ReenableTweens(TG_CARDS, false, true, true, true);

            yield return new WaitForSeconds(m_cardTweenDelay);
        }

        m_prizesReady = true;
	}

    void DisableCards()
    {
        // Switching off each card's BoxCollider blocks further clicks on the cards after a pick.
        foreach (GameObject card in m_gridCards)
        {
            BoxCollider boxCollider = card.GetComponent<BoxCollider>();

            if (boxCollider)
            {
                boxCollider.enabled = false;
            }
        }
    }

    void RemoveWindow()
    {
        // Unregister from back button
        MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton);

        // Remove the instance just in case...
        sm_instance = null;

        // Animate the exit
        if(gameObject.activeInHierarchy)
        {
            // An active window plays its close tween and is destroyed after a fixed delay; an
            // inactive one, as after a failed ping, is destroyed at once.
            gameObject.ReenableTweens(TG_CLOSE, false, true, true, true);
            StartCoroutine(DestroyAfterTweens());
        }
        else
        {
            // Already inactive, call it now
            DestroyWindow();
        }
    }
    
    IEnumerator DestroyAfterTweens()
    {
        // A fixed 0.75 s wait that doesn't depend on how long the close tween runs.
        yield return new WaitForSeconds(0.75f);
        DestroyWindow();
    }

    void DestroyWindow()
    {
        // A successful server reply runs the received callback and anything else runs the close
        // callback, so at most one of the two runs.
        if(m_getRewardsServerSuccess)
        {
            if (m_receivedCallback != null)
            {
                m_receivedCallback();
            }
        }
        else if (m_closeCallback != null)
        {
            m_closeCallback();
        }

        Destroy(gameObject);
    }


    public void OnAndroidBackButton( EventParticipant a_participant, Events a_event )
    {
        // Back is ignored while any message box is open, leaving the window in place.
        if(MessageBox.IsOpen())
        {
            return;
        }

        OnCancelButton();
    }

    /// <summary>
    /// Public cancel entry point, also reached from the back button.
    /// </summary>
    public void OnCancelButton()
    {
        RemoveWindow();
    }
}
