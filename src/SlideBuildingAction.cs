/*
 * Checks the attack direction in the context's CommandAttackData and reports failure only when it
 * is Direction.Invalid. A missing source object or attack data returns true.
 */
using UnityEngine;


public class SlideBuildingAction : KeyFrameAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fVelocity = 10f;


    // ***********************************************************************
    // 
    // ***********************************************************************
    public SlideBuildingAction() {
    }

    // ***********************************************************************
    // 
    // ***********************************************************************
    public override bool RunCommand(GameActionContext a_context)
    {
        GameObject sourceObject = a_context.SourceGameObject;
        if (sourceObject == null)
        {
            return true;
        }

        CommandAttackData aData = a_context.GetDataByType< CommandAttackData >();
        if ( aData == null )
        {
            return true;
        }

        Direction resultDir = aData.GetAttackDirection();
        // The only false return: attack data present but with an Invalid direction.
        if ( resultDir == Direction.Invalid )
        {
            return false;
        }

        return true;
    }
}
