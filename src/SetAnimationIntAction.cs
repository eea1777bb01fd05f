/*
 * Integer variant of SetAnimationValueBase: RunCommand keeps the variable's current int and sets
 * m_value, and Stop writes the kept int back.
 */
using UnityEngine;

public class SetAnimationIntAction : SetAnimationValueBase
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_value;

    /// <summary>
    /// Only meaningful after RunCommand; if Stop runs first it writes the default 0.
    /// </summary>
    public int m_origValue = 0;


    // ***********************************************************************
    // CONSTRUCTORS
    // ***********************************************************************
    public SetAnimationIntAction() {
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    protected override void UpdateAnimationValue( GameActionContext a_context, AnimationBehavior a_behavior ) {
        // E.g. variable 2, m_value 5: it becomes 5, and Stop returns it to 2.
        m_origValue = a_behavior.GetIntegerValue( m_variableName );
        a_behavior.SetValue( m_variableName, m_value );
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    protected override void RestoreAnimationValue( GameActionContext a_context, AnimationBehavior a_behavior ) {
        a_behavior.SetValue( m_variableName, m_origValue );
    }
}
