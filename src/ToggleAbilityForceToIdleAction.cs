/*
 * Sets AllowForceToIdle on the source object's ability behaviour to the saved value when run, and
 * to the opposite value in Stop.
 */
using UnityEngine;

public class ToggleAbilityForceToIdleAction : KeyFrameAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bAllowForceToIdle;

	public ToggleAbilityForceToIdleAction()
		: base()
	{
	}

	public override bool RunCommand(GameActionContext a_pContext)
	{
		if (a_pContext == null)
		{
			return true;
		}
		GameObject sourceGameObject = a_pContext.SourceGameObject;
		if (!sourceGameObject)
		{
			return true;
		}
		// Only the source object itself is searched, not its children.
		AbilityBehavior component = sourceGameObject.GetComponent<AbilityBehavior>();
		if ((bool)component)
		{
			component.AllowForceToIdle = m_bAllowForceToIdle;
		}
		return true;
	}

	public override void Stop(GameActionContext a_pContext)
	{
		base.Stop(a_pContext);
		if (a_pContext == null)
		{
			return;
		}
		GameObject sourceGameObject = a_pContext.SourceGameObject;
		if (!sourceGameObject)
		{
			return;
		}
		AbilityBehavior component = sourceGameObject.GetComponent<AbilityBehavior>();
		if ((bool)component)
		{
			// The inverse of the saved value is written outright, so the flag ends as the negation
			// of m_bAllowForceToIdle whatever it was before.
			component.AllowForceToIdle = !m_bAllowForceToIdle;
		}
	}
}
