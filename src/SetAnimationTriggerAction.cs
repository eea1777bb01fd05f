/*
 * Fires the animator trigger named by m_variableName once the base finds an AnimationBehavior.
 * There is no restore override, so Stop runs the base's empty hook and leaves the animator as is.
 */
using UnityEngine;

public class SetAnimationTriggerAction : SetAnimationValueBase 
{
    // ***********************************************************************
    // CONSTRUCTORS
    // ***********************************************************************
    public SetAnimationTriggerAction() {
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    protected override void UpdateAnimationValue( GameActionContext a_context, AnimationBehavior a_behavior ) {
        a_behavior.SetTriggerValue( m_variableName );
    }
}
