public static class HashAlgorithms
{
	/// <summary>
	/// Dan Bernstein's string hash: starts at 5381 and for each character multiplies by 33 and adds
	/// the character. Null hashes like the empty string.
	/// </summary>
	public static uint DJBHash(string a_text)
	{
		uint hash = 5381;
		if (a_text != null)
		{
			for (int i = 0; i < a_text.Length; i++)
			{
				hash = ((hash << 5) + hash) + a_text[i];
			}
		}
		return hash;
	}
}
