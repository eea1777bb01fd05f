using UnityEngine;

public class ResetAnimator : KeyFrameAction
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bForceToIdleState = true;

    public override bool RunCommand(GameActionContext a_context)
    {
        // The context is not null-checked here.
        GameObject owner = a_context.SourceGameObject;

        if (owner == null)
            return true;

        AnimationBehavior animationState = owner.GetComponent<AnimationBehavior>();
        if (animationState)
        {
            animationState.ResetData();
        }

        if (m_bForceToIdleState && animationState)
        {
            // force to basic ground idle so that the MoveToBehavior can set the correct state
            animationState.Play(Constants.ANIMATION_IDLE_NAME);
        }

        return true;
    }
}
