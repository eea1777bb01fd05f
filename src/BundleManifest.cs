using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// The asset bundles (folders of the asset root) with the scenes and assets each holds and the bundles it
/// needs, read from the asset "BundleManifest.json" (a BMList: { "items": [ { "m_name", "m_version",
/// "m_zscenes", "m_zassets", "m_requiredBundleNames", "m_includedInPlayer" ... } ] }). A bundle is ready
/// when it ships with the player or its folder is there (Caching.IsVersionCached).
/// </summary>
public class BundleManifest
{
	public const string MANIFEST_PATH = "BundleManifest.json";

	private readonly BMList m_list;

	public BundleManifest(BMList a_list)
	{
		m_list = a_list ?? new BMList();
	}

	/// <summary>
	/// The manifest from the asset root, or null when there is none (assets are then read without bundles).
	/// </summary>
	public static BundleManifest Load()
	{
		TextAsset pManifest = Resources.Load(MANIFEST_PATH) as TextAsset;
		if (pManifest == null) { return null; }
		BundleManifest pBundles = new BundleManifest(JsonConvert.DeserializeObject<BMList>(pManifest.text));
		BMEntry pRoot = pBundles.m_list.items.Count > 0 ? pBundles.m_list.items[0] : null;
		foreach (BMEntry pEntry in pBundles.m_list.items) { pEntry.SetRootBundleVersion(pRoot); }
		return pBundles;
	}

	public List<BMEntry> Entries { get { return m_list.items; } }

	public BMEntry GetEntry(string a_bundleName)
	{
		return m_list.items.Find(e => e.m_name == a_bundleName);
	}

	public string GetBundleNameForScene(string a_sceneName)
	{
		BMEntry pEntry = m_list.items.Find(e => e.m_zscenes != null && System.Array.IndexOf(e.m_zscenes, a_sceneName) >= 0);
		return pEntry != null ? pEntry.m_name : null;
	}

	/// <summary>
	/// The bundle holding the asset (by its path, or by its file name alone).
	/// </summary>
	public string GetBundleName(AssetPath a_assetPath)
	{
		string sPath = a_assetPath.Path;
		foreach (BMEntry pEntry in m_list.items)
		{
			if (pEntry.m_zassets == null) { continue; }
			foreach (string sAsset in pEntry.m_zassets)
			{
				if (sAsset == sPath || sAsset.EndsWith("/" + sPath)) { return pEntry.m_name; }
			}
		}
		return null;
	}

	/// <summary>
	/// True when the bundle and every bundle it needs are ready; a_logMissing logs the ones that are not.
	/// </summary>
	public bool VerifyRequiredBundles(string a_bundleName, bool a_logMissing)
	{
		return Verify(a_bundleName, a_logMissing, new HashSet<string>());
	}

	private bool Verify(string a_bundleName, bool a_logMissing, HashSet<string> a_seen)
	{
		if (!a_seen.Add(a_bundleName)) { return true; }
		BMEntry pEntry = GetEntry(a_bundleName);
		bool bReady = pEntry != null && !pEntry.IsPatchingRequired;
		if (!bReady && a_logMissing) { AssetFactory.LogStatus("Bundle not ready: " + a_bundleName); }
		if (pEntry != null && pEntry.m_requiredBundleNames != null)
		{
			foreach (string sRequired in pEntry.m_requiredBundleNames)
			{
				bReady &= Verify(sRequired, a_logMissing, a_seen);
			}
		}
		return bReady;
	}

	/// <summary>
	/// Marks the bundle (and, with a_withRequired, the bundles it needs) loaded when ready.
	/// </summary>
	public IEnumerator LoadBundle(string a_bundleName, bool a_withRequired, bool a_logMissing)
	{
		BMEntry pEntry = GetEntry(a_bundleName);
		if (pEntry == null || !VerifyRequiredBundles(a_bundleName, a_logMissing)) { yield break; }
		pEntry.m_loadedInMemory = true;
		if (a_withRequired && pEntry.m_requiredBundleNames != null)
		{
			foreach (string sRequired in pEntry.m_requiredBundleNames)
			{
				BMEntry pRequired = GetEntry(sRequired);
				if (pRequired != null && !pRequired.m_loadedInMemory) { yield return LoadBundle(sRequired, true, a_logMissing); }
			}
		}
	}

	public IEnumerator LoadBundleForScene(string a_sceneName)
	{
		string sBundle = GetBundleNameForScene(a_sceneName);
		return sBundle != null ? LoadBundle(sBundle, true, true) : Nothing();
	}

	private static IEnumerator Nothing()
	{
		yield break;
	}

	public bool IsSceneBundleLoaded(string a_sceneName)
	{
		BMEntry pEntry = GetEntry(GetBundleNameForScene(a_sceneName));
		return pEntry != null && pEntry.m_loadedInMemory;
	}
}
