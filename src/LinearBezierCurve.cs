/*
 * Evaluates a straight-line Bezier curve by linear interpolation from start to end.
 */
using UnityEngine;

public class LinearBezierCurve : BezierCurveBase
{
	#region Constructors

	public LinearBezierCurve()
	{
	}

	public LinearBezierCurve(Vector3 a_vStart, Vector3 a_vEnd) : base(a_vStart, a_vEnd)
	{
	}

	#endregion
	#region Functions

	public override Vector3 GetPointAtTime(float a_time)
	{
		// t = 0.25 gives 0.75 start + 0.25 end; t is not clamped.
		float OneMinusT = (1.0f - a_time);

		Vector3 point =		(OneMinusT * m_vStart) + 
							(a_time * m_vEnd);
		return point;
	}

	#endregion
}
