using System;

/// <summary>
/// Path of an asset relative to the asset root, e.g. "UI/UI_LoginWindow.prefab" (assets/UI/UI_LoginWindow.prefab).
/// </summary>
[Serializable]
public struct AssetPath
{
	private string m_path;

	public AssetPath(string a_path)
	{
		m_path = a_path;
	}

	public string Path { get { return m_path ?? string.Empty; } }

	public static implicit operator AssetPath(string a_path)
	{
		return new AssetPath(a_path);
	}

	public static implicit operator string(AssetPath a_path)
	{
		return a_path.Path;
	}

	public override string ToString()
	{
		return Path;
	}
}
