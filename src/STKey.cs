/// <summary>
/// Key of a string: the section (the Strings/&lt;Section&gt;.txt file) and the key inside it.
/// </summary>
public struct STKey
{
	public readonly string Section;
	public readonly string Key;

	public STKey(string a_section, string a_key)
	{
		Section = a_section;
		Key = a_key;
	}

	/// <summary>
	/// "Section_Key", shown where the string is missing.
	/// </summary>
	public string Name
	{
		get { return Section + "_" + Key; }
	}

	public override string ToString()
	{
		return Name;
	}
}
