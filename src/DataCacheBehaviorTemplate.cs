using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Creates a DataCacheBehavior instance.
/// </summary>
[AddComponentMenu("Game/Behaviors/DataCacheBehaviorTemplate")]
public class DataCacheBehaviorTemplate : BehaviorTemplate 
{ 
	/// <summary>
	/// The saved list is read by DataCacheBehavior.LoadTransformData, in order, with later entries
	/// replacing earlier ones that have the same hashed ID.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public List<DataCacheTransformData>				m_transformDataList = new List<DataCacheTransformData>();

	/// <summary>
    /// Returns the transform data list.
    /// </summary>
	public List<DataCacheTransformData> TransformDataList 
	{
		get { return m_transformDataList; }
	}

	// implement abstract functions from base class    
	public override string          BehaviorName()  { return "DataCacheBehavior"; }
}
