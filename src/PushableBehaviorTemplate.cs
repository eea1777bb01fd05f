using UnityEngine;

[RequireComponent(typeof(DataCacheBehavior))]
[RequireComponent(typeof(ActorData))]
[AddComponentMenu("Game/Behaviors/PushableBehaviorTemplate")]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class PushableBehaviorTemplate : BehaviorTemplate
{
    public bool m_canBeBasicAttacked;

    public bool m_canBePushed;

    public float m_pushHealthPercent;     //Percentage of full health at which point the player
                                          //can push this object.  0.50 indicates that this object can
                                          //only be pushed when it is at 50% health or lower.
                                          //Default to 100% health.

	public void OnPostLoad() {}
	public override string BehaviorName() { return "PushableBehavior"; }

    public void Reset()
    {
        m_canBeBasicAttacked = true;
        m_canBePushed = true;
        // 1.0 means pushable at any health.
        m_pushHealthPercent = 1.0f;
    }
}
