/*
 * Runs the mailbox popup and the mail queue that lives outside it. Mail made on the client or
 * fetched from the server first goes into the static LocalMessages list as MailData. Refresh moves
 * that list into on-screen MailboxItem rows while the single window Instance exists, and
 * OnCloseButton puts keyless rows back into the list. Opening the window pings the server,
 * downloads full messages and skips keys already queued or shown. CheckMail fetches mail without
 * content to drive the unread alert that SetMailStatus pushes to the cave or global map view. Each
 * change to the queue or rows ends in SaveAllMailboxData.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Platform;
using Platform.Mailbox;
using Platform.Utility;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MailboxWindow : MonoBehaviour
{
	[Serializable]
	public class MailData
	{
		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public string Key;

		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public string Title;

		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public int Time;

		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public string Message;

		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public string Icon;

		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public string Category;

		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public int Gold;

		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public int Gems;

		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public int Energy;

		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public bool IsClientOnly;

		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public bool IsHighPriority;

		[PropertyFlags(PropertyFlags.PF_SAVE)]
		public bool IsClientCreated;

		[PropertyFlags(PropertyFlags.PF_SAVE)]
		[Obsolete]
		public Message MessageObject;
	}

	/// <summary>
	/// Tween group numbers; they match the literal 0 and 1 that PlayOpenAnimations,
	/// PlayCloseAnimations and RemoveWindow pass to UIUtils.
	/// </summary>
	private const int TG_OPEN = 0;

	private const int TG_CLOSE = 1;

	public LocalizationText m_mailboxTitle;

	public LocalizationText m_daysLeftText;

	public LocalizationText m_emptyMailboxText;

	public LocalizationText m_searchingForInternetText;

	public LocalizationText m_noInternetConnectionText;

	public LocalizationText m_collectAllButtonText;

	public LocalizationText m_failedToDownloadTitle;

	public LocalizationText m_failedToDownloadText;

	public LocalizationText m_failedToDownloadServerTitle;

	public LocalizationText m_failedToDownloadServerText;

	public UIGrid Grid;

	public UIScrollView Scroller;

	public UILabel StatusText;

	public UILabel Title;

	public UILabel CollectAllText;

	public UIButton CloseButton;

	public UIButton CollectAllButton;

	private List<MailboxItem> m_items;

	private EventDelegate.Callback m_closeCallback;

	/// <summary>
	/// Set by OnCheckMail: true only when the last check succeeded and returned at least one
	/// message whose category is not "automatic".
	/// </summary>
	private static bool m_lastWebUnreadMailStatus = false;

	/// <summary>
	/// Queue of mail waiting to become rows; it is filled while the window is closed and by the
	/// CreateMessage overloads, and emptied by ProcessMessageQueue.
	/// </summary>
	public static List<MailData> LocalMessages = new List<MailData>();

	public static MailboxWindow Instance
	{
		get;
		private set;
	}

	public static bool HasLocalMail
	{
		get
		{
			// True when the open window has rows or the static queue is non-empty, so queued mail
			// counts even with no window.
			if ((bool)Instance && Instance.m_items.Count > 0 || LocalMessages != null && LocalMessages.Count > 0)
			{
				return true;
			}
			return false;
		}
	}

	public static bool HasUnreadMail => HasLocalMail || m_lastWebUnreadMailStatus;

	/// <summary>
	/// Returns null and logs if a window already exists, the prefab fails to load, or it lacks this
	/// component. Instance is set before Initialize because DownloadMail and the download callbacks
	/// only touch the UI when Instance is non-null.
	/// </summary>
	public static MailboxWindow OpenMailbox(EventDelegate.Callback a_closeCallback = null)
	{
		if (Instance != null)
		{
			Platform.Logging.Logger.LogError("MailboxWindow", "MailboxWindow - Cannot create more than one window at a time: Instance is not null");
			return null;
		}
		GameObject gameObject = UIUtils.InstantiateFromString("UI/Mailbox/UI_Mailbox");
		if (gameObject == null)
		{
			Platform.Logging.Logger.LogError("MailboxWindow", "MailboxWindow - Unable to instantiate mailbox object from prefab");
			return null;
		}
		UIUtils.AttachToUICamera(gameObject.transform);
		MailboxWindow component = gameObject.GetComponent<MailboxWindow>();
		if (component == null)
		{
			Platform.Logging.Logger.LogError("MailboxWindow", "MailboxWindow - No MailboxWindow component on prefab");
			return null;
		}
		Instance = component;
		component.Initialize(a_closeCallback);
		component.PlayOpenAnimations();
		return component;
	}

	/// <summary>
	/// Queues client-made mail with time -1 and an empty key. The empty key keeps it through
	/// PushMessageQueue and past the key check in ProcessDownloadedMessages.
	/// </summary>
	public static void CreateLocalMessage(string a_title, string a_message, int a_gold = 0, int a_gems = 0, int a_energy = 0)
	{
		CreateMessage(a_title, -1, a_message, string.Empty, string.Empty, string.Empty, a_gold, a_gems, a_energy);
		SetMailStatus();
	}

	public static void CreateLocalPromoCode(string a_title, string a_message, string a_link)
	{
		// Wraps the text in url markup so the label shows the message as a link to a_link, under
		// the "promoCode" category.
		CreateMessage(a_title, -1, "[url=" + a_link + "]" + a_message + "[/url]", string.Empty, string.Empty, "promoCode");
		SetMailStatus();
	}

	/// <summary>
	/// Updates the alert only in the cave or global map scene; in any other scene it does nothing.
	/// </summary>
	public static void SetMailStatus()
	{
		if (Application.loadedLevelName == Constants.CAVE)
		{
			MonsterClient.Instance.CaveMan.CaveView.SetMailAlert(HasUnreadMail);
		}
		if (Application.loadedLevelName == Constants.GLOBAL_MAP)
		{
			GameObject.Find("GlobalMap_UIRoot").GetComponent<GlobalMapView>().SetMailAlert(HasUnreadMail);
		}
	}

	public static bool IsOpen()
	{
		return Instance != null;
	}

	/// <summary>
	/// Returns null when no window is open, so callers must handle that. Unlike PushMessageQueue,
	/// it keeps every row, keyed ones included.
	/// </summary>
	public static List<MailData> PackActiveMessages()
	{
		if (Instance == null)
		{
			return null;
		}
		List<MailData> list = new List<MailData>();
		foreach (MailboxItem item in Instance.m_items)
		{
			MailData mailData = new MailData();
			mailData.Title = item.Title;
			mailData.Time = item.Time;
			mailData.Message = item.Message;
			mailData.Key = item.Key;
			mailData.Icon = item.Icon;
			mailData.Category = item.Category;
			mailData.IsClientOnly = item.IsClientOnly;
			mailData.IsHighPriority = item.IsHighPriority;
			mailData.IsClientCreated = item.IsClientCreated;
			mailData.Gold = item.AttachedGold;
			mailData.Gems = item.AttachedGems;
			mailData.Energy = item.AttachedEnergy;
			list.Add(mailData);
		}
		return list;
	}

	/// <summary>
	/// Does nothing when the window is closed; otherwise shows the loading animation until
	/// OnMessageDeleted removes it.
	/// </summary>
	public static void DeleteMessage(string a_key)
	{
		if (!(Instance == null))
		{
			MonsterClient.Instance.DisplayLoadingAnim();
			Client.Instance().DeleteMessage(a_key, OnMessageDeleted);
		}
	}

	private static void OnMessageDeleted(bool a_success, string a_messageKey)
	{
		if (Instance != null)
		{
			MonsterClient.Instance.RemoveLoadingAnim();
		}
	}

	public static void CheckMail()
	{
		// Fetches every message without its content. This check only drives the alert, while
		// DoDownload does the real fetch.
		Client.Instance().GetMail(OnCheckMail);
	}

	private static void OnCheckMail(bool a_success, List<Message> a_mail)
	{
		// Counts messages outside the "automatic" category; for example, two "automatic" messages
		// and one other give num 1 and set the alert.
		int num = 0;
		foreach (Message item in a_mail)
		{
			if (item.Category != "automatic")
			{
				num++;
			}
		}
		m_lastWebUnreadMailStatus = (a_success && num > 0);
		SetMailStatus();
	}

	public void Initialize(EventDelegate.Callback a_closeCallback)
	{
		// m_items must exist before DownloadMail, whose callbacks read Instance.m_items to skip
		// duplicates.
		m_items = new List<MailboxItem>();
		m_closeCallback = a_closeCallback;
		MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton);
		DownloadMail();
		Localize();
		Refresh();
	}

	public void Refresh()
	{
		// Moves queued MailData into rows first, so rows just added are also checked for removal
		// below.
		ProcessMessageQueue();
		bool flag = false;
		// Walks backwards so RemoveAt does not shift indices still to be visited. Rows are dropped
		// when read and flagged DeleteOnRead, or when ShouldDelete says so.
		for (int num = m_items.Count - 1; num >= 0; num--)
		{
			if ((m_items[num].IsRead() && m_items[num].DeleteOnRead) || m_items[num].ShouldDelete())
			{
				Grid.RemoveChild(m_items[num].transform);
				m_items[num].gameObject.transform.parent = null;
				m_items[num].RemoveItem();
				m_items.RemoveAt(num);
			}
			else if (m_items[num].EligibleForCollectAll)
			{
				// Any row left that is eligible enables the collect-all button.
				flag = true;
			}
		}
		Grid.Reposition();
		Scroller.ResetPosition();
		UpdateStatusText();
		MonsterClient.Instance.PlayerDataManager.SaveAllMailboxData();
		if ((bool)CollectAllButton)
		{
			CollectAllButton.isEnabled = flag;
			CollectAllText.color = (flag ? Color.white : Color.gray);
		}
	}

	private void PlayOpenAnimations()
	{
		UIUtils.ReenableTweens(base.gameObject, 0, false, true, true);
	}

	private void PlayCloseAnimations()
	{
		UIUtils.ReenableTweens(base.gameObject, 1, false, true, true);
	}

	private void RemoveWindow()
	{
		PlayCloseAnimations();
		// The window is destroyed only when the last close tween ends, so the close callback runs
		// after the animation.
		UIUtils.SetLastTweenCallback(base.gameObject, 1, OnCloseTweensComplete);
	}

	private void OnCloseTweensComplete()
	{
		if (m_closeCallback != null)
		{
			m_closeCallback();
		}
		UnityEngine.Object.Destroy(base.gameObject);
	}

	private void ProcessMessageQueue()
	{
		foreach (MailData localMessage in LocalMessages)
		{
			CreateMailboxEntry(localMessage.Key, localMessage.Title, localMessage.Time, localMessage.Message, localMessage.Icon, localMessage.Category, localMessage.Gold, localMessage.Gems, localMessage.Energy, localMessage.IsClientOnly, localMessage.IsHighPriority, localMessage.IsClientCreated);
		}
		// Cleared after the loop, so each queued message becomes exactly one row.
		LocalMessages.Clear();
	}

	/// <summary>
	/// Moves only keyless, client-created rows back to the static queue so they outlive the window.
	/// Keyed rows are dropped; a later download recreates any that the server still returns.
	/// </summary>
	private void PushMessageQueue()
	{
		foreach (MailboxItem item in m_items)
		{
			if (!string.IsNullOrEmpty(item.Key))
			{
				continue;
			}
			MailData mailData = new MailData();
			mailData.Title = item.Title;
			mailData.Time = item.Time;
			mailData.Message = item.Message;
			mailData.Icon = item.Icon;
			mailData.Category = item.Category;
			mailData.IsClientOnly = item.IsClientOnly;
			mailData.IsHighPriority = item.IsHighPriority;
			mailData.IsClientCreated = item.IsClientCreated;
			mailData.Gold = item.AttachedGold;
			mailData.Gems = item.AttachedGems;
			mailData.Energy = item.AttachedEnergy;
			LocalMessages.Add(mailData);
		}
		m_items.Clear();
		MonsterClient.Instance.PlayerDataManager.SaveAllMailboxData();
	}

	private void CreateMailboxEntry(string a_key, string a_title, int a_time, string a_message, string a_icon, string a_category, int a_gold, int a_gems, int a_energy, bool a_isClientOnly, bool a_isHighPriority, bool a_isClientCreated)
	{
		MailboxItem mailboxItem = MailboxItem.Create();
		mailboxItem.SetKey(a_key);
		mailboxItem.SetTitle(a_title);
		mailboxItem.SetTime(a_time);
		mailboxItem.SetMessage(a_message);
		mailboxItem.SetCategory(a_category);
		mailboxItem.AttachGold(a_gold);
		mailboxItem.AttachGems(a_gems);
		mailboxItem.AttachEnergy(a_energy);
		mailboxItem.SetClientOnly(a_isClientOnly);
		mailboxItem.SetHighPriority(a_isHighPriority);
		mailboxItem.SetIsClientCreated(a_isClientCreated);
		mailboxItem.SetIcon(a_icon);
		// Resetting the scroller before adding the row keeps the grid's scroll position valid for
		// the new child.
		Scroller.ResetPosition();
		Grid.AddChild(mailboxItem.transform);
		m_items.Add(mailboxItem);
		mailboxItem.Scale();
	}

	public void UpdateStatusText()
	{
		// The empty-mailbox text is shown only when neither the queue nor the rows hold mail.
		StatusText.enabled = (!HasLocalMail && m_items.Count <= 0);
		StatusText.text = m_emptyMailboxText.Text;
	}

	private void Localize()
	{
		Title.text = m_mailboxTitle.Text;
		CollectAllText.text = m_collectAllButtonText.Text;
		UpdateStatusText();
	}

	/// <summary>
	/// Marks the mail IsClientCreated. With the window open, Refresh turns it into a row at once
	/// and saves; otherwise it is saved while still queued.
	/// </summary>
	private static void CreateMessage(string a_title, int a_time, string a_message, string a_icon, string a_key, string a_category, int a_gold = 0, int a_gems = 0, int a_energy = 0)
	{
		MailData item = new MailData
		{
			Key = a_key,
			Title = a_title,
			Time = a_time,
			Message = a_message,
			Icon = a_icon,
			Category = a_category,
			IsClientCreated = true,
			Gold = a_gold,
			Gems = a_gems,
			Energy = a_energy
		};
		LocalMessages.Add(item);
		if (Instance != null)
		{
			Instance.Refresh();
			return;
		}
		MonsterClient.Instance.PlayerDataManager.SaveAllMailboxData();
	}

	/// <summary>
	/// Converts a server message: DaysUntilExpiration goes into Time and attachment amounts are
	/// added up into Gold, Gems and Energy.
	/// </summary>
	private static void CreateMessage(Message a_msg)
	{
		if (a_msg != null)
		{
			MailData mailData = new MailData();
			mailData.Key = a_msg.Key;
			mailData.Title = a_msg.Subject;
			mailData.Time = a_msg.DaysUntilExpiration;
			mailData.Message = a_msg.Body;
			mailData.Icon = a_msg.Icon;
			mailData.Category = a_msg.Category;
			mailData.IsClientOnly = a_msg.IsClientOnly();
			mailData.IsHighPriority = a_msg.HighPriority;
			mailData.Gold = 0;
			mailData.Gems = 0;
			mailData.Energy = 0;
			MailData mailData2 = mailData;
			if (a_msg.Attachments != null)
			{
				foreach (Attachment attachment in a_msg.Attachments)
				{
					Platform.Logging.Logger.LogStatus("MailboxWindow", "Processing Attachment " + attachment.Action);
					foreach (JObject item in attachment.JSON)
					{
						// For "currency" attachments each property name is a currency id and its
						// value an amount. For example, {"KI-RAD-BASIC-1": 50, "KI-RAD-PREMIUM-1":
						// 5} adds 50 to Gold and 5 to Gems. Unknown ids are logged and skipped.
						if (attachment.Action == "currency")
						{
							Platform.Logging.Logger.LogStatus("MailboxWindow", "processing currency data " + item.ToString());
							foreach (JProperty item2 in item.Properties())
							{
								string name = item2.Name;
								int num = item2.Value.Value<int>();
								if (name == "KI-RAD-BASIC-1")
								{
									mailData2.Gold += num;
								}
								else if (name == "KI-RAD-PREMIUM-1")
								{
									mailData2.Gems += num;
								}
								else if (name == "KI-RAD-ENERGY" || name == "KI-RAD-RESOURCE-1")
								{
									mailData2.Energy += num;
								}
								else
								{
									Platform.Logging.Logger.LogError("MailboxWindow", "unsupported currency: " + name);
								}
							}
							continue;
						}
						// For "items" attachments the templateId and quantity fields are mapped
						// the same way as currency ids; attachments with other actions add
						// nothing.
						if (attachment.Action == "items")
						{
							Platform.Logging.Logger.LogStatus("MailboxWindow", "processing item data " + item.ToString());
							string key = item.Value<string>("templateId");
							int num2 = item.Value<int>("quantity");
							if (key == "KI-RAD-BASIC-1")
							{
								mailData2.Gold += num2;
							}
							else if (key == "KI-RAD-PREMIUM-1")
							{
								mailData2.Gems += num2;
							}
							else if (key == "KI-RAD-ENERGY" || key == "KI-RAD-RESOURCE-1")
							{
								mailData2.Energy += num2;
							}
							else
							{
								Platform.Logging.Logger.LogError("MailboxWindow", "unsupported item: " + key);
							}
						}
					}
				}
			}
			LocalMessages.Add(mailData2);
			if (Instance != null)
			{
				Instance.Refresh();
			}
			else
			{
				MonsterClient.Instance.PlayerDataManager.SaveAllMailboxData();
			}
		}
	}

	private void OnDestroy()
	{
		MonsterClient.Instance.RemoveLoadingAnim();
		// Clearing Instance lets OpenMailbox create a new window and stops the static callbacks
		// from touching this one.
		Instance = null;
		// Unregistering is guarded so it is skipped when the client singleton or its event manager
		// is already gone.
		if (MonoSingleton<BaseClient>.HasInstance && MonsterClient.Instance.ClientEventManager != null)
		{
			MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_ANDROID_BACK_BUTTON, OnAndroidBackButton);
		}
	}

	private static void DownloadMail()
	{
		if (Instance != null)
		{
			MonsterClient.Instance.DisplayLoadingAnim();
		}
		MonoSingleton<MonsterLoginManager>.Instance.PingServer(OnConnectionTest);
	}

	/// <summary>
	/// Limited or absent reachability gives the plain failure message. A reachable network with a
	/// failed ping gives the server-error variant, and only a successful ping starts the download.
	/// </summary>
	private static void OnConnectionTest(PingService a_ping, ReachabilityStatus a_status)
	{
		switch (a_status)
		{
		case ReachabilityStatus.WiFi_Limited:
		case ReachabilityStatus.Mobile_Limited:
		case ReachabilityStatus.No_Connection:
			DoNoConnection();
			break;
		default:
			if (!a_ping.IsSuccessful)
			{
				DoNoConnection(a_serverError: true);
			}
			else
			{
				DoDownload();
			}
			break;
		}
	}

	private static void DoDownload()
	{
		// Fetches every message with its content.
		Client.Instance().GetMail(ProcessDownloadedMessages, string.Empty, a_includeContent: true);
	}

	private static void ProcessDownloadedMessages(bool a_success, List<Message> a_messages)
	{
		if (Instance != null)
		{
			MonsterClient.Instance.RemoveLoadingAnim();
		}
		if (!a_success)
		{
			DoNoConnection();
			return;
		}
		// Messages with an empty key skip the duplicate check and are always added. For example,
		// if the server returns keys A and B and A is already a row, only B becomes a new message.
		foreach (Message a_message in a_messages)
		{
			bool flag = false;
			if (!string.IsNullOrEmpty(a_message.Key))
			{
				foreach (MailData localMessage in LocalMessages)
				{
					if (localMessage.Key == a_message.Key)
					{
						flag = true;
						break;
					}
				}
				if (!flag && Instance != null)
				{
					foreach (MailboxItem item in Instance.m_items)
					{
						if (item.Key == a_message.Key)
						{
							flag = true;
							break;
						}
					}
				}
			}
			if (!flag)
			{
				CreateMessage(a_message);
			}
		}
	}

	private static void DoNoConnection(bool a_serverError = false)
	{
		// Does nothing when the window is closed, so a failed background download shows no popup.
		if (!(Instance == null))
		{
			MonsterClient.Instance.RemoveLoadingAnim();
			if (a_serverError)
			{
				MessageBox.OpenOkMessageBox(Instance.m_failedToDownloadServerTitle.Text, Instance.m_failedToDownloadServerText.Text);
			}
			else
			{
				MessageBox.OpenOkMessageBox(Instance.m_failedToDownloadTitle.Text, Instance.m_failedToDownloadText.Text);
			}
			Instance.StatusText.text = Instance.m_noInternetConnectionText.Text;
		}
	}

	public void OnCloseButton()
	{
		// Disabling the button stops a second close while the close tweens play.
		CloseButton.enabled = false;
		if (HasLocalMail)
		{
			PushMessageQueue();
		}
		// Rechecks the server after the queue is pushed, so the alert reflects both kept local
		// mail and server mail.
		CheckMail();
		RemoveWindow();
	}

	public void OnCollectAllButton()
	{
		foreach (MailboxItem item in m_items)
		{
			if (item.EligibleForCollectAll)
			{
				// Only server mail has a key, so only it is deleted on the server; each call shows
				// its own loading animation.
				if (!string.IsNullOrEmpty(item.Key))
				{
					DeleteMessage(item.Key);
				}
				item.CollectItems();
				item.MarkRead();
			}
		}
		// Refresh then removes collected rows that are read and flagged DeleteOnRead, and turns
		// the collect-all button off if no eligible rows are left.
		Refresh();
	}

	public void OnAndroidBackButton(EventParticipant a_participant, Events a_event)
	{
		// The back button closes the mailbox only when no zoomed item or message box is on top.
		if (!MailboxItemZoom.IsOpen() && !MessageBox.IsOpen())
		{
			OnCloseButton();
		}
	}
}
