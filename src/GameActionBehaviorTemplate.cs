/*
 * Holds the saved settings GameActionBehavior reads in OnAddToWorld: how many contexts may run at
 * once, and whether to skip the scheduler.
 */
using UnityEngine;

public class GameActionBehaviorTemplate : BehaviorTemplate
{
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public int m_nMaxActions = 1;
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	public bool m_bBypassScheduler = false;

	public int MaxActions
	{
		get
		{
			return m_nMaxActions;
		}
	}

	public override string BehaviorName()
	{
		return "GameActionBehavior";
	}
}
