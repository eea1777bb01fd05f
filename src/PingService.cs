using System;

/// <summary>
/// One round trip to the game's server ("PingURL" in ClientConfig). IsDone turns true when it
/// ends; IsSuccessful when the server answered with a success envelope. The outcome also updates
/// Reachability.
/// </summary>
public class PingService
{
	private const float TIMEOUT = 10f;

	private readonly System.Diagnostics.Stopwatch m_clock = new System.Diagnostics.Stopwatch();

	public bool IsDone { get; private set; }
	public bool IsSuccessful { get; private set; }
	public float RoundTripSeconds { get; private set; }

	public void Ping()
	{
		Ping(null);
	}

	public void Ping(Action<PingService> a_callback)
	{
		IsDone = false;
		IsSuccessful = false;
		m_clock.Restart();
		string url = ClientConfig.Instance().Get<string>("PingURL");
		KIWWW.Request request = KIWWW.RequestContents(url, null, TIMEOUT);
		request.OnDone = delegate(KIWWW.Request a_request)
		{
			RoundTripSeconds = (float)m_clock.Elapsed.TotalSeconds;
			bool answered = a_request.Status != KIWWW.Status.NetworkError && a_request.Status != KIWWW.Status.Timeout;
			IsSuccessful = a_request.Status == KIWWW.Status.Success && a_request.json != null && a_request.json.Value<int?>("status") == 0;
			IsDone = true;
			Reachability.Report(answered);
			if (a_callback != null)
			{
				a_callback(this);
			}
		};
		if (request.isDone)
		{
			request.OnDone(request);
		}
	}

	public override string ToString()
	{
		return string.Format("Ping: done={0} success={1} time={2:0.000}s", IsDone, IsSuccessful, RoundTripSeconds);
	}
}
