using UnityEngine;

public abstract class BezierCurveBase
{
	protected Vector3 m_vStart = Vector3.zero;
	protected Vector3 m_vEnd = Vector3.zero;

	#region Constructors

	public BezierCurveBase()
	{

	}

	public BezierCurveBase(Vector3 a_vStart, Vector3 a_vEnd)
	{
		m_vStart = a_vStart;
		m_vEnd = a_vEnd;
	}

	#endregion
	#region Accessors

	public Vector3 StartPoint
	{
		get { return m_vStart; }
		set { m_vStart = value; }
	}

	public Vector3 EndPoint
	{
		get { return m_vEnd; }
		set { m_vEnd = value; }
	}

    #endregion
    #region Member Functions

    /// <summary>
    /// Gets the point at a specified time on the curve.
    /// Each curve type will have its own implementation.
    /// </summary>
    /// <param name="a_time"></param>
    /// <returns>Vector3 the point at time a_time</returns>
    public abstract Vector3 GetPointAtTime(float a_time);


	/// <summary>
	/// Gizmos draw only when called from OnDrawGizmos or OnDrawGizmosSelected. a_timeStep must be
	/// positive or the loop never ends.
	/// </summary>
	public virtual void DrawDebugCurve(float a_timeStep = 0.1f)
	{
		Color origColor = Gizmos.color;

		Gizmos.color = Color.green;
		Gizmos.DrawSphere(m_vStart, 1.0f);
		Gizmos.DrawSphere(m_vEnd, 1.0f);

		// The caller's color is restored before the samples, so samples use that color.
		Gizmos.color = origColor;

		float timePosition = 0.0f;
		while(timePosition < 1.0f)
		{
			// Advances before sampling, so t = 0 is never sampled here; the start sphere above
			// covers it.
			timePosition += a_timeStep;
			Vector3 pointAtTime = GetPointAtTime(timePosition);
			Gizmos.DrawSphere(pointAtTime, 1.0f);
		}
	}

	#endregion
}
