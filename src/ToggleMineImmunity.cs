/*
 * Sets the source object's mine immunity to the saved value when run, and to the opposite value in
 * Stop.
 */
using UnityEngine;

public class ToggleMineImmunity : KeyFrameAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bImmunityEnabled;

	public ToggleMineImmunity()
		: base()
	{
	}

	public override bool RunCommand(GameActionContext a_context)
	{
		if (a_context == null)
		{
			// A null context returns false here, while a missing source object returns true.
			return false;
		}
		GameObject sourceGameObject = a_context.SourceGameObject;
		if (!sourceGameObject)
		{
			return true;
		}
		ActorData component = sourceGameObject.GetComponent<ActorData>();
		if ((bool)component)
		{
			component.ImmuneToMines = m_bImmunityEnabled;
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
		ActorData component = sourceGameObject.GetComponent<ActorData>();
		if ((bool)component)
		{
			// The inverse is written outright; the immunity held before RunCommand is not
			// restored.
			component.ImmuneToMines = !m_bImmunityEnabled;
		}
	}
}
