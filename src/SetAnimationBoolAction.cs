/*
 * Bool variant of SetAnimationValueBase: when the base finds an AnimationBehavior, it records the
 * variable's current bool, writes the saved value, and on Stop writes the recorded value back.
 */
using System;
using UnityEngine;

[Serializable]
public class SetAnimationBoolAction : SetAnimationValueBase
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_value;

    /// <summary>
    /// Holds the value read at the last RunCommand; a second run before Stop overwrites it, so Stop
    /// restores the value from just before that second run.
    /// </summary>
    protected bool m_origValue = false;


    // ***********************************************************************
    // CONSTRUCTORS
    // ***********************************************************************
    public SetAnimationBoolAction() {
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    protected override void UpdateAnimationValue( GameActionContext a_context, AnimationBehavior a_behavior ) {
        // Read before writing so Stop can undo: if the variable was true and m_value is false, it
        // is set false and Stop puts true back.
        m_origValue = a_behavior.GetBoolValue( m_variableName );
        a_behavior.SetValue( m_variableName, m_value );
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    protected override void RestoreAnimationValue( GameActionContext a_context, AnimationBehavior a_behavior ) {
        a_behavior.SetValue( m_variableName, m_origValue );
    }
}
