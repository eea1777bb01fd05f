using System;
using Platform.Logging;
using UnityEngine;

/// <summary>
/// Calls Animator::SetBool on a parameter of the controller, setting it to true or false.
/// Intended to be used as a Dialog Action to kick things off.
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class ToggleAnimationControllerDialogAction : DialogAction
{
    /// <summary>
    /// name is the game object name the controller is attached to.
    /// parameter is the string name of the Animator parameter.
    /// value is the true/false for that parameter.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public String m_animationControllerName;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
    public String m_parameter;
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_value;
	
	/// <summary>
	/// How long to wait before triggering the animation
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_delay = 0f;
	
	// should be the thing that gets toggled, as it's found and verified earlier than delay starts
	private UnityEngine.Animator m_anim;

    public override void Execute(DialogUIData dialogData)
    {
        if (m_animationControllerName == null)
        {
            Logger.LogWarning("Dialog", "ToggleAnimationControllerDialogAction - no valid name");
            return;
        }

        // The object is looked up by the configured name, which is checked for null above.
        GameObject cablesDude = GameObject.Find(m_animationControllerName);
        if (cablesDude == null)
        {
            Logger.LogError("Dialog", "ToggleAnimationControllerDialogAction - no GameObject found for " + m_animationControllerName);
            return;
        }
        
        // The Animator is cached before any delay so the timer callback reuses the object verified
        // here.
        m_anim = cablesDude.GetComponent<Animator>();
        
        if (m_anim == null)
        {
            Logger.LogError("Dialog", "ToggleAnimationControllerDialogAction - no Animator found for " + m_animationControllerName);
            return;
        }
        
        // With a delay, the parameter is set later by the timer; a zero delay sets it on this
        // frame.
        if (m_delay != 0)
        {
            TimerWheel.sm_Instance.AddTimer(m_delay, false, false, DelaySetAnim);
        }
        else
        {
            m_anim.SetBool(m_parameter, m_value);
        }
    }
	
	private void DelaySetAnim( TimerWheel.Timer a_timer )
	{
		m_anim.SetBool(m_parameter, m_value);
	}
}
