/*
 * Serialized template whose permanent effect list EffectBehavior clones and applies to its object
 * when ready and after revive.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Game/Behaviors/EffectBehaviorTemplate")]
public class EffectBehaviorTemplate : BehaviorTemplate
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public List<MonsterEffect> m_PermenantEffectList = new List<MonsterEffect>();

    public EffectBehaviorTemplate()
    {
        
    }

    public override string BehaviorName()
    {
        return "EffectBehavior";
    }
}
