/*
 * Tracks the cave view mode as a stack of state and target pairs, starting from a targetless
 * ZoomedOut entry. In ZoomedOut, taps and inward pinches raycast for a monster, ad or camera
 * point, then either push the Monster state or trigger an action. Each push or pop tells CaveView
 * which view ends and which starts, and stamps a time after which input is briefly ignored.
 * Gesture handlers are registered only once the objects-ready event fires.
 */
using UnityEngine;
using System.Collections.Generic;


public class CaveInputHandler : MonoBehaviour {
    public enum CaveInputState {
        ZoomedOut,
        ZoomedIn,
        Equipment,
        Monster
    }


    public float m_pinchThreshold = 30.0f;
    /// <summary>
    /// Accumulated pinch below this negative value counts as a zoom-in; for example, pinch deltas
    /// of -12, -10 and -14 sum to -36 and trigger a lookup on the third event.
    /// </summary>
    public float m_zoomThreshold = -30.0f;
    public float m_dragThreshold = 30.0f;

    /// <summary>
    /// Taps and pinches arriving within 0.1 seconds of the last push or pop are dropped.
    /// </summary>
    static readonly float m_transitionWaitTime = 0.1f;
    /// <summary>
    /// The sphere cast radius lets a tap near a monster, not only on it, select that monster.
    /// </summary>
    static readonly float m_monsterSearchRadius = 2f;

    CaveView m_caveView;
    float m_lastTransitionTime;
    float m_pinchAmount;

    /// <summary>
    /// Start pushes the base ZoomedOut entry. CurrentState and CurrentTarget peek at the top, so
    /// reading them before Start throws on the empty stack.
    /// </summary>
    Stack<StateInfo> m_stateStack = new Stack<StateInfo>();

    public CaveInputState CurrentState {
        get { return m_stateStack.Peek().state; }
    }

    public GameObject CurrentTarget {
        get { return m_stateStack.Peek().target; }
    }

	void Start () {
	    m_caveView = FindObjectOfType(typeof(CaveView)) as CaveView;

	    m_stateStack.Push(new StateInfo(CaveInputState.ZoomedOut, null));

        RegisterEvents();
    }

    void OnDestroy() {
        UnregisterEvents();
    }

    void RegisterEvents() {
        // Only the objects-ready event is registered here; the pinch and touch-up handlers are
        // added later in OnObjectsReady.
        MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_ALL_OBJECTS_READY, OnObjectsReady);
    }

    void UnregisterEvents()
    {
        // Each manager is checked for null before unregistering, so destruction still proceeds
        // when the client or its cave manager is gone.
        if (MonsterClient.Instance != null)
        {
            if (MonsterClient.Instance.CaveMan != null &&
                MonsterClient.Instance.CaveMan.EventManager != null)
            {
                MonsterClient.Instance.CaveMan.EventManager.UnregisterEvent(Events.EVENT_HANDLE_PINCH, HandlePinch);
                MonsterClient.Instance.CaveMan.EventManager.UnregisterEvent(Events.EVENT_HANDLE_PINCH_END, HandlePinchEnd);
                MonsterClient.Instance.CaveMan.EventManager.UnregisterEvent(Events.EVENT_HANDLE_TOUCH_UP, HandleDragEnd);
            }

            if (MonsterClient.Instance.ClientEventManager != null)
            {
                MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_ALL_OBJECTS_READY, OnObjectsReady);
            }
        }
    }

    /// <summary>
    /// Reached on touch-up through HandleDragEnd. Input is acted on only for a real tap in the
    /// ZoomedOut state, and only when CaveView is not blocking input and the transition wait has
    /// passed.
    /// </summary>
    void HandleTap(EventParticipant a_participant, Events a_event) {
        if (m_caveView.IsBlockingInput()) {
            return;
        }

        if (Time.time - m_lastTransitionTime < m_transitionWaitTime) {
            return;
        }

        InputData dat = a_participant.GetDataByType<InputData>();
        
        if (!dat.IsTap) {
            return;
        }

        Vector2 pos = dat.GetInputPosition();

        if (CurrentState == CaveInputState.ZoomedOut) {
            HandleZoomedOutTap(pos);
        }
    }

    /// <summary>
    /// The first lookup includes the monster sphere cast. A non-monster hit is looked up again with
    /// the plain ray, and then either starts ads or sends the cave manager to the camera point's
    /// equipment.
    /// </summary>
    public void HandleZoomedOutTap(Vector2 pos) {
        GameObject target = FindTargetAtPosition(pos, Constants.TARGETING_MASK, true);

        if (target == null) {
            return;
        }

        if (target.CompareTag(Constants.TAG_MONSTER)) {
            // While a tutorial popup is active, tapping a monster does nothing.
            if (!UIPopupController.TutorialActive())
            {
                PushInputState(CaveInputState.Monster, target);
            }
        } else {
            target = FindTargetAtPosition(pos, Constants.TARGETING_MASK, false);

            if (target == null) {
                return;
            }

            AdView av = target.GetComponent<AdView>();
            if (av) {
                av.StartAds();
            } else {
                CaveCameraPoint ccp = target.GetComponent<CaveCameraPoint>();
                if (ccp != null && ccp.m_associatedEquipment != null) {
                    MonsterClient.Instance.CaveMan.GoToEquipment(ccp.m_associatedEquipment, true);
                }
            }
        }
    }

    /// <summary>
    /// Transitions from the current top entry to the new one, and stamps the time that opens the
    /// input wait window.
    /// </summary>
    public void PushInputState(CaveInputState newState, GameObject newTarget) {
        StateInfo oldState = m_stateStack.Peek();
        m_stateStack.Push(new StateInfo(newState, newTarget));
        TransitionState(newState, newTarget, oldState.state, oldState.target);
        m_lastTransitionTime = Time.time;
    }

    /// <summary>
    /// Removes the top entry and transitions back to the entry beneath it, passing the removed
    /// entry as the old state.
    /// </summary>
    public void PopInputState() {
        StateInfo oldState = m_stateStack.Peek();
        m_stateStack.Pop();
        StateInfo newState = m_stateStack.Peek();
        TransitionState(newState.state, newState.target, oldState.state, oldState.target);
        m_lastTransitionTime = Time.time;
    }

    /// <summary>
    /// Ends the old view first, then starts the new one. ZoomedOut has no end call, and the final
    /// else starts a zoom-out. For example, pushing Monster over ZoomedOut calls only
    /// OnMonsterViewStart with the target.
    /// </summary>
    void TransitionState(CaveInputState newState, GameObject newTarget, CaveInputState oldState, GameObject oldTarget) {

        if (oldState == CaveInputState.Equipment) {
            m_caveView.OnEquipmentViewEnd();
        } else if (oldState == CaveInputState.Monster) {
            m_caveView.OnMonsterViewEnd();
        } else if (oldState == CaveInputState.ZoomedIn) {
            m_caveView.OnZoomInEnd();
        }

        if (newState == CaveInputState.Equipment) {
            // The equipment view starts only if the target has an EquipmentBehavior; the template
            // passed is null if it is not an EquipmentBehaviorTemplate.
            EquipmentBehavior eb = newTarget.GetComponent<EquipmentBehavior>();
            if (eb) {
                m_caveView.OnEquipmentViewStart(eb.m_pTemplate as EquipmentBehaviorTemplate);
            }
        } else if (newState == CaveInputState.Monster) {
            m_caveView.OnMonsterViewStart(newTarget);
        } else if (newState == CaveInputState.ZoomedIn) {
            m_caveView.OnZoomInStart(newTarget, oldTarget);
        } else {
            m_caveView.OnZoomOutStart(newTarget);
        }
    }

    void HandlePinch(EventParticipant a_participant, Events a_event) {
        if (m_caveView.IsBlockingInput()) {
            return;
        }

        if (Time.time - m_lastTransitionTime < m_transitionWaitTime) {
            return;
        }
        PinchData pd = a_participant.GetDataByType<PinchData>();

        if (CurrentState == CaveInputState.ZoomedOut) {
            // Deltas add up until HandlePinchEnd resets them. Once the sum is below the threshold,
            // each further pinch event in ZoomedOut handles the pinch center like a tap again.
            m_pinchAmount += pd.GetPinchAmount();

            if (m_pinchAmount < m_zoomThreshold) {
                HandleZoomedOutTap(pd.GetPinchCenter());
            }
        }
    }

    void HandlePinchEnd(EventParticipant a_participant, Events a_event) {
        m_pinchAmount = 0;
    }

    void HandleDragEnd(EventParticipant a_participant, Events a_event) {
        // A touch-up is routed as a possible tap, and HandleTap decides whether it really was one.
        HandleTap(a_participant, a_event);
    }

    /// <summary>
    /// Returns the nearest non-trigger hit within 1000 units of the screen point, or null. With
    /// checkMonsters, a sphere cast on the actor mask is tried first and counts only monster-tagged
    /// colliders. If that finds nothing, a plain raycast on the given mask is used instead.
    /// </summary>
    public GameObject FindTargetAtPosition(Vector2 a_pos, int mask, bool checkMonsters) {
        GameObject obj = null;
        Ray ray = m_caveView.CaveCamera.ScreenPointToRay(a_pos);

        if (checkMonsters) {
            RaycastHit[] hits = Physics.SphereCastAll(ray, m_monsterSearchRadius, 1000f, Constants.ACTOR_MASK);
            if (hits.Length > 0) {
                GameObject target = null;
                // Null until the first qualifying hit is taken; after that, a hit replaces it only
                // if strictly closer, so a tie keeps the earlier one.
                RaycastHit? nearestHit = null;
                foreach (RaycastHit hit in hits) {
                    if (hit.collider.isTrigger) {
                        continue;
                    }
                    
                    GameObject obj2 = hit.collider.gameObject;
                    if (obj2) {
                        if (!obj2.CompareTag(Constants.TAG_MONSTER)) {
                            continue;
                        }

                        if (nearestHit != null) {
                            if (hit.distance >= nearestHit.Value.distance) {
                                continue;
                            }
                        }

                        target = obj2;
                        nearestHit = hit;
                    }
                }

                obj = target;
            }
        }

        if (obj == null) {
            RaycastHit[] hits = Physics.RaycastAll(ray, 1000f, mask);
            if (hits.Length > 0) {
                GameObject target = null;
                RaycastHit? nearestHit = null;
                foreach (RaycastHit hit in hits) {
                    if (hit.collider.isTrigger) {
                        continue;
                    }

                    // A collider's core object is used when GetCoreObject returns one, and the
                    // collider's own object otherwise.
                    GameObject obj2 = CoreObject.GetCoreObject(hit.collider.gameObject) ?? hit.collider.gameObject;
                    if (obj2) {
                        if (nearestHit != null) {
                            if (hit.distance >= nearestHit.Value.distance) {
                                continue;
                            }
                        }

                        target = obj2;
                        nearestHit = hit;
                    }
                }
                obj = target;
            }
        }

        return obj;
    }

    /// <summary>
    /// These are the same three handlers that UnregisterEvents removes on destroy.
    /// </summary>
    public void OnObjectsReady(EventParticipant a_participant, Events a_events)
    {
        MonsterClient.Instance.CaveMan.EventManager.RegisterForEvent(Events.EVENT_HANDLE_PINCH, HandlePinch);
        MonsterClient.Instance.CaveMan.EventManager.RegisterForEvent(Events.EVENT_HANDLE_PINCH_END, HandlePinchEnd);
        MonsterClient.Instance.CaveMan.EventManager.RegisterForEvent(Events.EVENT_HANDLE_TOUCH_UP, HandleDragEnd);
    }

    /// <summary>
    /// One stack entry holds a view mode and its focused object, which is null for the base
    /// ZoomedOut entry.
    /// </summary>
    class StateInfo {
        public CaveInputState state;
        public GameObject target;

        public StateInfo (CaveInputState a_state, GameObject a_target) {
            state = a_state;
            target = a_target;
        }
    }
}
