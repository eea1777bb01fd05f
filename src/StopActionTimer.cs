/*
 * Calls StopAbilityActionTimer on the ability instance from the context's
 * AbilityInstanceActionData; without that data nothing happens, and RunCommand always returns
 * true.
 */
using UnityEngine;


[PropertyFlags( PropertyFlags.PF_PUBLIC )]
public class StopActionTimer : KeyFrameAction
{
    // ***********************************************************************
    // 
    // ***********************************************************************
    public StopActionTimer() {
    }


    // ***********************************************************************
    // 
    // ***********************************************************************
    public override bool RunCommand( GameActionContext a_pContext )
    {
        if ( a_pContext == null ) {
            return true;
        }

        AbilityInstanceActionData abilityData = a_pContext.GetDataByType< AbilityInstanceActionData >();
        if ( abilityData != null )
        {
            // Takes no timeline id, so it acts on the instance itself rather than on a timer
            // stored under an id.
            abilityData.Instance.StopAbilityActionTimer();
        }

        return true;
    }
}
