/*
 * Wraps device and platform queries in static methods, mostly by making static calls on one shared
 * Java class handle. GetOperatingSystem and GetStoreName pick a label from Application.platform
 * and consult the Java side only on Android. The version, size, country, sideload and device ID
 * queries always go to the Java side, and GetVersion also has a runtime fallback. The advertising
 * methods reach the current Java activity instead.
 */
using UnityEngine;
using System;
using System.IO;

public static class OS
{
    /// <summary>
    /// Created once when the class is first used and shared by every method below that makes a
    /// static Java call; the advertising methods use their own activity class handle instead.
    /// </summary>
    private static AndroidJavaClass m_androidOS = new AndroidJavaClass( "com.SelnoDex.player.OS" );

    public static string GetVersion()
    {
        string ver = null;

        // The Java side is asked first, and its answer is kept whenever it is non-empty.
        ver = m_androidOS.CallStatic< string >( "GetOSVersion" );

        // return updated OS if not null
        if ( String.IsNullOrEmpty( ver ) == true )
        {
            // Fallback used when the Java call gives null or an empty string: the runtime's own OS
            // version, formatted by Version.ToString as dotted numbers.
            OperatingSystem version = Environment.OSVersion;
            ver = version.Version.ToString();
        }

        return ver;
    }

    public static string GetOperatingSystem()
    {
        string _osType = "Unknown";

        switch ( Application.platform )
        {
            case RuntimePlatform.IPhonePlayer:
            {
                _osType = "iOS";
                break;
            }
            case RuntimePlatform.OSXEditor:
            {
                _osType = "OSX";
                break;
            }
            case RuntimePlatform.WindowsEditor:
            {
                _osType = "Windows";
                break;
            }
            case RuntimePlatform.Android:
            {
                _osType = "Android";
                // Android devices are split further by a Java check, and a true answer relabels
                // the result as Amazon.
                if ( m_androidOS.CallStatic<bool>( "IsKindle" ) == true )
                {
                    _osType = "Amazon";
                }
                break;
            }
            case RuntimePlatform.OSXWebPlayer:
            case RuntimePlatform.WindowsWebPlayer:
            {
                _osType = "Web";
                break;
            }
            // These named cases share the default branch and add nothing beyond it.
            case RuntimePlatform.OSXPlayer:
            case RuntimePlatform.WindowsPlayer:
            case RuntimePlatform.OSXDashboardPlayer:
            case RuntimePlatform.PS3:
            case RuntimePlatform.XBOX360:
            default:
            {
                // Uses the enum name with "Player" removed, so WindowsPlayer gives Windows and PS3
                // stays PS3.
                _osType = Application.platform.ToString();
                _osType = _osType.Replace( "Player", string.Empty );
                break;
            }
        }

        return _osType;
    }

    public static bool? IsSideloaded()
    {
        // The Java call returns a plain bool, which is wrapped into the nullable result.
        bool? isSideloaded = m_androidOS.CallStatic< bool >( "IsSideloaded" );
        return isSideloaded;
    }

	public static string GetCountryCodeFromSettings()
	{
        var countryCode = m_androidOS.CallStatic< string >( "GetCountryCode" );
        
		return countryCode;
	}

	public static string GetStoreName()
	{
		var storeName = "Unknown";
		// Platforms not listed here keep the Unknown label.
		switch (Application.platform)
		{
			case RuntimePlatform.IPhonePlayer:
			case RuntimePlatform.OSXPlayer:
                storeName = "Apple";
				break;
			case RuntimePlatform.Android:
				storeName = "Google";
				// On Android the store is Google unless the Java side reports an Amazon install.
				if (m_androidOS.CallStatic<bool>("InstalledFromAmazon"))
				{
					storeName = "Amazon";
				}
				break;
			case RuntimePlatform.WSAPlayerX86:
			case RuntimePlatform.WSAPlayerX64:
			case RuntimePlatform.WSAPlayerARM:
			case RuntimePlatform.WP8Player:
			case RuntimePlatform.WindowsPlayer:
				storeName = "Windows";
				break;
		}
		return storeName;
	}

	public static long GetFileSize(string a_path)
    {
        long fileSize = 0;

        // Only the file name is passed to Java and the directory part is dropped, so a path of
        // /data/files/save.dat sends save.dat.
        string fileName = Path.GetFileName( a_path );
        fileSize = m_androidOS.CallStatic<long>( "GetOSFileSize", new object[] { fileName } );

        return fileSize;
    }

    public static long GetVirtualSize()
    {
        long virtualSize = 0;
        virtualSize = m_androidOS.CallStatic< long >( "GetVirtualSize" );

        return virtualSize;
    }

    public static long GetResidentSize()
    {
        long sizeKB = 0;
        sizeKB = m_androidOS.CallStatic< long >( "GetResidentSize" );

        return sizeKB;
    }


    public delegate void LowMemoryCallback();
    public delegate void WillTerminateCallback();

    /// <summary>
    /// Should be called from a SelnoDexApplication instance's event
    /// Ignored on platforms lacking a similar notification
    /// </summary>
    public static void SetLowMemoryCallback( LowMemoryCallback a_callback )
    { }

    /// <summary>
    /// Should be called from a SelnoDexApplication instance's event (for iOS)
    /// Ignored on platforms lacking a similar notification
    /// </summary>
    public static void SetWillTerminateCallback( WillTerminateCallback a_callback )
    { }

    public static string GetDeviceId()
    {
        string deviceId = string.Empty;
        deviceId = m_androidOS.CallStatic<string>( "GetOSDeviceId" );
        // The ID is written to the status log each time it is read.
        Platform.Logging.Logger.LogStatus( "OS", "Device ID = " + deviceId );
        return deviceId;
    }
    public static string GetAdvertisingId()
    {
        string deviceId = string.Empty;
        // get access to the current activity/context
        AndroidJavaClass activityClass = new AndroidJavaClass("com.SelnoDex.player.SelnoDexActivity");
        // The current activity comes from a static call on the activity class, and the using block
        // releases that Java reference afterwards. A null activity leaves the empty-string result.
        using( AndroidJavaObject currentActivity = activityClass.CallStatic<AndroidJavaObject>("getCurrentActivity") ) // current activity
        {
            if( currentActivity != null )
            {
                deviceId = currentActivity.Call<string>( "GetAdvertisingId" );
            }
        }
        return deviceId;
    }
    public static bool IsAdTrackingEnabled()
    {
        bool isTrackingEnabled = false;
        // get access to the current activity/context
        AndroidJavaClass activityClass = new AndroidJavaClass("com.SelnoDex.player.SelnoDexActivity");
        // Uses the same activity lookup as GetAdvertisingId, and with no current activity the
        // result stays false.
        using( AndroidJavaObject currentActivity = activityClass.CallStatic<AndroidJavaObject>("getCurrentActivity") ) // current activity
        {
            if( currentActivity != null )
            {
                isTrackingEnabled = currentActivity.Call<bool>( "IsAdTrackingEnabled" );
            }
        }
        return isTrackingEnabled;
    }
}
