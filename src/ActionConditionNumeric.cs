/*
 * Compares a number taken from the game context against a stored value using a chosen operator.
 * Evaluate delegates to TestNumeric. TestNumeric fetches the argument through the overridable
 * GetNumericArgument and applies the operator.
 */
using System;

[Serializable]
[PropertyFlags( PropertyFlags.PF_TRANSMIT | PropertyFlags.PF_SAVE )]
public class ActionConditionNumeric : ActionCondition
{
    public enum OperatorType 
    {
        OPERATOR_UNKNOWN = 0,
        OPERATOR_EQUALS = 1,
        OPERATOR_GREATER_THAN = 2,
        OPERATOR_LESS_THAN = 3,
        OPERATOR_GREATER_THAN_EQ = 4,
        OPERATOR_LESS_THAN_EQ = 5,
        OPERATOR_MOD = 6,
    }

    /// <summary>
    /// Public fields, covered by the class-level transmit and save flags.
    /// </summary>
    public float m_fValue;
    public OperatorType m_eOperator;

    public ActionConditionNumeric()
    {
    }

    public ActionConditionNumeric( OperatorType a_eOp, float a_fValue )
    {
        m_eOperator = a_eOp;
        m_fValue = a_fValue;
    }

    public void SetOperator( OperatorType a_eOp )
    {
        m_eOperator = a_eOp;
    }

    public void SetValue( float a_fValue )
    {
        m_fValue = a_fValue;
    }
    
    public override bool Evaluate( GameActionContext a_pContext )
    {
        return TestNumeric( a_pContext );
    }
    
    /// <summary>
    /// Fails when the argument is reported invalid or the operator is unknown. Any operator value
    /// without a matching case also falls through to false.
    /// </summary>
    protected virtual bool TestNumeric( GameActionContext a_context )
    {
        bool bargValid = true;
        float f = GetNumericArgument(a_context, ref bargValid);
        if (!bargValid)
        {
            return false;
        }

        if (m_eOperator == OperatorType.OPERATOR_UNKNOWN)
        {
            return false;
        }

        switch (m_eOperator)
        {
            case OperatorType.OPERATOR_EQUALS:
                // Exact float equality, so a computed 0.1 + 0.2 does not equal a stored 0.3.
                if (f == m_fValue)
                {
                    return true;
                }
                break;
            case OperatorType.OPERATOR_GREATER_THAN:
                if (f > m_fValue)
                {
                    return true;
                }
                break;
            case OperatorType.OPERATOR_LESS_THAN:
                if (f < m_fValue)
                {
                    return true;
                }
                break;
            case OperatorType.OPERATOR_GREATER_THAN_EQ:
                if (f >= m_fValue)
                {
                    return true;
                }
                break;
            case OperatorType.OPERATOR_LESS_THAN_EQ:
                if (f <= m_fValue)
                {
                    return true;
                }
                break;
        }

        return false;
    }
    
    /// <summary>
    /// The base version returns 0 and leaves a_valid true. So an OPERATOR_EQUALS test against 0
    /// passes, and OPERATOR_GREATER_THAN against 0 fails.
    /// </summary>
    protected virtual float GetNumericArgument( GameActionContext a_context, ref bool a_valid )
    {
        return 0.0f;
    }
}
