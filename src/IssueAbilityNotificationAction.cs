/*
 * Looks up the ability instance carried on the action context and asks it to display the
 * configured notification; the action always reports completion, even when no context or instance
 * exists.
 */
using UnityEngine;

public class IssueAbilityNotificationAction : KeyFrameAction 
{
	#region Constructors/Destructor
	

    public IssueAbilityNotificationAction()
    {
    }
	#endregion

	public override bool RunCommand(GameActionContext a_pContext)
	{
		if(a_pContext == null) return true ;   // nothing to see here.

		AbilityInstanceActionData a_pData = a_pContext.GetDataByType<AbilityInstanceActionData>(null) ;
        if (a_pData == null || a_pData.Instance == null)
        {
            return true;
        }
		
		a_pData.Instance.DisplayNotification(m_notification) ;
		
		return true ;
    }
	
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public AbilityNotificationType m_notification;
}
