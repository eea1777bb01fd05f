/*
 * Runs the patching screen as one coroutine. Start pumps RunFrom from a stage, and when a prompt's
 * confirm has set m_restartStage, it clears the error state and runs again from that stage.
 * Download raises events on the patcher's PatchUpdate, and OnPatchUpdate records progress or
 * errors, forwards them to PatchingStatus and marks values dirty; Update then passes them to
 * OnValuesUpdated once. The static scene names set by SetDestinationScenes outlive the instance
 * until OnDestroy clears them. Subclasses provide the UI, the prompts and the unlock codes through
 * the virtual members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Logger = Platform.Logging.Logger;

/// <summary>
/// The patching screen's flow. From the splash screen: the localisation strings the screen shows, the
/// privacy policy (shown until the player opts in when the region needs it), the login, the content
/// check and download of the bundles this player needs (only when the asset root has a bundle
/// manifest), the intro cinematic on the first run, then OnGameInitialize, a wait while anything stalls
/// the start, and OnGameStart. Entered from a scene instead (SetDestinationScenes), it only checks and
/// downloads what the destination scene needs. A failure opens a prompt: confirm retries from the
/// failed stage, deny leaves (quits from the splash screen, else goes to the cancellation scene).
/// </summary>
public abstract class UIPatching : MonoBehaviour
{
	protected const string SUB_SYSTEM = "Patching";
	/// <summary>
	/// This PlayerPrefs key is set to 1 before the cinematic starts, so quitting during the intro
	/// still counts it as seen.
	/// </summary>
	private const string INTRO_SEEN_KEY = "IntroCinematicSeen";
	/// <summary>
	/// Upper bound, in real-time seconds, on waiting for string sections and for the privacy policy
	/// settings. Once it passes, the flow goes on without them.
	/// </summary>
	private const float LOAD_TIMEOUT_SECONDS = 10f;

	/// <summary>
	/// The order matters, because RunFrom compares stages with &lt;=. A restart from a stage runs
	/// that stage and every later one. Check_Content has no step of its own and is covered by the
	/// Download condition.
	/// </summary>
	public enum Stage
	{
		Localization,
		Privacy_Policy,
		Login,
		Check_Content,
		Download,
		Cinematic,
		Initialize,
		Start,
	}

	/// <summary>
	/// Reasons the start waits after OnGameInitialize; each entry is removed by what it waits for.
	/// </summary>
	public enum Stall
	{
		AsyncCode,
	}

	public enum MessagePromptType
	{
		DOWNLOAD_FAILED = 1,
		NETWORK_ERROR,
		NOT_ENOUGH_SPACE,
		FAILED_TO_VERIFY,
	}

	public string m_mainMenuScene = Constants.MAIN_MENU;

	public LocalizationText m_statusTextLoading;
	public LocalizationText m_statusTextInitializing;
	public LocalizationText m_statusTextStarting;
	public LocalizationText m_statusTextError;

	/// <summary>
	/// RunFrom waits after OnGameInitialize until this list is empty. Whatever adds a Stall must
	/// remove it, or OnGameStart is never reached.
	/// </summary>
	protected List<Stall> m_stallList = new List<Stall>();
	protected bool m_fromSplashScreen;
	protected bool m_patchingError;
	protected string m_errorString;
	protected AssetDownloader.ResultCode m_errorCode;
	protected bool m_dataInitialized;

	/// <summary>
	/// These are static so that values set before the patching scene loads reach its new instance.
	/// Awake reads the destination to set m_fromSplashScreen.
	/// </summary>
	private static string sm_cancellationSceneName;
	private static string sm_destinationSceneName;

	/// <summary>
	/// Rebuilt before each bundle selection. A bundle with required codes is chosen only when every
	/// one of its codes is in this list.
	/// </summary>
	private readonly List<string> m_unlockCodes = new List<string>();
	private bool m_promptOpen;
	private bool m_promptDenied;
	private Stage m_promptStage;
	/// <summary>
	/// Set by the prompt's confirm. A non-null value after a run ends makes Start run again from
	/// that stage.
	/// </summary>
	private Stage? m_restartStage;
	private bool m_cinematicPlaying;
	/// <summary>
	/// Coalesces patch updates, so OnValuesUpdated runs at most once per frame, from Update.
	/// </summary>
	private bool m_valuesDirty;

	/// <summary>
	/// The scene to go back to when the patching of a destination is given up (null from the splash screen).
	/// </summary>
	public static string CancellationSceneName { get { return sm_cancellationSceneName; } }
	protected static string DestinationSceneName { get { return sm_destinationSceneName; } }

	/// <summary>
	/// Called before the patching scene is entered from another scene to fetch a_destinationSceneName.
	/// </summary>
	public static void SetDestinationScenes(string a_cancellationSceneName, string a_destinationSceneName)
	{
		sm_cancellationSceneName = a_cancellationSceneName;
		sm_destinationSceneName = a_destinationSceneName;
	}

	protected float TotalProgressPercent { get; private set; }
	protected float FileProgress { get; private set; }
	protected string PatchingFile { get; private set; }
	protected bool LocalizationLoadingInProgress { get; private set; }
	protected bool PrivacyPolicyOptedIn { get; set; }

	protected virtual bool AllowDownloadDuringCinematic { get { return true; } }

	#region Flow

	protected virtual void Awake()
	{
		// A null or empty destination means a splash-screen run. That decides the localisation
		// pre-patch, the cinematic, and quitting on deny.
		m_fromSplashScreen = string.IsNullOrEmpty(sm_destinationSceneName);
	}

	protected virtual IEnumerator Start()
	{
		// Download raises its events through the patcher, so this subscription is what brings them
		// to OnPatchUpdate. It is removed in OnDestroy.
		AssetFactory_Patcher.Instance().PatchUpdate += OnPatchUpdate;
		EnableProgressUI(false);

		Stage stage = Stage.Localization;
		while (true)
		{
			m_restartStage = null;
			// RunFrom is pumped by hand rather than through StartCoroutine, so Start knows when it
			// has ended and can check m_restartStage. The Coroutine values it yields are still
			// waited on by Unity.
			IEnumerator run = RunFrom(stage);
			while (run.MoveNext())
			{
				yield return run.Current;
			}
			if (m_restartStage == null)
			{
				yield break;
			}
			stage = m_restartStage.Value;
			Logger.LogStatus(SUB_SYSTEM, "Restarting patching from " + stage);
			// The error state is reset so the repeated stages don't see the previous run's
			// failure.
			m_patchingError = false;
			m_errorString = null;
			m_errorCode = AssetDownloader.ResultCode.Success;
			OnPatchingRestart();
		}
	}

	private IEnumerator RunFrom(Stage a_stage)
	{
		if (a_stage <= Stage.Localization && m_fromSplashScreen)
		{
			yield return StartCoroutine(PrePatchLocalization());
		}
		if (a_stage <= Stage.Privacy_Policy)
		{
			yield return StartCoroutine(CheckPrivacyPolicy());
		}
		if (a_stage <= Stage.Login)
		{
			IEnumerator login = WaitForLogin();
			while (login.MoveNext())
			{
				yield return login.Current;
			}
		}

		// Stays empty when a run starts after Download, so only the cinematic wait and the later
		// steps remain.
		List<BMEntry> downloads = new List<BMEntry>();
		if (a_stage <= Stage.Download)
		{
			m_unlockCodes.Clear();
			AddUnlockCodes_MainGame();
			downloads = GetBundlesToDownload();
		}

		if (a_stage <= Stage.Cinematic && m_fromSplashScreen && PlayerPrefs.GetInt(INTRO_SEEN_KEY, 0) == 0)
		{
			PlayerPrefs.SetInt(INTRO_SEEN_KEY, 1);
			m_cinematicPlaying = true;
			OnCinematicStart();
			// With downloads pending and AllowDownloadDuringCinematic false, the whole cinematic
			// is waited out first. Otherwise it plays while bundles are checked, and the wait
			// after the download step catches up.
			if (downloads.Count > 0 && !AllowDownloadDuringCinematic)
			{
				yield return StartCoroutine(WaitForCinematic());
			}
		}

		if (a_stage <= Stage.Download && downloads.Count > 0)
		{
			yield return StartCoroutine(Download(downloads));
			// Download ends early once it opens a prompt. Waiting here lets a confirm end this
			// run, so Start reruns from Download. A deny falls through with m_patchingError set,
			// which skips initialisation and sends OnGameStart toward the cancellation scene.
			if (m_promptOpen || m_restartStage != null)
			{
				yield return StartCoroutine(WaitForPrompt());
				if (m_restartStage != null)
				{
					yield break;
				}
			}
		}

		// This runs after a denied download too, so the cinematic finishes before the screen is
		// left.
		yield return StartCoroutine(WaitForCinematic());

		if (!m_patchingError)
		{
			ClearProgressOverlay();
			UpdateStatus(TextOf(m_statusTextInitializing));
			OnGameInitialize();
			// OnGameInitialize may open a prompt through OpenMessagePrompt. A confirm then
			// restarts from whatever stage the override passed.
			if (m_promptOpen)
			{
				yield return StartCoroutine(WaitForPrompt());
				if (m_restartStage != null)
				{
					yield break;
				}
			}
			// Polls once per frame until every stall is removed.
			while (m_stallList.Count > 0)
			{
				yield return null;
			}
		}

		// Reached after a deny as well, in which case OnGameStart picks the cancellation scene.
		UpdateStatus(TextOf(m_statusTextStarting));
		OnGameStart();
	}

	private IEnumerator PrePatchLocalization()
	{
		LocalizationLoadingInProgress = true;
		// Collects the default section plus each distinct non-empty section of the four status
		// texts. For example, two texts in one extra section and two in the default section give
		// two loads.
		List<string> sections = new List<string>();
		sections.Add(LocalizationText.DEFAULT_SECTION);
		foreach (LocalizationText text in new LocalizationText[] { m_statusTextLoading, m_statusTextInitializing, m_statusTextStarting, m_statusTextError })
		{
			if (text != null && !string.IsNullOrEmpty(text.Section) && !sections.Contains(text.Section))
			{
				sections.Add(text.Section);
			}
		}
		// Every callback lowers the count whether or not its section loaded, so failures don't
		// stall the flow. The timeout covers callbacks that never arrive.
		int pending = sections.Count;
		foreach (string section in sections)
		{
			Singleton<StringTable>.Instance().LoadStringSection(section, delegate(string a_section, bool a_loaded) { --pending; });
		}
		float start = Time.realtimeSinceStartup;
		while (pending > 0 && Time.realtimeSinceStartup - start < LOAD_TIMEOUT_SECONDS)
		{
			yield return null;
		}
		LocalizationLoadingInProgress = false;
		OnPrePatchOfLocalizationComplete();
	}

	private IEnumerator CheckPrivacyPolicy()
	{
		PrivacyPolicy policy = PrivacyPolicy.Instance();
		float start = Time.realtimeSinceStartup;
		while (!policy.IsInitialized && Time.realtimeSinceStartup - start < LOAD_TIMEOUT_SECONDS)
		{
			yield return null;
		}
		// If the settings never initialise, consent is skipped and PrivacyPolicyOptedIn keeps its
		// earlier value.
		if (!policy.IsInitialized)
		{
			Logger.LogWarning(SUB_SYSTEM, "Privacy policy settings unavailable, not asking");
			yield break;
		}
		bool updateRequired;
		bool optedIn = PrivacyPolicy.HasOptedIn(out updateRequired);
		// No prompt is shown when the device's country is not a required region, or when the
		// player has opted in and no update needs accepting.
		if (!policy.GetRequiredRegionsInfo().ContainsKey(OS.GetCountryCodeFromSettings()) || (optedIn && !updateRequired))
		{
			PrivacyPolicyOptedIn = true;
			yield break;
		}
		PrivacyPolicyOptedIn = false;
		ShowPrivacyPolicy();
		// Only an opt-in ends this wait. The fallback prompt's No quits the game instead.
		while (!PrivacyPolicyOptedIn)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Bundles not yet on the device that everyone needs, that the player's unlock codes open, and, when
	/// entered from a scene, those of the destination scene.
	/// </summary>
	private List<BMEntry> GetBundlesToDownload()
	{
		List<BMEntry> result = new List<BMEntry>();
		BundleManifest bundles = AssetFactory_Patcher.Instance().Bundles;
		if (!AssetFactory_Patcher.UseBundles || bundles == null)
		{
			return result;
		}
		foreach (BMEntry entry in bundles.Entries)
		{
			// A bundle is taken when it still needs patching and is either required for everyone
			// or has all its required codes in m_unlockCodes. Codes {A, B} need both A and B.
			if (entry.IsPatchingRequired && (entry.IsRequiredDownload || (entry.HasRequiredCodes && Array.TrueForAll(entry.m_requiredCodes, m_unlockCodes.Contains))))
			{
				result.Add(entry);
			}
		}
		// The destination scene's bundle, and through AddWithRequired the bundles it depends on,
		// are added afterwards without duplicates.
		string sceneBundle = string.IsNullOrEmpty(sm_destinationSceneName) ? null : bundles.GetBundleNameForScene(sm_destinationSceneName);
		AddWithRequired(bundles, sceneBundle, result, new HashSet<string>());
		return result;
	}

	private static void AddWithRequired(BundleManifest a_bundles, string a_name, List<BMEntry> a_result, HashSet<string> a_seen)
	{
		// a_seen stops cycles and repeat visits. An empty, already visited or unknown name ends
		// that branch. Dependencies are still followed for a bundle that needs no patching.
		BMEntry entry = string.IsNullOrEmpty(a_name) || !a_seen.Add(a_name) ? null : a_bundles.GetEntry(a_name);
		if (entry == null)
		{
			return;
		}
		if (entry.IsPatchingRequired && !a_result.Contains(entry))
		{
			a_result.Add(entry);
		}
		if (entry.m_requiredBundleNames != null)
		{
			foreach (string required in entry.m_requiredBundleNames)
			{
				AddWithRequired(a_bundles, required, a_result, a_seen);
			}
		}
	}

	/// <summary>
	/// Fetches each bundle in turn; a bundle is there when its folder is in the asset root.
	/// </summary>
	private IEnumerator Download(List<BMEntry> a_bundles)
	{
		AssetFactory_Patcher patcher = AssetFactory_Patcher.Instance();
		EnableProgressUI(true);
		UpdateStatus(TextOf(m_statusTextLoading));
		for (int i = 0; i < a_bundles.Count; ++i)
		{
			BMEntry entry = a_bundles[i];
			// The fraction of bundles done before this one. For example, the third of four bundles
			// (i = 2) starts at 2/4 = 0.5 and ends at 3/4 = 0.75.
			TotalProgressPercent = (float)i / a_bundles.Count;
			patcher.RaisePatchUpdate(NewArgs(AssetDownloader.DownloadEvent.Started, AssetDownloader.ResultCode.Success, entry.m_name, 0f, null));
			// A frame is yielded after Started so the UI can show it before the cache check.
			yield return null;
			// Nothing is fetched here: a bundle counts as present only when Unity's cache holds
			// this name and version. If it doesn't, the Error event records the failure through
			// OnPatchUpdate, and a prompt opens whose confirm retries from Download.
			if (!Caching.IsVersionCached(entry.m_name, entry.m_version))
			{
				string error = "Bundle " + entry.m_name + " v" + entry.m_version + " could not be fetched";
				patcher.RaisePatchUpdate(NewArgs(AssetDownloader.DownloadEvent.Error, AssetDownloader.ResultCode.BundleMissing, entry.m_name, 0f, error));
				OpenMessagePrompt(MessagePromptType.DOWNLOAD_FAILED, Stage.Download);
				yield break;
			}
			TotalProgressPercent = (float)(i + 1) / a_bundles.Count;
			patcher.RaisePatchUpdate(NewArgs(AssetDownloader.DownloadEvent.Completed, AssetDownloader.ResultCode.Success, entry.m_name, 1f, null));
		}
		// Complete is sent only after every bundle has passed.
		PatchingStatus.SendEvent(this, PatchingStatus.EventType.Complete, StatusArgs());
	}

	private static AssetFactory_Patcher.PatchEventArgs NewArgs(AssetDownloader.DownloadEvent a_event, AssetDownloader.ResultCode a_result, string a_bundle, float a_progress, string a_error)
	{
		AssetFactory_Patcher.PatchEventArgs args = new AssetFactory_Patcher.PatchEventArgs();
		args.Event = a_event;
		args.Result = a_result;
		args.BundleName = a_bundle;
		args.Progress = a_progress;
		args.ErrorMessage = a_error;
		return args;
	}

	private PatchingStatus.PatchEventArgs StatusArgs()
	{
		PatchingStatus.PatchEventArgs args = new PatchingStatus.PatchEventArgs();
		// Fractions are sent as rounded whole percentages, so 0.75 becomes 75.
		args.m_progressPercent = (uint)Mathf.RoundToInt(TotalProgressPercent * 100f);
		args.m_fileProgressPercent = (uint)Mathf.RoundToInt(FileProgress * 100f);
		args.m_patchingFile = PatchingFile ?? string.Empty;
		// The error code is sent only while an error is recorded.
		args.m_errorCode = m_patchingError ? m_errorCode.ToString() : string.Empty;
		return args;
	}

	private IEnumerator WaitForCinematic()
	{
		if (!m_cinematicPlaying)
		{
			yield break;
		}
		OnBeginWaitingForCinematic();
		while (m_cinematicPlaying)
		{
			yield return null;
		}
	}

	private IEnumerator WaitForPrompt()
	{
		while (m_promptOpen)
		{
			yield return null;
		}
		// A splash-screen deny quits and then yields forever, so no later step runs while the
		// application closes. A destination run returns and goes on to OnGameStart.
		if (m_promptDenied && m_fromSplashScreen)
		{
			Application.Quit();
			while (true)
			{
				yield return null;
			}
		}
	}

	#endregion

	#region Prompts

	/// <summary>
	/// a_stage is the stage a confirm restarts from. RunFrom notices an open prompt only where it
	/// waits for one: after Download and after OnGameInitialize.
	/// </summary>
	protected void OpenMessagePrompt(MessagePromptType a_promptType, Stage a_stage)
	{
		Logger.LogWarning(SUB_SYSTEM, "Prompt " + a_promptType + " at stage " + a_stage + ": " + m_errorString);
		m_promptOpen = true;
		m_promptDenied = false;
		m_promptStage = a_stage;
		DisplayMessagePrompt(a_promptType);
	}

	/// <summary>
	/// Retries from the stage that failed.
	/// </summary>
	protected void OnMessagePromptConfirm()
	{
		// Confirm leaves m_patchingError set; Start clears it when it restarts.
		m_restartStage = m_promptStage;
		m_promptOpen = false;
	}

	/// <summary>
	/// Gives up: the game quits from the splash screen, else the cancellation scene is loaded.
	/// </summary>
	protected void OnMessagePromptDeny()
	{
		// m_patchingError makes OnGameStart choose the cancellation scene. From the splash screen,
		// WaitForPrompt quits before that point.
		m_patchingError = true;
		m_promptDenied = true;
		m_promptOpen = false;
	}

	/// <summary>
	/// Overrides must show a prompt that calls OnMessagePromptConfirm or OnMessagePromptDeny. This
	/// version never closes the prompt, so RunFrom keeps waiting on m_promptOpen.
	/// </summary>
	protected virtual void DisplayMessagePrompt(MessagePromptType a_promptType)
	{
		Logger.LogError(SUB_SYSTEM, "No prompt to show " + a_promptType);
	}

	#endregion

	#region Overridables

	/// <summary>
	/// The default login step only waits for the client configuration, with no timeout.
	/// </summary>
	protected virtual IEnumerator WaitForLogin()
	{
		while (!ClientConfig.Instance().IsInitialized)
		{
			yield return null;
		}
	}

	/// <summary>
	/// Fallback consent prompt when the screen has no privacy policy window.
	/// </summary>
	protected virtual void ShowPrivacyPolicy()
	{
		// Yes opts in and ends CheckPrivacyPolicy's wait. No opts out and quits.
		MessageBox box = MessageBox.OpenYesNoMessageBox("Privacy Policy", PrivacyPolicy.GetPrivacyPolicyURL(), false, delegate
		{
			PrivacyPolicy.OptIn();
			PrivacyPolicyOptedIn = true;
		}, delegate
		{
			PrivacyPolicy.OptOut();
			Application.Quit();
		});
		if (box == null)
		{
			Logger.LogError(SUB_SYSTEM, "Unable to show the privacy policy");
		}
	}

	protected virtual void AddUnlockCodes_MainGame()
	{
	}

	/// <summary>
	/// Call this while AddUnlockCodes_MainGame runs, right after m_unlockCodes is cleared, so the
	/// codes count for that bundle selection. Null lists, empty codes and duplicate codes are
	/// dropped.
	/// </summary>
	protected void AddUnlockCodes_PlayerData(IEnumerable<string> a_codes)
	{
		if (a_codes == null)
		{
			return;
		}
		foreach (string code in a_codes)
		{
			if (!string.IsNullOrEmpty(code) && !m_unlockCodes.Contains(code))
			{
				m_unlockCodes.Add(code);
			}
		}
	}

	protected virtual void OnPrePatchOfLocalizationComplete()
	{
		Logger.LogStatus(SUB_SYSTEM, "Localization pre-patch complete");
	}

	protected virtual void OnPatchUpdate(AssetFactory_Patcher sender, AssetFactory_Patcher.PatchEventArgs args)
	{
		// Every event names the current bundle. Error also records the failure's message and code,
		// which StatusArgs and the restart logic read.
		PatchingFile = args.BundleName;
		switch (args.Event)
		{
			case AssetDownloader.DownloadEvent.Started:
				FileProgress = 0f;
				PatchingStatus.SendEvent(this, PatchingStatus.EventType.Started, StatusArgs());
				break;
			case AssetDownloader.DownloadEvent.Progress:
				FileProgress = args.Progress;
				PatchingStatus.SendEvent(this, PatchingStatus.EventType.FileProgress, StatusArgs());
				break;
			case AssetDownloader.DownloadEvent.Completed:
				FileProgress = 1f;
				PatchingStatus.SendEvent(this, PatchingStatus.EventType.Progress, StatusArgs());
				break;
			case AssetDownloader.DownloadEvent.Error:
				m_patchingError = true;
				m_errorString = args.ErrorMessage;
				m_errorCode = args.Result;
				PatchingStatus.SendEvent(this, PatchingStatus.EventType.Error, StatusArgs());
				break;
		}
		// Picked up by the next Update.
		m_valuesDirty = true;
	}

	protected virtual void OnPatchingRestart()
	{
	}

	protected virtual void EnableProgressUI(bool a_enabled)
	{
	}

	protected virtual void UpdateStatus(string a_status)
	{
	}

	protected virtual void OnValuesUpdated()
	{
	}

	protected virtual void ClearProgressOverlay()
	{
		EnableProgressUI(false);
	}

	protected virtual void OnCinematicStart()
	{
	}

	protected virtual void OnBeginWaitingForCinematic()
	{
	}

	protected virtual void OnCinematicEnd()
	{
		m_cinematicPlaying = false;
	}

	protected virtual void OnGameInitialize()
	{
		Logger.LogStatus(SUB_SYSTEM, "Game initialize");
	}

	protected virtual void OnGameStart()
	{
		// An error leads to the cancellation scene. Otherwise the destination scene is loaded, or
		// the main menu scene when there is none.
		LoadScene(m_patchingError ? CancellationSceneName : (DestinationSceneName ?? m_mainMenuScene));
	}

	protected virtual void LoadScene(string a_sceneName)
	{
		MonoSingleton<SceneLoader>.Instance.LoadScene(a_sceneName, true);
	}

	protected virtual void Update()
	{
		if (m_valuesDirty)
		{
			m_valuesDirty = false;
			OnValuesUpdated();
		}
	}

	protected virtual void OnDestroy()
	{
		AssetFactory_Patcher.Instance().PatchUpdate -= OnPatchUpdate;
		// Cleared so that the next entry from the splash screen isn't taken for a destination run.
		sm_cancellationSceneName = null;
		sm_destinationSceneName = null;
	}

	#endregion

	private static string TextOf(LocalizationText a_text)
	{
		// A missing text shows as an empty string.
		return a_text != null ? a_text.Text : string.Empty;
	}
}
