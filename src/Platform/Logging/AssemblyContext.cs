namespace Platform.Logging
{
	/// <summary>
	/// Tells the shared platform code which side it was built into. This assembly is the game
	/// client.
	/// </summary>
	public static class AssemblyContext
	{
		public static bool IsClient()
		{
			return true;
		}

		public static bool IsServer()
		{
			return false;
		}
	}
}
