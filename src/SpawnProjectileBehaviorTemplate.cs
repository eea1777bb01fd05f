/*
 * Authoring settings read by SpawnProjectileBehavior, all saved. By default the object attaches to
 * a tile and destroys its occupant, the forwarded-event list is empty, and the attack delay is 0,
 * which means the attack is not delayed.
 */
using UnityEngine;
using System.Collections.Generic;

public class SpawnProjectileBehaviorTemplate : ArcProjectileBehaviorTemplate
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    [ToolTip("On impact with the ground, this object will be spawned")]
    public GameObject m_objectToSpawn;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bAttachToTile = true;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bEnableAnimator;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bDestroyTileOccupant = true;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<Events> m_forwardedEvents = new List<Events>();
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_fAttackStartDelayTimer;
    public SpawnProjectileBehaviorTemplate()
        : base()
    {
    }

    /// <summary>
    /// This name links the template to SpawnProjectileBehavior.
    /// </summary>
    public override string BehaviorName()
    {
        return "SpawnProjectileBehavior";
    }
}
