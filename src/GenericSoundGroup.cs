using System;

/// <summary>
/// A sound group picked in the editor, played by name through AudioManager.
/// </summary>
[Serializable]
public class GenericSoundGroup
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_soundGroup = string.Empty;
}
