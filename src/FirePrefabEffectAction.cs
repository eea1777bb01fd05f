using System;
using Platform.Logging;
using UnityEngine;

/// <summary>
/// For playing a prefab effect after a given amount of time.
/// Prefab should be a child of the speech label that it's being played against.
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class FirePrefabEffectAction : DialogAction
{
	/// <summary>
	/// Prefab effect for the speech box.
	/// </summary>
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	public GameObject m_prefab;
	
	/// <summary>
	/// In seconds, how long before the effect should show up.
	/// </summary>
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	public float m_delay = 0f;

    // since the child effect can't just overlay the parent label and check for the correct clipping rect, 
    // give it a manual offset to ignore the wacky dynamic math that happens when they're both in a clipping rect.
    /// <summary>
    /// How many pixels to offset this effect from the center of the parent UILabel on the x axis.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_xOffset = 0;

    /// <summary>
    /// How many pixels to offset this effect from the center of the parent UILabel on the y axis.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_yOffset = 0;

	public override void Execute(DialogUIData dialogData)
	{
		
		if( m_prefab == null )
		{
			Logger.LogWarning("Dialog", "FirePrefabEffectAction - no prefab set");
			return;
		}
		
		// A zero delay plays the effect at once on this frame; any other value defers it through
		// the timer wheel, which passes the timer back to PlayEffect.
		if( m_delay != 0 )
		{
			TimerWheel.sm_Instance.AddTimer( m_delay, false, false, PlayEffect );
		}
		else
		{
			// The immediate path has no timer, so null is passed; PlayEffect does not read its
			// argument.
			PlayEffect(null);
		}
	}

	void PlayEffect( TimerWheel.Timer a_timer )
	{
		// The target label is looked up when the effect fires, not when the action runs, so a
		// delayed effect attaches to whichever box is visible at that moment.
		InstructionPopup popup = UnityEngine.Object.FindObjectOfType<InstructionPopup>();
		DialogBox dialog = UnityEngine.Object.FindObjectOfType<DialogBox>();
	
		UILabel parentLabel = null;
        // An active instruction popup wins over the dialog box; inactive objects are skipped so
        // the effect never lands on a hidden label.
        if (popup != null && popup.gameObject.activeInHierarchy)
        {
            parentLabel = popup.GetComponentInChildren<UILabel>();
        }
        else if (dialog != null && dialog.gameObject.activeInHierarchy)
        {
            // The dialog box label is found by the exact name "label_text"; renaming that child
            // leaves the effect with no target.
            parentLabel = GameObject_Extension.GetComponentWithName<UILabel>(dialog.gameObject, "label_text", false);
        }
		
		if( parentLabel != null )
		{
			UIUtils.PlayPrefabEffect( m_prefab, parentLabel, m_xOffset, m_yOffset );
		}
		else
		{
			Logger.LogWarning("Dialog", "FirePrefabEffectAction - no popup/dialog textbox to grab");
		}

	}
}
