using UnityEngine;
using Platform.Logging;
using Logger = Platform.Logging.Logger;

/// <summary>
/// The client's notifications: local notifications scheduled on the device by id, and
/// registration for push notifications, whose device token is handed to the login server.
/// </summary>
public class KIClientPN : MonoBehaviour
{
	private const string SUBSYSTEM = "PushNotification";

	public string PushToken { get; private set; }

	/// <summary>
	/// Schedules a notification a_seconds from now; a later one with the same id replaces it.
	/// </summary>
	public void CreateLocalNotification(string a_title, string a_body, int a_seconds, int a_id, bool a_repeat)
	{
		Logger.LogStatus(SUBSYSTEM, string.Format("Scheduling notification {0} in {1}s: {2}", a_id, a_seconds, a_title));
		NotificationPlugin.Schedule(a_id, a_title, a_body, a_seconds, a_repeat);
	}

	public void CancelLocalNotification(int a_id)
	{
		NotificationPlugin.Cancel(a_id);
	}

	public void RegisterForPushNotifications()
	{
		NotificationPlugin.RegisterForPush(delegate(string a_token)
		{
			if (string.IsNullOrEmpty(a_token))
			{
				Logger.LogWarning(SUBSYSTEM, "Push registration failed");
				return;
			}
			PushToken = a_token;
			LoginClient.Instance().RegisterPushToken(a_token, false);
		});
	}

	public void UnregisterForPushNotifications()
	{
		NotificationPlugin.UnregisterForPush();
		if (!string.IsNullOrEmpty(PushToken))
		{
			LoginClient.Instance().RegisterPushToken(PushToken, true);
			PushToken = null;
		}
	}
}
