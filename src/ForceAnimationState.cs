using System.Collections.Generic;
using Platform.Logging;
using UnityEngine;

/// <summary>
/// Forces the named animation state on the source, on the targets, or on both, as selected by the
/// two flags.
/// </summary>
public class ForceAnimationState : KeyFrameAction
{
    /**
     * Used to determine if we should apply the state to our target.
     */
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bApplyToTarget = false;

    /**
     * Used to determine if we should apply the state to ourself.
     */
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bApplyToOwner = true;

    /**
     * Name of the state to force our object into.
     */
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public string m_sStateName = null;

    /**
     * Determine if we are going to use cross fading to move between states.
     */
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bUseCrossFade = true;

    /**
     * If we are cross fading, this will be the time the blending takes.
     */
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fBlendTime = Constants.ANIMATION_BLEND_TIME;
    
    /**
     * Constructor
     */
    public ForceAnimationState()
    {
    }

    /**
     * Override to provide our functionality.
     */
    public override bool RunCommand( GameActionContext a_context )
    {
        // Validate.
        if (a_context == null) return true;
        // An empty state name makes the whole action a no-op for both owner and targets.
        if (string.IsNullOrEmpty(m_sStateName)) return true;

        // Should we apply this to the source?
        if (m_bApplyToOwner)
        {
            // Make sure our source is valid.
            if (!a_context.SourceGameObject) return true;

            // Switch our animation state.
            SwitchAnimState(a_context.SourceGameObject);
        }

        // Should we apply this to our targets?
        if (m_bApplyToTarget)
        {
            // Find out if we have any target data.
            CommandTargetData targets = a_context.GetDataByType<CommandTargetData>(null);

            // Run through our targets switching their animation state.
            if (targets != null)
            {
                // Get our targets.
                List<GameObject> lstTargets = targets.GetTargets();
                // Targets are only processed when the source checks did not return early; a
                // missing source returns before any target gets its state.
                if (lstTargets != null && lstTargets.Count > 0)
                {
                    // Destroyed targets fail Unity's implicit bool check and are skipped.
                    foreach (GameObject target in lstTargets)
                    {
                        // Not a valid target?
                        if (!target) continue;

                        // Apply the state.
                        SwitchAnimState(target);
                    }
                }
            }
        }

        // Job completed.
        return true;
    }

    /**
     * This function will handle switching our owner and target's animation states.
     */
    protected void SwitchAnimState( GameObject a_targetObject )
    {
        // Check and make sure our object is valid.
        if ( a_targetObject )
        {
            // Try to acquire the animation component.
            AnimationBehavior animationComponent = a_targetObject.GetComponentInChildren<AnimationBehavior>();
            // Objects without an AnimationBehavior in themselves or their children are skipped
            // silently.
            if (animationComponent)
            {
                // We need to set the cross fade value if we are using it.
                if (m_bUseCrossFade)
                {
                    // Blends into the state over m_fBlendTime seconds.
                    animationComponent.CrossFade(m_sStateName, m_fBlendTime);
                }
                else
                {
                    // Switches with no blend time.
                    animationComponent.Play(m_sStateName, 0f);
                }
            }
            else
            {
                // No animation for this object.
                return;
            }
        }
    }
}
