using UnityEngine;
using System;
using Platform;
using Platform.Logging;
using Platform.Mailbox;

/// Zoomed in window of mailbox message shows entire description.
public class MailboxItemZoom : MonoBehaviour
{
    #region Tween Group Constants
    /// Open tween group in mailbox item component
    private const int TG_OPEN = 0;
    /// Close tween group in mailbox item component
    private const int TG_CLOSE = 1;
    #endregion

    #region Member Data

    public UIButton m_readButton;
    public UILabel m_readButtonLabel;
    public LocalizationText m_acceptButtonText;
    public LocalizationText m_deleteButtonText;

    public LocalizationText m_errorMsgBoxTitle;
    public LocalizationText m_errorMsgBoxText;

    public UIButton m_closeButton;
    public UILabel m_closeButtonLabel;
    public UIButton m_deleteButton;
    public UILabel m_deleteButtonLabel;
    public LocalizationText m_closeButtonText;

    public UILabel Title;
    public UILabel Message;

    public UILabel SoloMessage;

    public UISprite SpriteGold;
    public UILabel LabelGoldAmount;

    public UISprite SpriteGems;
    public UILabel LabelGemsAmount;

    public UISprite SpriteEnergy;
    public UILabel LabelEnergyAmount;

    public UIGrid m_itemsGrid;

    #endregion Member Data

    #region Properties and Accessors

    public static MailboxItemZoom Instance { get; private set; }
    public MailboxItem Owner { get; private set; }

    #endregion Properties and Accessors

    #region Public Methods

    public static MailboxItemZoom Create(MailboxItem a_sender)
    {
        // Only one zoom window may exist at a time. Instance is cleared in OnDestroy, so a new
        // window cannot open until the previous one's close tween has finished and destroyed it.
        if (Instance != null) 
        {
            Logger.LogError("MailboxItemZoom", "MailboxItemZoom - Cannot create more than one window at a time: Instance is not null");
            return null; 
        }

        GameObject go = UIUtils.InstantiateFromString("UI/Mailbox/UI_MailboxItemZoom", false);
        if (go == null)
        {
            Logger.LogError("MailboxItemZoom", "MailboxItemZoom - Unable to instantiate mailbox item zoom object from prefab");
            return null;
        }
        // This assumes MailboxWindow.Instance exists; unlike MailboxItem.Create there is no null
        // check here.
        UIUtils.SetParentKeepLocalTransform(go.transform, MailboxWindow.Instance.transform);

        // get window component from prefab
        MailboxItemZoom miz = go.GetComponent<MailboxItemZoom>();
        if (miz == null)
        {
            Logger.LogError("MailboxItemZoom", "MailboxItemZoom - Prefab does not contain a MailboxItemZoom component");
            return null;
        }
        // Owner must be set before Initialize, because Initialize reads every field it shows from
        // it.
        miz.Owner = a_sender;
        miz.Initialize();
        miz.PlayOpenAnimations();

        Instance = miz;

        return miz;
    }

    public static bool IsOpen()
    {
        return Instance != null;
    }

    /// Initializes the UI elements of the item zoom, assuming <see cref="Owner"/> is set
    public void Initialize()
    {
        bool isEmpty = Owner.IsEmpty;

        SoloMessage.gameObject.SetActive(isEmpty);
        Message.gameObject.SetActive(!isEmpty);

        // High priority and client only messages are fetched again by key when opened, with no
        // callback.
        if (Owner.IsHighPriority || Owner.IsClientOnly)
        {
            Platform.Mailbox.Client.Instance().GetMessage(null, Owner.Key);   
        }
         
        // Server messages get a single read button, labelled accept when there are rewards and
        // delete when there are none. Client only messages get separate close and delete buttons
        // instead.
        if (Owner.IsClientOnly == false)
        {
            m_readButtonLabel.text = isEmpty == false? m_acceptButtonText.Text : m_deleteButtonText.Text;
            m_closeButton.gameObject.SetActive(false);
            m_deleteButton.gameObject.SetActive(false);
        }
        else
        {
            m_readButton.gameObject.SetActive(false);
            m_closeButtonLabel.text = m_closeButtonText.Text;
            m_deleteButtonLabel.text = m_deleteButtonText.Text;
        }

        SpriteGold.gameObject.SetActive(Owner.AttachedGold > 0);
        LabelGoldAmount.text = "x" + Owner.AttachedGold;

        SpriteGems.gameObject.SetActive(Owner.AttachedGems > 0);
        LabelGemsAmount.text = "x" + Owner.AttachedGems;

        SpriteEnergy.gameObject.SetActive(Owner.AttachedEnergy > 0);
        LabelEnergyAmount.text = "x" + Owner.AttachedEnergy;

        // Reposition runs after the reward sprites are toggled, so hidden rewards leave no gap in
        // the grid.
        m_itemsGrid.Reposition();
    }

    public void SetTitle(string a_title)
    {
        Title.text = a_title;
    }

    // Might conflict with an overloaded method called on Unity prefabs automatically (SendMessage)
    public void SetMessage(string a_message)
    {
        Message.text = a_message;
        SoloMessage.text = a_message;

        // Properly repositions the words on line breaks
        if (Owner.IsClientOnly == false)
        {
            UIUtils.WrapForPunctuation(Message);
            UIUtils.WrapForPunctuation(SoloMessage);
        }
    }

    #endregion Public Methods

    #region Private Methods
    private void ProcessMessage()
    {
        // A message with a key is deleted on the server first, and rewards are credited only in
        // the callback after the delete succeeds. A message without a key is credited at once with
        // no server round trip.
        if(string.IsNullOrEmpty(Owner.Key) == false)
        {
            MonsterClient.Instance.DisplayLoadingAnim();
            Client.Instance().DeleteMessage(Owner.Key, OnDeletedMessage);
        }
        else
        {
            Owner.MarkRead();
            RemoveWindow();
            Owner.CollectItems();
        }
    }

    /// <summary>
    /// The window closes whether the delete succeeded or failed; on failure nothing is credited and
    /// the message stays unread.
    /// </summary>
    private void OnDeletedMessage(bool a_success, string a_messageKey)
    {
        MonsterClient.Instance.RemoveLoadingAnim(false);
        RemoveWindow();

        if (a_success == false)
        {
            MessageBox.OpenOkMessageBox(m_errorMsgBoxTitle.Text, m_errorMsgBoxText.Text, null, null);
            return;
        }

        Owner.CollectItems();
        Owner.MarkRead();

        // Client only messages are marked for deletion so the window's refresh can drop them
        // locally.
        if (Owner.IsClientOnly)
        {
            Owner.MarkDelete();
        }

        // In the event that the module delete is not immediate, delay any refresh calls until the response is received.
        // If the local item wasn't removed, the next check on the items would cause a duplicate to get added just to get removed.
        if (MailboxWindow.Instance != null)
        {
            MailboxWindow.Instance.Refresh();
        }
    }

    /// Plays the open tween
    private void PlayOpenAnimations()
    {
        UIUtils.ReenableTweens(gameObject, TG_OPEN, true, true, true, true);
    }

    /// Plays the close tween
    private void PlayCloseAnimations()
    {
        UIUtils.ReenableTweens(gameObject, TG_CLOSE, true, true, true, true);
    }

    /// Closes this window by playing the close tween and destroying it afterwards
    private void RemoveWindow()
    {
        PlayCloseAnimations();

        // Add callback to destroy the window after the close tween is complete
        UIUtils.SetLastTweenCallback(gameObject, TG_CLOSE, new EventDelegate.Callback(
            delegate
            {
                Destroy(gameObject);
            }),
            true);
    }
    #endregion Private Methods

    #region MonoBehaviour

    /// Called when the window is destroyed.
    void OnDestroy()
    {
        Instance = null;
    }
    #endregion MonoBehaviour
    #region Event Handling  
     public void OnAcceptButton()
    {
        ProcessMessage();

        // This refresh runs right after the delete request is sent, before OnDeletedMessage runs,
        // so the list may still show the message until the callback refreshes again.
        if (MailboxWindow.Instance != null)
        {
            MailboxWindow.Instance.Refresh();
        }
    }

    public void OnCloseButton()
    {
        RemoveWindow();
        if (MailboxWindow.Instance != null)
        {
            MailboxWindow.Instance.Refresh();
        }
    }

    /// Opens the link under the last touch position in the message text
    public void OnLinkClick()
    {
        string url = string.Empty;
        // A failure while looking up or opening the link is silently ignored, so a bad tap never
        // throws out of the UI event.
        try
        {
            // Links are read from the label that is shown: SoloMessage when the message has no
            // attachments, Message otherwise.
            url = (SoloMessage.gameObject.activeSelf ? SoloMessage : Message).GetUrlAtPosition(UICamera.lastWorldPosition);
            if (string.IsNullOrEmpty(url) == false)
            {
                Application.OpenURL(url);
            }
        }
        catch (Exception)
        { }
    }

    #endregion Event Handling
}
