using System;
using System.Collections.Generic;

/// <summary>
/// A key with one value per ability level (index = level - 1); see AbilityInstance.UpdateKeyValues.
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class KeyValueList
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_key;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<float> m_valueList = new List<float>();
}
