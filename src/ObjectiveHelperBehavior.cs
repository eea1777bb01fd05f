/*
 * Shows an on-screen rotating arrow that points the player's monster toward the nearest live tile
 * object that has an assigned objective. The component switches itself on only when the
 * preview-mode-done event finds an objective that asks for the arrow helper. Each frame, Update
 * hides the arrow when its target dies or an objective building is already visible nearby. Then,
 * while the game runs and MetHelperConditions allows it, Update picks a target with
 * FindClosestObjectiveTarget and feeds the arrow view a distance and an angle. RemoveHelper and
 * the target fields are the shared state, and hiding the arrow stamps the time that delays the
 * next one.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectiveHelperBehavior : MonoBehaviour
    {
    public static readonly int TG_ARROW_ENABLE = 1;
    public static readonly int TG_ARROW_DISABLE = 2;

    /// <summary>
    /// Delays in seconds. All four waits are skipped when the level has a destruction objective.
    /// </summary>
    public float m_waitTimeOnStartup = 10;
    public float m_waitTimeAfterLastShown = 10;
    public float m_waitTimeAfterComboExpired = 10f;
    public float m_waitTimeAfterValidBuildingInArea = 10;

    /// <summary>
    /// Passed straight to the arrow view along with the scale settings below; the view decides how
    /// they shape the arrow.
    /// </summary>
    public float m_screenXMultiplier = 0.8f;
    public float m_screenYMultiplier = 0.8f;

    public float m_arrowScaleDistanceDivisor = 100f;
    public float m_arrowScaleMin = 0.3f;
    public float m_arrowScaleMax = 1.0f;

    /// <summary>
    /// Radius of the sphere around the monster in which a visible objective building holds back or
    /// hides the arrow.
    /// </summary>
    public float m_collisionAreaRadius = 100f;

    /// <summary>
    /// A null target means no arrow is being aimed. In that state m_curDistance stays at
    /// float.MaxValue, so the first candidate of a search always wins.
    /// </summary>
    bool m_displayingHelper = false;
    DataCacheBehavior m_targetDataCache = null;
    float m_curDistance = float.MaxValue;

    /// <summary>
    /// Zero means the event has not happened yet, so MetHelperConditions does not apply the
    /// matching wait.
    /// </summary>
    float m_lastArrowTime = 0;
    float m_lastValidBuildingInAreaTime = 0;

    void Start()
        {
        if(MonsterClient.Instance == null || MonsterClient.Instance.ClientEventManager == null)
            {
            return;
            }

        // The cast picks the EventManager.EventHandler overload; OnDestroy uses the same cast to
        // unregister.
        MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_PREVIEW_MODE_DONE, (EventManager.EventHandler)OnGameStarted);
        }

    void OnDestroy()
        {
        if(MonsterClient.Instance != null && MonsterClient.Instance.ClientEventManager != null)
            {
            MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_PREVIEW_MODE_DONE, (EventManager.EventHandler)OnGameStarted);
            }
        }

    void Update()
        {
        if(MonsterClient.Instance == null || MonsterClient.Instance.TileMap == null
            || MonsterClient.Instance.MonsterActorView == null || MonsterClient.Instance.MonsterDataCache == null)
            {
            return;
            }

        // Hiding runs before the game-state check, so the arrow is also removed after the game has
        // ended.
        if(m_displayingHelper)
            {
            if((m_targetDataCache != null && m_targetDataCache.ActorData.IsDead)
                || HasValidBuildingVisible())
                {
                RemoveHelper();
                }
            }

        if(MonsterClient.Instance.GameManager == null || MonsterClient.Instance.GameManager.IsGameEnded() || !MonsterClient.Instance.GameManager.IsGameStarted())
            {
            return;
            }

        // A target is chosen once per showing and stays fixed until RemoveHelper clears it, even
        // if a nearer objective appears.
        if(m_targetDataCache == null && MetHelperConditions())
            {
            FindClosestObjectiveTarget();
            }

        if(m_targetDataCache != null)
            {
            if(!m_displayingHelper)
                {
                MonsterClient.Instance.MonsterActorView.DisplayObjectiveRotatingArrow(true);
                m_displayingHelper = true;
                }

            // Positions are flattened to the XZ ground plane, so height differences do not affect
            // the reported distance or angle.
            Vector3 pos = MonsterClient.Instance.MonsterDataCache.Transform.position;
            Vector2 v1 = new Vector2(pos.x, MonsterClient.Instance.MonsterDataCache.Transform.position.z);
            Vector3 targetPos = m_targetDataCache.Transform.position;
            Vector2 v2 = new Vector2(targetPos.x, m_targetDataCache.Transform.position.z);

            m_curDistance = Vector2.Distance(v1, v2);

            Vector2 dir = v2 - v1;
            Vector2 normDir = dir / dir.magnitude;
            Vector2 right = new Vector2(1, 0);
            // Vector2.Angle is unsigned (0 to 180), so the cross product below decides the side.
            // The Vector2 values become Vector3 with z = 0, which gives cross.z = -normDir.y.
            // Example: normDir (0, -1) gives 90 and cross.z = 1, so the angle becomes 270. The
            // result is a 0 to 360 sweep counterclockwise from +x.
            float angle = Vector2.Angle(normDir, right);

            Vector3 cross = Vector3.Cross(normDir, right);

            if(cross.z > 0)
                {
                angle = 360.0f - angle;
                }

            MonsterClient.Instance.MonsterActorView.UpdateObjectiveRotatingArrow(m_curDistance, angle, normDir, m_screenXMultiplier,
                m_screenYMultiplier, m_arrowScaleDistanceDivisor, m_arrowScaleMin, m_arrowScaleMax);
            }
        }

    /// <summary>
    /// Returns whether a new arrow may be shown now. Without a destruction objective it waits for
    /// the startup delay, for the combo to have been idle long enough, and for the cooldowns after
    /// the last arrow and after the last visible building. The visibility check runs in every case,
    /// and when it finds a building it restarts that last cooldown.
    /// </summary>
    public bool MetHelperConditions()
        {
        bool hasDestructionObjective = MonsterClient.Instance.ObjectiveTracker.HasDestructionObjective();
        if(!hasDestructionObjective && (MonsterClient.Instance.MonsterActorView.GetElapsedTime() - m_waitTimeOnStartup) < 0)
            {
            return false;
            }
        if(!hasDestructionObjective &&
            MonsterClient.Instance.ScoringController.LastComboUpdateTime != 0 &&
            (Time.time - (MonsterClient.Instance.ScoringController.LastComboUpdateTime)) < m_waitTimeAfterComboExpired)
            {
            return false;
            }
        if(!hasDestructionObjective && m_lastArrowTime != 0  && (Time.time - m_lastArrowTime) < m_waitTimeAfterLastShown)
            {
            return false;
            }
        if(!hasDestructionObjective && m_lastValidBuildingInAreaTime != 0 && (Time.time - m_lastValidBuildingInAreaTime) < m_waitTimeAfterValidBuildingInArea)
            {
            return false;
            }
        if(HasValidBuildingVisible())
            {
            m_lastValidBuildingInAreaTime = Time.time;
            return false;
            }
        return true;
        }

    /// <summary>
    /// Resetting m_curDistance to float.MaxValue lets the next FindClosestObjectiveTarget accept
    /// its first candidate.
    /// </summary>
    void RemoveHelper()
        {
        MonsterClient.Instance.MonsterActorView.DisplayObjectiveRotatingArrow(false);
        m_lastArrowTime = Time.time;
        m_displayingHelper = false;
        m_targetDataCache = null;
        m_curDistance = float.MaxValue;
        }

    /// <summary>
    /// Scans every tile object and keeps the nearest live one whose ObjectiveData has an assigned
    /// objective. Distance here is measured in full 3D, unlike the ground-plane distance in Update.
    /// If nothing qualifies, the target stays null and no arrow is shown.
    /// </summary>
    public void FindClosestObjectiveTarget()
        {
        List<GameObject> allObjects = MonsterClient.Instance.TileMap.GetAllTileObjects();
        foreach(GameObject go in allObjects)
            {
            DataCacheBehavior dcb = go.GetComponent<DataCacheBehavior>();
            if(dcb == null || dcb.ActorData == null || dcb.ActorData.IsDead)
                {
                continue;
                }

            ObjectiveData listed = dcb.ActorData.GetDataByType<ObjectiveData>();
            if(listed == null || !listed.HasAssignedObjective())
                {
                continue;
                }

            float dist = Vector3.Distance(MonsterClient.Instance.MonsterDataCache.Transform.position, dcb.Transform.position);
            if(m_targetDataCache == null || dist < m_curDistance)
                {
                m_targetDataCache = dcb;
                m_curDistance = dist;
                }
            }
        }

    /// <summary>
    /// True when some collider on the actor layer within m_collisionAreaRadius of the monster is an
    /// objective building whose position is on camera.
    /// </summary>
    bool HasValidBuildingVisible()
        {
        DataCacheBehavior targetData = MonsterClient.Instance.MonsterDataCache;
        if(targetData)
            {
            Collider[] targets = Physics.OverlapSphere(targetData.Transform.position, m_collisionAreaRadius, Constants.ACTOR_MASK);
            foreach(Collider t in targets)
                {
                if(IsValidBuilding(t.gameObject) && UIUtils.IsWorldPosVisibleToCamera(t.transform.position))
                    {
                    return true;
                    }
                }
            }
        return false;
        }

    bool IsValidBuilding(GameObject a_object)
        {
        if(a_object == null)
            {
            return false;
            }
        DataCacheBehavior dcb = a_object.GetComponent<DataCacheBehavior>();
        if(dcb != null && dcb.ActorData != null && !dcb.ActorData.IsDead)
            {
            ObjectiveData listed = dcb.ActorData.GetDataByType<ObjectiveData>();
            if(listed != null && listed.HasAssignedObjective())
                {
                return true;
                }
            }
        return false;
        }

    /// <summary>
    /// Disables this component, and with it Update, unless some objective has m_useArrowHelper set.
    /// It is also disabled when there is no objective tracker.
    /// </summary>
    void OnGameStarted(EventParticipant a_participant, Events a_event)
        {
        bool shouldPlay = false;
        if(MonsterClient.Instance.ObjectiveTracker)
            {
            foreach(BaseObjective objective in MonsterClient.Instance.ObjectiveTracker.m_objectiveInstanceList)
                {
                if(objective.m_useArrowHelper)
                    {
                    shouldPlay = true;
                    break;
                    }
                }
            }
        enabled = shouldPlay;
        }
    }
