    /// <summary>
    /// Input source: none, the first or second mouse button, or touch.
    /// </summary>
    public enum _InputType
    {
        None,
        Mouse1,
        Mouse2,
        Touch
    }
