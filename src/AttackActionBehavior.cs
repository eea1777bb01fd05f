/*
 * Fires an actor's basic attack each frame once a chain of conditions holds, reading all actor
 * state through a DataCacheBehavior on the same GameObject. OnAddToWorld finds that cache and, if
 * it is not yet initialized, waits for it in a coroutine. If the cache or any required
 * sub-behavior is missing, the component disables itself so Unity stops calling Update. Update
 * checks actor status and agent state, decides whether the current target qualifies, and then
 * checks range, target validity, line of sight, attackability and readiness before firing.
 */
using UnityEngine;
using System.Collections;

[AddComponentMenu("Game/Behaviors/Instances/AttackActionBehavior")]
public class AttackActionBehavior : BehaviorInstance
{
    private DataCacheBehavior m_dataCacheBehavior;
    /// <summary>
    /// Separate from Unity's enabled flag: clearing it makes Update return early without disabling
    /// the component.
    /// </summary>
    protected bool m_bEnabled = true;

    public bool Enabled { get { return m_bEnabled; } set { m_bEnabled = value; } }

    public override void OnAddToWorld()
    {
        m_dataCacheBehavior = gameObject.GetComponent<DataCacheBehavior>();
        if (m_dataCacheBehavior != null)
        {
            // An uninitialized cache can't be validated yet, so validation moves into the
            // coroutine.
            if (m_dataCacheBehavior.Initialized == false)
                StartCoroutine(WaitForDataCacheBehavior());
            else if (!IsObjectValid())
                this.enabled = false;
        }
        else
            this.enabled = false;
    }

    private IEnumerator WaitForDataCacheBehavior()
    {
        // The do-while yields at least one frame before testing. It stops waiting if the cache
        // reference becomes null, and then IsObjectValid fails and the component disables itself.
        do
        {
            yield return null;
        }
        while (m_dataCacheBehavior != null && m_dataCacheBehavior.Initialized == false);

        if (!IsObjectValid())
            this.enabled = false;
    }

    private bool IsObjectValid()
    {
        return m_dataCacheBehavior != null && m_dataCacheBehavior.ActorData != null
                    && m_dataCacheBehavior.AgentBehavior != null && m_dataCacheBehavior.AcquireTargetBehavior != null
                    && m_dataCacheBehavior.AbilityBehavior != null;
    }

    public void Update()
    {
        // Death, stun, confusion and a disabled agent only skip this frame; they are checked again
        // every frame rather than disabling the component.
        if (!m_bEnabled || m_dataCacheBehavior == null || !m_dataCacheBehavior.Initialized
            || m_dataCacheBehavior.ActorData == null || m_dataCacheBehavior.ActorData.IsDead
            || m_dataCacheBehavior.ActorData.IsStunned ||  m_dataCacheBehavior.ActorData.IsConfused
            || m_dataCacheBehavior.AgentBehavior == null || !m_dataCacheBehavior.AgentBehavior.AgentEnabled)
            return;

        if (m_dataCacheBehavior.AgentBehavior.IsStateLocked())
            return;

        if (m_dataCacheBehavior.AbilityBehavior)
        {
            var fireBasicAttack = false;

            var basicAttack = m_dataCacheBehavior.AbilityBehavior.BasicAttack;
            if (basicAttack != null
                && basicAttack.Template != null
                && m_dataCacheBehavior.AcquireTargetBehavior.m_pCurrentTarget != null)
            {
                if (basicAttack.RequiresTarget)
                {
                    // Basic attacks of range 20 or less against a building-tagged target wait
                    // until the move behavior reports it is at its end position. Other targeted
                    // attacks, and attacks that need no target, qualify at once.
                    if (basicAttack.Range <= 20f
                        && m_dataCacheBehavior.AcquireTargetBehavior.m_pCurrentTarget.CompareTag(Constants.TAG_BUILDING))
                    {
                        if (m_dataCacheBehavior.MoveBehavior != null && m_dataCacheBehavior.MoveBehavior.IsAtEndPosition())
                            fireBasicAttack = true;
                    }
                    else
                    {
                        fireBasicAttack = true;      
                    }
                }
                else
                    fireBasicAttack = true;
            }

            // The remaining checks run in sequence, and any failure skips firing for this frame;
            // CanFireBasicAttack is checked last, just before FireBasicAttack.
            if (fireBasicAttack && m_dataCacheBehavior.AcquireTargetBehavior.TargetInRange()
                && basicAttack.Template.ValidateTarget(gameObject, m_dataCacheBehavior.AcquireTargetBehavior.TargetObject))
            {
                // Line of sight is only tested when the attack's template requires it; the
                // building tag and the obstacle layer are passed to HasLineOfSight as separate
                // arrays.
                if (!basicAttack.Template.RequiresLOS ||
                    MonsterClientUtility.HasLineOfSight(gameObject, m_dataCacheBehavior.AcquireTargetBehavior.TargetObject,
                        3f, Constants.ACTOR_MASK | Constants.COLLIDER_MASK
                        | Constants.OBSTACLE_MASK, new string[] { Constants.TAG_BUILDING }, new int[] { Constants.OBSTACLE_LAYER }))
                {
                    if (m_dataCacheBehavior.AcquireTargetBehavior.TargetIsAttackable())
                    {
                        if (m_dataCacheBehavior.AbilityBehavior.CanFireBasicAttack())
                            m_dataCacheBehavior.AbilityBehavior.FireBasicAttack();
                    }
                }
            }
        }
    }
}
