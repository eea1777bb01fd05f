using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json.Linq;
using Platform.Logging;
using Logger = Platform.Logging.Logger;

/// <summary>
/// The client's HTTP transport over the engine's WWW. Each request runs in a coroutine on the
/// KIWWW singleton and ends with a Status. Every form sent also carries the device id, the
/// client version and the data version, which the servers check; a transaction adds the
/// session token of its account. Replies are JSON envelopes {"status":0,"statusMessage":...};
/// the envelope statuses for an invalid session token, a banned device, an out-of-date client
/// and out-of-date data raise the matching static event, so the login manager can stop the game
/// whichever request saw them.
/// </summary>
public class KIWWW : MonoSingleton<KIWWW>
{
	private const string SUBSYSTEM = "KIWWW";

	// Envelope statuses the servers use for the session-wide states.
	public const int STATUS_INVALID_TOKEN = 3;
	public const int STATUS_DEVICE_BANNED = 4;
	public const int STATUS_CLIENT_OUT_OF_DATE = 5;
	public const int STATUS_DATA_OUT_OF_DATE = 6;

	public enum Status
	{
		Pending,
		Success,
		NetworkError,
		Timeout,
		InvalidToken,
		DeviceBanned,
		ClientOutOfDate,
		DataOutOfDate,
		WrongNetwork
	}

	public static event Action InvalidTokenEvent;
	public static event Action DeviceBannedEvent;
	public static event Action ClientOutOfDateEvent;
	public static event Action DataOutOfDateEvent;

	private static long sm_transactionId = 0;

	/// <summary>
	/// One request in flight or done. Poll isDone, then read Status, text and json.
	/// </summary>
	public class Request
	{
		private JObject m_json;
		private bool m_jsonParsed;

		public Request(string a_url)
		{
			URL = a_url;
			Status = KIWWW.Status.Pending;
		}

		public string URL { get; private set; }
		public bool isDone { get; internal set; }
		public KIWWW.Status Status { get; internal set; }
		public string text { get; internal set; }
		public string error { get; internal set; }

		/// <summary>
		/// The reply parsed as a JSON object, or null when it is empty or not an object.
		/// </summary>
		public JObject json
		{
			get
			{
				if (!m_jsonParsed)
				{
					m_jsonParsed = true;
					m_json = ParseJson(text);
				}
				return m_json;
			}
		}

		/// <summary>
		/// Called once when the request ends.
		/// </summary>
		internal Action<Request> OnDone;

		internal void Finish(KIWWW.Status a_status)
		{
			Status = a_status;
			isDone = true;
			if (OnDone != null)
			{
				OnDone(this);
			}
		}

		public override string ToString()
		{
			return string.Format("[{0}] {1}{2}", Status, URL, string.IsNullOrEmpty(error) ? string.Empty : " (" + error + ")");
		}
	}

	protected override bool DestroyGameObjectOnQuit
	{
		get { return false; }
	}

	/// <summary>
	/// Posts a_form (or GETs a_url when there is no form). A timeout of zero or less waits for as
	/// long as the reply takes.
	/// </summary>
	public static Request RequestContents(string a_url, WWWForm a_form = null, float a_timeout = -1f, Dictionary<string, string> a_headers = null, PreferredNetwork a_preferredNetwork = PreferredNetwork.UseDefault)
	{
		Request request = new Request(a_url);
		KIWWW host = Instance;
		if (host == null)
		{
			request.error = "shutting down";
			request.Finish(Status.NetworkError);
			return request;
		}
		if (a_preferredNetwork == PreferredNetwork.WiFiOnly && Reachability.CurrentStatus != ReachabilityStatus.WiFi_Full && Reachability.CurrentStatus != ReachabilityStatus.WiFi_Limited)
		{
			request.error = "Wi-Fi required";
			request.Finish(Status.WrongNetwork);
			return request;
		}
		if (a_form != null)
		{
			ClientConfig config = ClientConfig.Instance();
			a_form.AddField("deviceId", LoginClient.DeviceId);
			a_form.AddField("clientVersion", config.Get<string>("AppVersion") ?? string.Empty);
			a_form.AddField("dataVersion", config.Get<string>("DataVersion") ?? string.Empty);
		}
		host.StartCoroutine(host.Run(request, a_form, a_timeout, a_headers));
		return request;
	}

	/// <summary>
	/// As RequestContents, for a call made on behalf of an account (the caller puts its cid in the
	/// form): the form also carries the session token the login server gave that account and a
	/// running transaction id.
	/// </summary>
	public static Request RequestContentsWithTransaction(string a_url, string a_cid, WWWForm a_form = null, float a_timeout = -1f, Dictionary<string, string> a_headers = null, PreferredNetwork a_preferredNetwork = PreferredNetwork.UseDefault)
	{
		if (a_form == null)
		{
			a_form = new WWWForm();
		}
		a_form.AddField("transactionId", (++sm_transactionId).ToString());
		string token = LoginClient.HasInstance ? LoginClient.Instance().GetSessionToken(a_cid) : null;
		if (!string.IsNullOrEmpty(token))
		{
			a_form.AddField("token", token);
		}
		return RequestContents(a_url, a_form, a_timeout, a_headers, a_preferredNetwork);
	}

	private IEnumerator Run(Request a_request, WWWForm a_form, float a_timeout, Dictionary<string, string> a_headers)
	{
		WWW www;
		if (a_form == null)
		{
			www = (a_headers == null) ? new WWW(a_request.URL) : new WWW(a_request.URL, null, a_headers);
		}
		else if (a_headers == null)
		{
			www = new WWW(a_request.URL, a_form);
		}
		else
		{
			Dictionary<string, string> headers = new Dictionary<string, string>(a_form.headers);
			foreach (KeyValuePair<string, string> pair in a_headers)
			{
				headers[pair.Key] = pair.Value;
			}
			www = new WWW(a_request.URL, a_form.data, headers);
		}

		// Wall-clock time: a network timeout does not depend on how fast frames run.
		System.Diagnostics.Stopwatch clock = System.Diagnostics.Stopwatch.StartNew();
		while (!www.isDone)
		{
			if (a_timeout > 0f && clock.Elapsed.TotalSeconds > a_timeout)
			{
				a_request.error = "timed out after " + a_timeout + "s";
				a_request.Finish(Status.Timeout);
				yield break;
			}
			yield return null;
		}

		a_request.text = www.text;
		if (!string.IsNullOrEmpty(www.error))
		{
			a_request.error = www.error;
			a_request.Finish(Status.NetworkError);
			yield break;
		}

		Status status = ReadServerState(a_request.json);
		a_request.Finish(status);
		RaiseServerState(status);
	}

	/// <summary>
	/// Maps the envelope's session-wide statuses; any other reply that arrived is a Success at
	/// the transport level, and the caller reads its own status from the body.
	/// </summary>
	private static Status ReadServerState(JObject a_reply)
	{
		JToken status = (a_reply != null) ? a_reply["status"] : null;
		if (status == null || (status.Type != JTokenType.Integer))
		{
			return Status.Success;
		}
		switch ((int)status)
		{
			case STATUS_INVALID_TOKEN: return Status.InvalidToken;
			case STATUS_DEVICE_BANNED: return Status.DeviceBanned;
			case STATUS_CLIENT_OUT_OF_DATE: return Status.ClientOutOfDate;
			case STATUS_DATA_OUT_OF_DATE: return Status.DataOutOfDate;
			default: return Status.Success;
		}
	}

	private static void RaiseServerState(Status a_status)
	{
		Action handler = null;
		switch (a_status)
		{
			case Status.InvalidToken: handler = InvalidTokenEvent; break;
			case Status.DeviceBanned: handler = DeviceBannedEvent; break;
			case Status.ClientOutOfDate: handler = ClientOutOfDateEvent; break;
			case Status.DataOutOfDate: handler = DataOutOfDateEvent; break;
		}
		if (handler != null)
		{
			Logger.LogWarning(SUBSYSTEM, "Server reported " + a_status);
			handler();
		}
	}

	private static JObject ParseJson(string a_text)
	{
		if (string.IsNullOrEmpty(a_text))
		{
			return null;
		}
		try
		{
			return JToken.Parse(a_text) as JObject;
		}
		catch (Exception)
		{
			return null;
		}
	}
}
