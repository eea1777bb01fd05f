/*
 * Keeps one provider's login button in step with LoginClient. Start subscribes to OnLogin and
 * refreshes at once, and OnDestroy unsubscribes. Each login event re-runs UpdateLoginState, which
 * shows the selection object when logged in and the free-currency object otherwise.
 */
using UnityEngine;
using Platform;

public class LoginButton : MonoBehaviour
{
	public AuthenProvider m_authenProvider;
	public GameObject m_uiSelectionObject;
	public GameObject m_uiFreeCurrency;
	public UILabel m_labelFreeCurrency;
	public LocalizationText m_freeText;

	// Use this for initialization
	void Start ()
	{
		LoginClient.Instance().OnLogin += OnLogin;
		UpdateLoginState();
	}

	void OnDestroy()
	{
		LoginClient.Instance().OnLogin -= OnLogin;
	}

	public void UpdateLoginState()
	{
		bool isLoggedIn = LoginClient.Instance().IsLoggedIn(m_authenProvider);
		
		if (m_uiSelectionObject != null)
		{
			m_uiSelectionObject.SetActive(isLoggedIn);
		}

		if (m_uiFreeCurrency != null)
		{
			m_uiFreeCurrency.SetActive(!isLoggedIn);
		}

		if (m_labelFreeCurrency != null) 
		{
			m_labelFreeCurrency.text = m_freeText.Text;
		}
	}

	/// <summary>
	/// Opens the login window for this button's provider as a non-reminder; if a window is already
	/// open, that one is returned.
	/// </summary>
	public void OnLoginButton()
	{
		LoginWindow.OpenLoginWindow(m_authenProvider, false);
	}

	private void OnLogin(AuthenProvider a_eProvider, LoginResult a_eResult, string a_sCID, string a_sPID)
	{
		UpdateLoginState();
	}
}
