using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens help-desk tickets through the support plug-in for the logged-in account. OnError fires
/// when the help desk reports a failure after opening; OnClose(hasError) when its window closes.
/// </summary>
public class KICustomerSupport : MonoSingleton<KICustomerSupport>
{
	public event Action OnError;
	public event Action<bool> OnClose;

	protected override bool DestroyGameObjectOnQuit
	{
		get { return false; }
	}

	/// <summary>
	/// False when the help desk could not be opened.
	/// </summary>
	public bool CreateSupportTicket()
	{
		string cid = LoginClient.HasInstance ? LoginClient.Instance().GetCID() : string.Empty;
		Dictionary<string, string> fields = new Dictionary<string, string>();
		fields["appId"] = ClientConfig.Instance().Get<string>("AppID");
		fields["appVersion"] = ClientConfig.Instance().Get<string>("AppVersion");
		fields["supportId"] = PlayerPrefs.GetString("SupportID");
		return SupportPlugin.OpenTicket(cid, fields, OnTicketClosed);
	}

	private void OnTicketClosed(bool a_hasError)
	{
		if (a_hasError && OnError != null)
		{
			OnError();
		}
		if (OnClose != null)
		{
			OnClose(a_hasError);
		}
	}
}
