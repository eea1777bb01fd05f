/*
 * Turns target tracking on or off for the source object, the command targets, or both, as the
 * saved flags choose, and in Stop writes the opposite value to the same kinds of objects. Both
 * paths go through ToggleTracking, which skips objects that are gone or that have no agent
 * behaviour.
 */
using System.Collections.Generic;
using Platform.Logging;
using UnityEngine;

public class ToggleTargetTracking : KeyFrameAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bToggleTarget;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bTrackingEnabled;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bToggleOwner = true;

	public ToggleTargetTracking()
		: base()
	{
	}

	public override bool RunCommand(GameActionContext a_context)
	{
		if (a_context == null)
		{
			LogAction(a_context, LogLevel.Error, " No Context provided for AbilityAction");
			return true;
		}
		// Owner and targets are handled independently; with both flags set, the owner is toggled
		// first and then each target.
		if (m_bToggleOwner)
		{
			GameObject sourceGameObject = a_context.SourceGameObject;
			if (!sourceGameObject)
			{
				LogAction(a_context, LogLevel.Error, "No owner found for context");
				// A missing owner returns before the target step, so the targets are left
				// untouched.
				return true;
			}
			ToggleTracking(sourceGameObject, m_bTrackingEnabled);
		}
		if (m_bToggleTarget)
		{
			CommandTargetData dataByType = a_context.GetDataByType<CommandTargetData>();
			if (dataByType == null)
			{
				return true;
			}
			List<GameObject> targets = dataByType.GetTargets();
			if (targets == null || targets.Count <= 0)
			{
				return true;
			}
			{
				foreach (GameObject item in targets)
				{
					if (!item)
					{
						continue;
					}
					ToggleTracking(item, m_bTrackingEnabled);
				}
				return true;
			}
		}
		return true;
	}

	/// <summary>
	/// Writes a_bToggle directly to TrackTarget. Only the object itself is searched for an
	/// AgentBehavior, not its children.
	/// </summary>
	protected void ToggleTracking(GameObject a_object, bool a_bToggle)
	{
		if (!a_object)
		{
			return;
		}
		AgentBehavior component = a_object.GetComponent<AgentBehavior>();
		if ((bool)component)
		{
			if (a_bToggle)
			{
				component.TrackTarget = true;
			}
			else
			{
				component.TrackTarget = false;
			}
		}
	}

	public override void Stop(GameActionContext a_context)
	{
		base.Stop(a_context);
		if (a_context == null)
		{
			return;
		}
		// In Stop, a missing owner is only logged, and the target step still runs.
		if (m_bToggleOwner)
		{
			GameObject sourceGameObject = a_context.SourceGameObject;
			if (!sourceGameObject)
			{
				LogAction(a_context, LogLevel.Error, "Stop -- No owner found for context");
			}
			else
			{
				ToggleTracking(sourceGameObject, !m_bTrackingEnabled);
			}
		}
		if (!m_bToggleTarget)
		{
			return;
		}
		CommandTargetData dataByType = a_context.GetDataByType<CommandTargetData>();
		if (dataByType == null)
		{
			return;
		}
		// Targets are read from the context again, so the opposite value goes to whatever targets
		// it holds at stop time.
		List<GameObject> targets = dataByType.GetTargets();
		if (targets == null || targets.Count <= 0)
		{
			return;
		}
		foreach (GameObject item in targets)
		{
			if ((bool)item)
			{
				ToggleTracking(item, !m_bTrackingEnabled);
			}
		}
	}
}
