/// <summary>
/// Values mirror Unity's AnimatorControllerParameterType numbers, with Vector taking 0.
/// </summary>
public enum AnimatorControllerParamType
{
    Vector,
    Float = 1,
    Int = 3,
    Bool = 4,
    Trigger = 9
}
