using UnityEngine;

/// <summary>
/// Use this animation event to set an alternate movement layer, such as for movement
/// during attack wind-ups.
/// </summary>
[PropertyFlags( PropertyFlags.PF_PUBLIC )]
public class SetAlternateMovementLayerAction : KeyFrameAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bResetToDefault = false;


    // ***********************************************************************
    // 
    // ***********************************************************************
    public SetAlternateMovementLayerAction() {
    }

    // ***********************************************************************
    // 
    // ***********************************************************************
    public override bool RunCommand( GameActionContext a_context )
    {
        // a_context is not null-checked here, unlike several sibling actions.
        GameObject owner = a_context.SourceGameObject;
        if ( owner == null )
        {
            return true;
        }

        MoveToBehavior mb = owner.GetComponentInChildren<MoveToBehavior>();
        if ( mb )
        {
            // With the flag set the layers are reset; otherwise SwitchMovementLayer is called,
            // which depends on MoveToBehavior's own state.
            if ( m_bResetToDefault )
            {
                mb.ResetMovementLayers();
            }
            else {
                mb.SwitchMovementLayer();
            }
        }

        return true;
    }


    // ***********************************************************************
    // Update() will not be called after action is finished.
    // In this case, we can use this to be sure to reset to base movement layers.
    // ***********************************************************************
    public override void Stop( GameActionContext a_context )
    {
        base.Stop( a_context );

        GameObject owner = a_context.SourceGameObject;
        if ( owner == null )
        {
            return;
        }

        MoveToBehavior mb = owner.GetComponentInChildren< MoveToBehavior >();
        // Stop always switches and never resets, even when m_bResetToDefault was set for
        // RunCommand.
        if ( mb )
        {
            // Just reset movement layers since this won't get updated again after it's not running
            // We don't restore default layer flags on exit, since ability might have already exited
            // but timeline can still be running (should just keep the layer alive now).  If we want
            // to go back to base layer at end, should call that from timeline mechanism itself.
            mb.SwitchMovementLayer();
        }
    }
}
