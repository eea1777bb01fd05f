/*
 * Passes the saved flag to the context's SetStopValue; a null context is skipped, and RunCommand
 * returns true either way.
 */
using UnityEngine;


public class SetContextStop : KeyFrameAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bStopValue = false;


    // ***********************************************************************
    // 
    // ***********************************************************************
    public SetContextStop() {
    }

    // ***********************************************************************
    // 
    // ***********************************************************************
    public override bool RunCommand( GameActionContext a_pContext )
    {
        if ( a_pContext != null )
        {
            a_pContext.SetStopValue( m_bStopValue );
        }
        return true;
    }

}
