/*
 * Holds the saved settings for a target-acquisition behavior: the targeting logic, buildings to
 * ignore, an acquire delay, a special-attack actor type and radius, and a bitmask of movement
 * layers whose occupants cannot be targeted. The getters expose the logic type and delay, and
 * CanTarget checks a layer against the exclusion mask.
 */
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("Game/Behaviors/AcquireTargetBehaviorTemplate")]
public class AcquireTargetBehaviorTemplate : BehaviorTemplate
{
    public enum AcquireTargetLogicType
    {
        MONSTER_LOGIC,
        BUILDING_LOGIC,
        HUMAN_LOGIC,
        MINION_LOGIC,
        DRILL_SERGEANT_LOGIC,
        TECHNICIAN_LOGIC,
        REPAIRMAN_LOGIC,
        TRACKER_LOGIC,
        ANIMAL_CONTROL_LOGIC,
        DEMOLISHER_LOGIC,
        TARGET_MONSTER_LOGIC,
        HUMAN_MIND_CONTROL_LOGIC,
        GOOP_TURRET_LOGIC,
        NO_LOGIC,
        PIRANHA_LOGIC
    }
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    [AssetRef.SetAttribute(new int[] { 6 })]
    public List<AssetRef> m_ignoredBuildingsRef                                 = new List<AssetRef>();
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public AcquireTargetLogicType m_LogicType                                   = AcquireTargetLogicType.NO_LOGIC;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public MoveToBehaviorTemplate.MovementLayer       m_excludedTargetOnLayers;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float                m_acquireDelay;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public ActorType m_specialAttackActorType;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_specialAttackRadius;

    public override string BehaviorName()
    {
        return "AcquireTargetBehavior";
    }

    public AcquireTargetLogicType GetLogicType()
    {
        return m_LogicType;
    }

    public float GetAcquireDelay()
    {
        return m_acquireDelay;
    }

    public bool IsMovementLayerRestricted
    {
        // A zero mask excludes no layers.
        get { return m_excludedTargetOnLayers != 0; }
    }

    public bool CanTarget(MoveToBehaviorTemplate.MovementLayer a_layer)
    {
        // Rejects a layer only when all of its bits are excluded. With mask 0b011, layer 0b010
        // returns false and layer 0b110 returns true. A layer value of zero always returns false.
        if ((m_excludedTargetOnLayers & a_layer) == a_layer)
        {
            return false;
        }
        return true;
    }
}
