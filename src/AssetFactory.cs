using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Logger = Platform.Logging.Logger;

/// <summary>
/// Loads the game's assets by path (relative to the asset root: "UI/UI_LoginWindow.prefab") through
/// Resources, finds templates by their TemplateID, and keeps the locale preference that picks
/// localized copies of assets.
/// </summary>
/// <remarks>
/// Localized copies: for "Dir/Name.ext" the file "Dir/&lt;locale&gt;/Name.ext" is used first when present, where
/// &lt;locale&gt; is the .NET code of the preferred locale ("Strings/fr-FR/Global.txt" before "Strings/Global.txt").
/// Template IDs: every prefab under the asset root whose root object has a TemplateID component (field
/// m_uniqueID) is indexed by that ID on first look-up.
/// A prefab loaded for the first time gets OnPostLoad called on each of its components, as loading a
/// serialized template does.
/// </remarks>
public class AssetFactory
{
	public const string SUB_SYSTEM = "AssetFactory";

	public delegate void LoadDelegate(object a_asset);

	private static AssetFactory sm_instance;
	private static string sm_assetRoot;

	private readonly Dictionary<string, UnityEngine.Object> m_loaded = new Dictionary<string, UnityEngine.Object>();
	private Dictionary<int, string> m_pathsByID;
	private Dictionary<string, int> m_idsByName;
	private LocIsoCode m_localePreference;

	public static AssetFactory Instance()
	{
		if (sm_instance == null) { sm_instance = new AssetFactory(); }
		return sm_instance;
	}

	/// <summary>
	/// Folder that holds the assets (by default the parent of Application.streamingAssetsPath).
	/// </summary>
	public static string AssetRoot
	{
		get
		{
			if (string.IsNullOrEmpty(sm_assetRoot) && !string.IsNullOrEmpty(Application.streamingAssetsPath))
			{
				sm_assetRoot = Path.GetDirectoryName(Application.streamingAssetsPath.TrimEnd('/', '\\'));
			}
			return sm_assetRoot;
		}
		set
		{
			sm_assetRoot = value;
			if (sm_instance != null) { sm_instance.m_pathsByID = null; }
		}
	}

	public static void LogStatus(string a_message)
	{
		Logger.LogStatus(SUB_SYSTEM, a_message);
	}

	/* loading ********************************************************************************************************/

	public UnityEngine.Object LoadAsset(AssetPath a_path)
	{
		string sPath = a_path.Path.Replace('\\', '/').TrimStart('/');
		if (sPath.Length == 0) { return null; }
		string sLocalized = LocalizedPath(sPath);
		UnityEngine.Object pAsset;
		if (sLocalized != null && m_loaded.TryGetValue(sLocalized, out pAsset) && pAsset != null) { return pAsset; }
		if (m_loaded.TryGetValue(sPath, out pAsset) && pAsset != null) { return pAsset; }

		string sLoadedPath = sLocalized;
		pAsset = sLocalized != null ? Resources.Load(sLocalized) : null;
		if (pAsset == null)
		{
			sLoadedPath = sPath;
			pAsset = Resources.Load(sPath);
		}
		if (pAsset == null)
		{
			Logger.LogError(SUB_SYSTEM, "Unable to load asset - " + sPath);
			return null;
		}
		m_loaded[sLoadedPath] = pAsset;

		GameObject pObject = pAsset as GameObject;
		if (pObject != null)
		{
			foreach (Component pComponent in pObject.GetComponentsInChildren<Component>(true))
			{
				Serializer.InvokeObjectFunction(pComponent, "OnPostLoad");
			}
		}
		return pAsset;
	}

	/// <summary>
	/// The asset as T; for a component type, that component on the loaded prefab.
	/// </summary>
	public T LoadAsset<T>(AssetPath a_path) where T : UnityEngine.Object
	{
		UnityEngine.Object pAsset = LoadAsset(a_path);
		if (pAsset is T) { return (T)pAsset; }
		GameObject pObject = pAsset as GameObject;
		if (pObject != null && typeof(Component).IsAssignableFrom(typeof(T)))
		{
			return pObject.GetComponent(typeof(T)) as T;
		}
		return null;
	}

	/// <summary>
	/// Loads the asset and hands it (or null) to the callback; the assets are local, so this happens at once.
	/// </summary>
	public void LoadAssetAsync(AssetPath a_path, LoadDelegate a_callback)
	{
		UnityEngine.Object pAsset = LoadAsset(a_path);
		if (a_callback != null) { a_callback(pAsset); }
	}

	/// <summary>
	/// An instance of the prefab at the path, and its component T (null, with nothing left behind, if it has none).
	/// </summary>
	public T InstantiateComponent<T>(AssetPath a_path) where T : Component
	{
		GameObject pPrefab = LoadAsset(a_path) as GameObject;
		if (pPrefab == null) { return null; }
		GameObject pObject = (GameObject)UnityEngine.Object.Instantiate(pPrefab);
		pObject.name = pPrefab.name;
		T pComponent = pObject.GetComponent<T>();
		if (pComponent == null)
		{
			Logger.LogError(SUB_SYSTEM, "Prefab " + a_path + " has no " + typeof(T).Name);
			UnityEngine.Object.Destroy(pObject);
		}
		return pComponent;
	}

	/* template IDs ***************************************************************************************************/

	public UnityEngine.Object LoadAssetByID(int a_id)
	{
		string sPath;
		if (a_id != 0 && IDIndex.TryGetValue(a_id, out sPath))
		{
			return LoadAsset(sPath);
		}
		Logger.LogError(SUB_SYSTEM, "No asset for template ID " + (uint)a_id);
		return null;
	}

	public UnityEngine.Object LoadAssetByID(TemplateID a_id)
	{
		return LoadAssetByID((int)a_id);
	}

	public bool IsAssetAvailableByRefID(int a_id)
	{
		return a_id != 0 && IDIndex.ContainsKey(a_id);
	}

	/// <summary>
	/// Template ID of the prefab whose root has that name (0 if none).
	/// </summary>
	public int FindIDByObjectName(string a_name, bool a_logMissing)
	{
		Dictionary<int, string> aIndex = IDIndex;
		int nID;
		if (a_name != null && m_idsByName.TryGetValue(a_name.Replace("(Clone)", "").Trim(), out nID)) { return nID; }
		if (a_logMissing) { Logger.LogError(SUB_SYSTEM, "No template ID for object " + a_name); }
		return 0;
	}

	private Dictionary<int, string> IDIndex
	{
		get
		{
			if (m_pathsByID == null) { BuildIDIndex(); }
			return m_pathsByID;
		}
	}

	private void BuildIDIndex()
	{
		m_pathsByID = new Dictionary<int, string>();
		m_idsByName = new Dictionary<string, int>();
		string sRoot = AssetRoot;
		if (string.IsNullOrEmpty(sRoot) || !Directory.Exists(sRoot)) { return; }
		foreach (string sFile in Directory.GetFiles(sRoot, "*.prefab", SearchOption.AllDirectories))
		{
			try
			{
				JObject pRoot = JObject.Parse(File.ReadAllText(sFile));
				JArray aComponents = pRoot["components"] as JArray;
				if (aComponents == null) { continue; }
				foreach (JToken pComponent in aComponents)
				{
					if ((string)pComponent["type"] != "TemplateID") { continue; }
					JToken pID = pComponent["fields"] != null ? pComponent["fields"]["m_uniqueID"] : null;
					if (pID == null) { continue; }
					int nID = (int)(long)pID;
					string sPath = Path.GetRelativePath(sRoot, sFile).Replace('\\', '/');
					m_pathsByID[nID] = sPath;
					string sName = (string)pRoot["name"] ?? Path.GetFileNameWithoutExtension(sFile);
					m_idsByName[sName] = nID;
				}
			}
			catch (Exception e)
			{
				Logger.LogError(SUB_SYSTEM, "Unable to index " + sFile + ": " + e.Message);
			}
		}
	}

	/* locale *********************************************************************************************************/

	public static LocaleManifest.LocaleRegistry GetLocaleChoices()
	{
		return LocaleManifest.Registry;
	}

	public static LocIsoCode GetDefaultLocale()
	{
		return LocaleManifest.Registry.Default;
	}

	public static LocIsoCode GetLocalePreference()
	{
		AssetFactory pFactory = Instance();
		return pFactory.m_localePreference ?? GetDefaultLocale();
	}

	/// <summary>
	/// Prefers the locale with that .NET or KI code; true if the preference changed. Loaded assets are
	/// forgotten then, so localized copies are loaded next time.
	/// </summary>
	public bool SetLocalePreference(string a_code)
	{
		LocIsoCode pLocale = LocaleManifest.Registry.Find(a_code);
		if (pLocale == null)
		{
			Logger.LogError(SUB_SYSTEM, "Unknown locale " + a_code);
			return false;
		}
		if (pLocale == GetLocalePreference()) { return false; }
		m_localePreference = pLocale;
		m_loaded.Clear();
		return true;
	}

	private string LocalizedPath(string a_path)
	{
		string sLocale = GetLocalePreference().DotNetIsoCode;
		if (string.IsNullOrEmpty(sLocale)) { return null; }
		int nSlash = a_path.LastIndexOf('/');
		string sLocalized = nSlash < 0 ? sLocale + "/" + a_path : a_path.Substring(0, nSlash + 1) + sLocale + a_path.Substring(nSlash);
		string sRoot = AssetRoot;
		return (string.IsNullOrEmpty(sRoot) || File.Exists(Path.Combine(sRoot, sLocalized))) ? sLocalized : null;
	}
}
