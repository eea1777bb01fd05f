/// <summary>
/// Asset category an AssetRef field picks from ([AssetRef.Set(AssetCategories.GAME_SCRIPT)]).
/// </summary>
public enum AssetCategories
{
	NONE,
	GAME_SCRIPT,
}
