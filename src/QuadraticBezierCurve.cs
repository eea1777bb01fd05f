/*
 * Evaluates and draws a quadratic Bezier curve, with the base start and end points bent toward one
 * control point.
 */
using UnityEngine;

public class QuadraticBezierCurve : BezierCurveBase
{
	#region Variables

	protected Vector3 m_vControlPoint;

	#region Constructors

	public QuadraticBezierCurve()
	{
	}

	public QuadraticBezierCurve(Vector3 a_vStart, Vector3 a_vEnd, Vector3 a_vControlPoint) : base(a_vStart, a_vEnd)
	{
		m_vControlPoint = a_vControlPoint;
	}

	#endregion
	#region Accessors

	public Vector3 ControlPoint
	{
		get { return m_vControlPoint; }
		set { m_vControlPoint = value; }
	}

	#endregion
	#region Functions

	/// <summary>
	/// Weights (1-t)^2, 2(1-t)t and t^2 sum to 1; at t = 0.5 they are 0.25, 0.5, 0.25, so the
	/// control point pulls hardest mid-curve.
	/// </summary>
	public override Vector3 GetPointAtTime(float a_time)
	{
		float OneMinusT = 1.0f - a_time;
		float TSquared = a_time * a_time;
		float OneMinusTSquared = OneMinusT * OneMinusT;

		Vector3 point =		(OneMinusTSquared * m_vStart) + 
							(2.0f * OneMinusT * a_time * m_vControlPoint) +
							(TSquared * m_vEnd);
		return point;
	}

	/// <summary>
	/// Adds the control point and its lines to both endpoints in magenta over the base drawing,
	/// then restores the previous Gizmos color.
	/// </summary>
	public override void DrawDebugCurve(float a_timeStep = 0.1f)
	{
		base.DrawDebugCurve(a_timeStep);

		Color origColor = Gizmos.color;
		
		Gizmos.color = Color.magenta;
		Gizmos.DrawSphere(m_vControlPoint, 1.0f);

		Gizmos.DrawLine(m_vStart, m_vControlPoint);
		Gizmos.DrawLine(m_vEnd, m_vControlPoint);

		Gizmos.color = origColor;
	}

	#endregion
	#endregion
}
