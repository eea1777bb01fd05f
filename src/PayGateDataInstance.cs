/*
 * Tracks one zone's pay gate through Disabled, Ready and Unlocked, along with its ad-watch count
 * and the ID of an auto-unlock timer held by the player data manager. SetToPurchasable moves the
 * gate to Ready and starts the timer. UpdatePayGateTimer is polled and, once that timer is done,
 * raises the auto-unlock event and calls Unlock. Unlock removes the timer, records the zone's
 * unlock code and saves. PayGateDataTemp must be set before the timer or ad-count logic runs.
 */
using System;

[Serializable]
public class PayGateDataInstance 
{
	public delegate void PayGateAutoUnlockCallback(PayGateDataInstance a_payGate);
	public static event PayGateAutoUnlockCallback OnPayGateAutoUnlock;
	
	public enum PayGateState
	{
		Disabled,
		Ready,
		Unlocked,
	}

	[PropertyFlags (PropertyFlags.PF_SAVE)]
	private int m_zoneNumber;
	[PropertyFlags (PropertyFlags.PF_SAVE)]
	private PayGateState m_state;
	[PropertyFlags (PropertyFlags.PF_SAVE)]
	private int m_numberAdsWatched;
	[PropertyFlags (PropertyFlags.PF_SAVE)]
	private int m_automaticUnlockTimerID;
	
	public PayGateDataInstance()
	{
	}
	
	public GlobalMapManager.PayGateData PayGateDataTemp
	{
		get;
		set;
	}
	
	public int ZoneNumber
	{
		get
		{
			return m_zoneNumber;
		}
		set
		{
			m_zoneNumber = value;
		}
	}
	
	public bool Unlocked
	{
		get
		{
			return GateState == PayGateState.Unlocked;
		}
	}
	
	public PayGateState GateState
	{
		get
		{
			return m_state;
		}
		set
		{
			m_state = value;
		}
	}
	
	public int NumberAdsWatched
	{
		get
		{
			return m_numberAdsWatched;
		}
		set
		{
			m_numberAdsWatched = value;
		}
	}
	
	public int AutoUnlockTimerID
	{
		get
		{
			return m_automaticUnlockTimerID;
		}
		set
		{
			m_automaticUnlockTimerID = value;
		}
	}

	/// <summary>
	/// Uses an exact match with the template's ad count; OnAdWatched stops counting once the two
	/// are equal.
	/// </summary>
	public bool WatchedAllAds
	{
		get
		{
			return m_numberAdsWatched == PayGateDataTemp.m_adWatchCount;
		}
	}

	/// <summary>
	/// Removes the timer and saves timers before clearing the ID to 0, which UpdatePayGateTimer
	/// treats as meaning there is no timer.
	/// </summary>
	public void Unlock()
	{
		GateState = PayGateState.Unlocked;
		MonsterClient.Instance.PlayerDataManager.RemoveTimer(m_automaticUnlockTimerID);
		MonsterClient.Instance.PlayerDataManager.SaveTimers();
		AutoUnlockTimerID = 0;
		MonsterClient.SetPlayerPrefUnlockCode(m_zoneNumber);
		MonsterClient.Instance.PlayerDataManager.SaveAllPayGateData();
	}
	
	/// <summary>
	/// Unlocked gates are left as they are. Otherwise each call creates a new unique timer ID and
	/// stores it in place of the old one, then saves timers and gate data.
	/// </summary>
	public void SetToPurchasable()
	{
		if(GateState != PayGateState.Unlocked)
		{
			GateState = PayGateState.Ready;
			m_automaticUnlockTimerID = GameUtils.GetUniqueId();
			MonsterClient.Instance.PlayerDataManager.AddTimer(PayGateDataTemp.m_autoUnlockTimeInSeconds, m_automaticUnlockTimerID);
			MonsterClient.Instance.PlayerDataManager.SaveTimers();
			MonsterClient.Instance.PlayerDataManager.SaveAllPayGateData();
		}
	}
	
	/// <summary>
	/// Returns early unless the gate is Ready and the client and its data manager exist. Once the
	/// timer is done, the event fires before Unlock, so listeners still see the Ready state.
	/// </summary>
	public void UpdatePayGateTimer()
	{
		if(GateState != PayGateState.Ready)
		{
			return;
		}
		
		if(!MonsterClient.HasInstance || MonsterClient.Instance.PlayerDataManager == null)
		{
			return;
		}
		
		if(AutoUnlockTimerID != 0)
		{
			PersistentUseTimer timer = MonsterClient.Instance.PlayerDataManager.GetTimer(AutoUnlockTimerID);
			if(timer != null && timer.IsDone())
			{
				if(null != PayGateDataInstance.OnPayGateAutoUnlock)
				{
					PayGateDataInstance.OnPayGateAutoUnlock(this);
				}
				Unlock();
			}
		}
	}
	
	public void OnAdWatched()
	{
		if(WatchedAllAds)
		{
			return;
		}
		
		++m_numberAdsWatched;
		
		MonsterClient.Instance.PlayerDataManager.SaveAllPayGateData();
	}
}
