// Stand-in for the Unity engine: the player loop. The start program and the tests drive the engine stand-in
// through this class: Start sets the folders, RegisterScene gives the builder of each scene, and Frame runs
// one frame with a fixed simulated time step.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;

namespace UnityEngine
{
	public static class Host
	{
		static readonly Dictionary<string, Action> sm_scenes = new Dictionary<string, Action>();
		static readonly Stopwatch sm_clock = new Stopwatch();

		/// <summary>Simulated seconds per frame.</summary>
		public static float FrameTime { get; set; } = 1f / 30f;

		/// <summary>When true, Frame sleeps so that simulated time does not run ahead of the wall clock.</summary>
		public static bool Paced { get; set; }

		public static RuntimePlatform Platform { get; set; } = RuntimePlatform.Android;
		public static string Version { get; set; } = "1.0.0";
		public static NetworkReachability InternetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		/// <summary>Set by Application.Quit.</summary>
		public static bool QuitRequested { get; internal set; }

		/// <summary>True while Frame runs: a quit asked for then takes effect as the frame ends, as the engine's does.</summary>
		internal static bool InFrame { get; private set; }

		/// <summary>Every address passed to Application.OpenURL.</summary>
		public static List<string> OpenedUrls { get; } = new List<string>();

		/// <summary>Raised each frame after LateUpdate, OnGUI and the coroutines (physics triggers and the UI hook in here).</summary>
		public static event Action EndOfFrame;

		/// <summary>Sets the assets folder (dataPath; streamingAssetsPath is its StreamingAssets) and the persistent folder.</summary>
		public static void Start(string assetsRoot, string persistentDataPath)
		{
			Application.dataPath = Path.GetFullPath(assetsRoot);
			Application.streamingAssetsPath = Path.Combine(Application.dataPath, "StreamingAssets");
			Application.persistentDataPath = Path.GetFullPath(persistentDataPath);
			Directory.CreateDirectory(Application.persistentDataPath);
			PlayerPrefs.Unload();
			sm_clock.Restart();
		}

		/// <summary>Gives the builder that creates the root objects of a scene when it is loaded.</summary>
		public static void RegisterScene(string sceneName, Action builder) { sm_scenes[sceneName] = builder; }

		internal static Action GetSceneBuilder(string a_name)
		{
			Action builder;
			return sm_scenes.TryGetValue(a_name, out builder) ? builder : null;
		}

		/// <summary>Runs one frame; none after a quit.</summary>
		public static void Frame()
		{
			if (QuitRequested)
			{
				return;
			}
			InFrame = true;
			Time.Advance(FrameTime);
			Input.BeginFrame();
			SceneLoading.Update();
			World.RunStarts();
			Time.fixedDeltaTime = FrameTime;
			World.RunUpdate("FixedUpdate");
			Scheduler.Run(Scheduler.Phase.Fixed);
			World.RunUpdate("Update");
			World.RunInvokes();
			Scheduler.Run(Scheduler.Phase.Update);
			World.RunUpdate("LateUpdate");
			World.RunGUI();
			Action handler = EndOfFrame;
			if (handler != null)
			{
				try
				{
					handler();
				}
				catch (Exception e)
				{
					Debug.LogException(e);
				}
			}
			Scheduler.Run(Scheduler.Phase.EndOfFrame);
			InFrame = false;
			if (QuitRequested)
			{
				World.SendToAll("OnApplicationQuit");
			}
			World.RunDestroyQueue();
			if (Paced)
			{
				int ahead = (int)((Time.realtimeSinceStartup - sm_clock.Elapsed.TotalSeconds) * 1000.0);
				if (ahead > 0)
				{
					Thread.Sleep(ahead);
				}
			}
		}

		public static void RunFrames(int n)
		{
			for (int i = 0; i < n && !QuitRequested; i++)
			{
				Frame();
			}
		}

		/// <summary>Runs frames until the given simulated (unscaled) time has passed.</summary>
		public static void Wait(float seconds)
		{
			float end = Time.realtimeSinceStartup + seconds;
			while (Time.realtimeSinceStartup < end - 0.0001f && !QuitRequested)
			{
				Frame();
			}
		}

		/// <summary>Sends OnApplicationPause(paused) to every behaviour, as a device does when the app is sent to the background.</summary>
		public static void SendApplicationPause(bool paused) { World.SendToAll("OnApplicationPause", paused); }

		/// <summary>Destroys every object and clears the engine's state (time, input, scenes, loaded assets, the quit flag); EndOfFrame handlers stay.</summary>
		public static void Reset()
		{
			World.Clear();
			SceneLoading.Reset();
			Resources.ClearCache();
			Time.Reset();
			Input.Reset();
			PlayerPrefs.Unload();
			sm_scenes.Clear();
			OpenedUrls.Clear();
			QuitRequested = false;
			sm_clock.Restart();
		}
	}
}
