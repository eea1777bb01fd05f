using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class AdSettings : IAppSettings {
    public AdSettings() {}
    
    /** OSType */
    static private OSData.OSType?               OS_TYPE = OSData.OSType.Android;
        

	#region Initialization
    
    /// <summary>
    /// Two entries per platform, non-development before development; Load fills matching entries in
    /// this array order, so the first record in a platform's file goes to the first entry and the
    /// second record to the second.
    /// </summary>
    private OSData[]     m_osData               = new OSData[]{
                                                  new OSData(OSData.OSType.iOS, false), 
                                                  new OSData(OSData.OSType.iOS, true), 
                                                  new OSData(OSData.OSType.Android, false), 
                                                  new OSData(OSData.OSType.Android, true)
                                              };

    /// <summary>
    /// Used with a split count of 2, so only the first underscore separates the environment from
    /// the field name, and later underscores stay in the field name.
    /// </summary>
    private static readonly char[] KEY_DELIMS = new char[] { '_' };

    public static string Prefix{ 
        get{ return "proj." + "Ads";} 
    }
    
    /// <summary>
    /// Looks for one text resource per OSType value, named "Ad_" plus the enum name (for example
    /// "Ad_Android"), and skips any platform whose resource is missing.
    /// </summary>
    public void Load() {
        
        TextAsset textAsset;
        Stream stream;
        
        foreach(OSData.OSType platform in Enum.GetValues(typeof(OSData.OSType))) {
            stream = null;
            textAsset = Resources.Load<TextAsset>("Ad_" + platform);
            if(textAsset != null)
                stream = new MemoryStream(textAsset.bytes);
            
            if(stream != null) {
                StreamReader reader = new StreamReader(stream);
                
                foreach(OSData data in m_osData) {
					if(data.Platform == platform) {
						// When the file has fewer records than entries, the remaining entries keep
						// an empty SDKKey and stay invalid.
						if(reader.EndOfStream)
							continue;
						
                        // Each record's first line holds an environment token and a key separated
                        // by a space; only the token "DEV" marks development, which replaces the
                        // flag given to the constructor.
                        string[] _env_sdkKey = reader.ReadLine().Split(' ');
                        
                        data.Development = _env_sdkKey[0] == "DEV";
                        data.SDKKey = _env_sdkKey[1];
                        // Discards the second line of each record, so one record takes two lines.
                        reader.ReadLine();

                        data.Check();
                    }
                }
                reader.Close();
                stream.Close();
            }
        }
    }
    
    public void PopulateDictionary(Dictionary<string,string> m_dict){
        
     
    }

    
    #endregion
    

	#region Parsing
    
    /** GroupName */
    public string GroupName{
        get { return "Advertisements"; }
    }
    
    /** IsValid */
    public bool IsValid{ 
        get{ 
            // True only when all four entries passed Check, so both platform files must supply
            // both records.
            for(int i = 0; i < m_osData.Length; ++i)
                if(!m_osData[i].IsValid)
                    return false;
            return true; 
        } 
    }
    
    /** [] */
    public string this[string a_key]{
        get{
            
            // For example "DEV_SDKKey" becomes ["DEV", "SDKKey"]; a key without an underscore
            // gives one part and returns empty.
            string[] data = a_key.Split(KEY_DELIMS, 2);
            if(data.Length > 1) {
                bool dev = data[0] == "DEV";
                for(int i = 0; i < m_osData.Length; ++i) {
                    // Only entries for the static OS_TYPE platform are considered, and the first
                    // valid one with a matching development flag decides the result.
                    if(m_osData[i].IsValid
                       && m_osData[i].Platform == OS_TYPE
                       && m_osData[i].Development == dev) {
                        
                        if(data[1] == "SDKKey")
                            return m_osData[i].SDKKey;

                        return string.Empty;
                    }
                }
            }
           
            return string.Empty;
        }
    }
#endregion
    
	public class OSData {

        public enum OSType {
            iOS,
            Android
        }

        private bool m_isValid = false;
        
        public OSData(OSType a_platform, bool a_development) {
            Platform = a_platform;
            
            SDKKey = string.Empty;
            Development = a_development;
        }
        
        /// <summary>
        /// Validity is computed only here, so changing SDKKey later does not update IsValid until
        /// Check runs again.
        /// </summary>
        public void Check() {
            m_isValid = !string.IsNullOrEmpty(SDKKey);
        }
        
        public OSType Platform { get; private set; }
        
        /** IsValid */
        public bool IsValid{
            get{ return m_isValid; }
        }
        
        
        public string SDKKey { get; set; }
        public string SecretKey { get; set; }
        public bool Development { get; set; }
        
    }
}
