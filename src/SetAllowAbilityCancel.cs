using UnityEngine;


// ***********************************************************************
// This will set whether an ability can be chain cancelled or not.
// Need to be able to do this, for ex., in the middle of an ability
// instance, then allow cancelling once hit is landed or some
// other criteria.
// ***********************************************************************
public class SetAllowAbilityCancel : KeyFrameAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bAllowCancel = false;


    // ***********************************************************************
    // 
    // ***********************************************************************
    public SetAllowAbilityCancel() {
    }

    // ***********************************************************************
    // 
    // ***********************************************************************
    public override bool RunCommand( GameActionContext a_pContext )
    {
        if ( a_pContext == null ) {
            // Unlike most actions here, a missing context or instance returns false.
            return false;
        }
        AbilityInstanceActionData instanceData = a_pContext.GetDataByType< AbilityInstanceActionData >();
        if ( instanceData == null || instanceData.GetInstance() == null ) {
            return false;
        }

        AbilityInstance instance = instanceData.GetInstance();
        instance.AllowCancel = m_bAllowCancel;

        return true;
    }

}
