  //gets represented by 0, 90, 180, 270, 360, respectfully
  public enum InstructionPopupArrowDirection
  {
      /// <summary>
      /// Each direction maps to a turn in steps of 90 degrees, starting from Up.
      /// </summary>
      Up,
      Right,
      Down,
      Left,
      All,
      None
  }
