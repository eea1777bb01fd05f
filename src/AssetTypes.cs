/// <summary>
/// Asset group an AssetRef field picks from ([AssetRef.Set(AssetTypes.FX)]).
/// </summary>
public enum AssetTypes
{
	NONE,
	CHARACTER,
	FX,
	PRECACHEABLE,
}
