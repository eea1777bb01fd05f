using UnityEngine;

/// <summary>
/// Plays a sound group when the button is pressed (mouseDownSound) and released (mouseUpSound).
/// </summary>
public class ButtonClicker : MonoBehaviour
{
	public string mouseDownSound;
	public string mouseUpSound;

	void OnPress(bool a_pressed)
	{
		string sSound = a_pressed ? mouseDownSound : mouseUpSound;
		if (!string.IsNullOrEmpty(sSound) && enabled)
		{
			AudioManager.Instance().Play(sSound);
		}
	}
}
