/// <summary>
/// Registers for named custom events, reports which names it subscribes to, and receives them.
/// </summary>
public interface ICustomEventReceiver
{
    void CheckForIllegalCustomEvents();
    void ReceiveEvent(string customEventName);
    bool SubscribesToEvent(string customEventName);
    void RegisterReceiver();
    void UnregisterReceiver();
}
