/*
 * Draws the objective tracker: one slot per tracked objective with an icon and a current/goal
 * count, plus an optional countdown clock for a rush-attack objective. When the all-objects-ready
 * event fires, InitializeObjectives assigns the serialized slots in order, lays them out along x
 * and sizes the background, and objective updates then refresh a slot's count. An objective with a
 * linked follow-up plays its complete, check-off and disappear tweens in turn, after which its
 * slot is reassigned to the follow-up and plays its appear tween. Update drives the clock each
 * frame and fires escalating warnings as time runs out.
 */
using Platform.Logging;
using System.Collections.Generic;
using UnityEngine;

public class ObjectiveTrackingUI : MonoBehaviour 
{
	/// <summary>
	/// Serialized references for one slot: the parent that is toggled and positioned, the icon
	/// sprite and the count label.
	/// </summary>
	[System.Serializable]
	public class TrackingUIData
	{
		public GameObject m_itemParent;
		public UISprite m_itemSprite;
		public UILabel m_itemLabel;
	}

	// TWEENS
	private const int TG_OBJECTIVE_COMPLETE 	= 1;
	private const int TG_OBJECTIVE_FAIL 		= 2;
	private const int TG_OBJECTIVE_SWITCH_DISAPPEAR = 3;
	private const int TG_OBJECTIVE_SWITCH_APPEAR = 4;
	private const int TG_TIMER_FIRST_WARNING 	= 5;
	private const int TG_TIMER_SECOND_WARNING 	= 6;
	private const int TG_OBJECTIVE_CHECK_OFF 	= 7;
	/// <summary>
	/// This group is played on the count label itself, not the slot parent, each time the count
	/// text is refreshed.
	/// </summary>
	private const int TG_OBJECTIVE_COUNTER_FX 	= 20;

	// CLOCK
	public TrackingUIData m_clockUIData;
	public GameObject m_clockGlowObject;

	/// <summary>
	/// Seconds-left thresholds for the two clock warnings; each fires once, the first time the
	/// countdown reaches or drops below it.
	/// </summary>
	public int m_timerFirstWarningTime = 30;
	public int m_timerSecondWarningTime = 10;
	public GameObject m_timerWarningPrefab;

	// UI OBJECTS
	public float m_xItemOffsetToAdd = -90;
	public UISprite m_backgroundSprite;
	/// <summary>
	/// Background width per number of shown items, indexed by count minus one; for example, three
	/// objectives plus a clock use index 3.
	/// </summary>
	public List<int> m_backgroundWidths = new List<int>();
	public List<TrackingUIData> m_objectiveItems = new List<TrackingUIData>();
	/// <summary>
	/// Maps each objective currently shown to its slot; during a swap the old key is removed and
	/// the new one added for the same slot.
	/// </summary>
	private Dictionary<ObjectiveID, TrackingUIData> m_objectiveDictionary = new Dictionary<ObjectiveID, TrackingUIData>();
	/// <summary>
	/// Maps an objective to the linked objective that takes over its slot once it completes.
	/// </summary>
	private Dictionary<ObjectiveID, ObjectiveID> m_linkedObjectivesDictionary = new Dictionary<ObjectiveID, ObjectiveID>();

	// CACHED OBJECTS
	private RushAttackObjective m_rushAttackObjective = null;
	/// <summary>
	/// X position for the next placed item; after each placement it moves by m_xItemOffsetToAdd, so
	/// with -90 items sit at 0, -90, -180.
	/// </summary>
	private float m_currentXItemOffset = 0;

	// STATE VARS
	private bool m_playedFirstTweens = false;
	/// <summary>
	/// These latches make each warning level play only once; nothing here resets them.
	/// </summary>
	private bool m_playedSecondTweens = false;
	private bool m_playedFinalTweens = false;

	//
	// MonoBehavior Methods
	//
	private void Start() 
	{
		if(MonsterClient.Instance == null || MonsterClient.Instance.ClientEventManager == null) {
			Platform.Logging.Logger.LogError("ObjectiveTrackingUI", "MonsterClient ClientEventManager is null. Cannot register for events");
			return;
		}

		MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_ALL_OBJECTS_READY, OnAllObjectsReady);
		MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_OBJECTIVE_UPDATED, OnObjectiveUpdated);
		MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_ALL_OBJECTIVES_COMPLETE, OnAllObjectivesComplete);
		MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_OBJECTIVE_FAILED, OnObjectiveFailed);
	}

	private void OnDestroy()
	{
		if(MonsterClient.Instance != null && MonsterClient.Instance.ClientEventManager != null) {
			MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_ALL_OBJECTS_READY, OnAllObjectsReady);
			MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_OBJECTIVE_UPDATED, OnObjectiveUpdated);
			MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_ALL_OBJECTIVES_COMPLETE, OnAllObjectivesComplete);
			MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_OBJECTIVE_FAILED, OnObjectiveFailed);
		}
	}

	private void Update() 
	{
		// DisplayTimeLeft reads elapsed time from MonsterActorView, so the timer is skipped until
		// it exists.
		if(MonsterClient.Instance == null || MonsterClient.Instance.MonsterActorView == null) {
			return;
		}

		if(m_rushAttackObjective != null) {
			UpdateTimer();
		}
	}

	//
	// Helper methods
	//
	private void InitializeObjectives()
	{
		// With no serialized slots the method returns early, leaving the clock and background
		// untouched.
		if(m_objectiveItems == null || m_objectiveItems.Count == 0) {
			return;
		}

		// itemCount counts objectives given a slot and feeds the background width; usedUIDataCount
		// is the index of the next free slot.
		int itemCount = 0;
		int usedUIDataCount = 0;
		List<ObjectiveUpdateData> allObjectives = MonsterClient.Instance.ObjectiveTracker.GetObjectives();
		// The first pass places objectives that have a linked follow-up, so they take the first
		// slots.
		foreach(ObjectiveUpdateData updateData in allObjectives) {
			// Create only an item on the objective tracker if it an incomplete Objective OR an complete objective with linked objectives
			if(updateData.ShouldCreateUI() && updateData.GetLinkedObjectiveID() != null) {
				// Check to make sure we're not trying to create a ui slot when there are not enough UI objects
				if(usedUIDataCount >= m_objectiveItems.Count) {
					Platform.Logging.Logger.LogError("ObjectiveTrackingUI", "Reached max number of objectives that can be tracked. Max trackable is - " + m_objectiveItems.Count);
					break;
				}
			
				ObjectiveID linkedObjective = updateData.GetLinkedObjectiveID();
				ObjectiveUpdateData linkedObjData = MonsterClient.Instance.ObjectiveTracker.GetObjectiveByID(linkedObjective);
				// The pair is recorded only if the follow-up exists; otherwise the objective is
				// skipped and gets no slot.
				if(linkedObjData != null) {
					// Dictionary.Add throws on a duplicate key, so each objective ID can be
					// recorded only once.
					m_linkedObjectivesDictionary.Add(updateData.GetObjectiveID(), linkedObjData.GetObjectiveID());
				} else { 
					Platform.Logging.Logger.LogError("ObjectiveTrackingUI", "Unable to find Linked Objective for " + updateData.GetObjectiveID() + " . linked Objective - " + linkedObjective);
					continue;
				}
			
				itemCount++;
				TrackingUIData uiData = m_objectiveItems[usedUIDataCount++];

				m_objectiveDictionary.Add(updateData.GetObjectiveID(), uiData);

				InitTrackingSlot(uiData, updateData);
				SetItemPosition(uiData.m_itemParent.transform);
			}
		}

		// The second pass adds the remaining objectives that have no slot yet and are not another
		// objective's follow-up, so a follow-up stays hidden until its predecessor's slot swaps to
		// it.
		foreach(ObjectiveUpdateData updateData in allObjectives) {
			ObjectiveID updateDataID = updateData.GetObjectiveID();
			// Create only an item on the objective tracker if it an incomplete Objective OR an complete objective with linked objectives
			if(updateData.ShouldCreateUI() && updateDataID != null && !m_objectiveDictionary.ContainsKey(updateDataID) && !m_linkedObjectivesDictionary.ContainsValue(updateDataID)) {
				// Check to make sure we're not trying to create a ui slot when there are not enough UI objects
				if(usedUIDataCount >= m_objectiveItems.Count) {
					Platform.Logging.Logger.LogError("ObjectiveTrackingUI", "Reached max number of objectives that can be tracked. Max trackable is - " + m_objectiveItems.Count);
					break;
				}

				itemCount++;
				TrackingUIData uiData = m_objectiveItems[usedUIDataCount++];

				m_objectiveDictionary.Add(updateDataID, uiData);

				InitTrackingSlot(uiData, updateData);
				SetItemPosition(uiData.m_itemParent.transform);
			}	
		}

		// Diable rest of objective items
		while(usedUIDataCount < m_objectiveItems.Count) {
			// Slots left unfilled are hidden along with their labels.
			TrackingUIData uiData = m_objectiveItems[usedUIDataCount++];
			uiData.m_itemParent.SetActive(false);
			uiData.m_itemLabel.gameObject.SetActive(false);
		}

		// Set the timer
		bool displayedTimer = InitClockTimer();

		// Fit the background
		int itemsToTrack = itemCount + ((displayedTimer) ? 1 : 0);
		// With nothing to show, the component disables itself, which stops Update, and hides the
		// background.
		if(itemsToTrack == 0) {
			enabled = false;
			m_backgroundSprite.gameObject.SetActive(false);
		} else {
			// For example, one item uses m_backgroundWidths[0]; a missing entry only logs and
			// leaves the current width.
			int backgroundIndex = itemsToTrack - 1;
			if(backgroundIndex >= m_backgroundWidths.Count) {
				Platform.Logging.Logger.LogError("ObjectiveTrackingUI", "Unable to get Background Width for item count - " + itemsToTrack);
			} else {
				m_backgroundSprite.width = m_backgroundWidths[backgroundIndex];
			}
		}
	}

	/// <summary>
	/// The icon is set, then the count is filled (which may start completion tweens if the
	/// objective is already done), and only then is the slot activated.
	/// </summary>
	private void InitTrackingSlot(TrackingUIData a_uiData, ObjectiveUpdateData a_objectiveData)
	{		
		ObjectiveID objectiveID = a_objectiveData.GetObjectiveID();
		NGUITexture.SetSprite(a_uiData.m_itemSprite, objectiveID.m_objectiveIcon);

		UpdateTrackingSlot(a_uiData, a_objectiveData);

		a_uiData.m_itemParent.SetActive(true);
	} 

	private void UpdateTrackingSlot(TrackingUIData a_uiData, ObjectiveUpdateData a_objectiveData)
	{
		// For example, a current value of 3 and a goal of 10 give "3/10".
		string quantityTracker = a_objectiveData.GetCurrentValue() + "/" + a_objectiveData.GetGoalValue();
		a_uiData.m_itemLabel.text = quantityTracker;

		UIUtils.ReenableTweens(a_uiData.m_itemLabel.gameObject, TG_OBJECTIVE_COUNTER_FX, false, false, true, true);

		// Completion plays the complete tween and, for a linked objective, schedules the chain
		// that swaps the slot.
		if(a_objectiveData.IsComplete()) {
			OnObjectiveComplete(a_uiData, a_objectiveData);
		}
	}

	/// <summary>
	/// The dictionary entry moves from the old objective to the new one before reinitializing, so
	/// later updates for the new objective find this slot.
	/// </summary>
	private void SwapTrackingSlot(TrackingUIData a_uiData, ObjectiveUpdateData a_newObjectiveData, ObjectiveUpdateData a_oldObjectiveData)
	{
		m_objectiveDictionary.Remove(a_oldObjectiveData.GetObjectiveID());
		m_objectiveDictionary.Add(a_newObjectiveData.GetObjectiveID(), a_uiData);

		InitTrackingSlot(a_uiData, a_newObjectiveData);
	}

	private void SetItemPosition(Transform a_item)
	{
		a_item.localPosition = new Vector3(m_currentXItemOffset, 0 , 0);
		m_currentXItemOffset += m_xItemOffsetToAdd;
	}

	//
	// Events
	//
	private void OnAllObjectsReady(EventParticipant a_participant, Events a_event)
	{
		// For some reason the game monster retriggers this event for the activity preview monster so bail out before doing anything stupid
		if(MonsterClient.Instance != null && MonsterClient.Instance.ObjectiveTracker == null) {
			return;
		}

		InitializeObjectives();
	}

	private void OnObjectiveUpdated(EventParticipant a_participant, Events a_event)
	{
		// Updates for objectives that need no UI are ignored.
		ObjectiveUpdateData objectiveData = a_participant.GetDataByType<ObjectiveUpdateData>();

		if(!objectiveData.ShouldCreateUI()) {
			return;
		}

		TrackingUIData uiData;
		bool existsInTracker = m_objectiveDictionary.TryGetValue(objectiveData.GetObjectiveID(), out uiData);
		if(existsInTracker) {
			UpdateTrackingSlot(uiData, objectiveData);
		} else if(objectiveData.IsComplete() && objectiveData.ShouldCreateUI()){
			// its possible that this data is completed and about to be swapped so see if it has any links in the tracker
			foreach(KeyValuePair<ObjectiveID, ObjectiveID> linkedDatum in m_linkedObjectivesDictionary) {
				// A completed objective that has no slot may be a follow-up; its predecessor (the
				// key) has its slot animated out and then handed over to it.
				if((linkedDatum.Value == objectiveData.GetObjectiveID())) {
					// Get the old data and the ui data so we can swap the two
					TrackingUIData uiDataToSwap;
					if(m_objectiveDictionary.TryGetValue(linkedDatum.Key, out uiDataToSwap)) {
						ObjectiveUpdateData oldObjData = MonsterClient.Instance.ObjectiveTracker.GetObjectiveByID(linkedDatum.Key);
						// The swap runs in the disappear tween's final callback, so the slot's
						// content changes only while it is hidden.
						UIUtils.SetLastTweenCallback(uiDataToSwap.m_itemParent, TG_OBJECTIVE_SWITCH_DISAPPEAR, ()=> {
							OnSlotDisappeared(uiDataToSwap, objectiveData, oldObjData) ;
						}, false);
						UIUtils.ReenableTweens(uiDataToSwap.m_itemParent, TG_OBJECTIVE_SWITCH_DISAPPEAR, false, true, true, false);
					}
				}
			}
		}
	}

	private void OnObjectiveComplete(TrackingUIData a_uiData, ObjectiveUpdateData a_objectiveData)
	{
		// check if its in the linked data since we want to hide it as soon as its done
		ObjectiveID objectiveID;
		// Only objectives with a recorded follow-up get the delayed swap; others just play the
		// complete tween.
		bool isLinkedObjective = m_linkedObjectivesDictionary.TryGetValue(a_objectiveData.GetObjectiveID(), out objectiveID);
		if(isLinkedObjective) {
			ObjectiveUpdateData newObjData = MonsterClient.Instance.ObjectiveTracker.GetObjectiveByID(objectiveID);
			// When the follow-up can't be found, the method returns before the complete tween
			// plays.
			if(newObjData == null) {
				Platform.Logging.Logger.LogError("ObjectiveTrackingUI", "ObjectiveComplete - Trying to swap to linked objective but cannot find objective with ObjectiveID - " + objectiveID);
				return;
			}
			// Add some delay before we do anything with the original objective
			UIUtils.SetLastTweenCallback(a_uiData.m_itemParent, TG_OBJECTIVE_COMPLETE, ()=> {
				OnCheckOnComplete(a_uiData, newObjData, a_objectiveData);
			}, true);
		}

		UIUtils.ReenableTweens(a_uiData.m_itemParent, TG_OBJECTIVE_COMPLETE, false, true, true, false);
	}

	private void OnAllObjectivesComplete(EventParticipant a_participant, Events a_event)
	{
		// The clock plays the complete group only if a rush-attack timer was set up.
		if(m_rushAttackObjective != null && m_clockUIData != null && m_clockUIData.m_itemParent != null) {
			// disable the timer
			UIUtils.ReenableTweens(m_clockUIData.m_itemParent, TG_OBJECTIVE_COMPLETE, false, true, true, false);
		}
	}

	private void OnObjectiveFailed(EventParticipant a_participant, Events a_event)
	{
		if(m_rushAttackObjective != null && m_clockUIData != null && m_clockUIData.m_itemParent != null) {
			// disable the timer
			UIUtils.ReenableTweens(m_clockUIData.m_itemParent, TG_OBJECTIVE_FAIL, false, true, true, false);
		}
	}


	//
	// Timer methods
	//
	private bool InitClockTimer()
	{
		// The clock appears only when there is a rush-attack objective; a non-null value here also
		// makes Update drive the timer every frame.
		m_rushAttackObjective = MonsterClient.Instance.ObjectiveTracker.GetObjectiveByType<RushAttackObjective>();
		// if it doesn't exist then we want to deactivate the UI and bail out
		if(m_rushAttackObjective == null) {
			m_clockUIData.m_itemParent.SetActive(false);
			m_clockUIData.m_itemLabel.gameObject.SetActive(false);
			return false;
		}

		// set the display
		SetItemPosition(m_clockUIData.m_itemParent.transform);
		// The clock is placed after every objective slot, so it takes the next x position.
		DisplayTimeLeft();

		return true;
	}

	private void UpdateTimer()
	{
		if(m_rushAttackObjective == null || m_clockUIData == null || m_clockUIData.m_itemParent == null) {
			return;
		}

		int secondsLeft = DisplayTimeLeft();

		// The checks use <=, so one frame can fire several warnings in order; with the defaults, a
		// first check at 9 seconds left plays both.
		if(!m_playedFirstTweens && secondsLeft <= m_timerFirstWarningTime) {
			if(!m_clockGlowObject.activeSelf) {
				m_clockGlowObject.SetActive(true);
			}
			UIUtils.ReenableTweens(m_clockUIData.m_itemParent, TG_TIMER_FIRST_WARNING, false, true, true, false);
			m_playedFirstTweens = true;

			PlayScreenWarning();

			// The cue depends on whether running out of time fails the objective; the losing cue
			// needs a destroy-all objective as well.
			if(m_rushAttackObjective.IsFailOnTimeLimit())
			{
				DestroyAllObjective killAllObjective = MonsterClient.Instance.ObjectiveTracker.GetObjectiveByType<DestroyAllObjective>();
				if(killAllObjective != null)
					AudioManager.Instance().FireEvent("SND_TimeToLose");
			}
			else
			{
				AudioManager.Instance().FireEvent("SND_TimeToWin");
			}
		}
		if(!m_playedSecondTweens && secondsLeft <= m_timerSecondWarningTime) {
			if(!m_clockGlowObject.activeSelf) {
				m_clockGlowObject.SetActive(true);
			}
			UIUtils.StopTweens(gameObject, TG_TIMER_FIRST_WARNING, false, true, true, false);
			UIUtils.ReenableTweens(m_clockUIData.m_itemParent, TG_TIMER_SECOND_WARNING, false, true, true, false);
			m_playedSecondTweens = true;

			PlayScreenWarning();
		}
		// At zero only the screen warning plays; no clock tween is started.
		if(!m_playedFinalTweens && secondsLeft <= 0) {
			m_playedFinalTweens = true;

			PlayScreenWarning();
		}
	}

	private int DisplayTimeLeft()
	{
		if(m_rushAttackObjective == null || m_clockUIData == null || m_clockUIData.m_itemLabel == null) {
			return 0;
		}

		// Time left is the objective's limit minus the view's elapsed time.
		float timeLeft = m_rushAttackObjective.GetTimeLimit() - MonsterClient.Instance.MonsterActorView.GetElapsedTime();
		// Rounding up means 0 is shown only once time has fully run out; for example, 61.2 becomes
		// 62 and is shown as 01:02.
		int secondsLeft = Mathf.CeilToInt(timeLeft);
		int seconds = secondsLeft % 60; 
		int minutes = secondsLeft / 60;
		m_clockUIData.m_itemLabel.text = string.Format("{0:00}:{1:00}", minutes, seconds);
		
		return secondsLeft;
	}

	private void PlayScreenWarning()
	{
		// Without a pool manager no warning is shown.
		if(MonsterClient.Instance.PoolManager == null) {
			return;
		}

		if(m_timerWarningPrefab != null) {
			GameObject prefabInstance = MonsterClient.Instance.PoolManager.RequestObject(m_timerWarningPrefab, null, null, false, true);
			if(prefabInstance == null) { 
				Platform.Logging.Logger.LogError("ObjectiveTrackingUI", "Unable to get warning prefab [" + m_timerWarningPrefab + "] from PoolManager");
				return;
			}

			// The pooled instance has its position and scale reset before it is attached to the UI
			// camera and its group 0 is replayed.
			Transform prefabTransform = prefabInstance.transform;
			prefabTransform.localPosition = Vector3.zero;
			prefabTransform.localScale = Vector3.one;
			UIUtils.AttachToUICamera(prefabTransform);
			UIUtils.ReenableTweens(prefabInstance, 0, false, true, true, false);
		}
	}

	//
	// Disappearance Tweens
	//
	private void OnCheckOnComplete(TrackingUIData a_uiData, ObjectiveUpdateData a_newObjectiveData, ObjectiveUpdateData a_oldObjectiveData)
	{
		// The listeners on the currently finishing tweener are cleared so this stage doesn't run
		// again if that tween replays.
		UITweener.current.onFinished.Clear();
		UIUtils.SetLastTweenCallback(a_uiData.m_itemParent, TG_OBJECTIVE_SWITCH_DISAPPEAR, ()=> {
			OnSlotDisappeared(a_uiData, a_newObjectiveData, a_oldObjectiveData);
		}, true);
		// start the disappear tween
		UIUtils.ReenableTweens(a_uiData.m_itemParent, TG_OBJECTIVE_SWITCH_DISAPPEAR, false, true, true, false);
		// The check-off group starts alongside the disappear group on the same slot.
		UIUtils.ReenableTweens(a_uiData.m_itemParent, TG_OBJECTIVE_CHECK_OFF, false, true, true, false);
	}

	private void OnSlotDisappeared(TrackingUIData a_uiData, ObjectiveUpdateData a_newObjectiveData, ObjectiveUpdateData a_oldObjectiveData)
	{
		// The disappear tweener's listeners are cleared so the swap happens only once.
		UITweener.current.onFinished.Clear();
		SwapTrackingSlot(a_uiData, a_newObjectiveData, a_oldObjectiveData);

		// The appear group plays after the slot already shows the new objective's icon and count.
		UIUtils.ReenableTweens(a_uiData.m_itemParent, TG_OBJECTIVE_SWITCH_APPEAR, false, true, true, false);
	}
}
