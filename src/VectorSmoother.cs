/*
 * Keeps a value and a velocity between calls, and on each Update moves the value toward a target
 * with critically damped smoothing.
 */
using UnityEngine;

public class VectorSmoother
{
    public VectorSmoother( Vector3 a_Value, Vector3 a_Velocity )
    {
        m_Value = a_Value;
        m_Velocity = a_Velocity;
    }

    // from unity USmoothDamp function
    public Vector3 Update( Vector3 a_To, float a_fSmoothTime, float a_fDeltaTime )
    {
        // A zero or negative smooth time snaps the value to the target and leaves the velocity
        // unchanged.
        if( a_fSmoothTime <= 0.0f )
        {
            m_Value = a_To;
        }
        else
        {
            float fOmega = 2.0f / a_fSmoothTime;
            float fX = fOmega * a_fDeltaTime;
            // Polynomial approximation of e^-x. For a smooth time of 0.5 and a delta of 0.1, omega
            // is 4, x is 0.4 and fExp is about 0.670.
            float fExp = 1.0f / ( 1.0f + fX + 0.48f * fX * fX + 0.235f * fX * fX * fX );

            Vector3 vChange = m_Value - a_To;
            Vector3 vTemp = ( m_Velocity + fOmega * vChange ) * a_fDeltaTime;
            m_Velocity = ( m_Velocity - fOmega * vTemp ) * fExp;

            m_Value = a_To + ( vChange + vTemp ) * fExp;
        }

        return m_Value;
    }

    public void SetValue( Vector3 a_Value )
    {
        m_Value = a_Value;
    }

    public void SetVelocity( Vector3 a_Velocity )
    {
        m_Velocity = a_Velocity;
    }

    public Vector3 GetValue()
    {
        return m_Value;
    }

    public Vector3 GetVelocity()
    {
        return m_Velocity;
    }

    private Vector3 m_Velocity;
    private Vector3 m_Value;
}
