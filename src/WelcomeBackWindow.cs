/*
 * Shows a welcome message with the logged-in user's name, attaches it to the UI camera's top
 * anchor and destroys it after m_destroyDelay seconds. OpenWelcomeBackWindow returns null without
 * showing anything when the username is empty or the prefab cannot be loaded.
 */
using UnityEngine;
using System.Collections;

public class WelcomeBackWindow : MonoBehaviour 
{
	public UILabel m_label;
	public LocalizationText m_labelText;
	public float m_destroyDelay = 10.0f;

	//static method for opening and initializing the window
	public static WelcomeBackWindow OpenWelcomeBackWindow()
	{
		string username = LoginClient.Instance().GetUserName();
		
		if(string.IsNullOrEmpty( username ))
		{
			Platform.Logging.Logger.LogError("WelcomeBackWindow", "OpenWelcomeBackWindow - Launching Welcome Back window but username is invalid.");
			return null; 
		}

		GameObject welcomeObject = UIUtils.InstantiateFromString("UI/UI_Login_WelcomeBack", false);

		if(welcomeObject == null)
		{
			Platform.Logging.Logger.LogError("WelcomeBackWindow", "OpenWelcomeBackWindow - Unable to instantiate object from prefab");
			return null;
		}
		
		UIUtils.AttachToUICamera(welcomeObject.transform);

		WelcomeBackWindow welcomBackWindow = welcomeObject.GetComponent<WelcomeBackWindow>();
		welcomBackWindow.Init( username );
		
		//get the top UI anchor
		Camera uiCamera = MonsterClient.Instance.UICamera; 
		// Falls back to a scene object named UICamera when the client has no UI camera set.
		if(uiCamera == null)
		{
			uiCamera = GameObject.Find("UICamera").GetComponent<Camera>();
		}

		if(uiCamera != null)
		{
			UIAnchor[] uiAnchors = uiCamera.GetComponentsInChildren<UIAnchor>();
			foreach(UIAnchor curAnchor in uiAnchors)
			{
				// Only the first anchor found on the top side is used; if there is none, the
				// window stays attached to the UI camera.
				if(curAnchor.side == UIAnchor.Side.Top)
				{
					//attach this window to the anchor
					UIUtils.SetParentKeepLocalTransform (welcomeObject.transform, curAnchor.transform);
					break;
				}
			}//end for
		}//end if

		return welcomBackWindow;
	}

	//perform initialization of data following creation
	private void Init( string a_userName )
	{
		L10N.MadlibBlock madlibBlock = new L10N.MadlibBlock();
		madlibBlock.AddArg(Constants.TOKEN_NAME, a_userName);
		m_label.text = m_labelText.GetStringWithFormat(madlibBlock);
		// The countdown to destruction starts when the window opens, not when its tweens finish.
		StartCoroutine( DestroyAfterTweens() );
	}

	private IEnumerator DestroyAfterTweens()
	{
		yield return new WaitForSeconds( m_destroyDelay );
		GameObject.Destroy( this.gameObject );
	}
}
