/*
 * Saved list of effects that the observed-occupants behavior clones onto each observer;
 * BehaviorName links the template to that behavior.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
[AddComponentMenu("Game/Behaviors/ObservedOccupantsEffectBehaviorTemplate")]
public class ObservedOccupantsEffectBehaviorTemplate : BehaviorTemplate
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<MonsterEffect> m_monsterEffects = new List<MonsterEffect>();


    public override string BehaviorName() { return "ObservedOccupantsEffectBehavior"; }

}
