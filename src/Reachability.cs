using System;
using UnityEngine;
using Platform.Logging;
using Logger = Platform.Logging.Logger;

/// <summary>
/// Whether the device can reach the network: the kind of network comes from the device
/// (Application.internetReachability), and whether it is Full or Limited from the last request
/// to the game's server (a check asks for its ping page): any reply means Full, no reply at all
/// Limited. Until the first check a network counts as Full.
/// </summary>
public static class Reachability
{
	private static ReachabilityStatus sm_status = FromDevice(true);

	public static event Action<ReachabilityStatus> StatusChanged;

	public static ReachabilityStatus CurrentStatus
	{
		get { return sm_status; }
	}

	/// <summary>
	/// Checks now; the callback gets the status once the check ends.
	/// </summary>
	public static void Check(Action<ReachabilityStatus> a_callback)
	{
		PingService ping = new PingService();
		ping.Ping(delegate(PingService a_ping)
		{
			if (a_callback != null)
			{
				a_callback(sm_status);
			}
		});
	}

	private static ReachabilityStatus FromDevice(bool a_answered)
	{
		switch (Application.internetReachability)
		{
			case NetworkReachability.ReachableViaLocalAreaNetwork:
				return a_answered ? ReachabilityStatus.WiFi_Full : ReachabilityStatus.WiFi_Limited;
			case NetworkReachability.ReachableViaCarrierDataNetwork:
				return a_answered ? ReachabilityStatus.Mobile_Full : ReachabilityStatus.Mobile_Limited;
			default:
				return ReachabilityStatus.No_Connection;
		}
	}

	/// <summary>
	/// Records the outcome of a request to the server: a_answered is false when nothing replied.
	/// </summary>
	internal static void Report(bool a_answered)
	{
		ReachabilityStatus status = FromDevice(a_answered);
		if (status != sm_status)
		{
			sm_status = status;
			Logger.LogStatus("Reachability", "Network status changed to " + status);
			if (StatusChanged != null)
			{
				StatusChanged(status);
			}
		}
	}
}
