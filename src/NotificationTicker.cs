using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// One ticker entry: an icon, a text and the equipment a tap leads to; ShouldShowMessage decides
/// whether it shows on its turn.
/// </summary>
public abstract class NotificationMessage {
	public NGUITexture m_sprite;
	public LocalizationText m_text;
	
	public virtual bool ShouldShowMessage() {
		return true;
	}
	
	public virtual EquipmentBehaviorTemplate GetEquipment() {
		return null;
	}
}

[System.Serializable]
public class LevelingMessage : NotificationMessage {
	public override EquipmentBehaviorTemplate GetEquipment() {
		return MonsterClient.Instance.ClientConstants.m_leveler;
	}
	
	public override bool ShouldShowMessage() {
		return NotificationTicker.MonstersNeedLeveling();
	}
}

[System.Serializable]
public class BlueprintMessage : NotificationMessage {
	public override EquipmentBehaviorTemplate GetEquipment() {
		return MonsterClient.Instance.ClientConstants.m_decoder;
	}
	
	public override bool ShouldShowMessage() {
		return NotificationTicker.BlueprintsNeedDecoding();
	}
}

[System.Serializable]
public class CloningMessage : NotificationMessage {
	/// <summary>
	/// Inspector value; ShouldShowMessage below does not read it.
	/// </summary>
	public int m_creeplingThreshold = 5;
	
	public override EquipmentBehaviorTemplate GetEquipment() {
		return MonsterClient.Instance.ClientConstants.m_cloner;
	}
	
	public override bool ShouldShowMessage() {
		return NotificationTicker.CreeplingsNeedCloning();
	}
}

/// <summary>
/// Cycles through the entries, showing one at a time with a pause between them.
/// </summary>
public class NotificationTicker : MonoBehaviour {
	public int m_timeBetweenMessages;
	public int m_messageLifetime;
	
	// Screen messages
	public UISprite m_messageSprite;
	public UILabel m_messageLabel;
	public BoxCollider m_collider;
	
	// Close message box
	public BoxCollider m_buttonCollider;
	
	// Tweens
	private static readonly int TG_OPEN = 1;
	private static readonly int TG_CLOSE = 2;
	
	// State vars
	private bool m_messageActive = false;
	private UIEventListener.BoolDelegate m_buttonHandler;
	/// <summary>
	/// Seconds left before the next entry is tried; it counts down only while no message is open.
	/// </summary>
	private float m_messageDelay = 0f;
	
	// The actual queues
	public LevelingMessage m_levelingMessage = new LevelingMessage();
	public BlueprintMessage m_blueprintMessage = new BlueprintMessage();
	public CloningMessage m_cloningMessage = new CloningMessage();
	
	/// <summary>
	/// Round-robin order: an entry is taken from the front and always put back at the back, shown
	/// or not.
	/// </summary>
	private Queue<NotificationMessage> m_queue = new Queue<NotificationMessage>();
	
	//
	// Unity functions
	//
	private void Awake() {
		// Initialize the messages
		m_queue.Enqueue(m_levelingMessage);
		m_queue.Enqueue(m_blueprintMessage);
		m_queue.Enqueue(m_cloningMessage);
		
		// Open and close callbacks are set once here; closing clears m_messageActive and restarts
		// the delay.
		UIUtils.SetLastTweenCallback(gameObject, TG_OPEN, OnMessageOpen, false);
		UIUtils.SetLastTweenCallback(gameObject, TG_CLOSE, OnMessageClosed, false);
		
		// Close button listener
		UIEventListener closeListener = UIEventListener.Get(m_buttonCollider.gameObject);
		closeListener.onPress += OnCloseButton;
	}
	
	private void Update() {
		if(m_messageActive) {
			return;
		}
		
		// Only manage the delay AFTER the message is closed
		if(m_messageDelay > 0) {
			m_messageDelay -= Time.deltaTime;
			return;
		}
		
		// Waits for player data because the ShouldShowMessage checks read it.
		if(MonsterClient.Instance.PlayerDataManager.PlayerDataManagerReady) {
			// Draw the new message
			NotificationMessage message = m_queue.Dequeue();
			if(message.ShouldShowMessage()) {
				NGUITexture.SetSprite(m_messageSprite, message.m_sprite);
				m_messageLabel.text = message.m_text.Text;
				
				// Button listener
				UIEventListener buttonListener = UIEventListener.Get(gameObject);
				// The previous message's handler is removed before the new one is added, so only
				// the current message's handler stays attached.
				if(m_buttonHandler != null) {
					buttonListener.onPress -= m_buttonHandler;
				}
				m_buttonHandler = (GameObject go, bool p) => {
					OnButton(go, p, message.GetEquipment());
				};
				buttonListener.onPress += m_buttonHandler;
				
				// Freeze the update until the message is closed and we're ready for another message
				m_messageActive = true;
				UIUtils.ReenableTweens(gameObject, TG_OPEN, false, true, true, false);
			}
			m_queue.Enqueue(message);
		}
	}
	
	//
	// Events/Tweens
	//
	private void OnCloseButton(GameObject a_object, bool a_pressed) {
		if(!a_pressed) {
			return;
		}
		
		// Mark the object for death once the close tween is done
		UIUtils.SetLastTweenCallback(gameObject, TG_CLOSE, ()=>{
			Destroy(gameObject);	
		}, false);
		CloseMessage();
	}
	
	private void OnMessageOpen() {
		// Auto-close after m_messageLifetime seconds; CloseMessage is called by name, so renaming
		// it stops this.
		Invoke("CloseMessage", m_messageLifetime);
		
		// Disables the collider once the message is closed since the collider is attached to a LabelParent on a child object, and closed messages are still on screen
		m_collider.enabled = true;
		m_buttonCollider.enabled = true;
	}
	
	private void CloseMessage() {
		UIUtils.ReenableTweens(gameObject, TG_CLOSE, false, true, true, false);
		
		m_collider.enabled = false;
		m_buttonCollider.enabled = false;
	}
	
	private void OnMessageClosed() {
		m_messageActive = false;
		
		// Restart the delay
		m_messageDelay = m_timeBetweenMessages;
	}
	
	private void OnButton(GameObject a_gameObject, bool a_pressed, EquipmentBehaviorTemplate a_equipment) {
		if(a_pressed) {
			MonsterClient.Instance.CaveMan.GoToEquipment(a_equipment, true);
		}
	}
	
	//
	// Static functions
	//
	public static void Start() {
		GameObject obj = UIUtils.InstantiateFromString("UI/UI_AlertMessage_Template", false);
		UIUtils.AttachToUICamera(obj.transform);
	}
	
	public static bool MonstersNeedLeveling() {
		return false;
	}
	
	public static bool ShouldShowLevelingNotification (MonsterDataInstance a_monster)
	{
		return false;
	}
	
	public static bool BlueprintsNeedDecoding() {
		return false;
	}
	
	public static bool CreeplingsNeedCloning() {
		return false;
	}
}
