/// <summary>
/// What the patcher reports about bundle downloads. Bundles are folders of the asset root here, so
/// nothing is fetched; the events and codes are what a patch screen shows.
/// </summary>
public static class AssetDownloader
{
	public enum DownloadEvent
	{
		Started,
		Progress,
		Completed,
		Error,
	}

	public enum ResultCode
	{
		Success,
		Unknown,
		NetworkError,
		NotEnoughSpace,
		BundleMissing,
	}
}
