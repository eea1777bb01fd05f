/*
 * Float variant of SetAnimationValueBase: each run saves the variable's current float and writes
 * m_value, and Stop restores the saved float on whichever AnimationBehavior the base resolves.
 */
using UnityEngine;

public class SetAnimationFloatAction : SetAnimationValueBase 
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_value;

    /// <summary>
    /// Not marked for saving; it only carries the pre-run value from RunCommand to Stop.
    /// </summary>
    public float m_origValue = 0;


    // ***********************************************************************
    // CONSTRUCTORS
    // ***********************************************************************
    public SetAnimationFloatAction() {
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    protected override void UpdateAnimationValue( GameActionContext a_context, AnimationBehavior a_behavior ) {
        // E.g. a speed variable at 1.0 with m_value 0.5: it is set to 0.5, and Stop writes 1.0
        // back.
        m_origValue = a_behavior.GetFloatValue( m_variableName );
        a_behavior.SetValue( m_variableName, m_value );
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    protected override void RestoreAnimationValue( GameActionContext a_context, AnimationBehavior a_behavior ) {
        a_behavior.SetValue( m_variableName, m_origValue );
    }
}
