/*
 * Opens modal message boxes by instantiating a prefab, attaching it under the UI camera, filling
 * its title and body labels, and then showing only the buttons each variant needs. Each box made
 * through CreateMessageBox or CreatePurchaseMessageBox raises a static counter that Close lowers,
 * so IsOpen reports whether any box is still open across all instances. Callers get the MessageBox
 * back and their callbacks are appended to the buttons' onClick lists; Close hides any extra
 * decoration and destroys the box.
 */
using System;
using UnityEngine;
using Platform.Logging;


public class MessageBox : MonoBehaviour
{
#region Member Variables
	public UIButton m_okButton = null;
	public UIButton m_okErrorButton = null;
	public UIButton m_yesButton = null;
	public UIButton m_noButton = null;

	public UILabel m_messageTitle = null;
	public UILabel m_messageBody = null;

	public Transform m_extraDecoration = null;

	/// <summary>
	/// Shared by all boxes. It is raised once per successful creation and lowered by Close, but
	/// never below zero, so closing a box twice or closing one that was never counted cannot make
	/// it negative.
	/// </summary>
	private static int m_messageBoxCount = 0;
#endregion

#region GUI Callbacks
	public void OnButton()
	{
		Close();
	}

	public void Close()
	{
		// The decoration is a child shown by OpenYesNoMessageBox; it is hidden and the reference
		// cleared so a second Close leaves it alone.
		if ( m_extraDecoration != null )
		{
			m_extraDecoration.gameObject.SetActive( false );
			m_extraDecoration = null;
		}

		if ( m_messageBoxCount > 0 )
		m_messageBoxCount--;
		Destroy( gameObject );
	}
#endregion

	/// <summary>
	/// Determines whether this instance is open.
	/// </summary>
	/// <returns><c>true</c> if this instance is open; otherwise, <c>false</c>.</returns>
	public static bool IsOpen()
	{
		return m_messageBoxCount > 0;
	}

#region MessageBox's public interface
	/// <summary>
	/// Uses the plain (non-choice) prefab unless one is given. The optional callback is appended
	/// after any handlers the prefab already has, and the three other buttons are hidden. Returns
	/// null when the box could not be instantiated.
	/// </summary>
	public static MessageBox OpenOkMessageBox( string title, string message, EventDelegate.Callback callback = null, GameObject a_messageBoxPrefab = null )
	{
		MessageBox messageBox = CreateMessageBox( title, message, false, a_messageBoxPrefab );
		if ( messageBox == null )
		{
			return null;
		}

		if ( null != callback )
		{
			messageBox.m_okButton.onClick.Add( new EventDelegate( callback ) );
		}

		messageBox.m_okButton.gameObject.SetActive( true );
		messageBox.m_okErrorButton.gameObject.SetActive( false );
		messageBox.m_yesButton.gameObject.SetActive( false );
		messageBox.m_noButton.gameObject.SetActive( false );

		return messageBox;
	}

	/// <summary>
	/// Same flow as OpenOkMessageBox, but the callback and visibility go to the separate
	/// error-styled OK button.
	/// </summary>
	public static MessageBox OpenOkErrorMessageBox( string title, string message, EventDelegate.Callback callback = null, GameObject a_messageBoxPrefab = null )
	{
		MessageBox messageBox = CreateMessageBox( title, message, false, a_messageBoxPrefab );
		if ( messageBox == null )
		{
			return null;
		}

		if ( null != callback )
		{
			messageBox.m_okErrorButton.onClick.Add( new EventDelegate( callback ) );
		}

		messageBox.m_okErrorButton.gameObject.SetActive( true );
		messageBox.m_okButton.gameObject.SetActive( false );
		messageBox.m_yesButton.gameObject.SetActive( false );
		messageBox.m_noButton.gameObject.SetActive( false );

		return messageBox;
	}

	/// <summary>
	/// a_useChoiceBox picks the choice prefab when no prefab is supplied and also switches the body
	/// text from fitting to wrapping. extraDecoration names a child of the box that is looked up
	/// and shown, and Close hides it again.
	/// </summary>
	public static MessageBox OpenYesNoMessageBox(
		string title,
		string message,
		bool a_useChoiceBox,
		EventDelegate.Callback yesCallback,
		EventDelegate.Callback noCallback,
		string extraDecoration = null,
		GameObject a_messageBoxPrefab = null )
	{
		MessageBox messageBox = CreateMessageBox( title, message, a_useChoiceBox, a_messageBoxPrefab );
		if ( messageBox == null )
		{
			return null;
		}

		if ( yesCallback != null )
		{
			messageBox.m_yesButton.onClick.Add( new EventDelegate( yesCallback ) );
		}

		if ( noCallback != null )
		{
			messageBox.m_noButton.onClick.Add( new EventDelegate( noCallback ) );
		}

		messageBox.m_yesButton.gameObject.SetActive( true );
		messageBox.m_noButton.gameObject.SetActive( true );
		// Only the OK buttons are null-checked here, so a prefab that lacks them still opens; the
		// yes and no buttons must exist.
		if (messageBox.m_okButton != null) {
			messageBox.m_okButton.gameObject.SetActive( false );
		}
		if ( messageBox.m_okErrorButton != null )
		{
			messageBox.m_okErrorButton.gameObject.SetActive( false );
		}
		if ( false == string.IsNullOrEmpty( extraDecoration ) )
		{
			messageBox.m_extraDecoration = messageBox.gameObject.GetComponentWithName<Transform>( extraDecoration );
			if ( messageBox.m_extraDecoration )
			{
				messageBox.m_extraDecoration.gameObject.SetActive( true );
			}
		}

		return messageBox;
	}

	/// <summary>
	/// Unlike the other openers, no button is shown or hidden here, so the visibility set in the
	/// purchase prefab is kept.
	/// </summary>
	public static MessageBox OpenPurchaseMessageBox(PurchaseBoxData a_purchaseData, EventDelegate.Callback a_yesCallback, EventDelegate.Callback a_noCallback)
	{
		MessageBox messageBox = CreatePurchaseMessageBox(a_purchaseData);

		if ( a_yesCallback != null )
		{
			messageBox.m_yesButton.onClick.Add( new EventDelegate( a_yesCallback ) );
		}

		if ( a_noCallback != null )
		{
			messageBox.m_noButton.onClick.Add( new EventDelegate( a_noCallback ) );
		}
		return messageBox;
	}
#endregion

	private static MessageBox CreateMessageBox(
		string title,
		string message,
		bool a_useChoiceBox,
		GameObject a_messageBoxPrefab
		)
	{
		GameObject messageBoxGameObject;
		// A supplied prefab takes precedence; otherwise a_useChoiceBox chooses between the choice
		// and the plain resource path.
		if ( a_messageBoxPrefab )
		{
			messageBoxGameObject = UnityEngine.Object.Instantiate( a_messageBoxPrefab ) as GameObject;
		}
		else
		{
			if ( a_useChoiceBox )
			{
				messageBoxGameObject = UIUtils.InstantiateFromString( "UI/UI_ChoiceMessageBox" );
			}
			else
			{
				messageBoxGameObject = UIUtils.InstantiateFromString( "UI/UI_MessageBox" );
			}

		}

		if ( messageBoxGameObject == null )
		{
			Logger.LogError( "MessageBox", "CreateMessageBox - Unable to create message box gameObject" );
			return null;
		}

		UIUtils.AttachToUICamera(messageBoxGameObject.transform);

		// Title and body are set only if the prefab wires those labels; the body is trimmed of
		// leading and trailing whitespace first.
		MessageBox messageBox = messageBoxGameObject.GetComponent<MessageBox>();
		if ( messageBox.m_messageTitle != null )
		{
			messageBox.m_messageTitle.text = title;
		}
		if ( messageBox.m_messageBody != null )
		{
			messageBox.m_messageBody.text = message.Trim();
		}


		// Wrapping is used only for the default choice prefab. For example, a yes/no box with
		// a_useChoiceBox true and no prefab gets wrapped text, while the same call with a custom
		// prefab gets fitted text.
		if ( a_useChoiceBox && ! a_messageBoxPrefab)
		{
			UIUtils.WrapForPunctuation(messageBox.m_messageBody);
		}
		else
		{
            UIUtils.FitToWords(messageBox.m_messageBody);
			UIUtils.FitForPunctuation(messageBox.m_messageBody);
		}

		// Counted only after the object exists, so a failed creation leaves IsOpen unchanged.
		m_messageBoxCount++;

		return messageBox;
	}

	/// <summary>
	/// Describes what the purchase box shows: what is received (a sprite icon or, failing that, a
	/// raw texture, plus a background and an amount) and what is spent (a currency sprite with an
	/// amount, or a cash amount when no sprite is given).
	/// </summary>
	public class PurchaseBoxData
	{
		public string m_title;
		public NGUITexture m_receivingIcon;
		public Texture2D m_receivingIconTexture;
		public NGUITexture m_receivingIconBackground;
		public string m_receivingAmount;

		public NGUITexture m_spendingIcon;
		public string m_spendingAmount;

	}

	private static MessageBox CreatePurchaseMessageBox(PurchaseBoxData a_purchaseData)
	{
		GameObject messageBoxGameObject = UIUtils.InstantiateFromString( "UI/UI_PurchaseMessageBox" );

		UIUtils.AttachToUICamera(messageBoxGameObject.transform);

		MessageBox messageBox = messageBoxGameObject.GetComponent<MessageBox>();
		if ( messageBox.m_messageTitle != null )
		{
			messageBox.m_messageTitle.text = a_purchaseData.m_title;
		}

		// The sprite icon wins over the texture; if both are null, neither child is changed.
		if(a_purchaseData.m_receivingIcon != null)
		{
			NGUITexture.SetSprite(messageBox.gameObject, "sprite_item", a_purchaseData.m_receivingIcon);
		}
		else if(a_purchaseData.m_receivingIconTexture != null)
		{
			UITexture receivingPic = messageBox.gameObject.GetComponentWithName<UITexture>("texture_item");
			if(receivingPic != null)
			{
				receivingPic.mainTexture = a_purchaseData.m_receivingIconTexture;
			}
		}

		NGUITexture.SetSprite(messageBox.gameObject, "sprite_item_background", a_purchaseData.m_receivingIconBackground);

		// A null or empty amount hides the whole "ReceivingAmount" group instead of showing a
		// blank label.
		if(a_purchaseData.m_receivingAmount == null || a_purchaseData.m_receivingAmount == string.Empty)
		{
			UIUtils.SetGameObjectActive(messageBox.gameObject, "ReceivingAmount", false);
		}
		else
		{
			UIUtils.SetLabelText(messageBox.gameObject, "label_item_amount", a_purchaseData.m_receivingAmount);
		}

		// A spending icon means in-game currency: that group is shown, cash is hidden, and the
		// amount gets an "x" prefix, so "5" shows as "x5". Without an icon the cash group is shown
		// with the amount as given.
		if(a_purchaseData.m_spendingIcon != null)
		{
			UIUtils.SetGameObjectActive(messageBox.gameObject, "GameCurrency", true);
			UIUtils.SetGameObjectActive(messageBox.gameObject, "Cash", false);
			NGUITexture.SetSprite(messageBox.gameObject, "sprite_currency", a_purchaseData.m_spendingIcon);

			if(a_purchaseData.m_spendingAmount == null || a_purchaseData.m_spendingAmount == string.Empty)
			{
				UIUtils.SetGameObjectActive(messageBox.gameObject, "label_currency", false);
				UIUtils.SetGameObjectActive(messageBox.gameObject, "sprite_amt_background", false);
			}
			else
			{
				UIUtils.SetLabelText(messageBox.gameObject, "label_currency", "x" + a_purchaseData.m_spendingAmount);
			}
		}
		else
		{
			UIUtils.SetGameObjectActive(messageBox.gameObject, "GameCurrency", false);
			UIUtils.SetGameObjectActive(messageBox.gameObject, "Cash", true);
			UIUtils.SetLabelText(messageBox.gameObject, "label_cash", a_purchaseData.m_spendingAmount);
		}

		m_messageBoxCount++;

		return messageBox;
	}
}
