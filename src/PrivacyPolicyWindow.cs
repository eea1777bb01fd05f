/*
 * Shows privacy policy text with two URLs inserted into a localized template and opens any link
 * the player taps. Accepting opts in, invokes OnClose and destroys the window; exiting opts out
 * and quits the application. CreateWindow instantiates the given prefab under the UI camera and
 * returns its component, or null if instantiation fails.
 */
using UnityEngine;
using System;

public class PrivacyPolicyWindow : MonoBehaviour
{
    public Action OnClose;

	public UILabel m_bodyLabel;
    public UITable m_contentsTable;
    public LocalizationText m_bodyText = new LocalizationText();
	
    public void Start()
    {
        if (m_bodyLabel != null)
        {
            L10N.MadlibBlock block = new L10N.MadlibBlock();
            block.AddArg("URL", PrivacyPolicy.GetPrivacyPolicyURL());
            block.AddArg("URL2", PrivacyPolicy.GetPrivacyPolicyCookiesURL());
            m_bodyLabel.text = m_bodyText.GetStringWithFormat(block);
        }

        if (m_contentsTable != null) {
            m_contentsTable.Reposition();
        }
    }

	public void OnTextClick()
	{
		// Uses UICamera's last world hit position to find the link under the tap; an empty result
		// means plain text was hit, so nothing opens.
		string url = m_bodyLabel.GetUrlAtPosition(UICamera.lastWorldPosition);

		if (!string.IsNullOrEmpty(url))
		{
			Application.OpenURL(url);
		}
	}

	public void OnClickAccept()
	{
		PrivacyPolicy.OptIn();

		if(OnClose != null)
		{
			OnClose();
		}

		CloseWindow();
	}

	public void CloseWindow()
	{
        Destroy(gameObject);
	}

    public void OnClickExit()
    {
        PrivacyPolicy.OptOut();
        Application.Quit();
    }

    public static PrivacyPolicyWindow CreateWindow(GameObject a_prefab)
    {
        GameObject windowObject = GameObject.Instantiate(a_prefab) as GameObject;

        if (windowObject == null)
        {
            Platform.Logging.Logger.LogError("PrivacyPolicyWindow", "Unable to create instance from prefab name - " + a_prefab);
            return null;
        }

        UIUtils.AttachToUICamera(windowObject.transform);
        return windowObject.GetComponent<PrivacyPolicyWindow>();
    }
}
