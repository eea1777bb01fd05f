/*
 * Shows a line of instruction text in a popup, choosing the text tween group by whether the player
 * can close it. OnInit sets up the text and button and parks the open tweens at their start;
 * OnOpen plays them; OnClose destroys the popup shortly after.
 */
using UnityEngine;

class DialogInstructionPopup : InstructionPopup 
{
	public UILabel m_instructionText;
	public UIButton m_nextButton;


	static readonly int OPEN_TWEEN_GROUP = 0;
	static readonly int TG_TEXT_STRETCH = 1;
	static readonly int TG_TEXT_SHRINK = 2;
	static readonly int CLOSE_TWEEN_GROUP = 3;

	protected override void OnInit(InstructionPopupParams a_popupParams)
	{
		m_instructionText.text = a_popupParams.text.Text.Trim();
		UIUtils.WrapForPunctuation(m_instructionText);

		m_nextButton.gameObject.SetActive(a_popupParams.m_closable);
		EventDelegate.Set(m_nextButton.onClick, OnCloseButton);
		BoxCollider buttonCollider = m_nextButton.GetComponent<BoxCollider>();
		// The collider is turned on only for closable popups; it is not turned off here otherwise.
		if(buttonCollider && a_popupParams.m_closable)
		{
			buttonCollider.enabled = true;
		}

		// Closable popups use the shrink group, which leaves room for the next button; others use
		// the stretch group.
		UIUtils.ReenableTweens (gameObject, !a_popupParams.m_closable ? TG_TEXT_STRETCH : TG_TEXT_SHRINK, false, true, true, false);
		// Samples the open group at 0 so the popup starts out in its closed pose until OnOpen
		// plays it.
		UIUtils.SampleTweens (gameObject, OPEN_TWEEN_GROUP, 0.0f, false, false);
	}

	protected override void OnOpen()
	{
		UIUtils.ReenableTweens(gameObject, OPEN_TWEEN_GROUP, false, true, true, false);
	}
	
	protected override void OnClose()
	{
		// Delay of 0.1 seconds, looked up by method name.
		Invoke ("DestroyPopup", 0.1f);
	}
	
	public void OnCloseButton()
	{
		CloseWindow(false);
	}
}
