/*
 * Shows a low-funds alert for one resource type. Open instantiates the prefab under the UI camera,
 * and Init fills in the title with the currency name, the body text, the amount and the premium or
 * basic currency icon. The caller's yes and no callbacks are added to the buttons. A static count
 * records how many boxes are open, for IsOpen.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Platform;

public class LowFundsMessageBox : MonoBehaviour
{
	public LocalizationText m_titleText;
	public LocalizationText m_bodyText;
    public UILabel m_titleLabel;
	public UILabel m_bodyLabel;
	public UILabel m_amountLabel;
    public UISprite m_resourceSprite;
	public UIButton m_yesButton;
	public UIButton m_noButton;
	
    /// <summary>
    /// Raised in each Init and lowered in OnButton, never below zero; IsOpen reports whether it is
    /// positive.
    /// </summary>
    private static int m_openCount;

	public void Init(PlayerDataManager.ResourceType a_resource, int a_amount, EventDelegate.Callback a_yesCallback, EventDelegate.Callback a_noCallback)
	{
		L10N.MadlibBlock madlibs = new L10N.MadlibBlock();
		// The currency name is substituted into the title through the TOKEN_CURRENCY madlib.
		madlibs.AddArg<string>(Constants.TOKEN_CURRENCY, CurrencyPurchaseMessageBox.GetStringForCurrency((PlayerDataManager.ResourceType)a_resource));

		if (m_titleLabel != null)
        {
            m_titleLabel.text = m_titleText.GetStringWithFormat(madlibs);
        }

        if (m_bodyLabel != null)
        {
            m_bodyLabel.text = m_bodyText.Text;
        }

        if (m_amountLabel != null)
        {
            m_amountLabel.text = a_amount.ToString();
        }

        // Any resource other than premium gets the basic currency icon.
        if (a_resource == PlayerDataManager.ResourceType.RESOURCE_PREMIUM)
        {
            NGUITexture.SetSprite(m_resourceSprite, MonsterClient.Instance.ClientConstants.m_premiumCurrencyIcon);
        }
        else
        {
            NGUITexture.SetSprite(m_resourceSprite, MonsterClient.Instance.ClientConstants.m_basicCurrencyIcon);
        }


        // Check the yes/no callback and invoke if applicable
        if (a_yesCallback != null) m_yesButton.onClick.Add(new EventDelegate(a_yesCallback));
        // Callbacks are appended to the buttons' onClick lists; a null callback adds nothing.
        if (a_noCallback != null) m_noButton.onClick.Add(new EventDelegate(a_noCallback));

        ++m_openCount;
	}

    /// <summary>
    /// Destroys the box after lowering the count, so IsOpen stays in step with the boxes on screen.
    /// </summary>
    public void OnButton()
    {
        if (m_openCount > 0)
        {
            --m_openCount;
        }

        Destroy(this.gameObject);
    }
    
	public static LowFundsMessageBox Open(PlayerDataManager.ResourceType a_resource, int a_amount, EventDelegate.Callback a_yesCallback, EventDelegate.Callback a_noCallback)
    {
		GameObject prefab = UIUtils.InstantiateFromString("UI/UI_AlertLowFunds", false);
		UIUtils.AttachToUICamera(prefab.transform);
		LowFundsMessageBox messageBox = prefab.GetComponent<LowFundsMessageBox>();
        messageBox.Init(a_resource, a_amount, a_yesCallback, a_noCallback);
        return messageBox;
    }	

    public static bool IsOpen()
    {
        return m_openCount > 0;
    }
}
