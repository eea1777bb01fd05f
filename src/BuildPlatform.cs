    /// <summary>
    /// Target platforms a build can be made for, with Win32 at 0.
    /// </summary>
    public enum BuildPlatform
    {
        Win32,
        iOS,
        Android,
        WP8,
        WinStore,
        WebPlayer
    }
