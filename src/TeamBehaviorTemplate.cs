/*
 * Editor template whose m_teamNum TeamBehavior copies in OnAddToWorld; BehaviorName returns the
 * name of that paired class.
 */
using UnityEngine;

[AddComponentMenu("Game/Behaviors/TeamBehaviorTemplate")]
[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class TeamBehaviorTemplate : BehaviorTemplate
{
	public TeamManager.TeamNum m_teamNum = TeamManager.TeamNum.NONE;

	public TeamBehaviorTemplate()
	{

	}

	public void OnPostLoad()
	{
	}

	public override string BehaviorName()
	{
		return "TeamBehavior";
	}
}
