/*
 * Pairs a tab button with the page it shows, so enabling or disabling the tab toggles the page and
 * replays one of two tween groups on the button.
 */
using UnityEngine;
using System;

[Serializable]
public class UITabData
{
	/// <summary>
	/// Tween group ids passed to UIUtils.ReenableTweens on the tab button: 1 for the disabled look,
	/// 2 for the enabled look.
	/// </summary>
	public const int TG_DISABLE_TAB = 1;
	public const int TG_ENABLE_TAB = 2;
	
	public GameObject m_tabButton;
	public GameObject m_tabPageToDisplay;
	public LocalizationText m_tabText;

	public void EnableTab()
	{
		m_tabPageToDisplay.SetActive( true );
		UIUtils.ReenableTweens( m_tabButton, TG_ENABLE_TAB, false, true, true, false );
	}
	
	public void DisableTab()
	{
		m_tabPageToDisplay.SetActive( false );
		UIUtils.ReenableTweens( m_tabButton, TG_DISABLE_TAB, false, true, true, false );
	}
}
