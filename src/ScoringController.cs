/*
 * Scores kills and runs a timed combo meter. OnObjectDeath adds the killed actor's base score
 * times the current combo multiplier, then feeds the actor's combo amount into the meter and
 * restarts the combo timer. Filling the meter raises the combo level, and extra meter carries over
 * to the next level. Update raises a warning after m_comboWarningTime seconds with no kill and an
 * expiry event after m_comboWindowTime seconds. EndCombo returns everything to level 1. A
 * ComboDataTable on the same GameObject is needed, because Start loads the level-1 entry from it.
 */
using UnityEngine;
using Platform.Logging;

public class ScoringController : MonoBehaviour
{
	public delegate void OnComboLevelUpdated(int a_comboLevel, float a_comboMeterPercent);
	public delegate void OnComboMeterUpdated(float a_comboMeterAmount);
	
	public GlobalSoundGroup m_firstStarSound;
	public GlobalSoundGroup m_secondStarSound;
	public GlobalSoundGroup m_thirdStarSound;
	
	public float m_comboWindowTime = 5.0f;
	public float m_comboWarningTime = 3.0f;
	
	//total score
	private int m_totalScore = 0;
	public int ScoreTotal
	{
		set { m_totalScore = value; }
		get { return m_totalScore; }
	}
	//whether score can increase
	public bool ScoringEnabled
	{
		get;
		set;
	}
	//combos events triggered off events from deceased monsters
	public event EventDelegate.Callback OnComboStartedEvent;
	public event EventDelegate.Callback OnComboWarningStartEvent;
	public event EventDelegate.Callback OnComboWarningTimerRefreshEvent;
	public event EventDelegate.Callback OnComboBrokenEvent;
	public event EventDelegate.Callback OnComboTimerExpiredEvent;
	public event OnComboLevelUpdated OnComboLevelIncreasedEvent;
	public event OnComboLevelUpdated OnComboLevelDecreasedEvent;
	public event OnComboMeterUpdated OnComboMeterUpdatedEvent;
	//combo parameters
	private float m_lastComboUpdateTime = 0.0f;
	public float LastComboUpdateTime
	{
		get { return m_lastComboUpdateTime; }
	}
	/// <summary>
	/// The setter fires the warning event only on a change from false to true, so Update can set it
	/// on every frame without repeating the event.
	/// </summary>
	private bool m_isInWarning = false;
	private bool InWarningState
	{
		set
		{
			if(value != m_isInWarning)
			{
				m_isInWarning = value;
				if(m_isInWarning)
				{
					SendComboWarningEvent();
				}
			}
		}
		get { return m_isInWarning; }
	}
	private int m_comboLevel = 0;
	/// <summary>
	/// Level 1 with an empty meter counts as idle. That is the state Start and EndCombo leave, so
	/// timers do not run until a kill adds meter.
	/// </summary>
	private bool InComboState
	{
		get { return m_comboLevel > 1 || m_comboMeterAmount > 0.0f; }
	}
	private ComboDataTable m_comboDataTable;
	private ComboDataTableEntry m_comboDataEntry;
	
	private float m_comboMeterAmount = 0.0f;
	
	//atom gathering
	private int m_currentAtomiumGathered = 0;
	
	void Start ()
	{
		ScoringEnabled = true;
		
		// setup combo
		m_comboDataTable = gameObject.GetComponent<ComboDataTable>();
		if(m_comboDataTable == null)
		{
			return;
		}
		
		m_comboLevel = 1;
		m_comboMeterAmount = 0.0f;
		// If no ComboDataTable exists, Start returns before this line, m_comboDataEntry stays
		// null, and OnObjectDeath would then fail when reading the multiplier.
		m_comboDataEntry = m_comboDataTable.GetComboDataTableEntry(m_comboLevel);
	}
	
	void OnDestroy()
	{	
	}
	
	void Update ()
	{
		if(MonsterClient.Instance == null || MonsterClient.Instance.GameManager == null)
		{
			return;	
		}
		
		if(InComboState && !MonsterClient.Instance.GameManager.IsGameEnded())
		{
			if(!m_isInWarning && Time.time - m_lastComboUpdateTime > m_comboWarningTime)
			{
				InWarningState = true;
			}

			// This is checked on every frame with no latch, so the expiry event repeats until the
			// combo state is cleared, for example by EndCombo.
			if(Time.time - m_lastComboUpdateTime > m_comboWindowTime)
			{
				SendComboTimeExpiredEvent();
			}
		}
	}

	/// <summary>
	/// Adds meter and raises the level as many times as the amount covers, sending one
	/// level-increased event per call. With thresholds 10 at level 1 and 15 at level 2, a meter of
	/// 4 plus 25 becomes 29. That carries 19 into level 2, then 4 into level 3. Nothing is added
	/// once the current entry is the maximum level.
	/// </summary>
	private void AddComboMeterAmount(float a_comboMeterAmount)
	{
		// already at max combo level, no need for updating
		if(m_comboDataEntry.IsMaxLevel)
		{
			return;
		}

		// not yet in combo state and nothing to add
		if(!InComboState && a_comboMeterAmount == 0)
		{
			return;
		}

		// start a combo
		if(!InComboState)
		{
			SendComboStartedEvent();
		}
		
		// start adding the combo meter
		m_comboMeterAmount += a_comboMeterAmount;
		
		// still not enough to get to the next level, update the combo meter
		if(m_comboMeterAmount < m_comboDataEntry.m_comboMeterAmountToLevel)
		{
			SendComboMeterUpdatedEvent();
		}
		else
		{
			// increase combo level as many times as necessary
			while(m_comboDataEntry.IsMaxLevel == false && m_comboMeterAmount >= m_comboDataEntry.m_comboMeterAmountToLevel)
			{
				float carryOver = m_comboMeterAmount - m_comboDataEntry.m_comboMeterAmountToLevel;
				m_comboLevel++;
				m_comboDataEntry = m_comboDataTable.GetComboDataTableEntry(m_comboLevel);
				m_comboMeterAmount = carryOver;
			}
			SendComboLevelIncreasedEvent();
		}
	}

	public void EndCombo()
	{
		// reset combo
		m_comboLevel = 1;
		m_comboDataEntry = m_comboDataTable.GetComboDataTableEntry(m_comboLevel);
		m_comboMeterAmount = 0.0f;
		InWarningState = false;
	}

	/// <summary>
	/// Only restarts the clock while a combo is active. The refresh event goes out before the
	/// warning flag is cleared.
	/// </summary>
	private void RefreshComboTimer()
	{
		// resetting combo timer
		if(InComboState)
		{
			m_lastComboUpdateTime = Time.time;		
			if(InWarningState)
			{
				SendComboWarningTimerFreshedEvent();
				InWarningState = false;
			}
		}
	}
	
	private void SendComboStartedEvent()
	{
		if(OnComboStartedEvent != null)
		{
			OnComboStartedEvent();
		}
	}

	private void SendComboLevelIncreasedEvent()
	{
		if(OnComboLevelIncreasedEvent != null)
		{
			OnComboLevelIncreasedEvent(m_comboLevel, GetComboMeterPercentage());
		}
	}

	private void SendComboMeterUpdatedEvent()
	{
		if(OnComboMeterUpdatedEvent != null)
		{
			OnComboMeterUpdatedEvent(GetComboMeterPercentage());
		}
	}

	private void SendComboLevelDecreasedEvent()
	{
		if(OnComboLevelDecreasedEvent != null)
		{
			OnComboLevelDecreasedEvent(m_comboLevel, GetComboMeterPercentage());
		}
	}
	
	private void SendComboWarningTimerFreshedEvent()
	{
		if(OnComboWarningTimerRefreshEvent != null)
		{
			OnComboWarningTimerRefreshEvent();
		}
	}
	
	private void SendComboWarningEvent()
	{
		if(OnComboWarningStartEvent != null)
		{
			OnComboWarningStartEvent();
		}
	}

	private void SendComboTimeExpiredEvent()
	{
		if(OnComboTimerExpiredEvent != null)
		{
			OnComboTimerExpiredEvent();
		}
	}

	private void SendComboBrokenEvent()
	{
		if(OnComboBrokenEvent != null)
		{
			OnComboBrokenEvent();
		}
	}
	
	public void OnObjectDeath(GameObject a_object)
	{
		if(ScoringEnabled == false)
			return;
		
		if(a_object == null)
			return;

		ActorData actorData = a_object.GetComponent<ActorData>();
		if(actorData == null)
		{
			return;
		}
		
		ScoringData scoringData = actorData.GetDataByType<ScoringData>();
		if(scoringData == null)
		{
			return;
		}

		// get calculated score and update totals
		int totalScore = (int)((float)scoringData.m_baseScoreAmount * m_comboDataEntry.m_scoreMultiplier);
		if(totalScore > 0)
		{
			MonsterClient.Instance.MonsterActorView.CreateScorePlacard(totalScore, a_object.transform);
		}
		m_totalScore += totalScore;

		// updated star bar
		MonsterClient.Instance.MonsterActorView.UpdateStars(m_totalScore);
		
		// update combos
		AddComboMeterAmount(scoringData.m_comboMeterAmount);
		RefreshComboTimer();
	}

	/// <summary>
	/// Keeps a running total for this controller and broadcasts both the new total and the amount
	/// just added as a basic-resource update.
	/// </summary>
	public void AddGatheredAtomium(int atomiumAmount)
	{
		m_currentAtomiumGathered += atomiumAmount;
		
		ResourceData resourceData = new ResourceData();
		resourceData.ResourceType = PlayerDataManager.ResourceType.RESOURCE_BASIC;
		resourceData.ResourceAmount = m_currentAtomiumGathered;
		resourceData.ResourceChange = atomiumAmount;
		
		EventParticipant broadcastParticpant = new EventParticipant();
		broadcastParticpant.AddData(resourceData);
		MonsterClient.Instance.ClientEventManager.NotifyEvent(Events.EVENT_ON_LOSABLE_RESOURCE_UPDATE, broadcastParticpant);
	}
	
	/// <summary>
	/// Gives the fill fraction of the current level, so a meter of 4 toward 15 gives about 0.27. A
	/// zero threshold gives 0 rather than dividing by zero.
	/// </summary>
	private float GetComboMeterPercentage()
	{
		if(m_comboDataEntry.m_comboMeterAmountToLevel == 0.0f)
		{
			return 0.0f;
		}

		return m_comboMeterAmount / m_comboDataEntry.m_comboMeterAmountToLevel;
	}
}
