using UnityEngine;
#if UNITY_EDITOR
using UnityEditor;
#endif // UNITY_EDITOR


                  [PropertyFlags(PropertyFlags.PF_SAVE)]
 public class BMEntry
{
				  public byte		m_id;
				  public string		m_name;
				  public int		m_version;
				  public uint		m_size;			// size in bytes
				  public uint		m_crc;
				  public bool		m_includedInPlayer;
				  public bool		m_alwaysLoaded;
				  public bool		m_alwaysDownloaded;
				  public string[]	m_zscenes;
				  public string[]	m_zassets;
				  public string[]	m_requiredBundleNames;
				  public string[]	m_requiredCodes;
[PropertyFlags(PropertyFlags.PF_NONE)]
				  private int		m_rootBundleVersion;
[PropertyFlags(PropertyFlags.PF_NONE)]
	public	bool					m_loadedInMemory;
[PropertyFlags(PropertyFlags.PF_NONE)]
	public	AssetBundle				m_assetBundle;
	public	BMEntry(){
	}
	public	BMEntry(byte a_id, string a_name, int a_version, uint a_size, uint a_nCrc){
		m_id		= a_id;
		m_name		= a_name;
		m_version	= a_version;
		m_size		= a_size;
		m_crc		= a_nCrc;
	}
	//------------------------------------------------------------------------------
public bool		HasRequiredCodes	{ get { return m_requiredCodes != null && m_requiredCodes.Length>0; } }

public bool		IsRequiredDownload	{ get { return (m_includedInPlayer||m_alwaysDownloaded||m_alwaysLoaded); } }

public bool		IsPlayerBundle{ get {
	return m_includedInPlayer && (m_rootBundleVersion == 0 || m_version == m_rootBundleVersion);
}}
	public bool IsPredownloadEligible {
		get {
			return this.IsRequiredDownload && this.IsPatchingRequired;
		}
	}
	public	bool IsPatchingRequired {
		get {
			if (this.IsPlayerBundle || Caching.IsVersionCached(this.m_name, this.m_version))
				return false;
			else
				return true;
		}
	}

	public	void	SetRootBundleVersion(BMEntry a_rootEntry){
		if(m_includedInPlayer){
			AssetFactory.LogStatus(string.Format("---   {0,10} =PlayerRoot  {3,2}  {1,10} =Root Vers, Bundle= {2}", a_rootEntry.m_version, m_version, m_name, a_rootEntry.m_version!=m_version ? "!=" : string.Empty));
			m_rootBundleVersion	= a_rootEntry.m_version;
		}
	}
}
