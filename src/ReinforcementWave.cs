using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class ReinforcementWave
{
	// The time that it would need to spawn the first time [This is measured from when the map starts]
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_initialSpawnTime = 0.0f;

	// The time in which the warning UI comes on for the reinforcements
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_warningTime = 0.0f;

	// The time it takes to spawn the next reinforcement wave
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_recurringSpawnTime = 0.0f;

	// The amount of time that the spawns can be spread about
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_spawnWindowTime = 1.0f;

	// The minimum distance at which the reinforcements will spawn away from their center
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_minimumDistance = 0.0f;

	// The maximum distance at which the reinforcements will spawn away from their center
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_maximumDistance = 10.0f;

	// This is a restriction on how close a spawn can appear to another spawn in the same Wave (and any previous waves)
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float m_minimumDistanceFromOtherSpawns = 20.0f;

	// If set, this will override the spawn manager's location as the center of the spawn
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_reinforcementPointId = string.Empty;
	
	// If set, will use the spawn location as the origin
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_usePointIdAsCenter = false;

	// The weighted random groups from which one is picked each time this wave spawns
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<RandomWave> m_randomWaveList = new List<RandomWave>();
}

public class ReinforcementWaveComparer : IComparer<ReinforcementWave>
{
	public int Compare(ReinforcementWave a_left, ReinforcementWave a_right)
	{
		// Orders waves by first spawn time, earliest first.
		return a_left.m_initialSpawnTime.CompareTo(a_right.m_initialSpawnTime);
	}
}

public class ReinforcementWaveEvent
{
	public float Time { get; set; }
	public bool Warning { get; set; }
	public ReinforcementWave Wave { get; set; }
}

public class ReinforcementWaveEventComparer : IComparer<ReinforcementWaveEvent>
{
	public int Compare(ReinforcementWaveEvent a_left, ReinforcementWaveEvent a_right)
	{
		return a_left.Time.CompareTo(a_right.Time);
	}
}
