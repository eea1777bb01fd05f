/*
 * Behavior template whose only addition is reporting "KeyValueBehavior" as its behavior name.
 */
using UnityEngine;

[AddComponentMenu("Game/Behaviors/KeyValueBehaviorTemplate")]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class KeyValueBehaviorTemplate : BehaviorTemplate
{
	public override string BehaviorName()
	{
		return "KeyValueBehavior";
	}
}
