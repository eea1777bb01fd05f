/*
 * Moves the context's source object onto the Unity layer given by the saved ValidLayers value; a
 * missing context or object does nothing.
 */
using UnityEngine;

public class SetLayer : KeyFrameAction {

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public ValidLayers m_layer;


    // ***********************************************************************
    // 
    // ***********************************************************************
    public SetLayer() {
    }

    // ***********************************************************************
    // 
    // ***********************************************************************
    public override bool RunCommand( GameActionContext a_context )
    {
        if ( a_context == null )
        {
            return true;
        }

        GameObject go = a_context.SourceGameObject;
        if ( go == null )
        {
            return true;
        }

        // The enum's numeric value is used as the layer index, which Unity accepts only from 0 to
        // 31; only this object changes, not its children.
        go.layer = ( int ) m_layer;

        return true;
    }
}
