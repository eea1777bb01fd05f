    /// <summary>
    /// Kind of content an instruction popup shows: text, sprite or dialog.
    /// </summary>
    public enum InstructionPopupType
    {
        Text,
        Sprite,
        Dialog
    }
