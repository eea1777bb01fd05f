using System;

/// <summary>
/// A sound group and the sound bank that holds it, played on an object through AudioManager.
/// </summary>
[Serializable]
public class SpecificSoundGroup
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_soundGroup = string.Empty;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_soundBank = string.Empty;
}
