/*
 * Evaluates and draws a cubic Bezier curve given by the base start and end points plus two control
 * points that shape the path between them.
 */
using UnityEngine;

public class CubicBezierCurve : BezierCurveBase
{
	protected Vector3 m_vStartControlPoint;
	protected Vector3 m_vEndControlPoint;

	#region Constructors

	public CubicBezierCurve()
	{
	}

	public CubicBezierCurve(Vector3 a_vStart, Vector3 a_vEnd, Vector3 a_vStartControlPoint, Vector3 a_vEndControlPoint) : base(a_vStart, a_vEnd)
	{
		m_vStartControlPoint = a_vStartControlPoint;
		m_vEndControlPoint = a_vEndControlPoint;
	}

	#endregion
	#region Accessors

	public Vector3 StartControlPoint
	{
		get { return m_vStartControlPoint; }
		set { m_vStartControlPoint = value; }
	}

	public Vector3 EndControlPoint
	{
		get { return m_vEndControlPoint; }
		set { m_vEndControlPoint = value; }
	}

	#endregion
	#region Functions

	/// <summary>
	/// Uses weights (1-t)^3, 3(1-t)^2 t, 3(1-t) t^2 and t^3, which sum to 1; at t = 0.5 they are
	/// 0.125, 0.375, 0.375, 0.125. t = 0 gives the start, t = 1 the end, and t is not clamped.
	/// </summary>
	public override Vector3 GetPointAtTime(float a_time)
	{
		float TSquared = a_time * a_time;
		float TCubed = TSquared * a_time;

		float OneMinusT = 1.0f - a_time;
		float OneMinusTSquared = OneMinusT * OneMinusT;
		float OneMinusTCubed = OneMinusTSquared * OneMinusT;

		Vector3 point =		(OneMinusTCubed * m_vStart)
							+ (3.0f * OneMinusTSquared * a_time * m_vStartControlPoint)
							+ (3.0f * OneMinusT * TSquared * m_vEndControlPoint)
							+ (TCubed * m_vEnd);

		return point;
	}

	/// <summary>
	/// Adds the control points (blue, yellow) and the magenta control polygon over the base
	/// drawing, then restores the previous Gizmos color.
	/// </summary>
	public override void DrawDebugCurve(float a_timeStep = 0.1f)
	{
		base.DrawDebugCurve(a_timeStep);

		Color origColor = Gizmos.color;
		
		Gizmos.color = Color.blue;
		Gizmos.DrawSphere(m_vStartControlPoint, 1.0f);
		Gizmos.color = Color.yellow;
		Gizmos.DrawSphere(m_vEndControlPoint, 1.0f);

		Gizmos.color = Color.magenta;
		Gizmos.DrawLine(m_vStart, m_vStartControlPoint);
		Gizmos.DrawLine(m_vStartControlPoint, m_vEndControlPoint);
		Gizmos.DrawLine(m_vEnd, m_vEndControlPoint);

		Gizmos.color = origColor;
	}

	#endregion
}
