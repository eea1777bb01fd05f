/*
 * Camera-shake settings: style, per-axis magnitude, a curve defaulting to a linear fall from 1 to
 * 0, and duration.
 */
using UnityEngine;

public class ShakeCameraData : MonoBehaviour 
{
	public TweenShake.CameraShakeStyle m_shakeStyle;
	public Vector3 m_magnitude = new Vector3( 10, 10, 10 );
	
	public AnimationCurve m_shakeAnimCurve = AnimationCurve.Linear( 0, 1, 1, 0 );
	public float m_shakeDuration = 1f;
}
