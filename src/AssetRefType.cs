/// <summary>
/// Data asset an AssetRef field refers to ([AssetRef.Set(AssetRefType.CharacterDataAsset)]).
/// </summary>
public enum AssetRefType
{
	None,
	CharacterDataAsset,
}
