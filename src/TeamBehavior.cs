/*
 * Holds an actor's team number, copied from its TeamBehaviorTemplate when added to the world, and
 * compares it against other actors' teams. Unity enable and disable are routed to the add and
 * remove handlers.
 */
using UnityEngine;

[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class TeamBehavior : BehaviorInstance
{
	[PropertyFlagsAttribute(PropertyFlags.PF_EDIT_MODIFY | PropertyFlags.PF_SAVE)]
	public TeamManager.TeamNum m_teamNum = TeamManager.TeamNum.NONE;

	public TeamBehavior()
	{
	}

	public TeamManager.TeamNum GetTeamNum()
	{
		return m_teamNum;
	}

	/// <summary>
	/// Searches pActor and its children; an actor with no TeamBehavior is never on this team, while
	/// two actors both at NONE count as the same team.
	/// </summary>
	public bool IsOnThisTeam(GameObject pActor)
	{
		TeamBehavior pTeamBehavior = pActor.GetComponentInChildren<TeamBehavior>();

		if(!pTeamBehavior)
		{
			return false;
		}

		TeamManager.TeamNum targetTeam = pTeamBehavior.GetTeamNum();

		if(targetTeam == GetTeamNum())
		{
			return true;
		}
		return false;
	}

	public override void OnAddToWorld()
	{
		TeamBehaviorTemplate pTemplate = ((TeamBehaviorTemplate)m_pTemplate);

		if(pTemplate != null)
		{
			m_teamNum = pTemplate.m_teamNum;
		}

	}

	public override void OnRemoveFromWorld()
	{
		base.OnRemoveFromWorld();
	}

	/// <summary>
	/// Enabling the component reloads m_teamNum from the template, overwriting any value set by
	/// RemovedFromTeam.
	/// </summary>
	protected void OnEnable()
	{
		OnAddToWorld();
	}

	protected void OnDisable()
	{
		OnRemoveFromWorld();
	}

	public void RemovedFromTeam()
	{
		m_teamNum = TeamManager.TeamNum.NONE;
	}

	public void SetCoreObject(CoreObject a_pCoreObject)
	{
		m_pCoreObject = a_pCoreObject;
	}
}
