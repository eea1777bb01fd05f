// Stand-in for the device's local- and push-notification plug-in: it keeps what the game schedules
// (nothing is shown) and hands out a fixed push token when asked to register.
using System;
using System.Collections.Generic;

public static class NotificationPlugin
{
	public class Scheduled
	{
		public int Id;
		public string Title;
		public string Body;
		public DateTime FireTimeUtc;
		public bool Repeat;
	}

	/// <summary>
	/// What is scheduled now, by id.
	/// </summary>
	public static readonly Dictionary<int, Scheduled> Pending = new Dictionary<int, Scheduled>();

	/// <summary>
	/// The token RegisterForPush hands out; null makes registration fail.
	/// </summary>
	public static string PushToken = "stand-in-push-token";

	public static bool PushRegistered { get; private set; }

	public static void Schedule(int a_id, string a_title, string a_body, int a_seconds, bool a_repeat)
	{
		Pending[a_id] = new Scheduled { Id = a_id, Title = a_title, Body = a_body, FireTimeUtc = DateTime.UtcNow.AddSeconds(a_seconds), Repeat = a_repeat };
	}

	public static void Cancel(int a_id)
	{
		Pending.Remove(a_id);
	}

	public static void RegisterForPush(Action<string> a_onToken)
	{
		PushRegistered = PushToken != null;
		a_onToken(PushToken);
	}

	public static void UnregisterForPush()
	{
		PushRegistered = false;
	}
}
