/*
 * Holds the saved settings for a directed shot: angle, range, which actor types to hit or pierce,
 * the hit limit and whether a transform sets the direction. It overrides no method, so firing uses
 * the base class RunCommand and InitializeProjectile unchanged.
 */
using System.Collections.Generic;
using UnityEngine;
using Platform.Logging;

class FireDirectedProjectileAction : FireProjectileActionBase
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public float m_fProjectileAngle;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_onlyAttackEnemies;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public int m_range = 50;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public List<ActorType> m_pActorsToHit = new List<ActorType>();

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public List<ActorType> m_pActorsToPierce = new List<ActorType>();

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bPiercingProjectile;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public int m_iMaxHits;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_useTransformForDirection;
}
