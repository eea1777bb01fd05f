/*
 * Drives one on-screen dialog box through its lines, reading the current line and speaker from the
 * client's dialog manager each time. CreateDialogBox builds the box and either fades it in or
 * jumps straight to completion when the line hides the text box. TransitionToNextLine then picks a
 * fade, a portrait swap or an instant fill by comparing the current line with m_previousLine.
 * Every path ends in OnLineTransitionComplete, which stores the line as m_previousLine and reports
 * back to the manager. A transition must complete before the next one starts, because the
 * comparisons read m_previousLine.
 */
using UnityEngine;
using System;

public class DialogBox : MonoBehaviour
{
	/// <summary>
	/// Opening and Closing are set when a box or close starts, LineTransitioning while changing
	/// lines, and Idle once OnLineTransitionComplete runs.
	/// </summary>
	public enum DialogBoxState
	{
		Opening,
		LineTransitioning,
		Idle,
		Closing
	}

	public UILabel m_text;
	public UILabel m_nametag;
	public UISprite m_portrait;
	public UIButton m_nextButton;
	public UIButton m_skipButton;

	public GameObject m_contentsParent;
	public GameObject m_portraitParent;

	private DialogBoxState m_state = DialogBoxState.Opening;
	/// <summary>
	/// Stays null until the first OnLineTransitionComplete, so TransitionToNextLine and
	/// TransitionToClose need one completed transition first.
	/// </summary>
	private DialogLine m_previousLine = null;

	/// <summary>
	/// Tween group indices; they must match the groups set on the prefab's tweens.
	/// </summary>
	const int open_transition_group = 0;
	const int close_transition_group = 1;
	const int portrait_in_transition_group = 2;
	const int portrait_out_transition_group = 3;
	const int box_stretch_out_transition_group = 4;
	const int box_stretch_in_transition_group = 5;
	
	public DialogBoxState State
	{
		get
		{
			return m_state;
		}
	}
	
	public static DialogBox CreateDialogBox()
	{
		//Load UI instance into the scene
		GameObject ui_instance = UIUtils.InstantiateFromString("UI/UI_DialogBoxInstructional", false);

		//Configure the object
		UIUtils.AttachToUICamera(ui_instance.transform);

		DialogBox db_instance = ui_instance.GetComponent<DialogBox>();
		db_instance.m_state = DialogBoxState.Opening;

		// A line with hideTextBox skips the fade, but OnLineTransitionComplete still sets
		// m_previousLine and schedules the automatic advance.
		if(!MonsterClient.Instance.DialogManager.CurrentLine.hideTextBox)
		{
			db_instance.StartBoxFadeIn();
		}
		else
		{
			// Skip the Transition so Loose View item an fade in
			db_instance.OnLineTransitionComplete();
		}

		return db_instance;
	}

	public void RemoveWindow()
	{
		Destroy(this.gameObject);
	}

	public void TransitionToNextLine()
	{
		m_state = DialogBoxState.LineTransitioning;
		DialogManagerBehavior dm = MonsterClient.Instance.DialogManager;
		DialogLine curLine = dm.CurrentLine;
		
		// Visibility changes take priority over speaker changes; for example, a hidden line
		// followed by a visible one always fades the box in, even if the speaker differs too.
		if(!curLine.hideTextBox && m_previousLine.hideTextBox)
		{
			StartBoxFadeIn();
		}
		else if(curLine.hideTextBox && !m_previousLine.hideTextBox)
		{
			StartBoxFadeOut();
		}
		else if(SpeakerChanged())
		{
			StartPortraitTransition();
		}
		else
		{
			SkipLineTransition();
		}
	}
	
	public void SkipLineTransition()
	{
		// Stops every group and forces the open group to its end, so a box cut off mid-fade is
		// left fully open before it is filled.
		UIUtils.StopTweens(gameObject, UIUtils.ALL_TWEEN_GROUPS, false, true, true, false);
		UIUtils.SampleTweens(gameObject, open_transition_group, 1.0f, true, false);
		FillBox();
		OnLineTransitionComplete();
	}

	public void TransitionToClose()
	{
		m_state = DialogBoxState.Closing;
		// With the box already hidden there is nothing to animate, so the manager is told at once
		// instead of waiting for the close tweens.
		if(m_previousLine.hideTextBox) // possible if Loos Ready or Equip happens to be last line.
		{
			MonsterClient.Instance.DialogManager.OnUICloseTransitionComplete();
		}
		else
		{
			UIUtils.SetLastTweenCallback(gameObject, close_transition_group, MonsterClient.Instance.DialogManager.OnUICloseTransitionComplete);
			UIUtils.ReenableTweens(gameObject, close_transition_group, false, true, true, false);
		}
	}
	
	public void SetSkippable(bool skippable)
	{
		m_skipButton.gameObject.SetActive(skippable);
	}

	public void OnDialogAdvanceButton()
	{
		MonsterClient.Instance.DialogManager.OnAdvance();
	}

	public void OnDialogSkipButton()
	{
		MonsterClient.Instance.DialogManager.EndDialog();
	}

	void StartBoxFadeOut()
	{
		UIUtils.SetLastTweenCallback(gameObject, close_transition_group, OnLineTransitionComplete);
		UIUtils.ReenableTweens(gameObject, close_transition_group, false, true, true, false);
	}
	
	void StartBoxFadeIn()
	{
		// Filled before the open tweens play, so the text and portrait are in place as the box
		// appears.
		FillBox();
		UIUtils.SetLastTweenCallback(gameObject, open_transition_group, OnLineTransitionComplete);
		UIUtils.ReenableTweens(gameObject, open_transition_group, true, true, true, false);
	}
	
	void StartPortraitTransition()
	{
		DialogManagerBehavior dm = MonsterClient.Instance.DialogManager;
		
		// Three cases: no portrait before (fade in and widen), no portrait now (fade out, then
		// fill, and narrow), or two different speakers (fade out, then fade in).
		if(!m_previousLine.useSpeaker)
		{
			StartPortraitFadeIn();
			UIUtils.ReenableTweens(gameObject, box_stretch_out_transition_group, false, true, true, false);
		}
		else if(!dm.CurrentLine.useSpeaker)
		{
			StartPortraitFadeOut(new EventDelegate.Callback(OnPortraitFadedOut));
			UIUtils.ReenableTweens(gameObject, box_stretch_in_transition_group, false, true, true, false);
		}
		else
		{
			// The fade-in callback calls FillBox, so the old portrait stays in view until it has
			// faded out.
			StartPortraitFadeOut(new EventDelegate.Callback(StartPortraitFadeIn));
		}
	}
	
	void StartPortraitFadeOut(EventDelegate.Callback a_callback)
	{
		UIUtils.SetLastTweenCallback(gameObject, portrait_out_transition_group, a_callback);
		UIUtils.ReenableTweens(gameObject, portrait_out_transition_group, false, true, true, false);
	}
	
	void OnPortraitFadedOut()
	{
		FillBox();
		OnLineTransitionComplete();
	}
	
	void StartPortraitFadeIn()
	{
		FillBox();
		UIUtils.SetLastTweenCallback(gameObject, portrait_in_transition_group, OnLineTransitionComplete);
		UIUtils.ReenableTweens(gameObject, portrait_in_transition_group, false, true, true, false);
	}
	
	void OnLineTransitionComplete()
	{
		m_state = DialogBoxState.Idle;
		m_previousLine = MonsterClient.Instance.DialogManager.CurrentLine;
		MonsterClient.Instance.DialogManager.OnUILineTransitionComplete();

		// do this so that looses can go to the next line without having to press a button.
		if (m_previousLine.hideTextBox)
		{
			// Invoke looks the method up by name, so renaming OnDialogAdvanceButton stops hidden
			// lines from advancing after their waitTime seconds.
			Invoke("OnDialogAdvanceButton", m_previousLine.waitTime);
		}
	}
	
	void FillBox()
	{
		DialogManagerBehavior dm = MonsterClient.Instance.DialogManager;
		DialogLine curLine = dm.CurrentLine;

		m_contentsParent.SetActive(!curLine.hideTextBox);
		m_portraitParent.SetActive(!curLine.hideTextBox);

		// hide any textbox stuff
		if (curLine.hideTextBox)
		{
			return;
		}

		// Tries ResizeHeight first; if the processed text comes out shorter than the full text, it
		// switches to ShrinkContent and processes again so all of the text fits.
		m_text.overflowMethod = UILabel.Overflow.ResizeHeight;
		m_text.text = UIUtils.ConvertNewLineCharacters(curLine.localizedText.Text).Trim();
		UIUtils.WrapForPunctuation(m_text);		
		
		if (m_text.text.Length != m_text.processedText.Length)
		{// Text was truncated!
			m_text.overflowMethod = UILabel.Overflow.ShrinkContent;
			m_text.ProcessText();
		}

		UIUtils.SetMonoBehaviorEnabled<UIStretch>(gameObject, "sprite_background", true);
		
		m_portrait.gameObject.SetActive(curLine.useSpeaker);
		if (curLine.useSpeaker)
		{
			DialogSpeaker speaker = dm.CurrentSpeaker;
			if(m_nametag != null)
			{
				m_nametag.text = speaker.m_localizedName.Text;
			}
			NGUITexture.SetSprite(m_portrait, speaker.GetPortrait());
		}
			
		
		// Jumps both groups to their start (no speaker) or end (speaker) so the portrait and box
		// width match the line with no animation.
		UIUtils.SampleTweens(gameObject, portrait_in_transition_group, !curLine.useSpeaker ? 0.0f : 1.0f, true, false);
		UIUtils.SampleTweens(gameObject, box_stretch_out_transition_group, !curLine.useSpeaker ? 0.0f : 1.0f, true, false);
		
		UIUtils.SetLabelText(m_contentsParent, "label_id", "id: " + dm.GetLineDebugID());
	}
	
	bool SpeakerChanged()
	{
		DialogManagerBehavior dm = MonsterClient.Instance.DialogManager;
		DialogLine curLine = dm.CurrentLine;
		
		// Two hidden lines never count as a change, since no portrait is shown for either.
		if(curLine.hideTextBox && m_previousLine.hideTextBox)
		{
			return false;
		}
		else if(curLine.useSpeaker != m_previousLine.useSpeaker)
		{
			return true;
		}
		else if(curLine.useSpeaker && m_previousLine.useSpeaker)
		{
			// Both lines use a speaker, so only the id decides; speaker 3 followed by speaker 5
			// returns true.
			return curLine.speakerId != m_previousLine.speakerId;
		}
		else
		{
			return false;
		}
	}
}
