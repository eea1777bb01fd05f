/*
 * Turns the left mouse button into touch down, drag and up events each frame, and pinch callbacks
 * from InputSystem into pinch events. Each one is packed into InputData or PinchData and sent
 * through the EventManager of the current target object, while the FollowCamera is stopped,
 * dragged, zoomed or told of input as needed. Whether a press started over UI or in the
 * screen-edge dead zone is stored at touch down, and the drag and release of that same press are
 * filtered by that stored result. The target is set from the inspector in Start and replaced on
 * monster swap and selected-monsters-ready events from MonsterClient.
 */
using UnityEngine;

[RequireComponent(typeof(InputSystem))]
public class InputManager : MonoBehaviour 
{
	/// <summary>
	/// The object being manipulated by the player through input data
	/// </summary>
	public GameObject m_pTargetObject;
	/// <summary>
	/// Reference to its event manager
	/// </summary>
	protected EventManager m_eventManager;
    /// <summary>
    /// A reference to the input handler that should be notified of input events.
    /// </summary>
    protected MonsterInputHandler m_inputHandler;
	/// <summary>
	/// Reference to the camera.
	/// </summary>
	private FollowCamera m_followCamera;

	/// <summary>
	/// Set at touch down and read by later drag and up events of the same press; a UI press still
	/// passes if the input handler is moving its targeting ring.
	/// </summary>
	private bool m_touchDownOverUI;
    private bool m_touchDownInDeadZone;

	/// <summary>
	/// True between an InputSystem pinch callback and its pinch-end callback; ProcessInput ignores
	/// the mouse while it is set.
	/// </summary>
	private bool m_pinching;
	/// <summary>
	/// Stays true after a pinch ends until the next mouse press, so the release that finishes a
	/// pinch is not reported as a touch up.
	/// </summary>
	private bool m_pinchingMoving;
	private Vector2 m_curMousePos;
	private Vector2 m_mouseDownPos;
	private bool m_isTap;
	/// <summary>
	/// Maximum distance in pixels between press and release for a release to count as a tap.
	/// </summary>
	public float m_tapJitterRadius = 5;
	
	#region Monobehavior Methods
	//=============================
	// Monobehaviors
	//=============================
	/// <summary>
	/// Set the specified game object to be the target object of our controller. 
	/// </summary>
	/// <param name='a_target'>
	/// The GameObject this controller is to control.
	/// </param>
    public void SetTarget(GameObject a_target)
    {
        if (a_target != null)
        {
            m_pTargetObject = a_target;

            // Cache the components
            m_eventManager = a_target.GetComponent<EventManager>();
            // Either component may be missing; every sender checks m_eventManager before
            // notifying, but a missing input handler only turns off the UI drag override.
            m_inputHandler = a_target.GetComponent<MonsterInputHandler>();
        }
    }
    void Awake()
    {
        // InputSystem events are static, so the subscription is made in Awake and removed in
        // OnDestroy to keep a destroyed component from being called.
        InputSystem.onPinchE += OnPinchEvent;
		InputSystem.onPinchEnd += OnPinchEndEvent;
    }
	
	void OnDestroy()
	{
		InputSystem.onPinchE -= OnPinchEvent;
		InputSystem.onPinchEnd -= OnPinchEndEvent;

		if (MonsterClient.Instance != null)
		{
			if (MonsterClient.Instance.MonsterTeleporter != null)
			{
				EventManager monsterTpEvent = MonsterClient.Instance.MonsterTeleporter.GetComponent<EventManager>();

				if (monsterTpEvent != null)
				{
					monsterTpEvent.UnregisterEvent(Events.EVENT_ON_MONSTER_SWAP, new EventManager.EventHandler(OnMonsterSwap));
				}
			}

			if (MonsterClient.Instance.ClientEventManager != null)
			{
				MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_SELECTED_MONSTERS_READY,
					new EventManager.EventHandler(OnSelectedMonstersReady));
			}
		}
	}

	// Use this for initialization
	void Start () 
	{
		m_followCamera = gameObject.GetComponent<FollowCamera>();

		if (m_pTargetObject != null)
		{
			// Runs SetTarget for a target assigned in the inspector so its EventManager and input
			// handler are cached.
			SetTarget(m_pTargetObject);
		}

		if (MonsterClient.Instance.MonsterTeleporter)
		{
			EventManager monsterTpEvent = MonsterClient.Instance.MonsterTeleporter.GetComponent<EventManager>();
			monsterTpEvent.RegisterForEvent(Events.EVENT_ON_MONSTER_SWAP, new EventManager.EventHandler(OnMonsterSwap));
		}

		// We want to be notified if the monsters are changed
		MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_SELECTED_MONSTERS_READY,
			new EventManager.EventHandler(OnSelectedMonstersReady));
	}
	
	/// <summary>
	/// Ignores swap events that carry no MonsterSwapData and keeps the current target.
	/// </summary>
	private void OnMonsterSwap(EventParticipant a_participant, Events a_event)
	{
		if (a_participant == null)
		{
			return;
		}

		MonsterSwapData swapData = a_participant.GetDataByType<MonsterSwapData>();
		if (swapData == null)
		{
			return;
		}

		SetTarget(swapData.NewMonster);
	}

	private void OnSelectedMonstersReady(EventParticipant a_participant, Events a_event)
	{
		if (MonsterClient.Instance.CurrentMonster == null)
		{
			return;
		}

		SetTarget(MonsterClient.Instance.CurrentMonster);
	}

	public void Update()
	{
		ProcessInput();
	}

	private bool AllowDragOverride()
	{
		// Lets a press that started over UI still drive drags and release while the target's
		// handler is moving its targeting ring.
		if (m_inputHandler != null && m_inputHandler.IsMovingTargetingRing)
		{
			return true;
		}

		return false;
	}
#endregion

    #region Event Handlers
    //=============================
	// Event Handlers
	//=============================
	/// <summary>
	/// When we receive a touch event, create the appropriate event data and send it to our target.
	/// </summary>
	/// <param name='a_pos'>
	/// A_pos.
	/// </param>
	public void OnTouchDownEvent(Vector2 a_pos)
	{
		// Both filters are decided here and cached, so a drag that later leaves the UI or dead
		// zone is still treated like its press.
		m_touchDownOverUI = UIUtils.IsOverUIElement(a_pos);
		if (m_touchDownOverUI)
		{
			return;
		}
        m_touchDownInDeadZone = IsInDeadZone(a_pos);
        if (m_touchDownInDeadZone)
        {
            return;
        }

		if (m_eventManager == null || m_pTargetObject == null)
		{
			return;
		}

		// The camera is told to stop only when a touch down is actually forwarded to the target.
		m_followCamera.StopCameraForInput = true;

		InputData data = new InputData();
		data.SetInputPosition(a_pos);
		
		EventParticipant participant = new EventParticipant();
		participant.AddData(data);
	
		m_eventManager.NotifyEvent(Events.EVENT_HANDLE_TOUCH_DOWN, participant);
	}

	public void OnTouchEvent(Vector2 a_pos)
	{
		if (m_touchDownOverUI && !AllowDragOverride())
		{
			return;
		}

        if (m_touchDownInDeadZone)
        {
            return;
        }

		// In free camera mode the drag pans the camera and is not forwarded to the target.
		if (m_followCamera.m_freeCam)
		{
			m_followCamera.DragCamera(a_pos);
			return;
		}
		
		if (m_eventManager == null || m_pTargetObject == null)
		{
			return;
		}

		InputData data = new InputData();
		data.SetInputPosition(a_pos);

		EventParticipant participant = new EventParticipant();
		participant.AddData(data);

		m_eventManager.NotifyEvent(Events.EVENT_HANDLE_TOUCH, participant);	
	}

	public void OnTouchUpEvent(Vector2 a_pos, bool a_isTap)
	{
		if (m_touchDownOverUI && !AllowDragOverride())
		{
			return;
		}

		if (m_touchDownInDeadZone)
		{
		    return;
		}

		// Ending the camera drag does not return; the touch up is still forwarded so the target
		// sees the release.
		if (m_followCamera.m_freeCam)
		{
			m_followCamera.EndDrag();
		}

		
		if (m_eventManager == null || m_pTargetObject == null)
		{
			return;
		}
		
		InputData data = new InputData();
		data.SetInputPosition(a_pos);

		data.IsTap = a_isTap;

		EventParticipant participant = new EventParticipant();
		participant.AddData(data);

		m_eventManager.NotifyEvent(Events.EVENT_HANDLE_TOUCH_UP, participant);	
	}
	/// <summary>
	/// OnAnyInputEvent is a succinct way to notify the camera when the user has done anything with the mouse.
	/// </summary>
	public void OnAnyInputEvent()
	{
		m_followCamera.UpdateLastUpdateTime();
	}
	
	public void OnPinchEvent(float a_pinch, Vector2 a_pinchCenter)
	{
		m_pinching = true;
		
		if(m_followCamera == null)
		{
			// A pinch can arrive after Awake subscribed but before Start cached the camera, so it
			// is fetched lazily here.
			m_followCamera = gameObject.GetComponent<FollowCamera>();
		}
		
		if(m_followCamera)
		{
			m_followCamera.OnPinch(a_pinch);		
		}
	
		if (m_eventManager == null || m_pTargetObject == null)
		{
			return;
		}
		
		PinchData data = new PinchData();
		data.SetPinchAmount(a_pinch);
		data.SetPinchCenter(a_pinchCenter);
		
		EventParticipant participant = new EventParticipant();
		participant.AddData(data);
		
		m_eventManager.NotifyEvent(Events.EVENT_HANDLE_PINCH, participant);	
	}
	
	public void OnPinchEndEvent()
	{
		m_pinching = false;
		if(m_followCamera == null)
		{
			m_followCamera = gameObject.GetComponent<FollowCamera>();
		}
		
		if(m_followCamera)
		{
			m_followCamera.OnPinchEnd();		
		}
		
		if (m_eventManager == null || m_pTargetObject == null)
		{
			return;
		}
		
		EventParticipant participant = new EventParticipant();	
		m_eventManager.NotifyEvent(Events.EVENT_HANDLE_PINCH_END, participant);	
	}
	
	
    /// <summary>
    /// ProcessInput knows about all the possible inputs and extracts the vital data from the
    /// upcoming usage.
    /// </summary>
	private void ProcessInput()
	{
		// Marks that this pinch moved, so the mouse release ending it is skipped below.
		if(m_pinching)
		{
			m_pinchingMoving = true;
			return;
		}
		
		m_curMousePos = Input.mousePosition;
		
        if (Input.GetMouseButtonDown(0))
		{
			if(m_pinching) 
				return;
			
			// A new press clears the pinch marker so its own release counts again.
			if(m_pinchingMoving)
				m_pinchingMoving = false;
			
			m_mouseDownPos = m_curMousePos;

			OnTouchDownEvent(m_curMousePos);
		}
		else if(Input.GetMouseButton(0))
		{
			if(m_pinching)
			{
				m_pinchingMoving = true;		
				return;
			}	
			
			OnTouchEvent(m_curMousePos);
		}
		else if(Input.GetMouseButtonUp(0))
		{
			if(m_pinchingMoving)
				return;
			
			// Compares press and release positions: down at (100,100) and up at (103,104) is 5
			// pixels apart, equal to the default 5, so it is a tap.
			m_isTap = (Vector2.Distance(m_mouseDownPos, m_curMousePos) <= m_tapJitterRadius);
			
			OnTouchUpEvent(m_curMousePos, m_isTap);
        }
    }

    private bool IsInDeadZone(Vector2 pos)
    {
        // The edge margin is a client constant scaled by screen DPI; for example 0.1 times 160 DPI
        // gives 16 pixels, so on a 1024-wide screen a press with x below 16 or above 1008 is
        // dropped.
        float deadZone = MonsterClient.Instance.ClientConstants.m_screenEdgeDeadZone * MonsterClient.Instance.CurrentDPI;

        // check screen border areas
        if (pos.x < deadZone || pos.x > Screen.width - deadZone)
        {
            return true;
        }

        if (pos.y < deadZone || pos.y > Screen.height - deadZone)
        {
            return true;
        }

        return false;
    }
    
    #endregion
}
