/*
 * Turns touch input on the currently controlled monster into either ground move commands or enemy
 * and building target selections. Start defers setup until the core object is ready, then the
 * touch down, hold and touch up handlers are registered on the monster's event manager. Touch down
 * records the gesture start, hold sends throttled move events, picks a swipe target or drags the
 * targeting ring, and touch up turns a swipe into an attack direction or falls back to tap
 * handling. The selected target, attack direction and optional tile location are shared fields,
 * sent out as EVENT_ON_SELECT_OBJECT. Update hides the targeting arrows and pattern marker once
 * their timers run out or the target stops being valid.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Only reacts while this GameObject is MonsterClient.Instance.CurrentMonster (checked in Update),
/// but the touch handlers themselves run for whichever monster's event manager raises them.
/// </summary>
public class MonsterInputHandler : MonoBehaviour {
	/// <summary>
	/// Chooses the enemy type list used by tap and swipe lookups; when true, flying enemies can
	/// also be picked.
	/// </summary>
	public bool m_canTargetFlyingEnemies;

	/// <summary>
	/// Assigned in OnMonsterObjectReady, before any handler is registered, so the registered
	/// handlers can use it without a null check.
	/// </summary>
	private DataCacheBehavior m_monsterDataCache;
	private GameTileMap m_tileMap;
	private MonsterActorView m_monsterActorView;

	/// <summary>
	/// Ground point under the last input that hit no target; FindTargetObjectAtPosition writes it
	/// on every miss (possibly to null), and HandleTap sends a move to it when nothing is selected.
	/// </summary>
	private Vector3? m_tapLocation;

	/// <summary>
	/// Current selection; m_targetDataCache is reassigned alongside it so the two describe the same
	/// object.
	/// </summary>
	private GameObject m_tempTarget;
	private DataCacheBehavior m_targetDataCache;

	/// <summary>
	/// Screen-space ring anchor in world coordinates; the flag records that it changed so
	/// UpdateTargetingArrowPosition plays the reticle sound once per change.
	/// </summary>
	private Vector3 m_targetWorldPosForUI;
	private bool m_updatedTargetWorldPos = false;

	/// <summary>
	/// Null for ordinary targets; for multi-tile buildings it holds the center of the chosen attack
	/// tile, and CanPathTo offsets from it instead of the target's transform.
	/// </summary>
	private Vector3? m_currentLocation;
	private Direction m_currentDirection;

	/// <summary>
	/// True while the player drags the targeting ring; HandleTouch then routes every hold to
	/// HandleDragTargetingRing and Update's timers are suspended.
	/// </summary>
	private bool m_isMovingTargetingRing;
	private GameObject m_swipeTarget;
	private Vector2 m_swipeStartPos;
	private float m_swipeTargetingStartTime;
	/// <summary>
	/// Set when the ring drag ends on a different target than it started with, so releasing the
	/// ring sends a new selection event.
	/// </summary>
	private bool m_targetChangedFromRing;

	/// <summary>
	/// Filled in the inspector; each listed event toggles targeting through OnEnableTargetingEvent
	/// or OnDisableTargetingEvent.
	/// </summary>
	public List<Events> m_TargetEnableEvents = new List<Events>();
	public List<Events> m_TargetDisableEvents = new List<Events>();

	private bool m_targetingEnabled = true;
	/// <summary>
	/// Time the arrows were last refreshed, compared against two timers in Update; null (after
	/// OnTargetingArrowPressed) stops both timers from ever expiring.
	/// </summary>
	private float? m_targetingArrowLastTime = 0;

	/// <summary>
	/// Time.timeSinceLevelLoad of the last hold move; with a last move at 5.0 the next hold move is
	/// sent no earlier than 5.2.
	/// </summary>
	private float m_previousTouchMove = 0;

	/// <summary>
	/// Sampled once at touch down, so a gesture that starts during an input-controlling ability
	/// stays ignored until the next touch down.
	/// </summary>
	private bool m_blockedByAbility = false;

	/// <summary>
	/// Building types; the ring drag searches only these, and tap and swipe lookups use them too.
	/// </summary>
	private static List<ActorType> m_comboOnly = new List<ActorType>
	{
		ActorType.AT_ComboBuilding,
		ActorType.AT_HQBuilding,
		ActorType.AT_TurretBuilding,
		ActorType.AT_TreasureBuilding,
	};
	/// <summary>
	/// Ground enemy types, searched by distance to the tap rather than to the camera.
	/// </summary>
	private static List<ActorType> m_enemiesOnly = new List<ActorType>
	{
		ActorType.AT_Enemy_Soldier,
		ActorType.AT_Enemy_Goliath,
		ActorType.AT_Enemy_Armored,
	};
	private static List<ActorType> m_enemiesOnlyIncFlying = new List<ActorType>
	{
		ActorType.AT_Enemy_Soldier,
		ActorType.AT_Enemy_Goliath,
		ActorType.AT_Enemy_Armored,
		ActorType.AT_Enemy_Flying,
	};

	public bool IsMovingTargetingRing
	{
		get { return m_isMovingTargetingRing; }
	}
	public bool TargetingEnabled
	{
		get { return m_targetingEnabled; }
	}

	//--------------------------------------------------------------------------------
	// Unity Callbacks
	//--------------------------------------------------------------------------------
	void Start()
	{
		// Handlers are registered from the ready callback, not here, because the data cache is
		// fetched only once the core object is ready.
		CoreObject.QueueCoreObjectReady(gameObject, OnMonsterObjectReady);

		// Without a client instance the tile map and view stay null, and the touch and pathing
		// methods that use them cannot run.
		if( MonsterClient.Instance != null )
		{
			m_tileMap = MonsterClient.Instance.TileMap;
			m_monsterActorView = MonsterClient.Instance.MonsterActorView;
		}
	}

	void OnMonsterObjectReady(GameObject a_thisObject)
	{
		// Must precede RegisterEventHandlers, which skips everything while the cache is null.
		m_monsterDataCache = gameObject.GetComponent<DataCacheBehavior>();
		RegisterEventHandlers();
	}

	void OnDestroy()
	{
		// If the ready callback never ran, the cache is still null and UnregisterEventHandlers
		// does nothing.
		UnregisterEventHandlers();
	}

	private void RegisterEventHandlers()
	{
		// EventMgr is tested through Unity's object truthiness, so a destroyed manager counts as
		// missing.
		if( m_monsterDataCache != null && m_monsterDataCache.EventMgr )
		{
			m_monsterDataCache.EventMgr.RegisterForEvent( Events.EVENT_HANDLE_TOUCH_DOWN, HandleTouchDown );
			m_monsterDataCache.EventMgr.RegisterForEvent( Events.EVENT_HANDLE_TOUCH, HandleTouch );
			m_monsterDataCache.EventMgr.RegisterForEvent( Events.EVENT_HANDLE_TOUCH_UP, HandleTouchUp );

			if( m_TargetEnableEvents.Count > 0 )
			{
				foreach( Events eventType in m_TargetEnableEvents )
				{
					m_monsterDataCache.EventMgr.RegisterForEvent( eventType, OnEnableTargetingEvent );
				}
			}
			if( m_TargetDisableEvents.Count > 0 )
			{
				foreach( Events eventType in m_TargetDisableEvents )
				{
					m_monsterDataCache.EventMgr.RegisterForEvent( eventType, OnDisableTargetingEvent );
				}
			}
		}
	}
	/// <summary>
	/// Iterates the event lists as they stand at destroy time, so they must hold the same entries
	/// as at registration for every handler to be removed.
	/// </summary>
	private void UnregisterEventHandlers()
	{
		if( m_monsterDataCache != null && m_monsterDataCache.EventMgr )
		{
			m_monsterDataCache.EventMgr.UnregisterEvent( Events.EVENT_HANDLE_TOUCH_DOWN, HandleTouchDown );
			m_monsterDataCache.EventMgr.UnregisterEvent( Events.EVENT_HANDLE_TOUCH, HandleTouch );
			m_monsterDataCache.EventMgr.UnregisterEvent( Events.EVENT_HANDLE_TOUCH_UP, HandleTouchUp );

			if( m_TargetEnableEvents.Count > 0 )
			{
				foreach( Events eventType in m_TargetEnableEvents )
				{
					m_monsterDataCache.EventMgr.UnregisterEvent( eventType, OnEnableTargetingEvent );
				}
			}
			if( m_TargetDisableEvents.Count > 0 )
			{
				foreach( Events eventType in m_TargetDisableEvents )
				{
					m_monsterDataCache.EventMgr.UnregisterEvent( eventType, OnDisableTargetingEvent );
				}
			}
		}
	}

	void Update()
	{
		// Only the monster the client currently controls maintains targeting visuals.
		if( MonsterClient.Instance == null ||
			gameObject != MonsterClient.Instance.CurrentMonster ||
			m_monsterDataCache == null )
		{
			return;
		}

		// Any target that is gone, inactive, dead or not tagged as a building is cleared here;
		// enemy selections therefore last in m_tempTarget only until the next frame, after their
		// select event has already been sent.
		if( m_tempTarget == null ||
			!m_tempTarget.CompareTag( Constants.TAG_BUILDING ) ||
			!m_tempTarget.activeInHierarchy ||
			m_targetDataCache == null ||
			m_targetDataCache.ActorData == null ||
			m_targetDataCache.ActorData.IsDead )
		{
			RemoveTargetingArrow();
			m_monsterDataCache.AcquireTargetBehavior.RemoveTargetMarker( m_tempTarget );

			m_tempTarget = null;
			m_targetDataCache = null;
			m_isMovingTargetingRing = false;
		}
		else
		{
			// Ring timer: after m_2DTargetingRingTimer seconds without a refresh the arrows are
			// hidden, otherwise the ring follows the target on screen each frame.
			if( m_isMovingTargetingRing == false &&
				m_targetingArrowLastTime.HasValue &&
				Time.time - m_targetingArrowLastTime.Value > MonsterClient.Instance.SectorConstants.m_2DTargetingRingTimer )
			{
				RemoveTargetingArrow();
			}
			else
			{
				UpdateTargetingArrowPosition();
			}

			// Pattern timer, checked separately from the ring timer so the marker can outlive or
			// precede the arrows depending on the two constants.
			if( m_isMovingTargetingRing == false &&
				m_targetingArrowLastTime.HasValue &&
				Time.time - m_targetingArrowLastTime.Value > MonsterClient.Instance.SectorConstants.m_2DTargetingPatternTimer )
			{
				m_monsterDataCache.AcquireTargetBehavior.RemoveTargetMarker( m_tempTarget );
			}
		}
	}

	//--------------------------------------------------------------------------------
	// Event Functions
	//--------------------------------------------------------------------------------
	public void HandleTap( EventParticipant a_participant, Events a_event )
	{
		// Resetting the throttle lets the first hold move after a tap be sent immediately.
		m_previousTouchMove = 0;

		// Taps are ignored while an ability owns input or the monster is knocked back.
		if( m_blockedByAbility ||
			m_monsterDataCache.AgentBehavior.IsKnockedBack() )
		{
			return;
		}

		if( !m_monsterActorView.IsBlockingInput() )
		{
			InputData inputData = a_participant.GetDataByType<InputData>();
			Vector2 tapPosition = inputData.GetInputPosition();
			Vector3? surfaceHitLocation = null;
			GameObject tapTarget = null;

			// With targeting off, every tap is a move; tapTarget stays null so the move branch
			// below runs.
			if( m_targetingEnabled == false )
			{
				m_tapLocation = MousePositionToGroundPosition( tapPosition );
			}
			else
			{
				// Lookup order for a tap: enemies closest to the tap, then a swipe target left
				// over from the hold, then buildings closest to the camera. Each lookup that finds
				// nothing rewrites m_tapLocation.
				if( m_canTargetFlyingEnemies )
				{
					tapTarget = FindTargetObjectAtPosition( tapPosition, true, m_enemiesOnlyIncFlying, out surfaceHitLocation );
				}
				else
				{
					tapTarget = FindTargetObjectAtPosition( tapPosition, true, m_enemiesOnly, out surfaceHitLocation );
				}

				if( tapTarget == null )
				{
					if( m_swipeTarget != null )
					{
						tapTarget = m_swipeTarget;
						m_swipeTarget = null;
					}
					else
					{
						tapTarget = FindTargetObjectAtPosition( tapPosition, false, m_comboOnly, out surfaceHitLocation );
					}
				}
			}

			// Only the previous target loses its highlight; re-tapping the same target keeps it.
			if( m_tempTarget != tapTarget )
			{
				m_monsterDataCache.AcquireTargetBehavior.UnHighlightTarget( m_tempTarget );
			}

			m_tempTarget = tapTarget;
			if( m_tempTarget != null )
			{
				m_targetDataCache = m_tempTarget.GetComponent<DataCacheBehavior>();

				TileOccupant occupant = m_tempTarget.GetComponent<TileOccupant>();

				// A multi-tile building hit on its surface gets an attack point instead of a
				// default direction.
				if( surfaceHitLocation.HasValue &&
					occupant &&
					occupant.Template.IsMultiTile )
				{
					HandleMultiTileTargeting( occupant, surfaceHitLocation.Value, false );
				}
				else
				{
					// default to closest direction possible
					Direction defaultTargetDirection = GetDefaultDirection( m_tempTarget, occupant );
					// Multi-tile buildings take their direction from attack points, so only
					// single-tile occupants remember the last attack direction.
					if( defaultTargetDirection != Direction.Invalid && ShouldCacheDirection(occupant) )
					{
						occupant.LastAttackedDirection = defaultTargetDirection;
					}

					m_currentDirection = defaultTargetDirection;
					m_currentLocation = null;

					// If no direction around the building is valid, the selection is dropped; the
					// earlier failed enemy lookup has already set m_tapLocation, so the tap then
					// becomes a move toward that point.
					if( m_tempTarget.CompareTag( Constants.TAG_BUILDING ) )
					{
						if( UpdateTargetingArrowPathingState() )
						{
							m_targetingArrowLastTime = Time.time;
							m_updatedTargetWorldPos = true;
							m_targetWorldPosForUI = GetTargetWorldPosRaised();
						}
						else
						{
							m_tempTarget = null;
						}
					}
				}
			}

			if( m_tempTarget )
			{
				// Direction and location travel with the target so listeners can path to the exact
				// attack side.
				SelectData selectData = new SelectData( m_tempTarget, m_currentDirection, m_currentLocation );
				EventParticipant eventParticipant = new EventParticipant();
				eventParticipant.AddData( selectData );
				m_monsterDataCache.EventMgr.NotifyEvent( Events.EVENT_ON_SELECT_OBJECT, eventParticipant );
			}
			else if( m_tapLocation.HasValue )
			{
				//Route behavior and legacy ability code send different types of events, and shouldn't share same event
				SendMoveEvent( m_tapLocation.Value, false );
			}
		}
	}

	public void HandleTouchDown( EventParticipant a_participant, Events a_event )
	{
		m_swipeTargetingStartTime = Time.time;
		InputData inputData = a_participant.GetDataByType<InputData>();
		// Without input data the previous start position is kept.
		if( inputData != null )
		{
			m_swipeStartPos = inputData.GetInputPosition();
		}

		m_blockedByAbility = m_monsterDataCache.AbilityBehavior.IsInControllingInputAbility;
	}

	public void HandleTouch( EventParticipant a_participant, Events a_event )
	{
		if( m_blockedByAbility || m_monsterDataCache.AgentBehavior.IsKnockedBack() )
		{
			return;
		}

		if( !m_monsterActorView.IsBlockingInput() )
		{
			InputData inputData = a_participant.GetDataByType<InputData>();
			Vector3? surfaceHitLocation = null;

			Vector2 touchPosition = inputData.GetInputPosition();

			// Ring dragging takes over the whole hold; no swipe lookup or movement happens
			// meanwhile.
			if( m_isMovingTargetingRing == true )
			{
				HandleDragTargetingRing( touchPosition );
				return;
			}

			// Unlike a tap, a swipe looks for buildings (closest to the camera) before enemies,
			// and only once per gesture until a target is found.
			if( m_targetingEnabled &&
				// Only target pattern in certain timeframe
				Time.time - m_swipeTargetingStartTime < MonsterClient.Instance.SectorConstants.m_targetingSwipeTimer &&
				m_swipeTarget == null )
			{
				// Check to see if we have a target below our finger
				m_swipeTarget = FindTargetObjectAtPosition( touchPosition, false, m_comboOnly, out surfaceHitLocation );
				if( m_swipeTarget == null )
				{
					if( m_canTargetFlyingEnemies )
					{
						m_swipeTarget = FindTargetObjectAtPosition( touchPosition, true, m_enemiesOnlyIncFlying, out surfaceHitLocation );
					}
					else
					{
						m_swipeTarget = FindTargetObjectAtPosition( touchPosition, true, m_enemiesOnly, out surfaceHitLocation );
					}
				}

				if( m_swipeTarget != null )
				{
					// Found a target so highlight it in the UI with the 3D targeting reticule
					m_monsterDataCache.AcquireTargetBehavior.HighlightTarget( m_swipeTarget, false );
				}
			}

			// When the swipe window expires with a target still held, the hold is treated as plain
			// movement again.
			if( Time.time - m_swipeTargetingStartTime > MonsterClient.Instance.SectorConstants.m_targetingSwipeTimer &&
				m_swipeTarget != null )
			{
				// Left without touch so clear out 3D targeting reticle and swipe target
				m_monsterDataCache.AcquireTargetBehavior.UnHighlightTarget( m_swipeTarget );
				m_swipeTarget = null;
			}

			// Check to see if we are moving instead of targeting
			if( m_tempTarget == null && m_swipeTarget == null )
			{
				Vector3? tapLocation = MousePositionToGroundPosition( touchPosition );
				if( tapLocation.HasValue && Time.timeSinceLevelLoad - m_previousTouchMove >= 0.2f )
				{
					m_previousTouchMove = Time.timeSinceLevelLoad;
					SendMoveEvent( tapLocation.Value, true );
				}
			}
		}
	}

	/// <summary>
	/// Hit-tests buildings only, picking the one closest to the finger.
	/// </summary>
	void HandleDragTargetingRing( Vector2 a_pos )
	{
		if( !m_monsterActorView.IsBlockingInput() )
		{
			Vector3? surfaceHitLocation;
			GameObject hitTarget = FindTargetObjectAtPosition( a_pos, true, m_comboOnly, out surfaceHitLocation );
			// A null hit also differs from the current target, so dragging across empty ground
			// marks the ring as changed.
			if( hitTarget != m_tempTarget &&
				m_tempTarget != null &&
				m_targetChangedFromRing == false )
			{
				m_targetChangedFromRing = true;
			}

			// hitTarget being non-null guarantees surfaceHitLocation has a value, since
			// FindTargetObjectAtPosition sets both together.
			if( hitTarget != null && m_tempTarget != null )
			{
				TileOccupant occupant = m_tempTarget.GetComponent<TileOccupant>();

				if( hitTarget == m_tempTarget )
				{
					// A single-tile building has nothing to refine while the finger stays on it.
					if( !occupant.Template.IsMultiTile )
					{
						return;
					}

					// if it is the same building that we are targeting, just update the location
					HandleMultiTileTargeting( occupant, surfaceHitLocation.Value, true );
				}
				else
				{
					// Switching target: move the highlight, recompute the raised ring position,
					// then pick the closest pathable direction.
					m_monsterDataCache.AcquireTargetBehavior.UnHighlightTarget( m_tempTarget );
					m_tempTarget = hitTarget;
					m_targetDataCache = hitTarget.GetComponent<DataCacheBehavior>();
					occupant = m_tempTarget.GetComponent<TileOccupant>();
					m_monsterDataCache.AcquireTargetBehavior.HighlightTarget( m_tempTarget, false );

					Vector3 newTargetWorldPos = GetTargetWorldPosRaised();
					// Compared first so the reticle sound plays only when the anchor actually
					// moves.
					if( m_targetWorldPosForUI != newTargetWorldPos )
					{
						m_updatedTargetWorldPos = true;
						m_targetWorldPosForUI = GetTargetWorldPosRaised();
					}

					// try default targeting method first
					Direction defaultTargetDirection = GetDefaultDirection( m_tempTarget, occupant );
					if( defaultTargetDirection != Direction.Invalid )
					{
						if( ShouldCacheDirection(occupant) )
						{
							occupant.LastAttackedDirection = defaultTargetDirection;
						}
					}
					m_currentDirection = defaultTargetDirection;
					m_currentLocation = null;

					// On failure the arrow time stays at zero, so Update's timers can expire right
					// after the drag ends.
					if( UpdateTargetingArrowPathingState() )
					{
						m_targetingArrowLastTime = Time.time;
					}
				}
			}
		}
	}

	/// <summary>
	/// Resolves the gesture: with no swipe target the touch is handled as a tap.
	/// </summary>
	public void HandleTouchUp( EventParticipant a_participant, Events a_event )
	{
		if( m_blockedByAbility || m_monsterDataCache.AgentBehavior.IsKnockedBack() )
		{
			return;
		}

		if( !m_monsterActorView.IsBlockingInput() )
		{
			GameObject targetObj = m_swipeTarget;
			if( targetObj == null )
			{
				HandleTap( a_participant, a_event );
				return;
			}

			Vector2 touchPosition = a_participant.GetDataByType<InputData>().GetInputPosition();
			// A swipe is a move of more than the configured minimum distance in inches between
			// touch down and touch up.
			bool noSwipeDetected = !IsSwipe( touchPosition, m_swipeStartPos );
			TileOccupant occupant = targetObj.GetComponent<TileOccupant>();

			// Multi-tile buildings use the ground point under the swipe start for attack-point
			// selection.
			if( occupant && occupant.Template.IsMultiTile )
			{
				m_tempTarget = targetObj;
				m_targetDataCache = m_tempTarget.GetComponent<DataCacheBehavior>();

				Vector3 location = MousePositionToGroundPosition( m_swipeStartPos ).Value;
				HandleMultiTileTargeting( occupant, location, noSwipeDetected == false );
			}
			else
			{
				Direction targetDir = Direction.Invalid;

				// If no swipe detected, choose pattern based on target facing.
				if( noSwipeDetected )
				{
					// A short touch picks the pathable direction closest to the monster's current
					// bearing.
					targetDir = GetDefaultDirection( targetObj, occupant );
				}
				else
				{
					// Use swipe to determine which direction to target the target.
					targetDir = GetDirectionFromPoints( touchPosition, m_swipeStartPos, occupant, true );
					if( !CanPathTo( targetObj, m_currentLocation, targetDir ) )
					{
						// if we can't hit it in that pattern, use default dir
						targetDir = GetDefaultDirection( targetObj, occupant );
					}
				}

				if( targetObj != m_tempTarget )
				{
					m_monsterDataCache.AcquireTargetBehavior.UnHighlightTarget( m_tempTarget );
				}

				if( targetObj != m_swipeTarget )
				{
					m_monsterDataCache.AcquireTargetBehavior.UnHighlightTarget( m_swipeTarget );
				}

				m_tempTarget = targetObj;
				m_targetDataCache = m_tempTarget.GetComponent<DataCacheBehavior>();
				m_currentDirection = targetDir;
				m_currentLocation = null;

				Vector3 newTargetWorldPos = GetTargetWorldPosRaised();
				if( m_targetWorldPosForUI != newTargetWorldPos )
				{
					m_updatedTargetWorldPos = true;
					m_targetWorldPosForUI = GetTargetWorldPosRaised();
				}

				// If no direction is usable the target is unhighlighted and dropped, which sends
				// the gesture to HandleTap below.
				if( UpdateTargetingArrowPathingState() )
				{
					m_targetingArrowLastTime = Time.time;
				}
				else
				{
					m_monsterDataCache.AcquireTargetBehavior.UnHighlightTarget( targetObj );
					m_tempTarget = null;
				}
			}

			// The swipe target is consumed by this gesture whatever the outcome.
			m_swipeTarget = null;

			if( m_tempTarget != null )
			{
				// Nothing new is sent when the acquire behavior already holds this object in this
				// direction; only chain markers are cleared.
				if( m_monsterDataCache.AcquireTargetBehavior.TargetObject != m_tempTarget ||
					m_monsterDataCache.AcquireTargetBehavior.TargetDirection != m_currentDirection )
				{
					if( CanPathTo( m_tempTarget, m_currentLocation, m_currentDirection ) )
					{
						// we already have a target but it will no longer be used
						if( m_monsterDataCache.AcquireTargetBehavior.TargetObject == m_tempTarget &&
							m_monsterDataCache.AcquireTargetBehavior.TargetLocation != m_currentLocation &&
							m_monsterDataCache.AcquireTargetBehavior.TargetDirection != m_currentDirection )
						{
							m_monsterDataCache.AcquireTargetBehavior.SetTargetObject( null, null, Direction.Invalid, null );
						}

						#region Cache Direction
						TileOccupant targetTileOccupant = m_tempTarget.GetComponent<TileOccupant>();
						if( ShouldCacheDirection( targetTileOccupant ) )
						{
							targetTileOccupant.LastAttackedDirection = m_currentDirection;
						}
						#endregion Cache Direction

						#region Event
						SelectData selectData = new SelectData( m_tempTarget, m_currentDirection, m_currentLocation );
						EventParticipant eventParticipant = new EventParticipant();
						eventParticipant.AddData( selectData );
						m_monsterDataCache.EventMgr.NotifyEvent( Events.EVENT_ON_SELECT_OBJECT, eventParticipant );
						#endregion Event
					}
					// if there is a valid quadrant, that means that somewhere in their patter we are a valid target
					// but the pattern we just chose is invalid so do nothing
					else if( m_monsterDataCache.AcquireTargetBehavior.TargetDirection != Direction.Invalid )
					{
						TargetMarker.RemoveChainMarkers();
					}
					// no valid patterns mean there is no way to target this
					else
					{
						DiscardTarget();
					}
				}
				else
				{
					TargetMarker.RemoveChainMarkers();
				}
			}
			else
			{
				// Reached when the swipe target was dropped; m_swipeTarget is already null, so
				// HandleTap falls back to its own lookups.
				HandleTap( a_participant, Events.EVENT_HANDLE_TAP );
			}
		}
	}

	//--------------------------------------------------------------------------------
	// Interface functions
	//--------------------------------------------------------------------------------
	public void SetMovingTargetingRing( bool a_moving )
	{
		// Ring dragging needs a live, active target with data.
		if( m_tempTarget == null || !m_tempTarget.activeInHierarchy || m_targetDataCache == null || m_targetDataCache.ActorData.IsDead )
		{
			return;
		}

		if( a_moving == true && m_isMovingTargetingRing == false )
		{
			m_isMovingTargetingRing = true;
			m_targetChangedFromRing = false;

			// If the ring's target is not what the acquire behavior holds, that target is cleared
			// and the release is forced to send a selection.
			if( m_tempTarget != m_monsterDataCache.AcquireTargetBehavior.TargetObject )
			{
				m_monsterDataCache.AcquireTargetBehavior.SetTargetObject( null, null, Direction.Invalid, null );
				m_targetChangedFromRing = true;
			}

			m_monsterDataCache.AcquireTargetBehavior.HighlightTarget( m_tempTarget, false );

			// clear out the swipe target so it doesn't do the fireball if swiped
			m_swipeTarget = null;
		}
		else if( a_moving == false && m_isMovingTargetingRing == true )
		{
			m_isMovingTargetingRing = false;

			// Restarts both Update timers from the moment the drag ends.
			m_targetingArrowLastTime = Time.time;

			// send event so we can attack the enemy
			if( m_targetChangedFromRing )
			{
				EventParticipant eventParticipant = new EventParticipant();
				eventParticipant.AddData( new SelectData( m_tempTarget, m_currentDirection, m_currentLocation ) );
				m_monsterDataCache.EventMgr.NotifyEvent( Events.EVENT_ON_SELECT_OBJECT, eventParticipant );
			}
		}
	}

	public void OnTargetingArrowPressed()
	{
		// Null suspends both Update timers until something stores a time again.
		m_targetingArrowLastTime = null;
	}

	/// <summary>
	/// Switches the attack side chosen from the arrows; an unreachable side keeps the old direction
	/// but still refreshes the arrows.
	/// </summary>
	public void OnAttackFromDirection( Direction a_direction )
	{
		if( m_tempTarget == null ||
			a_direction == m_currentDirection ||
			a_direction == Direction.Invalid )
		{
			return;
		}

		if( CanPathTo( m_tempTarget, m_currentLocation, a_direction ) )
		{
			m_currentDirection = a_direction;
			TileOccupant targetTileOccupant = m_tempTarget.GetComponent<TileOccupant>();
			if( ShouldCacheDirection(targetTileOccupant) )
			{
				targetTileOccupant.LastAttackedDirection = m_currentDirection;
			}

			SelectData selectData = new SelectData( m_tempTarget, m_currentDirection, m_currentLocation );
			EventParticipant eventParticipant = new EventParticipant();
			eventParticipant.AddData( selectData );
			m_monsterDataCache.EventMgr.NotifyEvent( Events.EVENT_ON_SELECT_OBJECT, eventParticipant );
		}

		if( UpdateTargetingArrowPathingState() )
		{
			m_targetingArrowLastTime = Time.time;
		}
	}

	public void DisableTargeting()
	{
		// Clears selection and visuals like Update does for an invalid target; taps become moves
		// until EnableTargeting.
		m_targetingEnabled = false;
		RemoveTargetingArrow();
		m_monsterDataCache.AcquireTargetBehavior.RemoveTargetMarker( m_tempTarget );

		m_tempTarget = null;
		m_targetDataCache = null;
		m_isMovingTargetingRing = false;
	}

	public void OnDisableTargetingEvent( EventParticipant a_participant, Events a_events )
	{
		DisableTargeting();
	}

	public void EnableTargeting()
	{
		// Only reopens targeting; no previous selection is restored.
		m_targetingEnabled = true;
	}

	public void OnEnableTargetingEvent( EventParticipant a_participant, Events a_events )
	{
		EnableTargeting();
	}

	public void SetTarget( DataCacheBehavior a_objectDataCache )
	{
		// Sets the target without choosing a direction; m_currentDirection keeps its earlier
		// value.
		m_tempTarget = a_objectDataCache.gameObject;
		m_targetDataCache = a_objectDataCache;
		m_targetingArrowLastTime = Time.time;

		Vector3 newTargetWorldPos = GetTargetWorldPosRaised();
		if( m_targetWorldPosForUI != newTargetWorldPos )
		{
			m_updatedTargetWorldPos = true;
			m_targetWorldPosForUI = GetTargetWorldPosRaised();
		}
	}

	//--------------------------------------------------------------------------------
	// Non Interface Functions
	//--------------------------------------------------------------------------------
	GameObject FindTargetObjectAtPosition( Vector2 a_pos, bool a_useClosestToTap, List<ActorType> a_rayHitActorTypes, out Vector3? a_hitLocation )
	{
		GameObject targetedObject = null;
		a_hitLocation = null;

		Ray ray = MonsterClient.Instance.GameCamera.ScreenPointToRay( a_pos );

		Vector3? tapLocation = MousePositionToGroundPosition( a_pos );

		if( a_rayHitActorTypes != null )
		{
			// RaycastAll hits are unordered, so the best hit is chosen by explicit distance checks
			// below.
			RaycastHit[] hitInfoArray = Physics.RaycastAll( ray, 1000.0f, Constants.ACTOR_MASK | Constants.TARGETING_MASK | Constants.MOVEMENT_TRANSITION_MASK );
			if( hitInfoArray.Length > 0 )
			{
				GameObject closestTarget = null;
				RaycastHit? hittedFloor = null;

				foreach( RaycastHit hit in hitInfoArray )
				{
					GameObject hitObject = CoreObject.GetCoreObject( hit.collider.gameObject );
					if( hitObject &&
						hitObject != gameObject )
					{
						ActorData data = hitObject.GetComponent<ActorData>();

						if( data != null &&
							a_rayHitActorTypes.Contains( data.m_ActorType ) &&
							AcquireTargetBehavior.IsEnemy( m_monsterDataCache.TeamBehavior, hitObject ) )	//Validate that the tapped target is an enemy
						{
							// closest to the camera
							if( !a_useClosestToTap )
							{
								if( !hittedFloor.HasValue || hit.distance < hittedFloor.Value.distance )
								{
									closestTarget = hitObject;
									hittedFloor = hit;
								}
							}
							// closest to the tap
							else
							{
								// ok to do distance check since we have valid tap position already
								if( !hittedFloor.HasValue ||
									Vector3.Distance( hitObject.transform.position, tapLocation.Value ) < Vector3.Distance( tapLocation.Value, closestTarget.transform.position ) )
								{
									closestTarget = hitObject;
									hittedFloor = hit;
								}
							}
						}
					}
				}

				targetedObject = closestTarget;
				if( hittedFloor.HasValue )
				{
					// The reported point lies on the chosen target's collider, not on the ground.
					a_hitLocation = hittedFloor.Value.point;
				}
			}
		}

		// A miss also records the tap's ground point (or null), which HandleTap later uses for
		// movement.
		if( targetedObject == null )
		{
			m_tapLocation = tapLocation;
		}

		return targetedObject;
	}

	/// <summary>
	/// Casts only against COLLIDER_MASK and returns null when no ground is hit within 1000 units.
	/// </summary>
	public static Vector3? MousePositionToGroundPosition( Vector2 a_pos )
	{
		Vector3? pos = null;

		RaycastHit hit;
		Ray ray = MonoSingleton<BaseClient>.Instance.GameCamera.ScreenPointToRay( a_pos );
		if( Physics.Raycast( ray, out hit, 1000, Constants.COLLIDER_MASK ) )
		{
			pos = hit.point;
		}

		return pos;
	}

	public void SendMoveEvent( Vector3 a_movePosition, bool isHold )
	{
		// The tile map clamps the destination relative to the monster's current position before
		// the event is sent.
		a_movePosition = MonsterClient.Instance.TileMap.ClampMoveTo( gameObject.transform.position, a_movePosition );

		MoveData moveData = new MoveData();
		moveData.SetIsHold( isHold );
		moveData.SetTargetLocation( a_movePosition );
		EventParticipant eventParticipant = new EventParticipant();
		eventParticipant.AddData( moveData );
		m_monsterDataCache.EventMgr.NotifyEvent( Events.EVENT_MOVE, eventParticipant );

		// The first move of a session starts the game, as does the first arrow update.
		if( !MonsterClient.Instance.GameManager.IsGameStarted() )
		{
			// if this is your first move, start the game
			MonsterClient.Instance.GameManager.SetGameStarted( true );
		}
	}

	// we initially target an enemy at this pattern so we can start showing the arrows
	private Direction GetDefaultDirection( GameObject targetObject, TileOccupant occupant )
	{
		// Targets without a tile occupant have no direction.
		if( occupant == null )
		{
			return Direction.Invalid;
		}

		Direction defaultDirection = Direction.Invalid;
		float minDirection = float.PositiveInfinity;

		// toTarget is not normalized while the direction vectors are; with the monster 3 units
		// away along direction d, d scores (3-1)^2 = 4, a perpendicular one 9+1 = 10 and the
		// opposite 16, so the closest bearing wins among pathable directions.
		Vector3 toTarget = gameObject.transform.position - targetObject.transform.position;
		// Loops over the enum values 0 to 7 as the eight directions.
		for( int i = 0; i < 8; ++i )
		{
			Direction currentDirection = (Direction)i;
			float directionDiff = (toTarget - m_tileMap.GetDirectionVector( currentDirection ).normalized).sqrMagnitude;
			if( CanPathTo( targetObject, null, currentDirection ) )
			{
				if( defaultDirection == Direction.Invalid || directionDiff < minDirection )
				{
					defaultDirection = currentDirection;
					minDirection = directionDiff;
				}
			}
		}

		return defaultDirection;
	}

	private bool ShouldCacheDirection( TileOccupant occupant )
	{
		// Multi-tile buildings get their direction from attack points, so only single-tile
		// occupants store it.
		return occupant && occupant.Template.IsMultiTile == false;
	}

	private bool CanPathTo( GameObject target, Vector3? targetLocation, Direction attackDirection )
	{
		// The standing spot is the target (or chosen tile) position plus the move behavior's
		// offset for that direction.
		Vector3 pos = (targetLocation == null ? target.transform.position : targetLocation.Value) + m_monsterDataCache.MoveBehavior.GetTargetDirectionOffset( attackDirection );
		return CanPathTo( gameObject.transform.position, pos );
	}

	private bool CanPathTo( Vector3 a_currentPosition, Vector3 a_targetPosition )
	{
		// Navigation is tested on the quad for the movement layer of
		// MonsterClient.Instance.MonsterDataCache.
		return m_tileMap.CanNavigateBetween(MonsterClient.Instance.TileMap.GetQuad(MonsterClient.Instance.MonsterDataCache.MoveBehavior.ActiveMovementLayer), a_currentPosition, a_targetPosition);
	}

	private void DiscardTarget()
	{
		// Keeps m_tempTarget; only the marker and chosen tile location are dropped.
		m_monsterDataCache.AcquireTargetBehavior.RemoveTargetMarker( m_tempTarget );
		m_currentLocation = null;
	}

	private void HandleMultiTileTargeting( TileOccupant a_occupant, Vector3 a_hitLocation, bool a_limitToCurrentTile )
	{
		// Needs an existing selection and a multi-tile template; otherwise the current direction
		// and location are left as they are.
		if( !m_tempTarget )
		{
			return;
		}

		if( !a_occupant || !a_occupant.Template || !a_occupant.Template.IsMultiTile )
		{
			return;
		}

		#region New Bruteforce Target
		Vector3? closestAttackPointFromHit = null;
		TileOccupant.AttackPointInfo newAttackPointInfo = default( TileOccupant.AttackPointInfo );
		float minDistance = float.MaxValue;

		// Each attack point's own tile is stepped one tile forward along its direction to find
		// where the monster would stand; the reachable standing tile nearest the monster wins.
		foreach( KeyValuePair<Vector3, TileOccupant.AttackPointInfo> attackPointPair in a_occupant.m_attackPoints )
		{
			Vector3 currentAttackPoint = attackPointPair.Key;
			TileOccupant.AttackPointInfo attackPointInfo = attackPointPair.Value;
			Direction attackDirection = attackPointInfo.Direction;

			TileCoord attackTileCoord = m_tileMap.GetAdjacent( attackPointPair.Value.TargetTile.Coord, attackDirection, DirectionModification.Forward, 1 );
			Vector3 attackTileCenter = m_tileMap.Template.GetTileCenter( attackTileCoord );

			if( CanPathTo( transform.position, attackTileCenter ) )
			{
				float currentDistance = Vector3.Distance( attackTileCenter, transform.position );
				if( currentDistance < minDistance )
				{
					minDistance = currentDistance;
					closestAttackPointFromHit = currentAttackPoint;
					newAttackPointInfo = attackPointPair.Value;
				}
			}
		}
		#endregion New Bruteforce Target

		// The closest attack point should always be cached
		if( (closestAttackPointFromHit != null && newAttackPointInfo.TargetTile != null))
		{
			m_currentDirection = newAttackPointInfo.Direction;
			// The location is the center of the attacked tile, and the ring moves there without
			// the raised Y offset.
			m_currentLocation = m_tileMap.Template.GetTileCenter(newAttackPointInfo.TargetTile.Coord);
			
			Vector3 newTargetWorldPos = m_currentLocation.Value;
			if( m_targetWorldPosForUI != newTargetWorldPos )
			{
				m_updatedTargetWorldPos = true;
				m_targetWorldPosForUI = m_currentLocation.Value;
			}

			if( UpdateTargetingArrowPathingState() )
			{
				m_targetingArrowLastTime = Time.time;
			}
		}
	}

	private Direction GetDirectionFromPoints( Vector2 a_point1, Vector2 a_point2, TileOccupant occupant, bool a_reverse = false )
	{
		if( occupant == null )
		{
			return Direction.Invalid;
		}

		// pDiff points from the second point to the first, here from swipe start to swipe end.
		Vector2 pDiff = a_point1 - a_point2;

		// Get Angle_origin
		float angle_origin = (pDiff.x < 0) ?
			360 - Vector2.Angle( new Vector2( 0, 1 ), pDiff ) :
			Vector2.Angle( new Vector2( 0, 1 ), pDiff );

		// Get Angle_cam
		var angle_cam = MonoSingleton<BaseClient>.Instance.GameCamera.transform.rotation.eulerAngles.y;

		// Get Angle_relate
		var angle_relate = (angle_origin + angle_cam) % 360;

		// Snap to Direction
		int snappedAngle = (int)(angle_relate / 45 + 0.5f) * 45 % 360;
		Direction snappedDirection = (Direction)(snappedAngle / 45);

		if( a_reverse )
		{
			snappedDirection = snappedDirection.Reverse();
		}

		return snappedDirection;
	}

	private Vector3 GetTargetWorldPosRaised()
	{
		if( m_tempTarget == null )
		{
			// With no target the zero vector is returned.
			return Vector2.zero;
		}

		Vector3 targetPos = m_tempTarget.transform.position;
		// Raises the anchor by the sector's Y offset so the ring sits above the target.
		float yWorldOffset = MonsterClient.Instance.SectorConstants.m_2DTargetingYWorldOffset;
		Vector3 workTargetPos = new Vector3( targetPos.x, targetPos.y + yWorldOffset, targetPos.z );
		return workTargetPos;
	}

	private bool UpdateTargetingArrowPathingState()
	{
		// Reset to zero so the caller must store Time.time on success; otherwise Update measures
		// from zero and the timers expire once Time.time exceeds them.
		m_targetingArrowLastTime = 0;

		bool foundValidDirection = false;

		for( int i = 0; i < 8; ++i )
		{
			Direction currentDirection = (Direction)i;
			bool canTargetFromDirection = CanPathTo( m_tempTarget, m_currentLocation, currentDirection );
			bool? isValidDirection = null;

			// The current direction is shown as selected even if it is not pathable; other
			// pathable directions are shown as available, and unreachable ones get null.
			if( currentDirection == m_currentDirection )
			{
				isValidDirection = true;
			}
			else if( canTargetFromDirection )
			{
				isValidDirection = false;
			}

			if( isValidDirection != null )
			{
				// Returns false only when no looped direction equals m_currentDirection and none
				// is pathable.
				foundValidDirection = true;
			}

			MonsterClient.Instance.MonsterActorView.SetTargetingArrowState( currentDirection, isValidDirection );
		}

		// Chain markers are placed for the current choice before the result is returned, whatever
		// it is.
		m_monsterDataCache.AcquireTargetBehavior.PlaceChainMarkers( m_tempTarget, m_currentLocation, m_currentDirection, null);
		if( MonsterClient.Instance.GameManager.IsGameStarted() == false )
		{
			MonsterClient.Instance.GameManager.SetGameStarted( true );
		}

		return foundValidDirection;
	}

	private void UpdateTargetingArrowPosition()
	{
		// Only buildings get the on-screen ring.
		if( m_tempTarget == null ||
			!m_tempTarget.CompareTag( Constants.TAG_BUILDING ) )
		{
			return;
		}

		// Projected every frame so the ring follows the target as the camera moves.
		Vector2 screenTargetPos = (Vector2)MonoSingleton<BaseClient>.Instance.GameCamera.WorldToScreenPoint( m_targetWorldPosForUI );

		//Place the targeting rings
		MonsterClient.Instance.MonsterActorView.PlaceTargetingRing( screenTargetPos );

		if( m_updatedTargetWorldPos == true )
		{
			AudioManager.Instance().Play( "UI_BuildingTarget_Reticle" );
			m_updatedTargetWorldPos = false;
		}
	}

	private void RemoveTargetingArrow()
	{
		// Guards let this run from DisableTargeting or Update when the view is missing.
		if( MonsterClient.Instance != null &&
			MonsterClient.Instance.MonsterActorView != null )
		{
			MonsterClient.Instance.MonsterActorView.RemoveTargetingArrow();
		}
	}

	private bool IsSwipe( Vector2 a_start, Vector2 a_end )
	{
		float distance = Vector2.Distance( a_start, a_end );
		// Pixels are converted to inches with the screen DPI: 200 pixels at 400 DPI is 0.5 inches,
		// a swipe only if the minimum is below 0.5.
		float inches = distance / MonsterClient.Instance.CurrentDPI;
		return inches > MonsterClient.Instance.SectorConstants.m_targetingSwipeMinDistance;
	}

	private void PrintActorTypeList( List<ActorType> a_list )
	{
		if( a_list == null )
		{
			return;
		}

		StringBuilder sb = new StringBuilder();
		sb.Append( "ActorType List" );
		foreach( ActorType type in a_list )
		{
			sb.Append( type + " ; " );
		}
	}

	void OnDrawGizmos()
	{
		// Editor-only aid showing the last untargeted tap point with the search radius.
		if( m_tapLocation != null )
		{
			Gizmos.DrawWireSphere( m_tapLocation.Value, Constants.TARGET_SEARCH_RADIUS );
		}
	}
}
