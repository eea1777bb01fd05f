// Stand-in for the device's Java classes of the player package, reached through AndroidJavaClass:
// com.SelnoDex.player.OS (device facts, store page) and com.SelnoDex.player.SelnoDexActivity (advertising
// id). Device facts come from StandInSettings (device.*); unset ones answer empty/false/0. The store
// page opener only logs the page it would open and keeps it in OpenedStorePages.
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace StandIns.Android
{
	[UnityEngine.AndroidJavaStandIn("com.SelnoDex.player.OS")]
	public class PlayerOS
	{
		private static readonly List<string> sm_openedStorePages = new List<string>();

		public static IList<string> OpenedStorePages
		{
			get { lock (sm_openedStorePages) { return sm_openedStorePages.ToArray(); } }
		}

		public static string GetOSVersion()
		{
			return StandInSettings.Get(StandInSettings.DEVICE_OS_VERSION, string.Empty);
		}

		public static bool IsKindle()
		{
			return StandInSettings.GetBool(StandInSettings.DEVICE_IS_KINDLE);
		}

		public static bool IsSideloaded()
		{
			return StandInSettings.GetBool(StandInSettings.DEVICE_SIDELOADED);
		}

		public static bool InstalledFromAmazon()
		{
			return StandInSettings.GetBool(StandInSettings.DEVICE_FROM_AMAZON);
		}

		public static string GetCountryCode()
		{
			return StandInSettings.Get(StandInSettings.DEVICE_COUNTRY_CODE, string.Empty);
		}

		public static string GetOSDeviceId()
		{
			return StandInSettings.Get(StandInSettings.DEVICE_ID, string.Empty);
		}

		/// <summary>Size in bytes of a file in the app's files folder (device.filesDir), 0 when absent.</summary>
		public static long GetOSFileSize(string a_fileName)
		{
			string folder = StandInSettings.Get(StandInSettings.DEVICE_FILES_DIR);
			if (string.IsNullOrEmpty(folder) || string.IsNullOrEmpty(a_fileName))
			{
				return 0;
			}
			FileInfo file = new FileInfo(Path.Combine(folder, a_fileName));
			return file.Exists ? file.Length : 0;
		}

		public static long GetVirtualSize()
		{
			using (Process process = Process.GetCurrentProcess())
			{
				return process.VirtualMemorySize64;
			}
		}

		/// <summary>Resident size in kilobytes.</summary>
		public static long GetResidentSize()
		{
			using (Process process = Process.GetCurrentProcess())
			{
				return process.WorkingSet64 / 1024;
			}
		}

		public static void OpenAppStore(string a_bundleId)
		{
			lock (sm_openedStorePages)
			{
				sm_openedStorePages.Add(a_bundleId);
			}
			string store = InstalledFromAmazon() ? "Amazon Appstore" : "Google Play";
			UnityEngine.Debug.Log("[OS] OpenAppStore: would open the " + store + " page of " + a_bundleId);
		}
	}

	[UnityEngine.AndroidJavaStandIn("com.SelnoDex.player.SelnoDexActivity")]
	public class SelnoDexActivity
	{
		private static readonly SelnoDexActivity sm_current = new SelnoDexActivity();

		public static SelnoDexActivity getCurrentActivity()
		{
			return sm_current;
		}

		public string GetAdvertisingId()
		{
			return StandInSettings.Get(StandInSettings.DEVICE_ADVERTISING_ID, string.Empty);
		}

		public bool IsAdTrackingEnabled()
		{
			return StandInSettings.GetBool(StandInSettings.DEVICE_AD_TRACKING);
		}
	}
}
