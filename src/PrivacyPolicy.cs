using Platform.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Logger = Platform.Logging.Logger;


/// <summary>
/// Privacy settings are read from a streaming-assets text file, and the consent state is kept in
/// PlayerPrefs under OPT_IN_KEY.
/// </summary>
public class PrivacyPolicy
{
	public	const	string		OPT_IN_KEY			= "PrivacyPolicyOptIn";	// This key holds a string that is a list of region->TOS version pairs.
																			//		Example: US=110;EU=30  	<--- User has opted into TOS version 110 in the US and version 30 in the EU

	public 	const	string		LOCALE_PATTERN		= "{LOCALE}";


	// Private members
	private	bool							m_initialized				= false;	// Indicates that Load() has been called

	/// <summary>
	/// Maps a region code to the policy version it currently requires; a region that is missing
	/// needs no opt-in.
	/// </summary>
	private Dictionary<string,int>			m_requiredRegionsInfo		= new Dictionary<string,int>();	// Indicates what regions need to opt-in to the privacy policy.  The value for each region tells us what the current privacy policy version is
	private string							m_URLTemplate				= string.Empty;
	private string							m_cookiesURLTemplate		= string.Empty;
	private string							m_optOutURL					= string.Empty;


	
	public PrivacyPolicy()
	{}
	
	public static PrivacyPolicy Instance()
	{
		return Singleton<PrivacyPolicy>.Instance();
	}
	
	/// <summary>
	/// Invoked by reflection from Singleton.CreateInstance, so loading starts as soon as the
	/// instance is first created.
	/// </summary>
	public void OnCreateInstance()
	{
		Load();
	}
	
	public bool IsInitialized
	{
		get { return m_initialized; }
	}


	public Dictionary<string, int> GetRequiredRegionsInfo()
    {
        return m_requiredRegionsInfo;
    }

    public string GetURLTemplate()
    {
        return m_URLTemplate;
    }

	public string GetCookiesURLTemplate()
	{
		return m_cookiesURLTemplate;
	}

	public string GetOptOutURL()
	{
		return m_optOutURL;
	}

	public virtual void Load()
	{
		// Runs asynchronously; IsInitialized stays false until the coroutine ends, and every
		// static query below throws until then.
		Runnable.Run(LoadCR(), null);
	}

	public void LoadLocal()
	{
		// Drives the same coroutine synchronously; on the file path nothing yields, but on the URL
		// path this busy-waits on the download.
		var enumerator = LoadCR();
		while( enumerator.MoveNext() ) ;
	}


	IEnumerator LoadCR()
	{
		// Reset the class data members before we load
		m_URLTemplate = string.Empty;
		m_cookiesURLTemplate = string.Empty;
		m_optOutURL = string.Empty;
		m_requiredRegionsInfo.Clear();
		// Cleared first so a failed reload leaves IsInitialized false instead of keeping stale
		// data.
		m_initialized = false;


		Stream privacySettingsStream = null;
		string privacySettingsURL = Application.streamingAssetsPath + "/PrivacyPolicySettings.txt";
		// On platforms where streaming assets sit behind a URL scheme, such as Android jar paths,
		// File IO cannot read them, so WWW is used.
		if( privacySettingsURL.Contains("://") )
		{
			WWW www = new WWW( privacySettingsURL );
			while( !www.isDone )
			{
				yield return null;
			}

			if( !string.IsNullOrEmpty(www.error) )
			{
				Logger.LogError("PrivacyPolicy", "Failed to load " + privacySettingsURL + ": Error - " + www.error);
				yield break;
			}

			try
			{
				byte[] fileData = www.bytes;
				privacySettingsStream = new MemoryStream( fileData );
			}
			catch( Exception e )
			{
				Logger.LogError("PrivacyPolicy", "Failed to load " + privacySettingsURL + ": Error - " + e.Message);
				// On error the coroutine stops with m_initialized still false, so later queries
				// keep throwing.
				yield break;
			}
		}
		else
		{

			try
			{
				byte[] fileData = File.ReadAllBytes( privacySettingsURL );
				privacySettingsStream = new MemoryStream( fileData );
			}
			catch ( Exception e )
			{
				Logger.LogError("PrivacyPolicy", "Failed to load " + privacySettingsURL + ": Error - " + e.Message);
				yield break;
			}

		}


		if( privacySettingsStream != null ) 
		{
			using (StreamReader reader = new StreamReader( privacySettingsStream ))
			{
				// Read the first line, which includes the url template
				m_URLTemplate = reader.ReadLine();

				// Read the SECOND line, which includes the cookies url template
				m_cookiesURLTemplate = reader.ReadLine();

				// Read the THIRD line, which includes the opt-out URL
				m_optOutURL = ClientConfig.Instance().PointAtServer(reader.ReadLine());

				// Start reading the rest of the lines (required region info for what region priv policy is required.
				while (!reader.EndOfStream)
				{
					// Each remaining line is REGION:VERSION; malformed lines and non-numeric
					// versions are skipped. A duplicate region makes Add throw.
					string[] regionData = reader.ReadLine().Split(':');
					if ( regionData.Length == 2 )
					{
						int regionVersionCode = 1;
						if ( int.TryParse(regionData[1], out regionVersionCode ) )
						{
							m_requiredRegionsInfo.Add( regionData[0], regionVersionCode );
						}
					}
				}
			}

			privacySettingsStream.Close();
		}

		// Set even when the file had no region lines; an empty map means no region requires
		// opt-in.
		m_initialized = true;
	}




    public static string GetPrivacyPolicyURL()
	{
		if( !PrivacyPolicy.Instance().IsInitialized )
			throw new InvalidOperationException("Privacy policy settings not yet loaded!");
			
		var urlTemplate = PrivacyPolicy.Instance().GetURLTemplate();
		if( !string.IsNullOrEmpty(urlTemplate) )
		{
			// The {LOCALE} placeholder is replaced with the current locale ISO code.
			return ClientConfig.Instance().PointAtServer(urlTemplate.Replace(LOCALE_PATTERN, Singleton<KILocale>.Instance().IsoCode));
		}
		return string.Empty;
	}
	
	public static string GetPrivacyPolicyCookiesURL()
	{
		if( !PrivacyPolicy.Instance().IsInitialized )
			throw new InvalidOperationException("Privacy policy settings not yet loaded!");
			
		var urlTemplate = PrivacyPolicy.Instance().GetCookiesURLTemplate();
		if( !string.IsNullOrEmpty(urlTemplate) )
		{
			return ClientConfig.Instance().PointAtServer(urlTemplate.Replace(LOCALE_PATTERN, Singleton<KILocale>.Instance().IsoCode));;
		}
		return string.Empty;
	}

	/// <summary>
	/// Returns whether any entry exists for the current region. a_updateRequired says whether that
	/// entry, or its absence (version -1), is below the required version.
	/// </summary>
	public static bool HasOptedIn(out bool a_updateRequired)
	{
		if( !PrivacyPolicy.Instance().IsInitialized )
			throw new InvalidOperationException("Privacy policy settings not yet loaded!");

		string optedInVersions = PlayerPrefs.GetString(OPT_IN_KEY, string.Empty);
        string[] currentOptedInVersions = optedInVersions.Split(';');

		// Currently opted int version for region     eg.  US=110   or  EU=30
        string regionCode = OS.GetCountryCodeFromSettings();
        int indexOfCurrentRegionStr;
        int optedInVersion = FindOptInVersion(currentOptedInVersions, regionCode, out indexOfCurrentRegionStr);

		int requiredVersion = 0;
		if( PrivacyPolicy.Instance().GetRequiredRegionsInfo().TryGetValue( regionCode, out requiredVersion ) )
		{
            // If we need to update policy, set the update variable
			a_updateRequired = ( optedInVersion < requiredVersion );
		}
		else
		{
			a_updateRequired = false;		// If we don't have to agree to any policy in the region, we don't need to update because no policy exists and that's different than having policy and not being opted in
		}

		// True for any stored version, even one older than required; callers must also check
		// a_updateRequired.
		return (indexOfCurrentRegionStr != -1) ;
	}

    /// <summary>
    /// 
    /// </summary>
    /// <returns>True, if the policy changed (meaning the old policy needs to be re-presented to the user, else false.</returns>
    public static bool OptIn()
	{
		if( !PrivacyPolicy.Instance().IsInitialized )
			throw new InvalidOperationException("Privacy policy settings not yet loaded!");

		string regionCode = OS.GetCountryCodeFromSettings();
        int requiredVersionCode = 0;
		PrivacyPolicy.Instance().GetRequiredRegionsInfo().TryGetValue( regionCode, out requiredVersionCode );
        // A missing region leaves 0, so any version below 1 means no policy applies.
        if( requiredVersionCode < 1 )
        {
            Logger.LogStatus("PrivacyPolicy", string.Format("Client doesn't need to opt-in for region {0}", regionCode));
            return false;       // If there's no policy for the region, bail
        }
		
		string optedInVersions = PlayerPrefs.GetString(OPT_IN_KEY, string.Empty);
        string[] currentOptedInVersions = optedInVersions.Split(';');

		// Currently opted int version for region     eg.  US=110   or  EU=30
        int indexOfCurrentRegionStr;
        int currentRegionVersionCode = FindOptInVersion(currentOptedInVersions, regionCode, out indexOfCurrentRegionStr);
		// A stored version at or above the required one is never lowered. Example: stored US=110
		// and required 100 makes no change.
		if( currentRegionVersionCode >= requiredVersionCode )
        {
        	// We opted into the region already - and the policy in the region is still the same, exit because no change is needed
            Logger.LogStatus("PrivacyPolicy", string.Format("Client doesn't need to opt-in or region {0} version {1}, already version {2}", regionCode, requiredVersionCode, currentRegionVersionCode));
			return false;
        }

		// We require a new version code for this region - so update the new required version string
        if( indexOfCurrentRegionStr == -1 )
        {
            // This guard avoids a leading ';' when the stored string is empty. Example: "EU=30"
            // becomes "EU=30;US=110".
            if( !string.IsNullOrEmpty(optedInVersions) )
            {
                optedInVersions += ";";
            }
            optedInVersions += string.Format("{0}={1}", regionCode, requiredVersionCode);
        }
        else
        {
            // The list is rebuilt in its original order, and only the current region's entry is
            // replaced.
            optedInVersions = string.Empty;
            for( int i = 0; i < currentOptedInVersions.Length; ++i )
            {
                if( i > 0 )
                {
                    optedInVersions += ";";
                }

                if( indexOfCurrentRegionStr == i )
                {
                    optedInVersions += string.Format("{0}={1}", regionCode, requiredVersionCode);
                }
                else
                {
                    optedInVersions += currentOptedInVersions[i];
                }
            }
        }


        PlayerPrefs.SetString(OPT_IN_KEY, optedInVersions);
		Logger.LogStatus("PrivacyPolicy", string.Format("Client has opted in for region {0} version {1}", regionCode, requiredVersionCode));
        return true;
    }

    public static bool OptOut()
	{
		// Works even before Load finishes; the event is still reported when the user never opted
		// in, with hadOptedIn=false.
		bool wasOptedIn = PlayerPrefs.HasKey(OPT_IN_KEY);
		string optOutURL = PrivacyPolicy.Instance().GetOptOutURL();
		if( !string.IsNullOrEmpty(optOutURL) )
		{
			// The report is fire and forget; the local key is deleted whether or not the request
			// succeeds.
			Runnable.Run( PrivacyPolicy.Instance().SendOptOutEvent(optOutURL, wasOptedIn) );
		}
		
		if( !wasOptedIn )
			return false;

		PlayerPrefs.DeleteKey(OPT_IN_KEY);
		return true;
    }

    // Searches the currently opted in regions for the version number that matches our current region.
    // This function should always be correct because a user should never downgrade versions for the region.
    static int FindOptInVersion(string[] a_regions, string a_myRegion, out int a_index)
    {
        int versionForMyRegion = -1;
        a_index = -1;
        for( int i = 0; i < a_regions.Length; ++i )
        {
            // This is a prefix match on the region code alone, so the first entry starting with
            // the code wins. The version is read after the code plus one separator character.
            if( a_regions[i].StartsWith(a_myRegion) )
            {
                a_index = i;
                // If parsing fails, TryParse sets the version to 0 while the index still marks the
                // entry as found.
                int.TryParse(a_regions[i].Substring(a_myRegion.Length + 1), out versionForMyRegion);
                break;
            }
        }

        return versionForMyRegion;
    }
	
	IEnumerator SendOptOutEvent(string a_optOutURL, bool a_wasOptedIn)
	{
		string optOutWithParams = string.Format("{0}?appId={1}&storeName={2}&region={3}&locale={4}&hadOptedIn={5}"
			, a_optOutURL
			, ClientConfig.Instance().Get<string>("AppID")
			, OS.GetStoreName()
			, OS.GetCountryCodeFromSettings()
			, Singleton<KILocale>.Instance().IsoCode
			, (!a_wasOptedIn ? "false" : "true")
			);

		WWW optOut = new WWW(optOutWithParams);
		while( !optOut.isDone ) 
		{
			yield return null;
		}

		if(  !string.IsNullOrEmpty(optOut.error) )
		{
			Logger.LogError("PrivacyPolicy", string.Format("Client has failed to report opt-out, error: {0}", optOut.error));
		}
		else
		{
			Logger.LogStatus("PrivacyPolicy", "Client has reported opt-out");
		}
	}
}
