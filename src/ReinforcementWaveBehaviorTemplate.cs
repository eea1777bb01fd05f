/*
 * Holds the saved reinforcement waves that ReinforcementWaveBehavior reads when it is added to the
 * world.
 */
using System.Collections.Generic;

[UnityEngine.AddComponentMenu("Game/Behaviors/ReinforcementWaveBehaviorTemplate")]
public class ReinforcementWaveBehaviorTemplate : BehaviorTemplate
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<ReinforcementWave> m_reinforcements = new List<ReinforcementWave>();

	public override string BehaviorName()
	{
		return "ReinforcementWaveBehavior";
	}

	/// <summary>
	/// Orders the waves by initial spawn time before saving.
	/// </summary>
	protected void OnPreSave()
	{
		m_reinforcements.Sort(new ReinforcementWaveComparer());
	}
}
