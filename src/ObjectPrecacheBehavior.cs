using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Loads a list of assets ahead of use, one a frame; PrecacheComplete once all are loaded.
/// </summary>
public class ObjectPrecacheBehavior : MonoBehaviour
{
	public List<AssetRef>	m_assetRefs = new List<AssetRef>();
	public List<string>		m_assetPaths = new List<string>();

	public bool PrecacheComplete { get; private set; }

	IEnumerator Start()
	{
		foreach (AssetRef pRef in m_assetRefs)
		{
			if (pRef != null) { pRef.GetObject(); }
			yield return null;
		}
		foreach (string sPath in m_assetPaths)
		{
			AssetFactory.Instance().LoadAsset(sPath);
			yield return null;
		}
		PrecacheComplete = true;
	}
}
