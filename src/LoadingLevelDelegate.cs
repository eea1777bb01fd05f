	/// <summary>
	/// Parameterless void callback type for level-loading notifications.
	/// </summary>
	public delegate void LoadingLevelDelegate();
