using UnityEngine;
using Platform;
using Platform.Logging;
using Platform.Mailbox;

/// Acts as a container for data when instantiated and fills a MailboxWindow with UI components.
public class MailboxItem : MonoBehaviour 
{
    #region Member Data

    /// Text of the message that will be displayed to the user.
    public UILabel m_descriptionLabel;

    /// Amount of time before this message expires and is removed from the mailbox.
    public UILabel m_timeLabel;

    /// The backdrop to the expire text.
    public UISprite m_timeBackground;

    /// An image that will be displayed to the user as an attachment to the message. <br/>
    /// The requested icon is looked up in the gui atlas. <br/>
    /// If that icon does not exist, a default icon will be displayed instead.
    public UISprite m_icon;

    /// If an attachment is not defined for a certain mail message, this image will be displayed instead.
    public string m_highPriorityIconName;
    public string m_promoIconName;
    public string m_regularIconName;
    #endregion

    #region Properties and Accessors

    /// A unique identifier representing this message on the server (if not ClientOnly).
    public string Key { get; private set; }

    /// Text of the message that will be displayed to the user.
    public string Title { get; private set; }

    /// Amount of time before this message expires and is removed from the mailbox.
    public int Time { get; private set; }

    /// The contents of the message, editable and hidden from user in MailboxWindow.
    public string Message { get; private set; }

    /// Name of the atlas sprite displayed as an attachment to the message. <br/>
    /// If the requested icon does not exist in the gui atlas, a default icon name is stored instead.
    public string Icon { get; private set; }

    /// Arbitrarily defined at message creation by developers.
    public string Category { get; private set; }

    public int AttachedGold { get; private set; }
    public int AttachedGems { get; private set; }
    public int AttachedEnergy { get; private set; }

    /// True if this message was not received from the mailbox module, but from the client itself.
    public bool IsClientOnly { get; private set; }

    /// True if this message has priority over regular messages.
    public bool IsHighPriority { get; private set; }

    public bool IsClientCreated { get; private set; }

    /// User must elect to receive high priority and client only messages individually.
    /// Regular messages can all be received at once.
    public bool EligibleForCollectAll
    {
        // Messages with no gold, gems or energy are excluded because there is nothing to collect;
        // high priority and client only messages must be opened one at a time.
        get { return !IsEmpty && !IsHighPriority && !IsClientOnly; }
    }

    /// <summary>
    /// Only messages that came from the mailbox module are removed from the server when read;
    /// client only messages stay until the client deletes them.
    /// </summary>
    public bool DeleteOnRead
    {
        get { return !IsClientOnly; }
    }
    #endregion Properties and Accessors

    #region Public Functions

    /// Instantiates this object into an instance of the MailboxItem prefab.  <br />
    /// Do not use GameObject.AddComponent(typeof(MailboxItem))
    public static MailboxItem Create()
    {
        // The prefab carries the serialized label, sprite and icon name fields, which is why
        // Create must be used instead of adding the component by hand.
        GameObject go = UIUtils.InstantiateFromString("UI/Mailbox/UI_MailboxItem", false);
        if (go == null)
        {
            Logger.LogError("MailboxItem", "MailboxItem - Unable to instantiate mailbox item object from prefab");
            return null;
        }

        if (MailboxWindow.Instance == null)
        {
            Logger.LogError("MailboxItem", "MailboxItem - No MailboxWindow exists to hold item");
            return null;
        }
        // The item is parented under the window before the component lookup, so a null return
        // after this point still leaves the instantiated object under the window.
        UIUtils.SetParentKeepLocalTransform(go.transform, MailboxWindow.Instance.transform);

        // get gui mono script
        MailboxItem mi = go.GetComponent<MailboxItem>();
        if (mi == null)
        {
            Logger.LogError("MailboxItem", "MailboxItem - Prefab does not contain a MailboxItem component");
            return null;
        }

        return mi;
    }

    public void Initialize() {}

    public void Scale()
    {
        transform.localScale = Vector3.one;
    }

    public void SetKey(string a_key)
    {
        Key = a_key;
    }

    public void SetTitle(string a_title)
    {
        Title = a_title;
        m_descriptionLabel.text = a_title;
    }

    public void SetTime(int a_time)
    {
        Time = a_time;
        // A time of zero or less hides the expiry backdrop and text instead of showing a
        // non-positive day count; the window must also exist because it owns the localized format.
        if (MailboxWindow.Instance != null && a_time > 0)
        {
            L10N.MadlibBlock block = new L10N.MadlibBlock();
            block.AddArg(Constants.TOKEN_COUNT, a_time);

            m_timeBackground.enabled = true;
            m_timeLabel.text = MailboxWindow.Instance.m_daysLeftText.GetStringWithFormat(block);
        }
        else
        {
            m_timeBackground.enabled = false;
            m_timeLabel.text = string.Empty;
        }
    }

    public void SetMessage(string a_msg)
    {
        Message = a_msg;
    }

    /// <summary>
    /// Call this after SetHighPriority and SetClientOnly, since the fallback icon depends on those
    /// flags. If the atlas is missing, Icon is left unchanged and the sprite is not touched.
    /// </summary>
    public void SetIcon(string a_icon)
    {
        if (m_icon.atlas == null)
        {
            return;
        }

        UISpriteData sprite = m_icon.atlas.GetSprite(a_icon);
        if (sprite != null)
        {
            Icon = a_icon;
        }
        else
        {
            // High priority wins over client only when choosing the fallback icon, so a message
            // that is both gets the high priority icon.
            if (IsHighPriority)
            {
                Icon = m_highPriorityIconName;
            }
            else if (IsClientOnly)
            {
                Icon = m_promoIconName;
            }
            else
            {
                Icon = m_regularIconName;
            }
        }

        m_icon.spriteName = Icon;
    }

    public void SetCategory(string a_category)
    {
        Category = a_category;
    }

    /// <summary>
    /// Attachments add to the current total rather than replace it, so calling this twice with 10
    /// leaves 20 gold attached.
    /// </summary>
    public void AttachGold(int a_amt)
    {
        AttachedGold += a_amt;
    }

    public void AttachGems(int a_amt)
    {
        AttachedGems += a_amt;
    }

    public void AttachEnergy(int a_amt)
    {
        AttachedEnergy += a_amt;
    }

    public void SetClientOnly(bool a_isClientOnly)
    {
        IsClientOnly = a_isClientOnly;
    }

    public void SetHighPriority(bool a_isHighPriority)
    {
        IsHighPriority = a_isHighPriority;
    }
    public void SetIsClientCreated(bool a_isClientCreated)
    {
        IsClientCreated = a_isClientCreated;
    }

    public void MarkRead()
    {
        m_read = true;
    }

    public void MarkUnread()
    {
        m_read = false;
    }

    public bool IsRead()
    {
        return m_read;
    }

    public void MarkDelete()
    {
        m_delete = true;
    }

    public bool ShouldDelete()
    {
        return m_delete;
    }

    /// True when message has no attachments.
    public bool IsEmpty { get {return AttachedGold == 0 && AttachedEnergy == 0 && AttachedGems == 0; } }

    /// Defined here to be a little consistent
    public void RemoveItem()
    {
        Destroy(gameObject);
    }

    /// Called to deposit gold, energy and/or gems into the player's winnings.
    public void CollectItems()
    {
        // Only positive amounts are credited; zero or negative attachments are skipped, and the
        // attached totals are not cleared, so calling this again credits the player again.
        if (AttachedGold > 0)
        {
            MonsterClient.Instance.PlayerDataManager.AddResource(
                PlayerDataManager.ResourceType.RESOURCE_BASIC, AttachedGold, 0,
                "Mail message attachment.", string.Empty, string.Empty);
        }

        if (AttachedGems > 0)
        {
            MonsterClient.Instance.PlayerDataManager.AddResource(
                PlayerDataManager.ResourceType.RESOURCE_PREMIUM, AttachedGems, 0,
                "Mail message attachment.", string.Empty, string.Empty);
        }

        if (AttachedEnergy > 0)
        {
            MonsterClient.Instance.PlayerDataManager.AddResource(
                PlayerDataManager.ResourceType.RESOURCE_ENERGY, AttachedEnergy, 0,
                "Mail message attachment.", string.Empty, string.Empty);
        }
    }

    #endregion Public Functions

    #region MonoBehaviour

    void Update()
    {}

    void OnDestroy()
    {}

    /// <summary>
    /// MailboxItemZoom.Create returns null while another zoom window is open, so a second click
    /// does nothing until the first window is destroyed.
    /// </summary>
    public void OnClick()
    {
        MailboxItemZoom popup = MailboxItemZoom.Create(this);
        if (popup == null)
        {
            return;
        }
        // The title is taken from the label rather than the Title property, so it shows whatever
        // text the label currently holds.
        popup.SetTitle(m_descriptionLabel.text);
        popup.SetMessage(Message);
    }
    #endregion MonoBehaviour

    #region Member Data

    // Has this message been read
    bool m_read = false;
    bool m_delete = false;

    #endregion Member Data
}
