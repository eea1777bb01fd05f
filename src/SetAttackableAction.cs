/*
 * Sets the IsAttackable flag on the ActorData component of the context's source object.
 * GetActorData resolves the component, RunCommand first defers to the base command, and every path
 * returns true.
 */
using UnityEngine;


public class SetAttackableAction : KeyFrameAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_isAttackable = false;

    // ---------------------------------------------------------------
    // 
    // ---------------------------------------------------------------
    public SetAttackableAction() {
    }

    // ---------------------------------------------------------------
    // 
    // ---------------------------------------------------------------
    private ActorData GetActorData( GameActionContext a_context )
    {
        if ( a_context == null ) {
            return null;
        }
        if ( a_context.SourceGameObject == null ) {
            return null;
        }
        // GetComponent checks only the source object itself, not its children, so ActorData on a
        // child is not found.
        return a_context.SourceGameObject.GetComponent<ActorData>();
    }

    // ***********************************************************************
    // 
    // ***********************************************************************
    public override bool RunCommand( GameActionContext a_context )
    {
        // When the base command returns false the action stops early but still reports true.
        if ( !base.RunCommand( a_context ) ) {
            return true;
        }

        ActorData actorData = GetActorData( a_context );
        if ( actorData == null ) {
            return true;
        }

        // Written only when it differs, so the setter is not invoked when the flag already
        // matches.
        if ( actorData.IsAttackable != m_isAttackable )
        {
            actorData.IsAttackable = m_isAttackable;
        }


        return true;
    }
}
