/*
 * Writes a random whole number, as a float, into an animator variable and restores the earlier
 * float on Stop. The range comes from two saved int fields, and the lookup of the
 * AnimationBehavior is left to SetAnimationValueBase.
 */
using System;
using UnityEngine;

public class SetAnimationRandomAction : SetAnimationValueBase 
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_minValueInc;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_maxValueExc;

    /// <summary>
    /// Float because the variable is read and written as a float, even though the random value is
    /// whole.
    /// </summary>
    public float m_origValue = 0;


    // ***********************************************************************
    // CONSTRUCTORS
    // ***********************************************************************
    public SetAnimationRandomAction() {
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    protected override void UpdateAnimationValue( GameActionContext a_context, AnimationBehavior a_behavior ) {
        m_origValue = a_behavior.GetFloatValue( m_variableName );
        // The integer Random.Range excludes its upper bound, so the +1 makes m_maxValueExc
        // reachable: min 1 and max 3 give 1, 2 or 3.
        int nVal = UnityEngine.Random.Range( m_minValueInc, m_maxValueExc + 1 );
        a_behavior.SetValue( m_variableName, (float) nVal );
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    protected override void RestoreAnimationValue( GameActionContext a_context, AnimationBehavior a_behavior ) {
        a_behavior.SetValue( m_variableName, m_origValue );
    }
}
