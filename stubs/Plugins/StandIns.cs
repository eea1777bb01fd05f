// Stand-in support, no vendor counterpart: the one settings holder that the plug-in and device stand-ins
// (Facebook sign-in, web view, the help desk, the device's Java classes, billing) read their answers from. The start
// program or a test sets the values, or loads them from a "name=value" file; an unset value reads as unset,
// never as a built-in answer.
using System;
using System.Collections.Generic;
using System.IO;

namespace StandIns
{
	public static class StandInSettings
	{
		// Sign-in (FB).
		public const string FACEBOOK_LOGGED_IN = "facebook.loggedIn";
		public const string FACEBOOK_USER_ID = "facebook.userId";
		public const string FACEBOOK_USER_NAME = "facebook.userName";
		public const string FACEBOOK_ACCESS_TOKEN = "facebook.accessToken";
		public const string FACEBOOK_FRIENDS = "facebook.friends";

		// Web view.
		public const string WEBVIEW_USER_AGENT = "webview.userAgent";

		// Device (com.SelnoDex.player.OS and the activity).
		public const string DEVICE_OS_VERSION = "device.osVersion";
		public const string DEVICE_COUNTRY_CODE = "device.countryCode";
		public const string DEVICE_ID = "device.deviceId";
		public const string DEVICE_IS_KINDLE = "device.isKindle";
		public const string DEVICE_SIDELOADED = "device.sideloaded";
		public const string DEVICE_FROM_AMAZON = "device.installedFromAmazon";
		public const string DEVICE_FILES_DIR = "device.filesDir";
		public const string DEVICE_PACKAGE_NAME = "device.packageName";
		public const string DEVICE_ADVERTISING_ID = "device.advertisingId";
		public const string DEVICE_AD_TRACKING = "device.adTrackingEnabled";

		// Customer support (SupportPlugin).
		public const string SUPPORT_AVAILABLE = "support.available";

		// Billing (com.SelnoDex.iap.InAppPurchasing).
		public const string BILLING_CATALOG_FILE = "billing.catalogFile";

		private static readonly Dictionary<string, string> sm_values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		private static readonly object sm_lock = new object();

		public static void Set(string a_name, string a_value)
		{
			lock (sm_lock)
			{
				if (a_value == null)
				{
					sm_values.Remove(a_name);
				}
				else
				{
					sm_values[a_name] = a_value;
				}
			}
		}

		public static void Set(string a_name, bool a_value)
		{
			Set(a_name, a_value ? "true" : "false");
		}

		public static string Get(string a_name, string a_default = null)
		{
			lock (sm_lock)
			{
				string value;
				return sm_values.TryGetValue(a_name, out value) ? value : a_default;
			}
		}

		public static bool GetBool(string a_name, bool a_default = false)
		{
			string value = Get(a_name);
			if (string.IsNullOrEmpty(value))
			{
				return a_default;
			}
			value = value.Trim();
			return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) || value.Equals("yes", StringComparison.OrdinalIgnoreCase);
		}

		public static bool IsSet(string a_name)
		{
			return Get(a_name) != null;
		}

		/// <summary>
		/// Reads "name=value" lines; blank lines and lines starting with '#' are skipped. Values read later
		/// replace earlier ones. Relative paths inside the settings (the catalogue file) are taken relative
		/// to the folder of this file.
		/// </summary>
		public static void Load(string a_path)
		{
			string folder = Path.GetDirectoryName(Path.GetFullPath(a_path));
			foreach (string rawLine in File.ReadAllLines(a_path))
			{
				string line = rawLine.Trim();
				if (line.Length == 0 || line.StartsWith("#", StringComparison.Ordinal))
				{
					continue;
				}
				int split = line.IndexOf('=');
				if (split <= 0)
				{
					continue;
				}
				string name = line.Substring(0, split).Trim();
				string value = line.Substring(split + 1).Trim();
				if (name.Equals(BILLING_CATALOG_FILE, StringComparison.OrdinalIgnoreCase) && value.Length > 0 && !Path.IsPathRooted(value))
				{
					value = Path.Combine(folder, value);
				}
				Set(name, value);
			}
		}

		public static void Clear()
		{
			lock (sm_lock)
			{
				sm_values.Clear();
			}
		}
	}
}
