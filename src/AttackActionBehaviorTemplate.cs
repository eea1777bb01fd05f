/*
 * Editor-saved settings whose BehaviorName returns the AttackActionBehavior class name;
 * AttackActionBehavior itself does not read the three flags.
 */
using UnityEngine;

[AddComponentMenu("Game/Behaviors/AttackActionBehaviorTemplate")]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class AttackActionBehaviorTemplate : BehaviorTemplate
{
    public bool m_bIsRangedAttack = false;

    public bool m_bFaceTarget = true;

    public bool m_bAttackAnimationDamage = true;

    public override string BehaviorName()
    {
        return "AttackActionBehavior";
    }
}
