using System;
using UnityEngine;

[Serializable]
public class PersistentUseTimer : IComparable<PersistentUseTimer>
{

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    private long m_startTime;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	private long m_endTime;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	private long m_pauseTime;

	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	private bool m_isPaused;

	//the index of this. Since we use a priority queue to look at the top element we need to be able
	//to refer to this object later
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	private int m_timerId;

	//option to know if this timer was completed by purchase
	[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
	private bool m_bypassed;

	/// <summary>
	/// Restores a timer from saved values; all times are stored as DateTime ticks.
	/// </summary>
	private PersistentUseTimer(int a_timerId, DateTime a_startTime, DateTime a_endtime, DateTime a_pauseTime, bool a_isPaused, bool a_bypassed) {
		TimerID = a_timerId;
		m_startTime = a_startTime.Ticks;
		m_endTime = a_endtime.Ticks;
		m_pauseTime = a_pauseTime.Ticks;
		m_isPaused = a_isPaused;
		m_bypassed = a_bypassed;
	}

	public PersistentUseTimer() {
	}

	///<summary>
	///	Start a timer for the given ID and duration /w start time = now
	///</summary>
	public PersistentUseTimer(int a_timerId, int a_secondsToCompletion) {
		TimerID = a_timerId;
		m_startTime = DateTime.Now.Ticks;
		// Worked numbers: 60 seconds gives 600,000,000 ticks after the start.
		m_endTime = m_startTime + ((a_secondsToCompletion * TimeSpan.TicksPerSecond));
	}

	///<summary>
	///	Start a timer for the given ID and duration. The timer's start will be the end of a different timer.
	///</summary>
	public PersistentUseTimer(int a_timerId, int a_secondsToCompletion, PersistentUseTimer a_startFromEndOf) {
		TimerID = a_timerId;
		// Starts 1 ms after the other timer ends, so chained timers keep a strict order in the
		// queue.
		m_startTime = a_startFromEndOf.m_endTime + TimeSpan.TicksPerMillisecond;
		m_endTime = m_startTime + ((a_secondsToCompletion * TimeSpan.TicksPerSecond));
	}

	public int TimerID {
		get { return m_timerId;	}
		set { m_timerId = value; }
	}

	/// <summary>
	/// Orders timers by end time so the one ending first is at the top of a priority queue.
	/// </summary>
	public int CompareTo(PersistentUseTimer other)
	{
		return m_endTime.CompareTo(other.m_endTime);
	}

	public string GetTimeLeftString() {
		// While paused, the time left stays frozen at the pause moment.
		TimeSpan timeLeft = IsDone() ? TimeSpan.Zero : TimeSpan.FromTicks (m_endTime - (m_isPaused ? m_pauseTime : DateTime.Now.Ticks));
		return UIUtils.FormatTime((int)timeLeft.TotalSeconds, GetDuration());
	}

	///<summary>
	///	gets the percent done (1-0%)
	///</summary>
	public float GetPercentDone() {
		float duration = (float)(m_endTime - m_startTime) / TimeSpan.TicksPerSecond;
		// A zero-length timer reports fully done, avoiding division by zero.
		if(duration == 0) return 1f;

		return Mathf.Clamp01(GetSecondsElapsed() / duration);
	}

	///<summary>
	///	gets the seconds since this timer  started
	///</summary>
	public float GetSecondsElapsed() {
		return (float)((m_isPaused ? m_pauseTime : DateTime.Now.Ticks) - m_startTime)/ TimeSpan.TicksPerSecond;
	}

	///<summary>
	///	gets the seconds until this timer is done
	///</summary>
	public float GetSecondsRemaining() {
		return (float)(m_endTime - (m_isPaused ? m_pauseTime : DateTime.Now.Ticks)) / TimeSpan.TicksPerSecond;
	}

	///<summary>
	///	gets the total time this timer takes
	///</summary>
	public float GetDuration() {
		return (float)(m_endTime - m_startTime) / TimeSpan.TicksPerSecond;
	}

	///<summary>
	///	returns true if done
	///</summary>
	public bool IsDone() {
		//if done but paused, return false so it works properly when unpaused.
		return !m_isPaused && (m_endTime <= DateTime.Now.Ticks);
	}

	public bool IsPaused() {
		return m_isPaused;
	}

	public bool WasBypassed() {
		return m_bypassed;
	}

	public void ForceComplete(bool a_isBypass = true) {
		// Ends the timer now; elapsed and duration shrink to match.
		m_endTime = DateTime.Now.Ticks;
		m_bypassed = a_isBypass;
	}

	public void SetPaused(bool a_paused) {
		 if(a_paused == m_isPaused) return;
		 m_isPaused = a_paused;

		 if(m_isPaused) {
			m_pauseTime = DateTime.Now.Ticks;
		 } else {
		 	// On resume both ends move forward by the paused time, so elapsed and remaining are
		 	// unchanged.
		 	long timeElapsed = m_pauseTime - m_startTime;
		 	long timeRemaining = m_endTime - m_pauseTime;
			m_startTime =  DateTime.Now.Ticks - timeElapsed;
			m_endTime =  DateTime.Now.Ticks + timeRemaining;
		 }
	}

	public DateTime GetEndTime() {
		return new DateTime(m_endTime);
	}

	public override string ToString() {
		return new DateTime(m_startTime).ToString("s") + " " + new DateTime(m_endTime).ToString ("s") + " Paused: " + m_isPaused;
	}
}
