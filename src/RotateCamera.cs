/*
 * Turns this object toward a goal rotation through its TweenRotation. SetTransition sets the
 * tween's start and end and records the goal, then plays the tween or calls the callback at once.
 * While the tween runs, LateUpdate aims its end at TargetObject. SkipTransition jumps to the
 * recorded goal and fires the finish callbacks. Awake must run first, since it caches and disables
 * the tween.
 */
using UnityEngine;

public class RotateCamera : MonoBehaviour {
	
	public GameObject TargetObject;
	public Vector3 m_targetRotation;
	
	private Transform thisTransform;
	private TweenRotation m_tweenRotation;
	
	void Awake(){
		thisTransform = transform;
		m_tweenRotation = GetComponent<TweenRotation>();
		// Kept disabled until a transition plays, because IsRotating reports the tween's enabled
		// state.
		m_tweenRotation.enabled = false;
	}
	
	void LateUpdate () {

		if (m_tweenRotation && m_tweenRotation.enabled ==true && TargetObject) {
			// The end rotation is recomputed each frame to look from here to the target, so the
			// tween tracks a moving target.
			m_tweenRotation.to = Quaternion.LookRotation((TargetObject.transform.position - thisTransform.position)).eulerAngles;
		}

	} // LateUpdate
	
	public void SetTransition(Vector3 a_transitionRotation, GameObject a_newTarget = null, EventDelegate.Callback a_delegate = null, float? a_transitionTime = null) {
		m_tweenRotation.to = a_transitionRotation;
		m_tweenRotation.from = thisTransform.rotation.eulerAngles;

		if (a_transitionTime.HasValue) {
			m_tweenRotation.duration = a_transitionTime.Value;
		}

		TargetObject = a_newTarget;
			
		m_targetRotation = m_tweenRotation.to;
		// Euler angles are compared directly. If they are within 0.001 of the goal, no tween plays
		// and the delegate runs immediately.
		if (Vector3.Distance(m_targetRotation, transform.rotation.eulerAngles)>0.001f) {
			EventDelegate.Set(m_tweenRotation.onFinished, a_delegate);
			m_tweenRotation.ResetToBeginning();
			m_tweenRotation.Play(true);
		} 
		else {
			if(a_delegate != null) {
				a_delegate();
			}
		}
	}

	public void SkipTransition() {
		if (!IsRotating()){
			return;
		}

		// This uses the goal recorded in SetTransition, not any later end that LateUpdate wrote
		// into the tween.
		transform.rotation = Quaternion.Euler(m_targetRotation);
		m_tweenRotation.enabled = false;
		EventDelegate.Execute(m_tweenRotation.onFinished);
	}

	public bool IsRotating() {
		return m_tweenRotation && m_tweenRotation.enabled==true ? true : false;
	} // IsRotating
} // RotateCamera
