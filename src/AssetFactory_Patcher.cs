/// <summary>
/// The patching side of the asset factory: the bundle manifest, when the assets come as bundles, and the
/// download events a patch screen listens to.
/// </summary>
public class AssetFactory_Patcher
{
	public delegate void PatchUpdateHandler(AssetFactory_Patcher a_sender, PatchEventArgs a_args);

	public class PatchEventArgs
	{
		public AssetDownloader.DownloadEvent	Event;
		public AssetDownloader.ResultCode		Result;
		public string							BundleName;
		public string							ErrorMessage;
		public float							Progress;
	}

	private static AssetFactory_Patcher sm_instance;

	public event PatchUpdateHandler PatchUpdate;

	private BundleManifest m_bundles;

	public static AssetFactory_Patcher Instance()
	{
		if (sm_instance == null)
		{
			sm_instance = new AssetFactory_Patcher();
			sm_instance.m_bundles = BundleManifest.Load();
		}
		return sm_instance;
	}

	/// <summary>
	/// True when the asset root has a bundle manifest.
	/// </summary>
	public static bool UseBundles
	{
		get { return Instance().m_bundles != null; }
	}

	public BundleManifest Bundles
	{
		get { return m_bundles; }
	}

	/// <summary>
	/// Tells the listeners about a download event.
	/// </summary>
	public void RaisePatchUpdate(PatchEventArgs a_args)
	{
		if (PatchUpdate != null) { PatchUpdate(this, a_args); }
	}
}
