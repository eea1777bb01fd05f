using UnityEngine;
using System.Collections;

/// <summary>
/// System that controls scene loading order.
/// </summary>
public class SceneLoader : MonoSingleton<SceneLoader>
{
	private const string SUB_SYSTEM = "SceneLoader";

	/// <summary>
	/// Gets the load progress, where progress is [0..1]. Null return value indicates no level is currently being loaded.
	/// </summary>
	public float? LoadLevelProgress { get { return m_loadLevelOperation != null ? m_loadLevelOperation.progress : (float?)null; } }

    /// <summary>
    /// Last loaded scene.
    /// </summary>
    private string m_lastScene;

	/// <summary>
	/// Scene being loaded (null if loaded).
	/// </summary>
	private string m_loadingScene;

    /// <summary>
    /// Whether to allow scene to activate when loaded (load = start and hold; activate = release).
    /// </summary>
    private bool m_allowActivation;

    /// <summary>
    /// The object returned by the Application call asynchronously load a level.
    /// </summary>
    private AsyncOperation m_loadLevelOperation = null;
	
	//--------------------------------------------------------------------------
	//  Global Settings
	//--------------------------------------------------------------------------
	
	
	/// <summary>
	/// Allows the scene to load normally.
	/// </summary>
	public void AllowSceneActivation()
	{
		if (m_loadLevelOperation != null)
		{
			m_loadLevelOperation.allowSceneActivation = true;
		}
	}
	
	//--------------------------------------------------------------------------
	//  Unity Wrappers
	//--------------------------------------------------------------------------
	
	/// <summary>
	/// Initialize the singleton instance.
	/// </summary>
	protected override void Init()
	{
		// The loader survives scene changes, so its loading state carries across loads.
		DontDestroyOnLoad(gameObject);

        if (!string.IsNullOrEmpty(Application.loadedLevelName))
        {
            m_lastScene = Application.loadedLevelName;
        }
    }

	/// <summary>
	/// Gets the singleton behavior.
	/// </summary>
	protected override SingletonBehavior Behavior { get { return SingletonBehavior.NoSaveOrEdit; } }
	
	/// <summary>
	/// Raises the level was loaded event.
	/// </summary>
	void OnLevelWasLoaded()
	{
		// Loading state is cleared here, and LoadScene refuses new requests until it is.
		Platform.Logging.Logger.LogStatus(SUB_SYSTEM, "Loaded scene: \"" + m_loadingScene + "\" " + new string('-', 50));
		m_lastScene = m_loadingScene;
		m_loadingScene = null;
		// Clearing the operation makes LoadLevelProgress return null, which callers read as no
		// load in progress.
		m_loadLevelOperation = null;
    }

    public static void LoadPatchingScene(string a_cancellationSceneName, string a_destinationSceneName)
    {
        UIPatching.SetDestinationScenes(a_cancellationSceneName, a_destinationSceneName);
        MonsterClient.Instance.StartZone("PatchingScene");
    }

    /// <summary>
    /// Starts a coroutine for loading a level (first caches any required asset bundles).
    /// </summary>
    /// <param name="a_sceneName">The scene to load.</param>
    /// <param name="a_allowActivation">true to allow the scene to activate right away, otherwise it will not load until an AllowSceneActivation() method is called.</param>
	public void LoadScene(string a_sceneName, bool a_allowActivation = false)
	{
        // Only one load may run at a time; a second request is dropped with an error rather than
        // queued.
        if (!string.IsNullOrEmpty(m_loadingScene))
        {
            Platform.Logging.Logger.LogError(SUB_SYSTEM, "LoadScene called while loading a new scene");
            return;
        }

        if (string.IsNullOrEmpty(a_sceneName))
        {
            Platform.Logging.Logger.LogError(SUB_SYSTEM, "Scene name is null or empty");
            return;
        }

        // The marketing scene change is sent only when ads are on and both the previous and next
        // scenes are cave, map or zone scenes.
        bool sendAdNetworkChangeEvent = MonsterClient.Instance.AdsEnabled
                                      && (MonsterClientUtility.IsCaveScene(m_lastScene) ||
                                          MonsterClientUtility.IsMapScene(m_lastScene) ||
                                          MonsterClientUtility.IsZone(m_lastScene))
                                      && (MonsterClientUtility.IsCaveScene(a_sceneName) ||
                                          MonsterClientUtility.IsMapScene(a_sceneName) ||
                                          MonsterClientUtility.IsZone(a_sceneName));

        // if we're not ready for ads, lets not send an event yet.
        if (sendAdNetworkChangeEvent)
        {
            MonsterClient.Instance.PostMarketingSceneChange();
        }

        // start clearing all cached store images if loading into a zone
        if (MonsterClientUtility.IsZone(a_sceneName))
        {
            Store.Catalog.ClearImages();
        }

		Platform.Logging.Logger.LogStatus(SUB_SYSTEM, "Load scene: \"" + a_sceneName + "\" " + new string('=', 100));

        // Verify we have the required Asset Bundles.
        AssetFactory_Patcher patcher = AssetFactory_Patcher.Instance();
        BundleManifest bundles = patcher != null ? patcher.Bundles : null;
        // Without bundles, or for the patching scene itself, the scene is loaded as named;
        // otherwise an unknown scene or missing bundles fall back to the cave.
        if (bundles != null && AssetFactory_Patcher.UseBundles && a_sceneName != "PatchingScene")
        {
            string bundleName = bundles.GetBundleNameForScene(a_sceneName);

            // We don't know anything about the specified scene, use Cave instead.
            if (string.IsNullOrEmpty(bundleName))
            {
                Platform.Logging.Logger.LogError(SUB_SYSTEM, "Unable to get bundle name for scene - " + a_sceneName);
                a_sceneName = Constants.CAVE;
            }
            // Missing data, we need to download first, revert to cave instead.
            else if (!bundles.VerifyRequiredBundles(bundleName, false))
            {
                Platform.Logging.Logger.LogStatus(SUB_SYSTEM, "VerifyRequiredBundles Failed for sceneName " + a_sceneName + " , bundle name " + bundleName + " ; Patching needed.");
                a_sceneName = Constants.CAVE;
            }
        }

        // Jam prevention, we need to clear the Cache of loaded asset bundles in the AssetRef (don't have a master manager for this so far).
        AssetRef.ClearAllCached();

        // Request garbage collection of all Resources
        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        // Load the scene.
        m_allowActivation = a_allowActivation;
        StartCoroutine(LoadSceneBundle(a_sceneName));
	}
	
	/// <summary>
	/// Loads a scene bundle.
	/// </summary>
	/// <returns><c>IEnumerator</c>.</returns>
	/// <param name="a_sceneName">The scene name to load.</param>
	private IEnumerator LoadSceneBundle(string a_sceneName)
	{
		// Request the scene to be loaded.
		m_loadingScene = a_sceneName;

        AssetFactory_Patcher factory = AssetFactory_Patcher.Instance();

        // In the editor with offline asset loading disabled, our AssetFactory_Patcher will be null.
        if (factory != null && factory.Bundles != null && m_loadingScene != "PatchingScene")
        {
            yield return StartCoroutine(factory.Bundles.LoadBundleForScene(m_loadingScene));

            // We are missing asset data for the level we are requesting, load a fallback scene instead.
            if (!factory.Bundles.IsSceneBundleLoaded(m_loadingScene))
            {
                Platform.Logging.Logger.LogError(SUB_SYSTEM, "Bundle not found for scene \"" + m_loadingScene + "\", defaulting to cave.");

                // If there is a zone cancellation in progress, use the cancellation scene, otherwise the Cave.
                m_loadingScene = UIPatching.CancellationSceneName ?? Constants.CAVE;
                yield return StartCoroutine(factory.Bundles.LoadBundleForScene(m_loadingScene));
            }
        }

        Platform.Logging.Logger.LogStatus(SUB_SYSTEM, "Calling load level for scene: \"" + m_loadingScene + "\"");

        // Request loading level (may not be immediately after LoadLevelAsynch is called).
        m_loadLevelOperation = Application.LoadLevelAsync(m_loadingScene);
		// With activation off, the load stops short of switching scenes until AllowSceneActivation
		// is called.
		m_loadLevelOperation.allowSceneActivation = m_allowActivation;
	}

    /// <summary>
    /// Checks to see if the requested scene will need a patch.
    /// This is a bit like LoadScene, but we don't want to start loading up asset bundles while consuming Ram
    /// and packing assets we still are unsure if we need, we just want to see if we are going to 
    /// need to patch at this point.
    /// </summary>
    /// <param name="a_sceneName">The scene you are querying against</param>
    /// <returns>true if patching is needed for the scene.</returns>
    public static bool IsPatchingNeededForScene(string a_sceneName)
    {
       bool bPatchingNeededForScene = false;

        AssetFactory_Patcher patcher = AssetFactory_Patcher.Instance();
        BundleManifest bundles = patcher != null ? patcher.Bundles : null;
        if (bundles != null && AssetFactory_Patcher.UseBundles && a_sceneName != "PatchingScene")
        {
            string bundleName = bundles.GetBundleNameForScene(a_sceneName);

            // We don't know anything about the specified scene, Avoid Patching Since No Bundle Exists under that Name.
            if (string.IsNullOrEmpty(bundleName))
            {
                Platform.Logging.Logger.LogError(SUB_SYSTEM, "Unable to get bundle name for scene - " + a_sceneName + " ; Can't Patch what doesn't exist. LoadScene will force a Cave Load instead.");
            }
            // Missing data, we need to download first.
            else if (!bundles.VerifyRequiredBundles(bundleName, false))
            {
                Platform.Logging.Logger.LogStatus(SUB_SYSTEM, "VerifyRequiredBundles Failed for sceneName " + a_sceneName + " , bundle name " + bundleName + " ; Patching needed.");
                bPatchingNeededForScene = true;
            }
        }

        Platform.Logging.Logger.LogStatus(SUB_SYSTEM, "IsPatchingNeededForScene SceneName - " + a_sceneName + " PatchingNeeded = " + bPatchingNeededForScene);
        return bPatchingNeededForScene;
    }
}
