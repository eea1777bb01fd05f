/*
 * Drives a panel of buttons, one per named equipment item. Clicking an enabled button moves the
 * cave view to that equipment; clicking a locked or unresolved one shows a single pooled popup
 * with its disabled text. Initialize resolves each entry's data instance, scene object and
 * behavior template and wires its click handler, and entries that fail any lookup are logged and
 * left unwired. The upgrades button toggles open and close tweens and sounds, refreshing labels
 * and dropping any popup first. DisplayDisabledPopup and RemoveDisabledPopup share the popup and
 * last-clicked state.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class CaveUpgradesView : MonoBehaviour
{
	/// <summary>
	/// Tween group ids passed to UIUtils.ReenableTweens for the open and close animations.
	/// </summary>
	public const int TG_WINDOW_OPEN = 1;
	public const int TG_WINDOW_CLOSE = 2;

	/// <summary>
	/// Offset from the clicked servo button, used both when creating and when moving the disabled
	/// popup.
	/// </summary>
	public Vector3						m_popupOffset = new Vector3 (0f, 100f, 0f);
	public GlobalSoundGroup 			m_windowOpen = new GlobalSoundGroup();
	public GlobalSoundGroup 			m_windowClose = new GlobalSoundGroup();
	public GlobalSoundGroup 			m_enabledServoClicked = new GlobalSoundGroup();
	public GlobalSoundGroup 			m_disabledServoClicked = new GlobalSoundGroup();
	public		UILabel						m_upgradesLabel = null;
	public		LocalizationText			m_upgradesText = null;
	[Serializable]
	public class ServoButtonData
	{
		public UIButton						m_servoButton = null;
		public UILabel						m_servoNameLabel = null;
		public GameObject					m_servoDisabledObject = null;
		public string						m_equipmentName;
		public LocalizationText	 			m_servoText = null;
		public LocalizationText				m_servoDisableText;
		// Auto Property
		public EquipmentDataInstance		EquipmentInstance { get; set; }
		// Auto Property
		public EquipmentBehaviorTemplate	EquipmentBehTemp { get; set; }
		/// <summary>
		/// Enabled only when both lookups from Initialize succeeded and the equipment is unlocked,
		/// so entries that Initialize skipped always read as disabled.
		/// </summary>
		public bool ButtonEnabled()
		{
			bool enabled = true;
			if ( EquipmentInstance == null ||
				EquipmentBehTemp == null ||
				EquipmentInstance.Unlocked == false )
			{
				enabled = false;
			}
			
			return enabled;
		}
		/// <summary>
		/// Needs the label, text and disabled-object references assigned; the disabled overlay
		/// shows whenever ButtonEnabled is false.
		/// </summary>
		public void UpdateButton()
		{
			m_servoNameLabel.text = m_servoText.Text;
			m_servoDisabledObject.SetActive(!ButtonEnabled());
		}
	};
	public List<ServoButtonData>		m_servoButtonData = new List<ServoButtonData>();

	public void Initialize ()
	{
		if ( m_upgradesLabel != null )
			m_upgradesLabel.text = m_upgradesText.Text;
		for ( int i = 0; i < m_servoButtonData.Count; i++ )
		{
			ServoButtonData sb = m_servoButtonData[i];
			if ( sb == null )
				continue;
			sb.EquipmentInstance = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance (sb.m_equipmentName);
			if ( sb.EquipmentInstance == null )
			{
				Platform.Logging.Logger.LogError("CaveUpgradesView", "Unable to get EquipmentDataInstance for name - " + sb.m_equipmentName);
				continue;
			}
			GameObject eq = MonsterClient.Instance.CaveMan.GetEquipmentFromData(sb.EquipmentInstance);
			if ( eq == null )
			{
				Platform.Logging.Logger.LogError("CaveUpgradesView", "Unable to get Equipment GameObject for EquipmentDataInstance - " + sb.EquipmentInstance);
				continue;
			}
			sb.EquipmentBehTemp = eq.GetComponent<EquipmentBehaviorTemplate>();
			if ( sb.EquipmentBehTemp == null )
			{
				Platform.Logging.Logger.LogError("CaveUpgradesView", "Unable to get EquipmentBehaviorTemplate for gameObject - " + eq);
				continue;
			}

			sb.UpdateButton();
			
			// Add this in last because it changes serv button property
			EventDelegate.Set(sb.m_servoButton.onClick, delegate { OnServoButton(sb); });
		}
	}
	/// <summary>
	/// Refreshes labels and overlays, for example after an unlock, without redoing the lookups;
	/// entries skipped by Initialize still get updated and show as disabled.
	/// </summary>
	public void UpdateButtons()
	{
		for ( int i = 0; i < m_servoButtonData.Count; i++ )
		{
			ServoButtonData sb = m_servoButtonData[i];
			if ( sb == null )
				continue;
			sb.UpdateButton();
		}
	}

	public void OnUpgradesButton()
	{
		UpdateButtons();
		// Any popup is returned to the pool and the last-clicked entry forgotten before the panel
		// toggles.
		RemoveDisabledPopup();
		if ( m_isOpened )
		{
			m_isOpened = false;
			UIUtils.ReenableTweens(gameObject, TG_WINDOW_CLOSE, true, true, true, false);
			AudioManager.Instance().Play(m_windowClose.m_soundGroup, 0, 1.0f);
		}
		else
		{
			m_isOpened = true;
			UIUtils.ReenableTweens(gameObject, TG_WINDOW_OPEN, true, true, true, false);
			AudioManager.Instance().Play(m_windowOpen.m_soundGroup, 0, 1.0f);
		}
	}
	public void OnServoButton(ServoButtonData a_buttonData)
	{
		// Locked or unresolved equipment plays the disabled sound and shows the popup instead of
		// moving the camera.
		if ( a_buttonData == null || a_buttonData.ButtonEnabled() == false )
		{
			AudioManager.Instance().Play(m_disabledServoClicked.m_soundGroup, 0, 1.0f);
			DisplayDisabledPopup(a_buttonData);
			return;
		}

		AudioManager.Instance().Play(m_enabledServoClicked.m_soundGroup, 0, 1.0f);
		MonsterClient.Instance.CaveMan.GoToEquipment(a_buttonData.EquipmentBehTemp, true);
	}
	/// <summary>
	/// A single popup is reused: it is created on first use, then moved to the clicked button.
	/// Clicking the same disabled entry again while its popup is open and not closing only
	/// refreshes its timer; a different entry, or a closed or closing popup, reopens it with that
	/// entry's text.
	/// </summary>
	public void DisplayDisabledPopup(ServoButtonData a_buttonData)
	{
		if ( m_disableEquipmentPopup == null )
		{
			m_disableEquipmentPopup = GenericUIPopup.CreatePopup(a_buttonData.m_servoButton.transform, m_popupOffset);
		}
		// If CreatePopup yields null, nothing is shown and the last-clicked entry is not updated.
		if ( m_disableEquipmentPopup == null )
			return;
		m_disableEquipmentPopup.MovePopup(a_buttonData.m_servoButton.transform, m_popupOffset);
		if ( m_disableEquipmentPopup.IsOpen &&
		    !m_disableEquipmentPopup.IsClosing &&
		    m_lastDisabledEquipmentClicked == a_buttonData )
		{	// Raise time onLastClicked disable
			m_disableEquipmentPopup.RefreshTimer();
		}
		else
		{	// Display new one
			m_disableEquipmentPopup.Open(a_buttonData.m_servoDisableText.Text);
		}
		m_lastDisabledEquipmentClicked = a_buttonData;
	}
	public void RemoveDisabledPopup()
	{
		if ( m_disableEquipmentPopup != null )
			MonsterClient.Instance.PoolManager.ReturnObject(m_disableEquipmentPopup.gameObject);
		// Both fields are cleared even when no popup existed, so the next disabled click creates a
		// fresh popup and cannot match a stale entry.
		m_disableEquipmentPopup = null;
		m_lastDisabledEquipmentClicked = null;
	}

	/// <summary>
	/// Panel open state toggled by OnUpgradesButton; starts closed.
	/// </summary>
	private bool					m_isOpened = false;
	private GenericUIPopup			m_disableEquipmentPopup = null;
	private ServoButtonData			m_lastDisabledEquipmentClicked = null;
}
