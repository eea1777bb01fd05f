/*
 * Keyframe command that calls ActivateElement on the context's source object when it has an
 * ElementBehavior; every path, including missing input, returns true.
 */
using UnityEngine;

[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ActivateElementAction : KeyFrameAction
{
	public ActivateElementAction()
	{ }

	public override bool RunCommand(GameActionContext a_context)
	{
		if (a_context == null)
			return true;

		GameObject owner = a_context.SourceGameObject;
		if (owner == null)
			return true;

		ElementBehavior behavior = owner.GetComponent<ElementBehavior>();
		if (behavior)
		{
			behavior.ActivateElement();
		}

		return true;
	}
}
