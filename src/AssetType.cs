/// <summary>
/// Kind of asset an AssetRef field may hold ([AssetRef.Set(AssetType.Texture)]).
/// </summary>
public enum AssetType
{
	Any,
	GameObject,
	Prefab,
	Texture,
	Material,
	Audio,
	Text,
}
