// Stand-in for the customer-support (help desk) plug-in: it keeps each ticket the game opens; the
// ticket window closes at once, without error unless StandInSettings' support.available is false: then it
// closes with an error and no ticket.
using System;
using System.Collections.Generic;
using StandIns;

public static class SupportPlugin
{
	public class Ticket
	{
		public string UserId;
		public Dictionary<string, string> Fields;
	}

	public static readonly List<Ticket> Tickets = new List<Ticket>();

	/// <summary>
	/// Returns false when the help desk cannot be opened; else a_onClosed(hasError) runs once the
	/// ticket window closes.
	/// </summary>
	public static bool OpenTicket(string a_userId, Dictionary<string, string> a_fields, Action<bool> a_onClosed)
	{
		if (!StandInSettings.GetBool(StandInSettings.SUPPORT_AVAILABLE, true))
		{
			if (a_onClosed != null)
			{
				a_onClosed(true);
			}
			return true;
		}
		Tickets.Add(new Ticket { UserId = a_userId, Fields = a_fields });
		UnityEngine.Debug.Log("[Support] ticket opened for user " + a_userId + " (" + Tickets.Count + " so far)");
		if (a_onClosed != null)
		{
			a_onClosed(false);
		}
		return true;
	}
}
