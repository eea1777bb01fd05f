/*
 * Plays a configured sound group and bank on the source object when the action runs, and stops
 * that group on the same object when the action is stopped.
 */
using UnityEngine;
using Platform.Logging;

public class PlaySoundAction : KeyFrameAction
{
    #region KeyFrameAction Members
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public SpecificSoundGroup	m_soundInfo = new SpecificSoundGroup() ;
	
    public PlaySoundAction()
    {
    }

    /// <summary>
    /// Runs the action.
    /// </summary>
    /// <param name="a_context">The action context.</param>
    public override bool RunCommand(GameActionContext a_context)
    {
        if (a_context == null) return true;
        
        if (!a_context.SourceGameObject)
            return true;

        AudioManager.Instance().Play(a_context.SourceGameObject, m_soundInfo.m_soundGroup, m_soundInfo.m_soundBank);
        
        return true;
    }
	
	public override void Stop( GameActionContext a_context )
	{
        if (a_context == null) return;
        
        if (!a_context.SourceGameObject)
            return;

        // Stopping needs only the object and the group, so the bank is not passed. A missing
        // source object makes both Play and Stop end without a call.
        AudioManager.Instance().Stop(a_context.SourceGameObject, m_soundInfo.m_soundGroup);
	}
    #endregion
}
