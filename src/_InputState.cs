    /// <summary>
    /// Input phase: On at 0, then Down and Up.
    /// </summary>
    public enum _InputState
    {
        On,
        Down,
        Up
    }
