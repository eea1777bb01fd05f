using UnityEngine;

/// <summary>
/// The global map's HUD (on "GlobalMap_UIRoot"): its buttons, which windows hide while open, and
/// the unread-mail alert.
/// </summary>
public class GlobalMapView : MonoBehaviour
{
	public GameObject[] m_buttons = new GameObject[0];
	public GameObject m_mailAlert;
	/// <summary>Stops taps reaching the map while the buttons are hidden, if set.</summary>
	public Collider m_resourceInput;

	public void SetMailAlert(bool a_toggle)
	{
		if (m_mailAlert != null)
		{
			m_mailAlert.SetActive(a_toggle);
		}
	}

	public void HideButtons(bool a_disableResourceInput)
	{
		SetButtonsActive(false);
		if (a_disableResourceInput && m_resourceInput != null)
		{
			m_resourceInput.enabled = false;
		}
	}

	public void ShowButtons()
	{
		SetButtonsActive(true);
		if (m_resourceInput != null)
		{
			m_resourceInput.enabled = true;
		}
	}

	private void SetButtonsActive(bool a_active)
	{
		foreach (GameObject button in m_buttons)
		{
			if (button != null)
			{
				button.SetActive(a_active);
			}
		}
	}
}
