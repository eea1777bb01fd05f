/*
 * Asks the multi-state ability held in the context to move to the saved state name. It walks
 * context, MultiStateAbilityData, then StateAbility, and calls SetNextState; every path returns
 * true, so a missing piece or a rejected state is never reported to the caller.
 */
using System;
using UnityEngine;


[Serializable]
public class SetAbilityStateAction : KeyFrameAction {

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_sNewStateName = string.Empty;


    // ***********************************************************************
    // 
    // ***********************************************************************
    public SetAbilityStateAction() {
    }

    // ***********************************************************************
    // 
    // ***********************************************************************
    public override bool RunCommand( GameActionContext a_pContext )
    {
        if ( a_pContext == null ) {
            return true;
        }

        var abilityData = a_pContext.GetDataByType<MultiStateAbilityData>();
        if ( abilityData == null ) {
            return true;
        }

        var stateAbility = abilityData.StateAbility;
        if ( stateAbility == null ) {
            return true;
        }


        // SetNextState's result does not change the return value; both outcomes report true.
        if ( !stateAbility.SetNextState( m_sNewStateName ) ) {
            return true;
        }

        return true;
    }
}
