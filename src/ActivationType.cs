/// <summary>
/// How an ability activates: instantly, invoked, held, by travel or after a countdown.
/// </summary>
public enum ActivationType
{
    AT_INSTANT,
    AT_ACTIVATE_INVOKE_INSTANT,
    AT_ACTIVATE_INVOKE_HOLD,
    AT_INSTANT_TRAVEL,
    AT_INSTANT_COUNTDOWN
}
