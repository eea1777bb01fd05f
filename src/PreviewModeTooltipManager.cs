/*
 * Lets the player inspect actors by tapping in preview mode. It makes its own object the
 * InputManager's target, so taps arrive as touch-up events; a tap picks the nearest hit actor with
 * DescriptionData, highlights it, places a targeting ring over it and shows its description in a
 * popup that hides after m_popupTime. Arrow clicks on the ring light one direction and draw chain
 * markers from the highlighted object's template, either all at once or one step per timer tick up
 * to m_recursionDepth. Two TimerWheel timers, tracked by ID, hide the ring after m_hideRingDelay
 * and advance the marker steps, and are killed whenever the highlight is removed or the object is
 * destroyed.
 */
using UnityEngine;

public class PreviewModeTooltipManager : MonoBehaviour 
{
	public GameObject m_highlighted;
	private AcquireTargetBehavior m_myTargBeh;
	private EventManager m_myEventMan;
	private int m_stepTimerID = 0;
	public int m_recursionDepth = 8;
	public float m_recursionStepDelay = 0.8f;
    public float m_hideRingDelay = 1.5f;
	private int m_hideRingTimerID = 0;
	/// <summary>
	/// Direction whose arrow is lit; it is switched off on the next arrow click and used by
	/// OnStepTimer to redraw markers.
	/// </summary>
	private Direction m_prevDirection = Direction.Invalid;
    
	/// <summary>
	/// Number of chain-marker steps drawn so far, raised by OnStepTimer up to m_recursionDepth and
	/// reset to 0 when the step timer is killed.
	/// </summary>
	private int m_currentStep = 0;
    
    /// <summary>
    /// Set when the hide timer removes the ring; it stops Update from placing the ring again until
    /// a new highlight.
    /// </summary>
    private bool m_targetingRingHidden = false;
    
    public GameObject m_previewModeDescPopup;
    private GameObject m_popup;
    private UILabel m_descLabel;
    
    /// <summary>
    /// m_isShowing and m_isClosing gate the popup tweens: HidePopup only runs when showing and not
    /// already closing, and ShowPopup sets both.
    /// </summary>
    private bool m_isClosing = false;
    private bool m_isShowing = false;
    
    /// <summary>
    /// Set by HidePopup so that OnPopupHidden shows the popup again once the hide tweens finish.
    /// </summary>
    private bool m_showPopupOnHidden = false;
    
    public float m_popupTime = 3f;
    private float m_lastShowTime = 0f;

	private static readonly int TG_SHOW_DESCRIPTION = 1;
	private static readonly int TG_HIDE_DESCRIPTION = 2;
	// Use this for initialization
	void Start () 
	{
		m_myEventMan = gameObject.GetComponent<EventManager>();
		m_myTargBeh = GetComponent<AcquireTargetBehavior>();
		
		if(m_myTargBeh)
			m_myTargBeh.OnAddToWorld();

        InitPopup();
		
        RegisterEvents();
        
        //disable the initial targeting ring
        MonsterClient.Instance.MonsterActorView.InitializeTargetingRing(false);
	}

    private void InitPopup()
    {
        m_popup = Instantiate(m_previewModeDescPopup) as GameObject;
        
        if(m_popup)
        {
            //grab reference to label
            m_descLabel = m_popup.GetComponentInChildren<UILabel>();
        
            //parent title to overlay and set local pos to zero
            UIUtils.AttachToUICamera(m_popup.transform);
            // OnPopupHidden runs when the last hide tween of the popup ends.
            UIUtils.SetLastTweenCallback(m_popup, TG_HIDE_DESCRIPTION, OnPopupHidden, false);
        }
    }

    private void HidePopup(bool a_openOnHidden)
    {
		if (!m_isClosing && m_isShowing)
        {
            m_isClosing = true;
            m_isShowing = false;
            
            m_showPopupOnHidden = a_openOnHidden;
            
            // Plays the hide tween group; the callback registered in InitPopup completes the hide.
            UIUtils.ReenableTweens(m_popup, TG_HIDE_DESCRIPTION, true, true, true, false);
        }
    }

    private void OnPopupHidden()
    {
        if(m_showPopupOnHidden)
        {
            // ShowPopup returns at once if nothing is highlighted by the time the hide finishes.
            ShowPopup();
        }
    }

    private void ShowPopup()
    {
		if (!m_highlighted || m_highlighted.GetComponent<ActorData>() == null)
		{
			return;
		}

        m_isClosing = false;
		m_isShowing = true;

        DescriptionData data = m_highlighted.GetComponent<ActorData>().GetDataByType<DescriptionData>();
        // Uses DescriptionData without a null check; GetObjectAtPosition only returns actors that
        // have it.
        m_descLabel.text = data.m_description.Text;

        UIUtils.ReenableTweens(m_popup, TG_SHOW_DESCRIPTION, true, true, true, false);

        // Update hides the popup m_popupTime seconds after this; with the default 3, a popup shown
        // at t=10 hides on the first frame after t=13, and showing again restarts the count.
        m_lastShowTime = Time.time;
    }
	
	void OnDestroy()
	{
		UnregisterEvents();
        
        Destroy(m_popup);

        KillTimers();
        
        if (m_highlighted != null)
		{
			UnHighlightTarget(m_highlighted);
		}
	}
	
	private void RegisterEvents()
	{
		if(m_myEventMan)
		{
			m_myEventMan.RegisterForEvent(Events.EVENT_HANDLE_TOUCH_UP, new EventManager.EventHandler(OnTouchUpEvent));
		}
		
        InputManager camInput = MonsterClient.Instance.FollowGameCamera.GetComponent<InputManager>();
		// Makes the camera's InputManager send its touch events to this object's EventManager,
		// which is where OnTouchUpEvent is registered.
		camInput.SetTarget(gameObject);
	}
	
	private void UnregisterEvents()
	{
		if(m_myEventMan != null)
		{
			m_myEventMan.UnregisterEvent(Events.EVENT_HANDLE_TOUCH_UP, new EventManager.EventHandler(OnTouchUpEvent));
		}
	}

	// Update is called once per frame
	void Update () 
	{
		if(m_highlighted != null)
		{
			// The ring is placed again each frame at the highlighted object's screen position, so
			// it follows the object as the camera moves.
			UpdateTargetingRing();
		}
        
        if(m_isShowing && !m_isClosing && ((Time.time - m_lastShowTime) > m_popupTime))
        {
            HidePopup(false);
        }
	}
    
    private void OnTouchUpEvent(EventParticipant a_participant, Events a_event)
	{
		InputData data = a_participant.GetDataByType<InputData>();
		
		Vector2 pos = data.GetInputPosition();
		
		//check if our input was above a UI element
		if(UIUtils.IsOverUIElement(pos) || !data.IsTap)
		{
			return;
		}
		
		//check if we're at a live encounter node
		DataCacheBehavior hit = GetObjectAtPosition(pos);
		
		if(hit != null)
		{
			//there's already something highlighted
			if(m_highlighted)
			{
				//check if what we hit is the same, and if so, remove TR and continue to not highlight again
				Vector3 pos2 = m_highlighted.transform.position;
				
				// The ring is removed only when the same spot is tapped again; otherwise the old
				// highlight is cleared and the new one is highlighted.
				UnHighlightTarget(m_highlighted, hit.gameObject.transform.position == pos2);
				
				//highlight the new target
				HighlightTarget(hit.gameObject);
			}
			else
			{
				HighlightTarget(hit.gameObject);
			}
            
            ShowPopup();
		}
		else
		{
			if(m_highlighted)
			{
                // Tapping empty space hides the popup and clears the highlight.
                HidePopup(true);
				UnHighlightTarget(m_highlighted);
			}
		}
	}
    
	private DataCacheBehavior GetObjectAtPosition(Vector2 a_pos)
	{
		DataCacheBehavior hit = null;
		
		Ray ray = MonsterClient.Instance.GameCamera.ScreenPointToRay(a_pos);
		// Casts 1000 units into actor, targeting and fodder layers; RaycastAll gives no order, so
		// the loop keeps the nearest qualifying hit itself.
		RaycastHit[] hits = Physics.RaycastAll(ray, 1000.0f, Constants.ACTOR_MASK | Constants.TARGETING_MASK | Constants.FODDER_MASK);
		
		if (hits.Length > 0)
		{
			DataCacheBehavior closest = null;                    
			RaycastHit? lastCheck = null;
			
			foreach(RaycastHit node in hits)
			{
				// Colliders may sit on child objects, so each hit is mapped to its core object
				// before reading its data cache.
				GameObject cObj= CoreObject.GetCoreObject(node.collider.gameObject);
                
				if(cObj)
				{ 
					DataCacheBehavior dataCache = cObj.GetComponent<DataCacheBehavior>();
                    
					if(dataCache != null && dataCache.ActorData != null)
					{
                        DescriptionData descData = dataCache.ActorData.GetDataByType<DescriptionData>();
                        
                        if(descData != null)
                        {
                            // An actor counts only when its data has DescriptionData; among those
                            // the smallest hit distance wins.
                            if (lastCheck == null || node.distance < lastCheck.Value.distance)
                            {
                                closest = dataCache;
                                lastCheck = node;
                            }
                        }
					}
				}
			}
            
            hit = closest;
		}
        
        return hit;
	}
	
	private void HighlightTarget(GameObject a_object)
	{
		if(!a_object)
			return;
		
		m_targetingRingHidden = false;
		
		// Tapping the object that is already highlighted while the ring is off only places the
		// ring again and keeps the running timers.
		if(m_highlighted && a_object.transform.position == m_highlighted.transform.position && !MonsterClient.Instance.MonsterActorView.TargetingRingEnabled())
		{
			CreateTargetingRing(a_object);
			return;
		}

		m_highlighted = a_object;
		
		//if there's an existing timer, cancel it
		if(m_stepTimerID != 0)
		{
			m_currentStep = 0;
			TimerWheel.sm_Instance.KillTimer(m_stepTimerID);
		}
        
		CreateTargetingRing(a_object);
        
        if(m_myTargBeh)
            m_myTargBeh.HighlightTarget(a_object, true);
	}
	
	private void UnHighlightTarget(GameObject a_object, bool a_removeRing = true)
	{
		if(!a_object)
			return;
		
		KillTimers();
		
		if(a_removeRing && MonsterClient.Instance.MonsterActorView != null)
			MonsterClient.Instance.MonsterActorView.RemoveTargetingArrow();
		
		TargetMarker.RemoveChainMarkers();
        
        if(m_myTargBeh)
		    m_myTargBeh.UnHighlightTarget(a_object);
        
		m_highlighted = null;
	}
	
	public void OnTargetingArrowClicked(Direction gameDir)
	{
        if(!m_highlighted)
            return;
        
		// Only one arrow is lit at a time, so the last direction is switched off first.
		if(m_prevDirection != Direction.Invalid)
		{
			MonsterClient.Instance.MonsterActorView.SetTargetingArrowState(m_prevDirection, false);
		}
		
		// Direction.Invalid clears the highlight, its markers and the remembered direction.
		if(gameDir == Direction.Invalid) 
		{
			UnHighlightTarget(m_highlighted);
			TargetMarker.RemoveChainMarkers();
			m_prevDirection = Direction.Invalid;
			return;
		}
        
		MonsterClient.Instance.MonsterActorView.SetTargetingArrowState(gameDir, true);
        
		// Each arrow click restarts the ring-hide countdown, so the ring stays while the player
		// keeps choosing directions.
		if(m_hideRingTimerID == 0)
		{
			m_hideRingTimerID = TimerWheel.sm_Instance.AddTimer(m_hideRingDelay, false, false, OnTimerRingExpire);
		} else 
		{
			//cancel the ring hide timer and reset it
			TimerWheel.sm_Instance.KillTimer(m_hideRingTimerID);
			m_hideRingTimerID = TimerWheel.sm_Instance.AddTimer(m_hideRingDelay, false, false, OnTimerRingExpire);
		}

		TileOccupant occupant = m_highlighted.GetComponent<TileOccupant>();
        TileOccupantTemplate template = (occupant != null) ? occupant.Template : null;

		if(template)
		{
			TargetMarker.RemoveChainMarkers();
			
			// A positive step delay draws markers from the current step and lets OnStepTimer add
			// one step per tick; otherwise all m_recursionDepth steps are drawn at once.
			if(m_recursionStepDelay > 0.0f)
			{
				TargetMarker.PlaceChainMarkers(m_highlighted, m_highlighted.transform.position, gameDir, template.m_indicatorPatternObject, m_currentStep);
				
				//overwrite the timer to keep the time in sync
				if(m_stepTimerID != 0)
				{
					m_currentStep = 0;
					TimerWheel.sm_Instance.KillTimer(m_stepTimerID);
				}
				
				m_stepTimerID = TimerWheel.sm_Instance.AddTimer(m_recursionStepDelay, true, false, OnStepTimer);
			} else 
			{
				TargetMarker.PlaceChainMarkers(m_highlighted, m_highlighted.transform.position, gameDir, template.m_indicatorPatternObject, m_recursionDepth);
			}
		}
		
		m_prevDirection = gameDir;
	}
	
	private void CreateTargetingRing(GameObject a_object, bool a_updateTimer = true)
	{
		Vector3 objPos = a_object.transform.position, newPos;
		
		// The ring is anchored 10 world units above the object, then projected to screen
		// coordinates.
		newPos = new Vector3(objPos.x, a_object.transform.position.y + 10, a_object.transform.position.z);
		
		Vector2 localPos = MonoSingleton<BaseClient>.Instance.GameCamera.WorldToScreenPoint(newPos);
		
		MonsterClient.Instance.MonsterActorView.PlaceTargetingRing(localPos);
		
        if(a_updateTimer)
        {
            // A new ring starts with no arrows lit and a new hide countdown; per-frame updates
            // pass false and keep both.
            ClearTargetingRingDirections();
            m_hideRingTimerID = TimerWheel.sm_Instance.AddTimer(m_hideRingDelay, false, false, OnTimerRingExpire);
        }
	}
	
	private void UpdateTargetingRing()
	{
		if(m_highlighted == null || m_targetingRingHidden)
			return;
		
		CreateTargetingRing(m_highlighted, false);
	}
	
	private void ClearTargetingRingDirections()
	{
		MonsterClient.Instance.MonsterActorView.SetTargetingArrowState(Direction.North, false);
		MonsterClient.Instance.MonsterActorView.SetTargetingArrowState(Direction.NorthEast, false);
		MonsterClient.Instance.MonsterActorView.SetTargetingArrowState(Direction.East, false);
		MonsterClient.Instance.MonsterActorView.SetTargetingArrowState(Direction.SouthEast, false);
		MonsterClient.Instance.MonsterActorView.SetTargetingArrowState(Direction.South, false);
		MonsterClient.Instance.MonsterActorView.SetTargetingArrowState(Direction.SouthWest, false);
		MonsterClient.Instance.MonsterActorView.SetTargetingArrowState(Direction.West, false);
		MonsterClient.Instance.MonsterActorView.SetTargetingArrowState(Direction.NorthWest, false);
	}

	private void OnStepTimer(TimerWheel.Timer a_timer)
	{
        TileOccupant occupant = m_highlighted.GetComponent<TileOccupant>();
        TileOccupantTemplate template = (occupant != null) ? occupant.Template : null;

		// With the default depth 8, ticks raise the step from 1 to 8 and redraw the markers each
		// time; ticks after that change nothing.
		if(template && m_currentStep < m_recursionDepth)
		{
			m_currentStep++;
			
			TargetMarker.RemoveChainMarkers();
			TargetMarker.PlaceChainMarkers(m_highlighted, m_highlighted.transform.position, m_prevDirection, template.m_indicatorPatternObject, m_currentStep);
		}
	}
	
	private void OnTimerRingExpire(TimerWheel.Timer a_timer)
	{
        MonsterClient.Instance.MonsterActorView.RemoveTargetingArrow();
		// Stops UpdateTargetingRing from placing the ring again until HighlightTarget clears the
		// flag.
		m_targetingRingHidden = true;
	}
	
	private void KillTimers()
	{
		// Timer IDs of 0 mean no timer was started.
		if(m_stepTimerID != 0)
		{
			m_currentStep = 0;
			TimerWheel.sm_Instance.KillTimer(m_stepTimerID);
		}
		
		if(m_hideRingTimerID != 0)
		{
			TimerWheel.sm_Instance.KillTimer(m_hideRingTimerID);
		}
	}
}
