/*
 * Draws a two-point line lifted by m_fOffset on the y axis for pooled volt lines; the object stays
 * hidden until Initialize and is reset when disabled.
 */
using UnityEngine;

public class VoltLineBehavior : MonoBehaviour
{
    public float m_fOffset = 9.0f;

	protected LineRenderer 			m_lineRender = null;
	protected LinearBezierCurve 	m_linearCurve = null;

    protected bool m_bInitialized = false;
    protected Vector3 m_startPosition = Vector3.zero;
    protected Vector3 m_endPosition = Vector3.zero;

	void Start ()
	{
		if (!m_lineRender)
		{
			m_lineRender = gameObject.GetComponentInChildren<LineRenderer>();
		}

		if (!m_bInitialized)
		{
			gameObject.SetActive(false);
		}
	}

	public void Initialize(Vector3 a_startPos, Vector3 a_endPos)
	{
		if (!m_lineRender)
		{
			Start();
		}

		m_startPosition = a_startPos;
		m_endPosition = a_endPos;

		// Example: with m_fOffset 9, a start at (0, 0, 0) is drawn from (0, 9, 0).
		m_startPosition.y += m_fOffset;
		m_endPosition.y += m_fOffset;

		m_linearCurve = new LinearBezierCurve(m_startPosition, m_endPosition);
		
		if (m_lineRender)
		{
			m_lineRender.SetVertexCount(2);

			m_lineRender.SetPosition(0, m_startPosition);
			m_lineRender.SetPosition(1, m_endPosition);
		}

        // Set before activation so that Start, if Unity runs it after SetActive, does not hide the
        // line again.
        m_bInitialized = true;
		gameObject.SetActive(true);
	}

	public void OnDisable()
	{
		m_startPosition = Vector3.zero;
		m_endPosition = Vector3.zero;

		m_bInitialized = false;
	}
}
