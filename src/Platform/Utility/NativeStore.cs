/*
 * Opens a store page through a static Java class and does nothing in the editor. The Java class
 * handle is created on the first call and shared by both open methods.
 */
using UnityEngine;
using Platform.Logging;

namespace Platform.Utility
{
	public class NativeStore
	{
		static AndroidJavaClass m_storeInterface = null;

		public static void Open(string a_bundleID, string a_appleID = null)
		{
			if (Application.isEditor)
			{
				return;
			}		
			if (m_storeInterface == null)
			{
				m_storeInterface = new AndroidJavaClass("com.SelnoDex.player.OS");
			}
			// Only the bundle ID is passed to the Java side.
			m_storeInterface.CallStatic("OpenAppStore", a_bundleID);
		}

		public static void OpenReview(string a_bundleID)
		{
			if (Application.isEditor)
			{
				return;
			}
			if (m_storeInterface == null)
			{
				m_storeInterface = new AndroidJavaClass("com.SelnoDex.player.OS");
			}
			m_storeInterface.CallStatic("OpenAppStore", a_bundleID);
		}

		public static string ResolveAppleID(string a_bundleID)
		{
			return "APPLE_APP_ID";
		}
	}
}
