/*
 * Finds a keyframe by the saved name in the context's current action and makes it the context's
 * target. A null context returns false; an empty name or a name not found returns true and leaves
 * the target unchanged.
 */
using UnityEngine;


public class SetTargetKeyFrame : KeyFrameAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_keyFrameName = string.Empty;


    // ***********************************************************************
    // 
    // ***********************************************************************
    public SetTargetKeyFrame() {
    }

    // ***********************************************************************
    // 
    // ***********************************************************************
    public override bool RunCommand( GameActionContext a_context )
    {
        if ( a_context == null ) {
            return false;
        }
        if ( string.IsNullOrEmpty( m_keyFrameName ) ) {
            return true;
        }

        KeyFrame keyFrame = a_context.GetAction().FindKeyFrame( m_keyFrameName );
        if ( keyFrame != null )
        {
            a_context.SetTargetKeyFrame( keyFrame );
        }

        return true;
    }

}
