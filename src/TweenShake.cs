using UnityEngine;

/// <summary>
/// Shakes the object's local rotation around HomeRotation: each step turns it by up to 'magnitudes'
/// degrees per axis, scaled by animationCurve over the run, and it ends back at HomeRotation.
/// </summary>
public class TweenShake : UITweener
{
	public enum CameraShakeStyle
	{
		Random,
		Horizontal,
		Vertical,
		Roll,
	}

	public Vector3			magnitudes = new Vector3(10, 10, 10);
	public CameraShakeStyle	ShakeStyle = CameraShakeStyle.Random;
	public Quaternion		HomeRotation = Quaternion.identity;

	protected override void OnUpdate(float a_factor, bool a_isFinished)
	{
		if (a_isFinished)
		{
			transform.localRotation = HomeRotation;
			return;
		}
		float fStrength = animationCurve != null ? animationCurve.Evaluate(a_factor) : 1f - a_factor;
		Vector3 vOffset = Vector3.zero;
		switch (ShakeStyle)
		{
			case CameraShakeStyle.Horizontal:	vOffset.y = Random.Range(-1f, 1f) * magnitudes.y; break;
			case CameraShakeStyle.Vertical:		vOffset.x = Random.Range(-1f, 1f) * magnitudes.x; break;
			case CameraShakeStyle.Roll:			vOffset.z = Random.Range(-1f, 1f) * magnitudes.z; break;
			default:
				vOffset = new Vector3(Random.Range(-1f, 1f) * magnitudes.x, Random.Range(-1f, 1f) * magnitudes.y, Random.Range(-1f, 1f) * magnitudes.z);
				break;
		}
		transform.localRotation = HomeRotation * Quaternion.Euler(vOffset * fStrength);
	}
}
