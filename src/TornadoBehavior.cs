/*
 * Captures objects into a spinning tornado, then sinks them and kills them. AddObject disables an
 * object's ability, targeting, attack and movement behaviors, parents it to a separate root kept
 * m_fHeight above the owner, places it at m_fRadius, and starts a suck timer. Update moves the
 * root, spins captured objects around the owner and moves sinking ones. When the suck timer fires,
 * the object moves to the sinking list with its colliders off and a draw-down timer starts. When
 * that timer fires, the object's behaviors and colliders are restored and it is killed. Timer ids
 * are kept in two lists, so disabling, destroying or jettisoning can cancel them and callbacks
 * ignore ids that are no longer tracked.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class TornadoBehavior : MonoBehaviour
{
	/// <summary>
	/// Height of the capture ring above the owner. It is also the arc height of the jettison jump.
	/// </summary>
	public float m_fHeight = 20.0f;
	public float m_fRadius = 20.0f;
	/// <summary>
	/// Degrees per second, because RotateAround takes an angle in degrees.
	/// </summary>
	public float m_fRotationalSpeed = 300.0f;
	public float m_fTimeRotating = 3.0f;
	public float m_fDrawDownSpeed = 10.0f;
	public float m_fDrawDownTime = 2.0f;
	public float m_fJettisonSpeed = 75.0f;
	/// <summary>
	/// Jettison duration is distance divided by speed, for example 200 / 75 ≈ 2.67 s. It stays 0
	/// when the speed is not positive.
	/// </summary>
	public float m_fJettisonDistance = 200.0f;
	public bool m_bIgnoreQuadOnJettison = true;
	public bool m_bRotateClockwise = true;
	/// <summary>
	/// Taken from the owner's local up in Start, while m_vRootOffset always uses world Y.
	/// </summary>
	protected Vector3 m_vUpVector;
	/// <summary>
	/// A separate scene object rather than a child of the owner. Update moves it each frame and
	/// OnDestroy destroys it.
	/// </summary>
	protected Transform m_tornadoRoot = null;
	protected Vector3 m_vRootOffset;
	protected float m_fJettisonTime = 0.0f;
	
	protected List< Transform > m_rotatingTransformList = new List< Transform >();
	protected List< Transform > m_sinkingTransformList = new List< Transform >();
	protected List< int > m_suckTimerIdList = new List< int >();	
	protected List< int > m_killTimerIdList = new List< int >();	
	
	/// <summary>
	/// Set in Awake, and set again in Start if it is still missing.
	/// </summary>
	protected Transform MyTransform { get; set; } //cache my transform, it's a very expensive thing to get!
	
	protected Transform debugTransform { get; set; }
	
	public void Awake ()
	{
		SetTransform();
		SetTornadoRoot();
	}
	
	public void Start()
	{
		if (!MyTransform)
		{
			SetTransform();
		}
		
		if (!m_tornadoRoot)
		{
			SetTornadoRoot();
		}
			
		m_vUpVector = MyTransform.up * m_fHeight;
		
		m_vRootOffset = new Vector3( 0.0f, m_fHeight, 0.0f );
		if (m_fJettisonSpeed > 0.0f)
		{
			m_fJettisonTime = m_fJettisonDistance / m_fJettisonSpeed;
		}
		
		// Only monster-tagged tornadoes listen for swap events. OnDestroy checks the same tag to
		// unregister.
		if (gameObject.CompareTag( Constants.TAG_MONSTER ))
		{
			MonsterClient.Teleporter_RegisterForEvent(Events.EVENT_ON_MONSTER_SWAP, OnSwapEvent);
		}
	}
	
	public void OnDestroy()
	{
		//clean-up
		MyTransform = null;
		ClearRotatingObjects();
		ClearSinkingObjects();
		KillTimers();
		
		if ((m_tornadoRoot) && (m_tornadoRoot.gameObject))
		{
			GameObject.Destroy( m_tornadoRoot.gameObject );
		}
		
		if (gameObject.CompareTag( Constants.TAG_MONSTER ))
		{
			MonsterClient.Teleporter_UnregisterEvent(Events.EVENT_ON_MONSTER_SWAP, OnSwapEvent);
		}
	}
	
	/// <summary>
	/// Disabling kills every held object and cancels all pending timers, so nothing stays captured
	/// across a disable.
	/// </summary>
	void OnDisable()
	{
		ClearRotatingObjects();
		ClearSinkingObjects();
		KillTimers();
	}
	
	// Update is called once per frame
	public void Update()
	{
		if (!m_tornadoRoot)
		{
			return;
		}
		
		// Captured objects are children of the root, so moving it carries them along with the
		// owner.
		m_tornadoRoot.position = MyTransform.position + m_vRootOffset;
		
		if (m_rotatingTransformList.Count > 0)
		{
			foreach (Transform transform in m_rotatingTransformList)
			{
				if (m_bRotateClockwise)
				{
					transform.RotateAround( MyTransform.position, Vector3.up, m_fRotationalSpeed * Time.deltaTime );
				}
				else
				{
					// Rotating about Vector3.down reverses the spin direction.
					transform.RotateAround( MyTransform.position, Vector3.down, m_fRotationalSpeed * Time.deltaTime );
				}
			}
		}
		
		if (m_sinkingTransformList.Count > 0)
		{
			foreach (Transform transform in m_sinkingTransformList)
			{
				Vector3 newDir;
				Vector3 vectorFromThisToItem = MyTransform.position - transform.position;
				// The vector runs from the item to the owner. A negative dot with up means the
				// item is above the owner. Example: owner at the origin with up = Y and item at
				// (20,20,0) gives a dot of -20, so the item moves toward the owner. Once it is
				// below, it moves away from the owner, further downward.
				float vectorDirection = Vector3.Dot( MyTransform.up, vectorFromThisToItem );
				
				if (vectorDirection < 0.0f)
				{
					newDir = (MyTransform.position - transform.position).normalized;
				}
				else if (vectorDirection == 0.0f)
				{
					newDir = -MyTransform.up;
				}
				else
				{
					newDir = (transform.position - MyTransform.position).normalized;
				}
				
				// The move is in world space at m_fDrawDownSpeed units per second.
				transform.Translate( newDir * Time.deltaTime * m_fDrawDownSpeed, Space.World );
			}
		}
	}
	
	public void AddObject( GameObject a_object )
	{
		// Only the rotating list is checked, so an object already spinning is not added twice.
		if ((a_object) && !m_rotatingTransformList.Contains( a_object.transform ))
		{
			Vector3 radiusVec = MyTransform.position - a_object.transform.position;
			// The offset points from the object toward the owner, so the object lands on the far
			// side. Example: owner at the origin, object at (10,0,0), radius and height 20 with up
			// = Y gives (-20,20,0). An object exactly at the owner's position lands on the axis.
			Vector3 tornadoAddingPosition = MyTransform.position + m_vUpVector + ( radiusVec.normalized * m_fRadius );
			ToggleBehaviors( a_object, false );
			
			a_object.transform.parent = m_tornadoRoot;
			a_object.transform.position = tornadoAddingPosition;
			
			m_rotatingTransformList.Add( a_object.transform );
			// The timer carries the object as its data, so OnTimerExpire knows which object to
			// move to the sinking list.
			int addTimerId = TimerWheel.sm_Instance.AddTimer( m_fTimeRotating, false, false, OnTimerExpire, a_object );
			m_suckTimerIdList.Add( addTimerId );
		}
	}
	
	protected void ClearRotatingObjects()
	{
		if (m_rotatingTransformList.Count > 0)
		{
			foreach (Transform transform in m_rotatingTransformList)
			{
				if (transform)
				{
					ToggleBehaviors(transform.gameObject, true);
					DestroyObject destroyObject = transform.gameObject.GetComponent<DestroyObject>();
					if (destroyObject)
					{
						destroyObject.DelayDestroyOverride = 0.0f;
					}
					
					// The kill is credited to the client's current monster, while OnSinkComplete
					// credits this tornado's object.
					MonsterClientUtility.KillObject(MonsterClient.Instance.CurrentMonster.gameObject, transform.gameObject, true);
				}
			}
		}
		
		m_rotatingTransformList.Clear();
	}
	
	protected void ClearSinkingObjects()
	{
		if (m_sinkingTransformList.Count > 0)
		{
			foreach (Transform transform in m_sinkingTransformList)
			{
				if (transform)
				{
					ToggleBehaviors(transform.gameObject, true);
					// Sinking objects had their colliders turned off in OnTimerExpire, so they are
					// turned back on before the kill.
					MonsterClientUtility.ToggleColliders(transform.gameObject, true);
					DestroyObject destroyObject = transform.gameObject.GetComponent<DestroyObject>();
					if (destroyObject)
					{
						destroyObject.m_delayDestroy = 0.0f;
					}
					
					MonsterClientUtility.KillObject(MonsterClient.Instance.CurrentMonster.gameObject, transform.gameObject, true);
				}
			}
		}
		
		m_sinkingTransformList.Clear();
	}
	
	protected void KillTimers()
	{
		if (m_suckTimerIdList.Count > 0)
		{
			foreach (int timerId in m_suckTimerIdList)
			{
				TimerWheel.sm_Instance.KillTimer( timerId );
			}
		}
		
		if (m_killTimerIdList.Count > 0)
		{
			foreach (int timerId in m_killTimerIdList)
			{
				TimerWheel.sm_Instance.KillTimer( timerId );
			}
		}
		
		m_suckTimerIdList.Clear();
		m_killTimerIdList.Clear();
	}
	
	public void JettisonObjects()
	{
		if (m_rotatingTransformList.Count > 0)
		{
			foreach (Transform transform in m_rotatingTransformList)
			{
				GameObject gameObject = transform.gameObject;
				// Crossing up with the radial vector gives a horizontal tangent. This direction
				// does not depend on m_bRotateClockwise.
				Vector3 jettisonDirection = Vector3.Cross( Vector3.up, transform.position - MyTransform.position ).normalized;
				jettisonDirection.y = 0.0f;	// Don't want it to move in the y direction
				
				transform.parent = null;	// Remove the transform/gameobject from the tornado
				DataCacheBehavior cacheBehavior = gameObject.GetComponent<DataCacheBehavior>();
				// Objects without a DataCacheBehavior are only unparented and dropped from the
				// list. They are not moved or killed here.
				if (cacheBehavior)
				{
					Vector3 jettisonLocation = transform.position + (jettisonDirection * m_fJettisonDistance);
					cacheBehavior.MoveBehavior.enabled = true;
					cacheBehavior.MoveBehavior.Reset();
					if (m_bIgnoreQuadOnJettison)
					{
						cacheBehavior.MoveBehavior.IgnoreQuad = true;
					}
					// The jump uses m_fJettisonTime as its duration and m_fHeight as its arc
					// height. OnJettisonEnd restores the object and kills it on landing.
					cacheBehavior.MoveBehavior.JumpTo( jettisonLocation, m_fJettisonTime, m_fHeight, 0.0f, OnJettisonEnd );
				}
			}
			
			m_rotatingTransformList.Clear();
		}
		
		// Cancelling timers here stops suck timers from firing for objects already thrown. Sinking
		// objects are then killed immediately rather than waiting for their draw-down timers.
		KillTimers();
		ClearSinkingObjects();
	}
	
	protected void OnTimerExpire( TimerWheel.Timer a_timer )
	{
		// The id check ignores timers that were cancelled or already handled.
		if ((a_timer != null) && (m_suckTimerIdList.Contains( a_timer.m_nTimerID )))
		{
			m_suckTimerIdList.Remove( a_timer.m_nTimerID );
			
			GameObject gameObject = a_timer.m_dataObject as GameObject;
			if (gameObject)
			{
				Transform transform = gameObject.transform;
				if (transform)
				{
					m_rotatingTransformList.Remove( transform );
					// Colliders stay off for the whole draw-down.
					MonsterClientUtility.ToggleColliders( gameObject, false );
					m_sinkingTransformList.Add( transform );
					int drawDownTimerId = TimerWheel.sm_Instance.AddTimer( m_fDrawDownTime, false, false, OnSinkComplete, gameObject );
					m_killTimerIdList.Add( drawDownTimerId );
				}
			}
		}
	}
	
	protected void OnSinkComplete( TimerWheel.Timer a_timer )
	{
		if ((a_timer != null) && (m_killTimerIdList.Contains( a_timer.m_nTimerID )))
		{
			m_killTimerIdList.Remove( a_timer.m_nTimerID );
			
			GameObject gameObject = a_timer.m_dataObject as GameObject;
			
			if (gameObject)
			{
				m_sinkingTransformList.Remove( gameObject.transform );
				ToggleBehaviors(gameObject, true);
				MonsterClientUtility.ToggleColliders( gameObject, true );
				// The kill is credited to this tornado's own game object.
				MonsterClientUtility.KillObject( base.gameObject, gameObject, true );
			}
		}
	}
	
	protected void SetTornadoRoot()
	{
		GameObject tornadoRootObject = new GameObject("TornadoRoot");
		m_tornadoRoot = tornadoRootObject.transform;
	}
	
	protected void SetTransform()
	{
		MyTransform = transform;
	}
	
	/// <summary>
	/// Any movement in progress is stopped before the move behavior is toggled, in both the disable
	/// and the re-enable case.
	/// </summary>
	protected void ToggleBehaviors( GameObject a_object, bool a_bToggleState )
	{
		if (a_object)
		{
			DataCacheBehavior cacheBehavior = a_object.GetComponent<DataCacheBehavior>();
			if (cacheBehavior)
			{
				if (cacheBehavior.AbilityBehavior)
				{
					cacheBehavior.AbilityBehavior.enabled = a_bToggleState;
				}
				
				if (cacheBehavior.AcquireTargetBehavior)
				{
					cacheBehavior.AcquireTargetBehavior.enabled = a_bToggleState;
				}

				if (cacheBehavior.AttackActionBehavior)
				{
					cacheBehavior.AttackActionBehavior.enabled = a_bToggleState;
				}
				
				if (cacheBehavior.MoveBehavior)
				{
					if (cacheBehavior.MoveBehavior.IsMoving())
					{
						cacheBehavior.MoveBehavior.Stop();
					}
						
					cacheBehavior.MoveBehavior.enabled = a_bToggleState;
				}
			}
		}
	}
	
	protected void OnJettisonEnd( GameObject a_movingObject, object a_dataObject = null, bool newLocation = false, DamageActionTypes damageActionType = DamageActionTypes.DAT_DEATH )
	{
		if (a_movingObject)
		{
			ToggleBehaviors( a_movingObject, true );
			if (m_bIgnoreQuadOnJettison)
			{
				MoveToBehavior moveBehavior = a_movingObject.GetComponent< MoveToBehavior >();
				if (moveBehavior)
				{
					// Undoes the IgnoreQuad set in JettisonObjects before the object is killed.
					moveBehavior.IgnoreQuad = false;
				}
			}
			
			MonsterClientUtility.KillObject( gameObject, a_movingObject, true );
		}
	}
	
	protected void OnSwapEvent( EventParticipant a_participant, Events a_event )
	{
		if (a_participant != null)
		{
			MonsterSwapData swapData = a_participant.GetDataByType< MonsterSwapData >();
			
			// Jettisons only when this object is the monster being swapped out.
			if ((swapData != null) && (swapData.NewMonster != gameObject) && (swapData.PreviousMonster == gameObject))
			{
				JettisonObjects();
			}
		}
	}
	
	void OnDrawGizmos()
	{
	}
}
