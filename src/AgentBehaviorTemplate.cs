using UnityEngine;

/// <summary>
/// Editor template for the agent behaviour; the saved AOI radius is its only setting beyond the
/// base template.
/// </summary>
[AddComponentMenu("Game/Behaviors/AgentBehaviorTemplate")]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class AgentBehaviorTemplate : BehaviorTemplate
{
	///////////////////////////////////////////////////////////
	// PUBLIC MEMBERS
	///////////////////////////////////////////////////////////

	/// <summary>
	/// How large is the AOI radius for the agent.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_AOIRadius = 10.0f;


	///////////////////////////////////////////////////////////
	// METHODS
	///////////////////////////////////////////////////////////

	/// <summary>
	/// Gets the name of this behavior.
	/// </summary>
	/// <returns>The behavior name.</returns>
	public override string BehaviorName()
	{
		// The returned name identifies this template's behaviour, so changing it detaches saved
		// data that uses the old name.
		return "AgentBehavior";
	}
}
