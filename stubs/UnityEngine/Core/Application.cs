// Stand-in for the Unity engine: UnityEngine.Application (paths and platform set by the host, log callback,
// Quit and OpenURL recorded), RuntimePlatform and NetworkReachability. Level loading is in Assets/Scenes.cs.
using System;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		OSXPlayer = 1,
		WindowsPlayer = 2,
		OSXWebPlayer = 3,
		OSXDashboardPlayer = 4,
		WindowsWebPlayer = 5,
		WindowsEditor = 7,
		IPhonePlayer = 8,
		PS3 = 9,
		XBOX360 = 10,
		Android = 11,
		LinuxPlayer = 13,
		WP8Player = 20,
		WSAPlayerX86 = 18,
		WSAPlayerX64 = 19,
		WSAPlayerARM = 21,
	}

	public enum NetworkReachability
	{
		NotReachable = 0,
		ReachableViaCarrierDataNetwork = 1,
		ReachableViaLocalAreaNetwork = 2,
	}

	public static partial class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		static LogCallback sm_logCallback;
		static bool sm_inCallback;

		public static string dataPath { get; internal set; } = "";
		public static string streamingAssetsPath { get; internal set; } = "";
		public static string persistentDataPath { get; internal set; } = "";
		public static string temporaryCachePath { get { return persistentDataPath; } }
		public static RuntimePlatform platform { get { return Host.Platform; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static string version { get { return Host.Version; } }
		public static bool runInBackground { get; set; }
		public static int targetFrameRate { get; set; }
		public static NetworkReachability internetReachability { get { return Host.InternetReachability; } }

		public static void RegisterLogCallback(LogCallback handler) { sm_logCallback = handler; }

		internal static void RaiseLog(string a_text, string a_stack, LogType a_type)
		{
			LogCallback cb = sm_logCallback;
			if (cb != null && !sm_inCallback)
			{
				sm_inCallback = true;	// no re-entry from a handler that logs
				try
				{
					cb(a_text, a_stack, a_type);
				}
				catch (Exception e)
				{
					Console.Error.WriteLine("Log callback failed: " + e);
				}
				finally
				{
					sm_inCallback = false;
				}
			}
		}

		/// <summary>Tells the host to stop; OnApplicationQuit goes to every behaviour as the current frame ends (at once between frames).</summary>
		public static void Quit()
		{
			Debug.Log("Application.Quit");
			if (!Host.QuitRequested)
			{
				Host.QuitRequested = true;
				if (!Host.InFrame)
				{
					World.SendToAll("OnApplicationQuit");
				}
			}
		}

		/// <summary>No browser here: the address is logged and kept in Host.OpenedUrls.</summary>
		public static void OpenURL(string url)
		{
			Debug.Log("Application.OpenURL: " + url);
			Host.OpenedUrls.Add(url);
		}
	}
}
