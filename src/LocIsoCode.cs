using System;

/// <summary>
/// A locale by its two codes: the game's own (KIIsoCode, "en_US") and .NET's (DotNetIsoCode, "en-US").
/// </summary>
[Serializable]
public class LocIsoCode
{
	public string KIIsoCode;
	public string DotNetIsoCode;

	public LocIsoCode(string a_kiIsoCode, string a_dotNetIsoCode)
	{
		KIIsoCode = a_kiIsoCode;
		DotNetIsoCode = a_dotNetIsoCode;
	}

	public bool Matches(string a_code)
	{
		return string.Equals(a_code, KIIsoCode, StringComparison.OrdinalIgnoreCase)
			|| string.Equals(a_code, DotNetIsoCode, StringComparison.OrdinalIgnoreCase);
	}

	public override string ToString()
	{
		return DotNetIsoCode;
	}
}
