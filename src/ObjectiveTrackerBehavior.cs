/*
 * Owns the level's objective list and relays game events to it. When added to the world, it takes
 * the objectives from its template, links them to itself and subscribes to objective-update,
 * monster-swap, combo-expiry and scene-readiness events. OnRemoveFromWorld drops those
 * subscriptions and calls each objective's OnDestroy. Once all objects are ready, it builds the
 * checkpoint ranks and initializes the objectives. Each objective-update event is checked for
 * failure or completion, may end the level and move the camera, rechecks the monster medal, and is
 * then re-sent on the client event manager.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Platform;

public class ObjectiveTrackerBehavior : BehaviorInstance {

    /// <summary>
    /// Distinct checkpoint ranks in ascending order, or null when the level has none.
    /// </summary>
    private List<int> m_checkPoints;
    /// <summary>
    /// Highest checkpoint rank reached so far; null until the first one is reached.
    /// </summary>
    private int? m_checkPointReached;
    /// <summary>
    /// Copied from the sector data. The medal can be lost only when this is set.
    /// </summary>
    private bool m_hasMonsterMedal;

    public SerializedList m_objectiveInstanceList = new SerializedList(typeof(BaseObjective));

    /// <summary>
    /// Cleared at most once, when a monster-medal objective stops being complete.
    /// </summary>
    public bool ActiveMonsterMedal { get; private set; }

    public GameObject PreviewModeFocusPoint { get; private set; }

    #region BehaviorInstance
    public override void OnAddToWorld() {
        base.OnAddToWorld();
        // Monster-medal objectives are linked to this tracker only on levels already
        // three-starred. All objectives are still added to the instance list.
        bool hasThreeStars = MonsterClient.Instance.PlayerDataManager.IsLevelThreeStarred(MonsterClient.Instance.LoadedLevelName);
        ObjectiveTrackerBehaviorTemplate template = m_pTemplate as ObjectiveTrackerBehaviorTemplate;
        foreach (BaseObjective objective in template.m_objectiveList) {
            if (!objective.m_isMonsterMedal || hasThreeStars)
            {
                objective.SetParentTracker(this);
            }
            m_objectiveInstanceList.Add(objective);
        }

        {
            EventManager em = gameObject.GetComponent<EventManager>();
            if (em) {
                em.RegisterForEvent(Events.EVENT_ON_OBJECTIVE_UPDATED, OnObjectiveUpdated);
            }
        }

        {        
            // Combo expiry arrives through a C# event rather than the event manager, and
            // OnChainEnd forwards it to the objectives.
            EventManager em = MonsterClient.Instance.MonsterTeleporter.GetComponent<EventManager>();
            if(em)
            {            
                em.RegisterForEvent(Events.EVENT_ON_MONSTER_SWAP, OnMonsterSwap);
            }
        
            MonsterClient.Instance.ScoringController.OnComboTimerExpiredEvent += OnChainEnd;
            MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_ALL_OBJECTS_READY, OnAllObjectsReady);
            MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_SELECTED_MONSTERS_READY, OnSelectedMonstersReady);

            if(MonsterClient.Instance.GameManager != null && MonsterClient.Instance.GameManager.SectorData != null)
                {
                ActiveMonsterMedal = MonsterClient.Instance.GameManager.SectorData.UnlockedMonsterMedal;
                m_hasMonsterMedal = MonsterClient.Instance.GameManager.SectorData.SectorDataTemp.m_hasMonsterMedal;                
                }

            // Looked up by name in the scene; null if no object has that name.
            PreviewModeFocusPoint = GameObject.Find(template.m_previewModeFocusPointName);
        }
    }

    /// <summary>
    /// True when every monster-medal objective is complete, and also true when there are none.
    /// </summary>
    public bool IsMonsterMedaled()
        {
        foreach(BaseObjective objective in m_objectiveInstanceList)
            {
            if(objective.isMonsterMedal() && !objective.IsComplete())
                {
                return false;
                }
            }
        return true;
        }

    /// <summary>
    /// Gives every objective a time tick so that time-based ones, such as RushAttackObjective, can
    /// check their limits.
    /// </summary>
    public void Update() {
        foreach (BaseObjective objective in m_objectiveInstanceList)
            {
            objective.OnTimeUpdate();
            }
    }

    public override void OnRemoveFromWorld()
        {
        base.OnRemoveFromWorld();

        EventManager em = gameObject.GetComponentInChildren<EventManager>();
        if(em)
            {
            em.UnregisterEvent(Events.EVENT_ON_OBJECTIVE_UPDATED, OnObjectiveUpdated);
            }

        if(MonsterClient.Instance != null)
            {
            if(MonsterClient.Instance.MonsterTeleporter != null)
                {
                EventManager teleporterEm = MonsterClient.Instance.MonsterTeleporter.GetComponent<EventManager>();
                if(teleporterEm)
                    {
                    teleporterEm.UnregisterEvent(Events.EVENT_ON_MONSTER_SWAP, OnMonsterSwap);
                    }
                }

            if(MonsterClient.Instance.ScoringController != null)
                {
                MonsterClient.Instance.ScoringController.OnComboTimerExpiredEvent -= OnChainEnd;
                }
            }

        if(MonsterClient.Instance != null && MonsterClient.Instance.ClientEventManager != null)
            {
            MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_ALL_OBJECTS_READY, OnAllObjectsReady);
            MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_SELECTED_MONSTERS_READY, OnSelectedMonstersReady);
            }

        // Lets objectives drop their own subscriptions, such as the all-objectives-complete
        // handler in ThreeStarsObjective.
        foreach(BaseObjective objective in m_objectiveInstanceList)
            {
            if(objective != null)
                {
                objective.OnDestroy();
                }
            }
        }
    #endregion

    #region Serialization //##########################################################
    /// <summary>
    /// Post deserialize actions.
    /// </summary>
    public void OnPostLoad() {
        // Restores the element type of the list after loading.
        m_objectiveInstanceList.SetListType(typeof(BaseObjective));
    }
    #endregion

    #region Event Callbacks

    /// <summary>
    /// Checkpoints are collected first, then each objective in the template list is initialized.
    /// Null entries are logged and skipped. An empty list is logged as critical, but the callback
    /// still returns normally.
    /// </summary>
    public void OnAllObjectsReady(EventParticipant a_participant, Events a_events)
        {
        InitCheckPoints();

        ObjectiveTrackerBehaviorTemplate template = m_pTemplate as ObjectiveTrackerBehaviorTemplate;
        if (template == null)
            {
            Platform.Logging.Logger.LogError("Objectives", "[ObjectiveTrackerBehavior]: ObjectiveTrackerBehaviorTemplate is invalid");
            return;
            }


        if (template.m_objectiveList != null && template.m_objectiveList.Count > 0) {
            foreach (BaseObjective objective in template.m_objectiveList)
                {
                if (objective == null)
                    {
                    Platform.Logging.Logger.LogError("Objectives", string.Format("[ObjectiveTrackerBehavior]: invalid objective found"));
                    continue;
                    }

                objective.Initialize();
                }
            }
        else
            {
            Platform.Logging.Logger.LogCritical("Objectives", string.Format("[ObjectiveTrackerBehavior]: no objectives found.  Level is unbeatable."));
            }
        }

    public void OnSelectedMonstersReady(EventParticipant a_participant, Events a_events)
        {
        UpdateMonsterMedal();
        }

    /// <summary>
    /// Handles an objective's update event. A failed objective raises the scene's failure event.
    /// When the current value equals the goal, the level is won if every required objective is
    /// complete or the objective forces a win. On a win, the camera moves to the objective's object
    /// using the template zoom offset, when that object exists. Example: a RushAttackObjective with
    /// force win reports 1 of 1 at its limit, so the win is announced even if other objectives
    /// remain. The event is always re-sent to the scene afterwards.
    /// </summary>
    public void OnObjectiveUpdated(EventParticipant a_participant, Events a_event) {
        ObjectiveUpdateData objectiveData = a_participant.GetDataByType<ObjectiveUpdateData>();
        if (objectiveData == null) {
            return;
        }

        EventManager sceneEm = MonsterClient.Instance.ClientEventManager;
        if (sceneEm == null) {
            return;
        }

        if (objectiveData.IsFailed()) {
            sceneEm.NotifyEvent(Events.EVENT_ON_OBJECTIVE_FAILED, null);
        }

        // The failure and goal checks are independent, so one update can announce both a failure
        // and a completion.
        if (objectiveData.GetCurrentValue() == objectiveData.GetGoalValue()) {
            if (AllObjectivesComplete() || objectiveData.IsForceWin()) {
                sceneEm.NotifyEvent(Events.EVENT_ON_ALL_OBJECTIVES_COMPLETE, null);
                FollowCamera followCam = MonoSingleton<BaseClient>.Instance.FollowGameCamera;
                float camOffset = (m_pTemplate as ObjectiveTrackerBehaviorTemplate).m_cameraObjectiveZoomValue;
                if (objectiveData.GetObjectiveGameObject() != null) {
                    followCam.SetTransition(objectiveData.GetObjectiveGameObject().transform.position, objectiveData.GetObjectiveGameObject(), null, null, null, camOffset, false, null, false, false);
                }
            }
        }

        UpdateMonsterMedal();

        sceneEm.NotifyEvent(Events.EVENT_ON_OBJECTIVE_UPDATED, a_participant);
    }

    /// <summary>
    /// Monster-medal and sub-objectives are ignored, so only required objectives can block the win.
    /// An empty list counts as complete.
    /// </summary>
    public bool AllObjectivesComplete() { 
        bool result = true;
        foreach (BaseObjective objective in m_objectiveInstanceList) {
            if (!objective.IsComplete() && !objective.isMonsterMedal() && !objective.isSubObjective()) {
                result = false;
                break;
            }
        }

        return result;
    }

    public void OnMonsterSwap(EventParticipant a_participant, Events a_event) {
        MonsterSwapData swapData = a_participant.GetDataByType<MonsterSwapData>();
        foreach (BaseObjective objective in m_objectiveInstanceList) {
            // Objectives learn of the swapped-in monster through the swap data's NewMonster.
            objective.OnMonsterSwap(swapData.NewMonster);
        }
    }
    #endregion

    public void OnChainEnd() {
        foreach (BaseObjective objective in m_objectiveInstanceList) {
            objective.OnChainEnd();
        }
    }

    /// <summary>
    /// True when any objective in the list is a DestructionObjective.
    /// </summary>
    public bool HasDestructionObjective()
        {
        foreach(BaseObjective objective in m_objectiveInstanceList)
            {
            if(objective is DestructionObjective)
                {
                return true;
                }
            }

        return false;
        }

    /// <summary>
    /// Forwarded to the objectives in list order; each objective decides whether the death counts.
    /// </summary>
    public void OnActorDeath(GameObject actor, GameObject attacker) {
        foreach (BaseObjective objective in m_objectiveInstanceList) {
            objective.OnActorDeath(actor, attacker);
        }
    }

    public void OnMonsterHealthUpdated(GameObject a_monster, float a_health) {
        foreach (BaseObjective objective in m_objectiveInstanceList) {
            objective.OnMonsterHealthUpdate(a_monster, a_health);
        }
    }

    /// <summary>
    /// Builds a new list from each objective's current data, in list order.
    /// </summary>
    public List<ObjectiveUpdateData> GetObjectives() {
        List<ObjectiveUpdateData> list = new List<ObjectiveUpdateData>();
        foreach (BaseObjective objective in m_objectiveInstanceList) {
            list.Add(objective.GetObjectiveData());
        }
        return list;
    }

    /// <summary>
    /// Returns the first objective data whose ObjectiveID matches, skipping null objectives and
    /// null data. Returns null when nothing matches.
    /// </summary>
    public ObjectiveUpdateData GetObjectiveByID(ObjectiveID a_objID) {
        ObjectiveUpdateData result = null;
        foreach (BaseObjective objective in m_objectiveInstanceList) {
            if (objective != null) {
                ObjectiveUpdateData objData = objective.GetObjectiveData();
                if (objData != null && objData.GetObjectiveID() == a_objID) {
                    result = objData;
                    break;
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Gets the first objective encountered of type T.  Returns null if no objectives of that type exist.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <returns></returns>
    public T GetObjectiveByType<T>() where T : BaseObjective {
        foreach (BaseObjective objective in m_objectiveInstanceList) {
            if (objective is T) {
                return (T)objective;
            }   
        }
        return null;
    }

    /// <summary>
    /// Announces the medal failure once: ActiveMonsterMedal is cleared so later updates do not
    /// repeat it.
    /// </summary>
    private void UpdateMonsterMedal()
        {
        if(ActiveMonsterMedal && !IsMonsterMedaled() && m_hasMonsterMedal)
            {
            ActiveMonsterMedal = false;
            MonsterClient.Instance.ClientEventManager.NotifyEvent(Events.EVENT_ON_MONSTER_MEDAL_FAILED, null);
            }
        }

    /// <summary>
    /// Resets progress and gathers the ranks of all CheckPointBehavior objects, dropping duplicates
    /// and sorting them. If none are found, m_checkPoints stays null and progress reads 0.
    /// </summary>
    private void InitCheckPoints()
        {
        m_checkPoints = null;
        m_checkPointReached = null;
        CheckPointBehavior[] checkPoints = FindObjectsOfType(typeof(CheckPointBehavior)) as CheckPointBehavior[];
        if(checkPoints.Length > 0)
            {
            m_checkPoints = new List<int>();
            foreach(CheckPointBehavior checkPoint in checkPoints)
                {
                if(!m_checkPoints.Contains(checkPoint.m_rank))
                    {
                    m_checkPoints.Add(checkPoint.m_rank);
                    }
                }
            m_checkPoints.Sort();
            }
        }

    /// <summary>
    /// Keeps only the highest rank, so reaching a lower checkpoint later does not lower progress.
    /// </summary>
    public void SetCheckPointReached(CheckPointBehavior a_checkPoint)
        {
        if(!m_checkPointReached.HasValue || a_checkPoint.m_rank > m_checkPointReached.Value)
            {
            m_checkPointReached = a_checkPoint.m_rank;
            }
        }

    /// <summary>
    /// Fraction of checkpoint ranks covered by the highest one reached. Example: with ranks 1, 3
    /// and 5 and rank 3 reached, the index is 1, so the result is (1 + 1) / 3 = 0.67. Returns 0
    /// when there are no checkpoints, none has been reached, or the reached rank is not in the
    /// list.
    /// </summary>
    public float GetCheckPointProgress()
        {
        if(m_checkPoints != null && m_checkPointReached.HasValue)
            {
            int index = m_checkPoints.IndexOf(m_checkPointReached.Value);
            if (index >= 0)
                {
                return ((float)(index + 1) / (float)m_checkPoints.Count);
                }
            }
        return 0;
        }
    }
