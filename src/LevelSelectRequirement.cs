using UnityEngine;

public class LevelSelectRequirement : MonoBehaviour
{
	public string m_levelToLoadName;            // Level the player wants to load
	public string m_levelRequired;              // The completed level required to unlock this level to play
	/// <summary>
	/// Set at runtime; not entered by hand.
	/// </summary>
	public HackSectorList.HackSectorData m_sectorData;		// Caching the sector data info here
}
