// Stand-in for the Unity engine: level loading (Application.LoadLevel/LoadLevelAsync, loadedLevelName) and
// AsyncOperation. A scene is what the host's builder (Host.RegisterScene) creates; loading one destroys
// every root object not kept by DontDestroyOnLoad, runs the builder and sends OnLevelWasLoaded.
using System.Collections.Generic;

namespace UnityEngine
{
	public class AsyncOperation : YieldInstruction, IWaitable
	{
		internal string m_level;
		internal int m_framesLeft = 1;

		public bool isDone { get; internal set; }
		public float progress { get; internal set; }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }

		bool IWaitable.KeepWaiting { get { return !isDone; } }
	}

	public static partial class Application
	{
		public static string loadedLevelName { get; internal set; } = "";
		public static int loadedLevel { get; internal set; }
		public static bool isLoadingLevel { get { return SceneLoading.Busy; } }

		/// <summary>Loads the level at the start of the next frame.</summary>
		public static void LoadLevel(string name) { SceneLoading.Queue(name, 0); }

		public static AsyncOperation LoadLevelAsync(string levelName) { return SceneLoading.Queue(levelName, 1); }
	}

	internal static class SceneLoading
	{
		static readonly List<AsyncOperation> sm_queue = new List<AsyncOperation>();
		static readonly List<string> sm_levelIndex = new List<string>();

		internal static bool Busy { get { return sm_queue.Count > 0; } }

		internal static AsyncOperation Queue(string a_name, int a_frames)
		{
			AsyncOperation op = new AsyncOperation { m_level = a_name, m_framesLeft = a_frames };
			sm_queue.Add(op);
			return op;
		}

		/// <summary>Called at the start of each frame: advances the first queued load and activates it when allowed.</summary>
		internal static void Update()
		{
			if (sm_queue.Count == 0)
			{
				return;
			}
			AsyncOperation op = sm_queue[0];
			if (op.m_framesLeft > 0)
			{
				op.m_framesLeft--;
				op.progress = 0.5f;
				return;
			}
			op.progress = 0.9f;
			if (!op.allowSceneActivation)
			{
				return;
			}
			sm_queue.RemoveAt(0);
			Load(op.m_level);
			op.progress = 1f;
			op.isDone = true;
		}

		static void Load(string a_name)
		{
			Debug.Log("Loading level " + a_name);
			World.DestroySceneObjects();
			int index = sm_levelIndex.IndexOf(a_name);
			if (index < 0)
			{
				index = sm_levelIndex.Count;
				sm_levelIndex.Add(a_name);
			}
			Application.loadedLevelName = a_name;
			Application.loadedLevel = index;
			Time.LevelLoadTime = Time.time;
			System.Action builder = Host.GetSceneBuilder(a_name);
			if (builder == null)
			{
				Debug.LogWarning("Level '" + a_name + "' has no scene builder registered; it is loaded empty.");
			}
			else
			{
				try
				{
					builder();
				}
				catch (System.Exception e)
				{
					Debug.LogException(e);
				}
			}
			World.SendToAll("OnLevelWasLoaded", index);
		}

		internal static void Reset()
		{
			sm_queue.Clear();
			sm_levelIndex.Clear();
			Application.loadedLevelName = "";
			Application.loadedLevel = 0;
		}
	}
}
