/*
 * Saved settings for CollisionBehavior: which collision types count, the CollideAll bypass, the
 * run-once and ignore-death switches, and the list of GameActions it runs.
 */
using System;
using UnityEngine;

[Serializable]
public class CollisionBehaviorTemplate : BehaviorTemplate
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public ValidCollisionType m_validCollisionType;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_alsoCollideWithCollideAll = false;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_runOnce = false;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bIgnoreDeath = false;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public SerializedList collisionActions = new SerializedList(typeof(GameAction));

	public override string BehaviorName()
	{
		return  "CollisionBehavior";
	}

    /// <summary>
    /// Sets the list's element type back to GameAction after loading.
    /// </summary>
    public void OnPostLoad()
    {
        collisionActions.SetListType(typeof (GameAction));
    }

}
