/// <summary>
/// The locale in use: Name is its .NET code ("en-US", what AssetFactory.SetLocalePreference takes back),
/// IsoCode the game's code ("en_US").
/// </summary>
public class KILocale : Singleton<KILocale>
{
	public string Name
	{
		get { return AssetFactory.GetLocalePreference().DotNetIsoCode; }
	}

	public string IsoCode
	{
		get { return AssetFactory.GetLocalePreference().KIIsoCode; }
	}
}
