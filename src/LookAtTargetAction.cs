using Platform.Logging;
using UnityEngine;

public class LookAtTargetAction : KeyFrameAction
{
    /**
     * Determine if we should just snap to the new angle or if we should use a rotator.
     */
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bInstantTurn = true;
    
    /**
     * Constructor
     */
    public LookAtTargetAction()
    {
    }

    /**
     * Function that performs the work on our class.
     */
    public override bool RunCommand( GameActionContext a_pContext )
    {
        // Validate our data.
        if (a_pContext == null) return true;

        // Check to make sure we have a position data structure.
        CommandPositionData posData = a_pContext.GetDataByType<CommandPositionData>(null);
        // All of position data, the ability instance, its behavior, MoveBehavior and
        // CharController must be present, or the action is a no-op.
        if (posData == null) return true;

        // Check to make sure we have an instance.
        AbilityInstanceActionData abilityData = a_pContext.GetDataByType<AbilityInstanceActionData>(null);
        if (abilityData == null) return true;

        AbilityInstance abilityInstance = abilityData.GetInstance();
        if (abilityInstance == null) return true;

        // Acquire our ability movement behavior.
        AbilityBehavior abilityBehavior = abilityInstance.ParentBehavior;
        if (abilityBehavior == null)
        {
            // No behavior, nothing to do!
            return true;
        }

        // Check to make sure our character controller is valid.
        if ( abilityBehavior.MoveBehavior == null || abilityBehavior.CharController == null)
        {
            // Invalid information, abort!
            return true;
        }

        // Calculate our target position.
        Vector3 targetPos = (posData.TargetTransform != null ? posData.TargetTransform.position : posData.TargetPosition);

        // Fetch our source information.
        Vector3 sourcePos = abilityBehavior.gameObject.transform.position;

        // Factor in our character controller's center offset.
        sourcePos += abilityBehavior.CharController.center;

        // Cause the object to look at a target.
        abilityBehavior.MoveBehavior.LookAt(targetPos, m_bInstantTurn);

        // Completed.
        return true;
    }
}
