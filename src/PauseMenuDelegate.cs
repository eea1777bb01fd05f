	/// <summary>
	/// Parameterless void callback type used for pause-menu handlers.
	/// </summary>
	public delegate void PauseMenuDelegate();
