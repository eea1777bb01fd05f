/*
 * Activates or deactivates a named object under the source according to the saved flag; Stop does
 * not undo the change.
 */
using UnityEngine;

public class ToggleNamedObjectAction : KeyFrameAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bEnabled;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_sObjectName = string.Empty;

	public ToggleNamedObjectAction()
		: base()
	{
	}

	public override bool RunCommand(GameActionContext a_context)
	{
		if (a_context == null)
		{
			return false;
		}
		GameObject sourceGameObject = a_context.SourceGameObject;
		if (!sourceGameObject)
		{
			return true;
		}
		// The object is looked up by name under the source object. When nothing matches, nothing
		// changes and the action still returns true.
		Transform componentWithName = GameObject_Extension.GetComponentWithName<Transform>(sourceGameObject, m_sObjectName, true);
		if ((bool)componentWithName)
		{
			componentWithName.gameObject.SetActive(m_bEnabled);
		}
		return true;
	}

	public override void Stop(GameActionContext a_pContext)
	{
		base.Stop(a_pContext);
	}
}
