/*
 * Shows one message window with text and either a portrait or a standalone icon, and closes it
 * after a set lifetime or when the close button is pressed. m_transitioning blocks both the
 * countdown and closing while a tween runs. Init plays the open tweens, and their last tween calls
 * StartCountdown. Update then counts down m_lifetime seconds, after which CloseWindow plays the
 * close tweens. OnWindowClosed runs the caller's callback and destroys the object.
 */
using UnityEngine;

public class InGameMessage : MonoBehaviour 
{
	private static readonly int OPEN_TWEEN_GROUP = 1;
	private static readonly int CLOSE_TWEEN_GROUP = 2;
	
	public UILabel m_messageLabel;
	
	public UISprite m_portraitSprite;
	
	public UISprite m_standaloneIconSprite;
	
	public int m_lifetime;
	
	public GlobalSoundGroup m_closeSound;
	
	private bool m_transitioning;
	
	private float m_countdown;
	
	private EventDelegate.Callback m_onClosedCallback;
	
	public void Init()
	{	
		UIUtils.SetLastTweenCallback(this.gameObject, OPEN_TWEEN_GROUP, new EventDelegate.Callback(StartCountdown), false);
		UIUtils.ReenableTweens(this.gameObject, OPEN_TWEEN_GROUP, false, true, true, false);
		
		m_transitioning = true;
	}
	
	public void OnCloseButton()
	{			
		// The close button shuts the window silently; only the timed close plays m_closeSound.
		CloseWindow(false);
	}
	
	public void CloseWindow(bool a_playClosedSound = true)
	{
		// Requests made during the open tween or an ongoing close are dropped, so the close
		// callback and destroy happen only once.
		if (!m_transitioning)
		{
			if (a_playClosedSound)
				AudioManager.Instance().Play(m_closeSound.m_soundGroup);
			
			UIUtils.SetLastTweenCallback(this.gameObject, CLOSE_TWEEN_GROUP, new EventDelegate.Callback(OnWindowClosed), false);
			UIUtils.ReenableTweens(this.gameObject, CLOSE_TWEEN_GROUP, false, true, true, false);
			
			m_transitioning = true;
		}
	}
	
	private void OnWindowClosed()
	{
		// The callback runs before Destroy, which lets InGameMessageManager schedule the next
		// message.
		if (m_onClosedCallback != null)
			m_onClosedCallback();
		
		Destroy(gameObject);
	}
	
	public void StartCountdown()
	{
		m_countdown = m_lifetime;
		m_transitioning = false;
	}
	
	private void Update()
	{
		if (!m_transitioning)
		{
			m_countdown -= Time.deltaTime;
			
			// With m_lifetime at 5, closing starts on the first frame where about 5 seconds of
			// frame time have passed since the open tween ended.
			if (m_countdown <= 0)
			{
				CloseWindow();
			}
		}
	}
	
	private static InGameMessage Open()
	{
		GameObject windowObject = UIUtils.InstantiateFromString("UI/UI_InGameMessage", false);
		UIUtils.AttachToUICamera(windowObject.transform);

		InGameMessage dialog = windowObject.GetComponent<InGameMessage>();
		dialog.Init();
		
		return dialog;
	}
	
	public static InGameMessage OpenMessage(InGameMessageManager.MessageData a_messageData, EventDelegate.Callback a_callback = null)
	{
		InGameMessage dialog = Open();
		// The text is trimmed and punctuation wrapping is applied to the label.
		dialog.m_messageLabel.text = a_messageData.m_text.Trim();
		UIUtils.WrapForPunctuation(dialog.m_messageLabel);
		
		if (a_messageData.m_iconType == InGameMessageManager.IconType.Portrait)
		{
			UIUtils.SetGameObjectActive(dialog.gameObject, "PortraitContents", true);
			UIUtils.SetGameObjectActive(dialog.gameObject, "IconContents", false);
			
			NGUITexture.SetSprite(dialog.m_portraitSprite, a_messageData.m_sprite);
		}
		else
		{
			UIUtils.SetGameObjectActive(dialog.gameObject, "PortraitContents", false);
			UIUtils.SetGameObjectActive(dialog.gameObject, "IconContents", true);
			
			NGUITexture.SetSprite(dialog.m_standaloneIconSprite, a_messageData.m_sprite);
		}
		
		dialog.m_onClosedCallback = a_callback;
		
		return dialog;
	}
}
