/// <summary>
/// Gesture picture shown in an instruction popup: drag, point, pinch, swipe or release.
/// </summary>
public enum InstructionPopupSprites
{
    Drag,
    Point,
    Pinch,
    Swipe,
    Release
}
