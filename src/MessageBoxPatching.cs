/*
 * Shows a patching prompt from a prefab the caller supplies, set up by a layout that decides which
 * of its one or two response buttons and labels stay visible. The callbacks are stored in fields;
 * the public response handlers run the matching callback and then destroy the box. Unlike
 * MessageBox it has no default prefab and keeps no count of open boxes.
 */
using System;
using UnityEngine;
using Platform.Logging;


public class MessageBoxPatching : MonoBehaviour
{
	#region Member Variables
	public UIButton m_oneResponseButton = null;
	public UIButton m_twoResponseButton1 = null;
	public UIButton m_twoResponseButton2 = null;

	public UILabel m_titleLabel = null;
	public UILabel m_descriptionLabel = null;
	public UILabel m_oneResponseButtonLabel = null;
	public UILabel m_twoResponseButton1Label = null;
	public UILabel m_twoResponseButton2Label = null;
	public UISprite m_oneResponseButtonIcon = null;

	/// <summary>
	/// m_callback1 serves both the single button and the first of the two buttons; m_callback2
	/// serves only the second.
	/// </summary>
	private EventDelegate.Callback m_callback1 = null;
	private EventDelegate.Callback m_callback2 = null;

	#endregion

	#region MessageBox's public interface

	public static MessageBoxPatching CreateMessageBox( GameObject a_messageBoxPrefab, UIPatching_Monster.MessagePromptData.MessageLayout a_layout, EventDelegate.Callback a_callback1, EventDelegate.Callback a_callback2, string a_title, string a_description, string a_button1Text, string a_button2Text)
	{
		GameObject messageBoxGameObject = null;
		// No fallback prefab exists, so a null prefab reaches the error branch below and returns
		// null.
		if(a_messageBoxPrefab)
		{ 
			messageBoxGameObject = UnityEngine.Object.Instantiate( a_messageBoxPrefab ) as GameObject;
		}
		
		if ( messageBoxGameObject == null )
		{
			Logger.LogError( "MessageBoxPatching", "CreateMessageBox - Unable to create message box gameObject using prefab - " + a_messageBoxPrefab );
			return null;
		}

		UIUtils.AttachToUICamera(messageBoxGameObject.transform);
		MessageBoxPatching messageBox = messageBoxGameObject.GetComponent<MessageBoxPatching>();
		// Init runs right after instantiation, so texts, callbacks and visibility are set before
		// the caller gets the box.
		messageBox.Init(a_layout, a_callback1, a_callback2, a_title, a_description, a_button1Text, a_button2Text);
		return messageBox;
	}
	#endregion
	
	/// <summary>
	/// Init the message box texts and buttons using the specified layout.
	/// </summary>
	private void Init(UIPatching_Monster.MessagePromptData.MessageLayout a_layout, EventDelegate.Callback a_callback1, EventDelegate.Callback a_callback2, string a_title, string a_description, string a_button1Text, string a_button2Text)
	{
		m_callback1 = a_callback1;
		m_callback2 = a_callback2;

		m_titleLabel.text = a_title;
		m_descriptionLabel.text = a_description;

		// Each layout hides the parts it does not use: OneButtonIcon keeps the icon and hides the
		// label, and OneButtonDescription does the reverse. A layout not listed here leaves every
		// button visible with only the title and description set.
		switch(a_layout)
		{
		case UIPatching_Monster.MessagePromptData.MessageLayout.OneButtonIcon:
		{
			m_oneResponseButtonLabel.gameObject.SetActive(false);
			m_twoResponseButton1.gameObject.SetActive(false);
			m_twoResponseButton2.gameObject.SetActive(false);
			break;
		}
		case UIPatching_Monster.MessagePromptData.MessageLayout.OneButtonDescription:
		{
			m_oneResponseButtonLabel.text = a_button1Text;
			m_oneResponseButtonIcon.gameObject.SetActive(false);
			m_twoResponseButton1.gameObject.SetActive(false);
			m_twoResponseButton2.gameObject.SetActive(false);
			break;
		}
		case UIPatching_Monster.MessagePromptData.MessageLayout.TwoButtonDescription:
		{
			// a_button2Text is read only in this layout.
			m_twoResponseButton1Label.text = a_button1Text;
			m_twoResponseButton2Label.text = a_button2Text;
			m_oneResponseButton.gameObject.SetActive(false);
			break;
		}
		}
	}

	private void Close()
	{
		Destroy( gameObject );
	}


	/// <summary>
	/// Raises the one button response event.
	/// </summary>
	public void OnOneButtonResponse()
	{
		// The callback runs before the box is destroyed; with no callback the button only closes
		// the box.
		if(null != m_callback1)
		{
			m_callback1();
		}
		Close();
	}


	/// <summary>
	/// Raises the two button response1 event.
	/// </summary>
	public void OnTwoButtonResponse1()
	{
		if(null != m_callback1)
		{
			m_callback1();
		}
		Close();
	}

	/// <summary>
	/// Raises the two button response2 event.
	/// </summary>
	public void OnTwoButtonResponse2()
	{
		if(null != m_callback2)
		{
			m_callback2();
		}
		Close();
	}
}
