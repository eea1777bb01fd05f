using UnityEngine;
using Logger = Platform.Logging.Logger;

/// <summary>
/// Camera rig placed zoom units up and zoom units back along -x from the followed point. A
/// TweenPosition on the same object drives transitions, and follow logic pauses while that tween is
/// enabled.
/// </summary>
public class FollowCamera : MonoBehaviour {
	private static string SUBSYSTEM = "FollowCamera";

	[System.Serializable]
	public class CameraSettings {
		public bool m_overrideGlobalCameraSettings = false; // Indicate whether the settings in this camera settings is to be applied or the global camera settings.
		public FollowMode m_followMode;
		public float m_cameraBufferLeft = 0;								// manual correction for bounding the camera (left is defined as the left of the camera when viewed in-game 
		public float m_cameraBufferRight = 0;								// manual correction for bounding the camera (right is defined as the right of the camera when viewed in-game 
		public float m_cameraBufferTop = 0;									// manual correction for bounding the camera (top is defined as the top of the camera when viewed in-game 
		public float m_cameraBufferBottom = 0;								// manual correction for bounding the camera (bottom is defined as the bottom of the camera when viewed in-game 
		public Vector3 m_cameraRotation = new Vector3(0f, 180f, 12f);       //x, y, z values of camera rotation. These will be referenced in updates only at startup. Changes after will actually start immediate rotation.

		public float m_minZoomValue = 30f;
		/// <summary>
		/// Hard limits applied during a pinch; m_minZoomValue/m_maxZoomValue are enforced only
		/// after the pinch, in Locked mode or on recenter.
		/// </summary>
		public float m_minMinZoomValue = 30f; // what the closest zoom level can be
		public float m_maxZoomValue = 150f; // a little past mno_level, 150 looks a little more zoomed out
		public float m_maxMaxZoomValue = 150f; // a little past mno_level, 150 looks a little more zoomed out
		public float m_defaultZoomValue = 150f;
		/// <summary>
		/// Equal and opposite x and y keep x + y constant while zooming, so the rig keeps its
		/// offset from the followed point.
		/// </summary>
		public Vector3 m_zoomMultiplier = new Vector3(-.1f, .1f, 0f);

		public bool m_freeCam = true;
		public bool m_inertia = true;
		public float m_inertiaScale = 1.0f;
		public float m_inertiaAttenuation = 0.982f;
		public float m_inertialDeadzone = 5f;
	} // CameraSettings

	public enum FollowMode {
		Locked,
		Panning,
		Dynamic,
	} // FollowMode

	private float m_inertialCutoff = 0.01f;

	public Vector3 m_targetPosition = Vector3.zero;
	public float m_panSpeed = 10f;

	public GameObject TargetObject;
	public FollowMode m_followMode;
	private Transform thisTransform;
	public float m_shiftHeight;
	public float m_shiftWidth;
	public float m_shiftEaseEdgePct; // % close to edge before the camera starts easing
	public float m_shiftMultiplier = 1f;
	public float m_targetWaitTimeToRecenter = 3f;
	public float m_returnTimeout = 1f;
	/// <summary>
	/// NaN means no position recorded yet; the first Dynamic frame snaps to the target instead of
	/// easing.
	/// </summary>
	private Vector3 m_lastTargetPosition = new Vector3(float.NaN, float.NaN, float.NaN);
	private Vector3 m_lastVelocity = new Vector3(0f, 0f, 0f);
	private float m_lastTargetMoveTime;
	private bool m_hasMoved = false;
	private bool m_bInitialized = false;
	/// <summary>
	/// Zero extents mean the bounds are not built yet; LateUpdate keeps retrying until the tile map
	/// and its template exist.
	/// </summary>
	private Bounds m_tileBounds = new Bounds();

	public bool StopCameraForInput { get; set;}

	// Allow for external toggling of enabling pinch
	private int m_pinchLockCounter = 0;

	public float m_currentZoomValue;
	private CameraSettings m_currentSettings;
	public CameraSettings Settings { 
		get {
			return m_currentSettings;
		}
	}

	private bool m_isPanning = false;
	public bool IsPanning { 
		get {
			return m_isPanning;
		}
	}
	private bool m_isZooming = false;
	/// <summary>
	/// When true, the rig is not locked to the target in Locked mode, and running tweens are not
	/// re-aimed at it.
	/// </summary>
	public bool m_freeCam = false;
	private Vector3? m_dragGroundStartPos = null;
	private float m_lastUpdateTime;
	private TweenPosition m_tweenPos;

	/// <summary>
	/// Requires a TweenPosition on this object. It is disabled so it does not play on load.
	/// </summary>
	void Awake(){
		thisTransform = transform;
		m_tweenPos = GetComponent<TweenPosition>();
		m_tweenPos.enabled = false;
	}

	void Start() {
		if (!Initialize()) {
			Logger.LogError(SUBSYSTEM, "Failed to Initialize");
			return;
		}
	} // Start
	
	private bool Initialize() {
		if (MonsterClient.Instance.ClientConstants == null) {
			Logger.LogError(SUBSYSTEM, "ClientConstants is null. Cannot grab camera settings");
			return false;
		}
		m_currentSettings = MonsterClient.Instance.ClientConstants.m_sectorCameraSettings;
		m_currentZoomValue = m_currentSettings.m_defaultZoomValue;
		m_bInitialized = true;
		return true;
	}

	void LateUpdate () {
		// Nothing else runs until settings are available; this retries every frame.
		if (!m_bInitialized) {
			Initialize();
			return;
		}

		// Code to Calculate BG Tile Bounds
		if (m_tileBounds.extents == Vector3.zero) {
			GameTileMap tileMap = MonsterClient.Instance.TileMap;
			if (tileMap != null && tileMap.Template != null) {
				// Template height runs along world z and width along x. A 40 by 20 map of 2-unit
				// tiles gives extents (40, 0, 20).
				float z = tileMap.Template.m_height * tileMap.TileSize;
				float x = tileMap.Template.m_width * tileMap.TileSize;
				m_tileBounds = new Bounds();
				m_tileBounds.center = tileMap.Template.Center;
				m_tileBounds.extents = new Vector3(x / 2.0f, 0f, z / 2.0f);
			}
		}

		if (m_tweenPos && m_tweenPos.enabled == true) {
			if (!m_freeCam && TargetObject) {
				// Re-aims the running tween at the target's current position so the transition
				// ends on it.
				m_tweenPos.to = new Vector3(TargetObject.transform.position.x-m_currentZoomValue, m_currentZoomValue, TargetObject.transform.position.z);
			}
			if (MonsterClient.Instance != null && MonsterClient.Instance.GameManager != null && MonsterClient.Instance.GameManager.IsGameStarted()) {
				// Recorded so Dynamic mode eases from here after the tween instead of treating the
				// tween's travel as target movement.
				m_lastTargetPosition = thisTransform.position;
			}
			return;
		}

		switch(m_followMode) {
			case FollowMode.Dynamic:
			{
				if (TargetObject == null) {
					return;
				}

				if (float.IsNaN(m_lastTargetPosition.x)) {
					thisTransform.position = new Vector3(TargetObject.transform.position.x - m_currentZoomValue, m_currentZoomValue, TargetObject.transform.position.z);
					m_lastTargetPosition = thisTransform.position;
					return;
				}

				m_targetPosition = new Vector3(TargetObject.transform.position.x - m_currentZoomValue, m_currentZoomValue, TargetObject.transform.position.z);
				float targetLerpX = m_targetPosition.x - m_lastTargetPosition.x;
				float targetLerpZ = m_targetPosition.z - m_lastTargetPosition.z;
				// Moves of 0.1 units or less per axis are ignored. Because m_lastTargetPosition is
				// not updated for them, slow motion builds up until it crosses the threshold.
				if (Mathf.Abs(targetLerpX) > .1 || Mathf.Abs(targetLerpZ) > .1) {
					m_lastTargetMoveTime = Time.time;
					m_hasMoved = true;

					// apply the camera movement based on the players last update
					// if the player is going to go outside the shift area, slowly start moving the camera toward that point

					float nextTransformX = thisTransform.position.x + targetLerpX*m_shiftMultiplier;
					// Ease zone on x starts at (1 - m_shiftEaseEdgePct) of m_shiftHeight from the
					// target; z uses m_shiftWidth the same way. With shift 10 and pct 0.2, easing
					// starts 8 units out and the hard limit is 10.
					if (nextTransformX > m_targetPosition.x + m_shiftHeight*(1f - m_shiftEaseEdgePct)) {
						// see if our lerped position is going toward the edge of the area or away from it
						if (nextTransformX - thisTransform.position.x > 0f) {
							float edgeValue = m_targetPosition.x + m_shiftHeight;
							float easeValue = m_targetPosition.x + m_shiftHeight*(1f - m_shiftEaseEdgePct);
							// how close waaay are we from the edge?
							float valuePct = (nextTransformX - easeValue)/(edgeValue - easeValue);
							// never let the camera move all the way
							if (valuePct > .9f) {
								valuePct = .9f;
							}
							// do a smooth step between the lerp position and the edge
							nextTransformX = Mathf.Lerp(thisTransform.position.x+targetLerpX, nextTransformX, 1f - valuePct);
							// don't let it go all the way
							if (nextTransformX > m_targetPosition.x + m_shiftHeight) {
								nextTransformX = m_targetPosition.x + m_shiftHeight;
							}
						}
					} else if (nextTransformX < m_targetPosition.x - m_shiftHeight*(1f - m_shiftEaseEdgePct)) {
						// see if our lerped position is going toward the edge of the area or away from it
						if (nextTransformX - thisTransform.position.x < 0f) {
							float edgeValue = m_targetPosition.x - m_shiftHeight;
							float easeValue = m_targetPosition.x - m_shiftHeight*(1f - m_shiftEaseEdgePct);
							// how close waaay are we from the edge?
							float valuePct =  (nextTransformX - easeValue)/(edgeValue - easeValue);
							// never let the camera move all the way
							if (valuePct > .9f) {
								valuePct = .9f;
							}
							// do a smooth step between the lerp position and the edge
							nextTransformX = Mathf.Lerp(thisTransform.position.x+targetLerpX, nextTransformX, 1f - valuePct);
							// don't let it go all the way
							if (nextTransformX < m_targetPosition.x - m_shiftHeight) {
								nextTransformX = m_targetPosition.x - m_shiftHeight;
							}
						}
					}

					float nextTransformZ = thisTransform.position.z + targetLerpZ*m_shiftMultiplier;
					if (nextTransformZ > m_targetPosition.z + m_shiftWidth*(1f - m_shiftEaseEdgePct)) {
						// see if our lerped position is going toward the edge of the area or away from it
						if (nextTransformZ - thisTransform.position.z > 0f) {
							float edgeValue = m_targetPosition.z + m_shiftWidth;
							float easeValue = m_targetPosition.z + m_shiftWidth*(1f - m_shiftEaseEdgePct);
							// how close waaay are we from the edge?
							float valuePct = (nextTransformZ - easeValue)/(edgeValue - easeValue);
							// never let the camera move all the way
							if (valuePct > .9f) {
								valuePct = .9f;
							}
							// do a smooth step between the lerp position and the edge
							nextTransformZ = Mathf.SmoothStep(thisTransform.position.z+targetLerpZ, nextTransformZ, 1f - valuePct);
							// don't let it go all the way
							if (nextTransformZ > m_targetPosition.z + m_shiftWidth) {
								nextTransformZ = m_targetPosition.z + m_shiftWidth;
							}
						}
					} else if (nextTransformZ < m_targetPosition.z - m_shiftWidth*(1f - m_shiftEaseEdgePct)) {
						// see if our lerped position is going toward the edge of the area or away from it
						if (nextTransformZ - thisTransform.position.z < 0f) {
							float edgeValue = m_targetPosition.z - m_shiftWidth;
							float easeValue = m_targetPosition.z - m_shiftWidth*(1f - m_shiftEaseEdgePct);
							// how close waaay are we from the edge?
							float valuePct =  (nextTransformZ - easeValue)/(edgeValue - easeValue);
							// never let the camera move all the way
							if (valuePct > .9f) {
								valuePct = .9f;
							}
							// do a smooth step between the lerp position and the edge
							nextTransformZ = Mathf.SmoothStep(thisTransform.position.z+targetLerpZ, nextTransformZ, 1f - valuePct);
							// don't let it go all the way
							if (nextTransformZ < m_targetPosition.z - m_shiftWidth) {
								nextTransformZ = m_targetPosition.z - m_shiftWidth;
							}
						}
					}

					// update the position
					thisTransform.position = new Vector3(nextTransformX, m_currentZoomValue, nextTransformZ);
				
					// Updated only when the move passed the threshold above.
					m_lastTargetPosition = m_targetPosition;
				}

				// they want to RETURN
				if (!m_isZooming && !m_isPanning) {
					// Recenters once m_returnTimeout seconds have passed since
					// UpdateLastUpdateTime. Setting float.MaxValue makes this fire once until the
					// next call. With no call at all, it fires once about a second into the level.
					if (Time.timeSinceLevelLoad - m_lastUpdateTime >= m_returnTimeout) {
						CenterFixedCamera();
						m_hasMoved = false;
						m_lastUpdateTime = float.MaxValue;
					}

					// recenter once the target has stopped moving long enough
					if (m_hasMoved && Time.time - m_lastTargetMoveTime >= m_targetWaitTimeToRecenter) {
						CenterFixedCamera();
						m_hasMoved = false;
						m_lastUpdateTime = float.MaxValue;
					}
				} 
				break;
			}
			case FollowMode.Panning:
			{
				// m_panSpeed is a per-frame step and is not scaled by deltaTime.
				Vector3 newPosition = Vector3.MoveTowards(thisTransform.position, m_targetPosition, m_panSpeed);
				thisTransform.position = new Vector3(newPosition.x, m_currentZoomValue, newPosition.z);
				break;
			}
			case FollowMode.Locked:
			{  
				// this was a fix for why the dynamic camera causes zoom clipping. I moved it here.
				if (!m_isPanning) {
					if (!m_isZooming) {
						// Zoom is clamped only after pan and pinch both end, so a pinch can stay
						// between the hard and soft limits until release.
						if (m_currentZoomValue > m_currentSettings.m_maxZoomValue) {
							m_currentZoomValue = m_currentSettings.m_maxZoomValue;
							Vector3 maxZoomVector = TargetObject.transform.position;
							maxZoomVector.x = maxZoomVector.x - m_currentSettings.m_maxZoomValue;
							maxZoomVector.y = m_currentSettings.m_maxZoomValue;
							SetTransition(maxZoomVector, TargetObject);
						} else if (m_currentZoomValue < m_currentSettings.m_minZoomValue) {
							m_currentZoomValue = m_currentSettings.m_minZoomValue;
							Vector3 minZoomVector = TargetObject.transform.position;
							minZoomVector.x = minZoomVector.x - m_currentSettings.m_minZoomValue;
							minZoomVector.y = m_currentSettings.m_minZoomValue;
							SetTransition(minZoomVector, TargetObject);
						}
					}

					// Outside a tween and without free cam, the rig is pinned to the target every
					// frame.
					if (m_tweenPos && m_tweenPos.enabled == false) {
						if (!m_freeCam && TargetObject != null) {
							Vector3 camToTarget = TargetObject.transform.position;
							Vector3 transPos = new Vector3(camToTarget.x - m_currentZoomValue, m_currentZoomValue, TargetObject.transform.position.z);
							thisTransform.position = transPos;
							m_targetPosition = transPos;
						}
					}
				}
			
				// apply inertia this way so it also affects the vector (since the vector
				// is moved directly by dragging)
				DoInertia();
				break;
			}
		}
	} // LateUpdate

	public void DragCamera(Vector2 a_tapPos) {
			// Drags are ignored while a transition plays.
			if (m_tweenPos.enabled == true) {
				return;
			}

			m_isPanning = true;
			m_lastVelocity = Vector3.zero;
			if (m_dragGroundStartPos == null) {
				// Ground point under the first touch, held until EndDrag or OnPinchEnd. If it
				// stays null because the touch missed the ground, the drag is ignored but still
				// counts as panning.
				m_dragGroundStartPos = MonsterInputHandler.MousePositionToGroundPosition(a_tapPos);
			}

			if (m_dragGroundStartPos == null) {
				return;
			}
			
			Vector3? currentPosition = MonsterInputHandler.MousePositionToGroundPosition(a_tapPos);
			if (currentPosition.HasValue) {
				Vector3 groundDelta = m_dragGroundStartPos.Value - currentPosition.Value;
				// Moving the rig by start minus current keeps the touched ground point under the
				// finger.
				m_targetPosition = new Vector3(thisTransform.position.x + groundDelta.x, 
					thisTransform.position.y, thisTransform.position.z + groundDelta.z);
				if (!m_currentSettings.m_inertia) {
					thisTransform.position = m_targetPosition;
				}
				else {
					// gather magnitude and direction
					Vector3 magnitude = m_targetPosition - thisTransform.position;
					Vector3 direction = magnitude.normalized;
					float distance = magnitude.magnitude;
					// Velocity is rebuilt from zero on every drag call. A 4-unit drag at scale 1
					// gives a target speed of 1 + 4/2 = 3, and Approach(0, 3, 4) reaches 3 in one
					// call.
					Vector3 targetVector = direction * (1f + (magnitude.magnitude/2f)) * m_currentSettings.m_inertiaScale;

					// attempt to match directional velocity
					m_lastVelocity.x = Approach(m_lastVelocity.x, targetVector.x, magnitude.x * m_currentSettings.m_inertiaScale);
					m_lastVelocity.y = Approach(m_lastVelocity.y, targetVector.y, magnitude.y * m_currentSettings.m_inertiaScale);
					m_lastVelocity.z = Approach(m_lastVelocity.z, targetVector.z, magnitude.z * m_currentSettings.m_inertiaScale);
				}
			}
			
			thisTransform.position = HandleCameraBounds(thisTransform.position);
	} // DragCamera

    /// <summary>
    /// Moves var toward target by at most |interval| and never past it: Approach(0, 3, 4) = 3,
    /// Approach(5, 3, 1) = 4.
    /// </summary>
    float Approach (float var, float target, float interval)
    {
        //cap interval to avoid overshoot
        interval = Mathf.Abs(interval);

        //check if its approaching from below
        if (var < target) {
            return Mathf.Clamp(var + interval, float.MinValue, target);

        //check if its approaching from above
        } else {
            if (var > target) {
                return Mathf.Clamp (var - interval, target, float.MaxValue);
            } else {
                return target;
            }
        }
     }

	/// <summary>
	/// For each view edge, finds the rig position where that edge's ray meets the map edge minus
	/// its buffer. If the map is narrower than the view on an axis, the rig is centered on that
	/// axis instead.
	/// </summary>
	private Vector3 HandleCameraBounds(Vector3 a_toPosition) {
		Camera mainCamera = gameObject.GetComponentInChildren<Camera>();
		
		Vector3 bottomEdge = AlignCameraToPoint(mainCamera.ViewportPointToRay(new Vector3(0.5f, 0, 0)).direction, 
			new Vector3(m_tileBounds.center.x-m_tileBounds.extents.x + m_currentSettings.m_cameraBufferBottom, m_tileBounds.center.y, m_tileBounds.center.z));
		Vector3 topEdge = AlignCameraToPoint(mainCamera.ViewportPointToRay(new Vector3(0.5f, 1, 0)).direction, 
			new Vector3(m_tileBounds.center.x+m_tileBounds.extents.x - m_currentSettings.m_cameraBufferTop, m_tileBounds.center.y, m_tileBounds.center.z));	
		Vector3 rightEdge = AlignCameraToPoint(mainCamera.ViewportPointToRay(new Vector3(1, 0.5f, 0)).direction, 
			new Vector3(m_tileBounds.center.x, m_tileBounds.center.y, m_tileBounds.center.z-m_tileBounds.extents.z + m_currentSettings.m_cameraBufferRight));
		Vector3 leftEdge = AlignCameraToPoint(mainCamera.ViewportPointToRay(new Vector3(0, 0.5f, 0)).direction, 
			new Vector3(m_tileBounds.center.x, m_tileBounds.center.y, m_tileBounds.center.z+m_tileBounds.extents.z - m_currentSettings.m_cameraBufferLeft));	

		float newX = 0f;
		if (bottomEdge.x > topEdge.x) {
			newX = m_tileBounds.center.x;
		} else {
			newX = Mathf.Clamp(a_toPosition.x, bottomEdge.x, topEdge.x);
		}

		float newZ = 0f;
		if (rightEdge.z > leftEdge.z) {
			newZ = m_tileBounds.center.z;
		} else {
			newZ = Mathf.Clamp(a_toPosition.z, rightEdge.z, leftEdge.z);
		}

		return new Vector3(newX, a_toPosition.y, newZ);
	}

	public void CenterFixedCamera() {
		m_isPanning = false;
		m_isZooming = false;

		// manual camera zoom clamping, doesn't seem to work in editor, only works on device
		if (m_currentZoomValue > m_currentSettings.m_maxZoomValue) {
			m_currentZoomValue = m_currentSettings.m_maxZoomValue;
		} else if (m_currentZoomValue < m_currentSettings.m_minZoomValue) {
			m_currentZoomValue = m_currentSettings.m_minZoomValue;
		}
	
		// Shifts x by the height change so x + y stays constant, matching the x = target - zoom
		// offset. A rig at x 100, y 160, clamped to 150, goes to x 110, y 150.
		Vector3 transPos = new Vector3(m_targetPosition.x + ( thisTransform.position.y - m_currentZoomValue), m_currentZoomValue, m_targetPosition.z);
		SetTransition(transPos, TargetObject, a_boundCamera:true);
	} // CenterFixedCamera
	
	public void EndDrag() {
		m_dragGroundStartPos = null;
		m_isPanning = false;
	} // EndDrag
	
	public void OnPinch(float a_pinchVal) {
		if (PinchingDisabled()) {
			return;
		}
		// because of the way the zoom's centering is broken, it is better to just keep this here
		if (m_tweenPos.enabled == true) {
			m_tweenPos.enabled = false;
		}
		m_isZooming = true;
		if (m_currentSettings == null) {
			Logger.LogError(SUBSYSTEM, "[FollowCamera.cs] m_currentSettings is null! Attempting to grab...");
			m_currentSettings = MonsterClient.Instance.ClientConstants.m_sectorCameraSettings;
			if (m_currentSettings == null)
				Logger.LogError(SUBSYSTEM, "[FollowCamera.cs] m_currentSettings is still null! About to throw error!");
			m_currentZoomValue = m_currentSettings.m_defaultZoomValue;
		}
		
		Vector3 zoomMultiplier = m_currentSettings.m_zoomMultiplier;

		if(a_pinchVal > 0f)
		{
			
			// With the default multiplier, a pinch of 50 moves the rig by (-5, +5, 0). It stops at
			// the hard limits, and only y is clamped.
			if(thisTransform.position.y > m_currentSettings.m_maxMaxZoomValue || Mathf.Approximately(thisTransform.position.y, m_currentSettings.m_maxMaxZoomValue))
			{
				return;
			}
			
			zoomMultiplier *= a_pinchVal;
			
			thisTransform.position += zoomMultiplier;
			
			if(thisTransform.position.y > m_currentSettings.m_maxMaxZoomValue)
			{
				thisTransform.position = new Vector3( thisTransform.position.x, m_currentSettings.m_maxMaxZoomValue, thisTransform.position.z);
			}
		}
		else
		{
			
			if(thisTransform.position.y < m_currentSettings.m_minMinZoomValue || Mathf.Approximately(thisTransform.position.y, m_currentSettings.m_minMinZoomValue))
			{
				return;
			}
			
			zoomMultiplier *= -a_pinchVal;
			
			thisTransform.position -= zoomMultiplier;
			
			if(thisTransform.position.y < m_currentSettings.m_minMinZoomValue)
			{
				thisTransform.position = new Vector3( thisTransform.position.x, m_currentSettings.m_minMinZoomValue, thisTransform.position.z);
			}
		}

		// Target and zoom follow the pinched position before bounding.
		m_targetPosition = thisTransform.position;
		m_currentZoomValue = thisTransform.position.y;

		thisTransform.position = HandleCameraBounds(thisTransform.position);
	} // OnPinch
	
	public void OnPinchEnd() {
		if (PinchingDisabled()) {
			return;
		}
		// Dropping the drag anchor makes the next drag start from a fresh ground point.
		m_dragGroundStartPos = null;
		m_isZooming = false;
	} // OnPinchEnd
	
	public void EnablePinch() {
		m_pinchLockCounter = Mathf.Max(m_pinchLockCounter - 1, 0);
	}
	
	public void DisablePinch() {
		// Ends an active pinch first, because OnPinchEnd does nothing once pinching is disabled
		// and m_isZooming would stay set.
		if(m_isZooming) {
			OnPinchEnd();
		}
		m_pinchLockCounter++;
	}
	
	public bool PinchingDisabled() {
		return m_pinchLockCounter > 0;
	}
	
	public void UpdateLastUpdateTime() {
		m_lastUpdateTime = Time.timeSinceLevelLoad;
	}

	/// <summary>
	/// Free cam, zoom and mode are applied first so a_addCurrentZoom uses the new zoom. An unset
	/// time keeps the previous duration. Set replaces any earlier finish callbacks. When already at
	/// the target, the tween is not started and a_delegate runs at once.
	/// </summary>
	public void SetTransition(Vector3 a_transitionPos, GameObject a_newTarget = null, FollowMode? a_modeAfterTransition = null, bool? a_freeCam = null, EventDelegate.Callback a_delegate = null, float? a_zoomVal = null, bool a_addCurrentZoom = false, float? a_transitionTime = null, bool a_boundCamera = false, bool a_ignoreTimescale = false) {
		if (a_freeCam.HasValue)
			m_freeCam = a_freeCam.Value;
		if (a_zoomVal.HasValue)
			m_currentZoomValue = a_zoomVal.Value;
		if (a_modeAfterTransition.HasValue) {
			m_followMode = a_modeAfterTransition.Value;
		}

		Vector3 zoomposition = a_transitionPos;
		if (a_addCurrentZoom) {
			zoomposition = new Vector3(a_transitionPos.x-m_currentZoomValue, m_currentZoomValue, a_transitionPos.z);
		}

		m_tweenPos.to = zoomposition;
		m_tweenPos.from = thisTransform.position;
		if (a_boundCamera) {
			m_targetPosition = m_tweenPos.to = HandleCameraBounds(m_tweenPos.to);
		} else {
			m_targetPosition = m_tweenPos.to;
		}

		if (a_transitionTime.HasValue) {
			m_tweenPos.duration = a_transitionTime.Value;
		}

		m_tweenPos.ignoreTimeScale = a_ignoreTimescale;
		
		TargetObject = a_newTarget;					
					
		if (m_targetPosition != transform.position) {
			EventDelegate.Set(m_tweenPos.onFinished, a_delegate);
			m_tweenPos.ResetToBeginning();
			m_tweenPos.Play(true);
		}
		else if(a_delegate != null) {
			a_delegate();
		}
	} // SetTransition

	public void SkipTransition() {
		if (!IsMoving()){
			return;
		}

		// Disabling the tween does not fire onFinished, so the callbacks run by hand.
		transform.position = m_targetPosition;
		m_tweenPos.enabled = false;
		EventDelegate.Execute(m_tweenPos.onFinished);
	}

	public void SetToMonsterStartPosition(bool a_transition, bool a_boundCamera = true) {
		Vector3 monsterPos = MonsterClient.Instance.MonsterStartPosition;
		if (a_transition == true) {
			bool performBound = a_boundCamera;
			// A null target stops any target re-aiming during the transition.
			SetTransition(monsterPos, null, a_addCurrentZoom:true, a_boundCamera:performBound);
		}
		else {
			monsterPos = new Vector3(monsterPos.x-m_currentZoomValue, m_currentZoomValue, monsterPos.z);
			
			transform.localPosition = monsterPos;
 			m_targetPosition = monsterPos;

			if (a_boundCamera) {
				thisTransform.position = HandleCameraBounds(thisTransform.position);
			}
		}
	}
	
	public void SnapToTarget(){
		m_targetPosition = new Vector3(TargetObject.transform.position.x - m_currentZoomValue, m_currentZoomValue, TargetObject.transform.position.z);
		CenterFixedCamera();
	}

	public void CenterOnPoint(Vector3 a_point, bool a_boundCamera) {
		Camera mainCamera = gameObject.GetComponentInChildren<Camera>();
		Transform camTransform = mainCamera.transform;
		
		// A level forward ray never meets the ground plane.
		if (camTransform.forward.y == 0f) {
			return;
		}
		// Distance along forward that leaves the rig at height m_currentZoomValue with the child
		// camera's forward ray passing through a_point.
		float zPositionOfTargetPoint = (a_point.y - m_currentZoomValue + (thisTransform.position.y - camTransform.position.y)) / camTransform.forward.y;
		Vector3 worldPositionInGround = a_point - (zPositionOfTargetPoint * camTransform.forward);
		
		Vector3 cameraPositionDelta = thisTransform.position - camTransform.position;
		Vector3 newCameraPosition = worldPositionInGround + cameraPositionDelta;
		
		thisTransform.localPosition = newCameraPosition;
		m_targetPosition = newCameraPosition;
		
		if (a_boundCamera) {
			thisTransform.position = HandleCameraBounds(thisTransform.position);
		}
	}
	
	/// <summary>
	/// Same solve as CenterOnPoint for any ray; a level ray returns Vector3.zero.
	/// </summary>
	private Vector3 AlignCameraToPoint(Vector3 a_ray, Vector3 a_point) {
		Camera mainCamera = gameObject.GetComponentInChildren<Camera>();
		Transform camTransform = mainCamera.transform;
		
		if (a_ray.y == 0f) {
			return Vector3.zero;
		}
		float zPositionOfTargetPoint = (a_point.y - m_currentZoomValue + (thisTransform.position.y - camTransform.position.y)) / a_ray.y;
		Vector3 worldPositionInGround = a_point - (zPositionOfTargetPoint * a_ray);
		
		Vector3 cameraPositionDelta = thisTransform.position - camTransform.position;
		Vector3 newCameraPosition = worldPositionInGround + cameraPositionDelta;

		return newCameraPosition;
	}
	
	public void DoInertia() {
		if (!m_currentSettings.m_inertia) {
			return;
		}

		float magnitude = m_lastVelocity.magnitude;
		if (magnitude > 0) {
			// Decays per frame, not per second. At 0.982, a speed of 3 falls below the 0.01 cutoff
			// after about 314 frames.
			m_lastVelocity *= m_currentSettings.m_inertiaAttenuation;
			if (m_lastVelocity.magnitude <= m_inertialCutoff) {
				m_lastVelocity = Vector3.zero;
			}

			// apply our inertia
			if (!m_isPanning) {
				// Time.deltaTime * 30 makes one velocity unit equal one world unit per frame at 30
				// fps.
				thisTransform.position += m_lastVelocity * (Time.deltaTime * 30f);
			}
			// or apply inertia so we don't pop to the next spot based on the panning lerp speed
			// we check both x and z so one of the directions doesn't stop before the other
			else {
				// While dragging, each axis approaches m_targetPosition without overshooting it,
				// so neither axis stops before the other.
				thisTransform.position = new Vector3(
					Approach(thisTransform.position.x,m_targetPosition.x, m_lastVelocity.x * (Time.deltaTime * 30f)),
					Approach(thisTransform.position.y,m_targetPosition.y, m_lastVelocity.y * (Time.deltaTime * 30f)),
					Approach(thisTransform.position.z,m_targetPosition.z, m_lastVelocity.z * (Time.deltaTime * 30f))
				);
			}

			thisTransform.position = HandleCameraBounds(thisTransform.position);
		}
	}

	public void ApplyCameraSettings(CameraSettings a_cameraSettings){
		m_currentSettings = a_cameraSettings;
		m_currentZoomValue = m_currentSettings.m_defaultZoomValue;
		m_freeCam =  a_cameraSettings.m_freeCam;

		// Rotation applies immediately; position is not moved here.
		thisTransform.localRotation = Quaternion.Euler(m_currentSettings.m_cameraRotation);
	
		m_followMode = a_cameraSettings.m_followMode;
	} // ApplyCameraSettings

	public bool IsMoving() {
		return m_tweenPos && m_tweenPos.enabled==true ? true : false;
	} // IsMoving
} // FollowCamera
