using System;
using UnityEngine;

[Serializable]
public class DataCacheTransformData
{
    /// <summary>
    /// The ID to store the transform under. (for lookups)
    /// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string                           m_sTransformID = string.Empty;

    /// <summary>
    /// The name of the transform to look for.
    /// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string                           m_sTransformName = string.Empty;

}
