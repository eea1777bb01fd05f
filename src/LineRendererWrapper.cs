/*
 * Wraps the sibling LineRenderer and remembers the widths last applied through it. Awake caches
 * the renderer and applies the inspector widths m_startWidth and m_endWidth through Reset.
 */
using UnityEngine;

[RequireComponent (typeof(LineRenderer))]
public class LineRendererWrapper : MonoBehaviour
{
	public float m_startWidth;
	public float m_endWidth;

	public LineRenderer LineRenderer
	{
		get;
		set;
	}

	public float CurrentStartWidth
	{
		get;
		set;
	}

	public float CurrentEndWidth
	{
		get;
		set;
	}

	void Awake()
	{
		LineRenderer = gameObject.GetComponent<LineRenderer>();
		Reset();
	}

	public void SetWidth( float a_startWidth, float a_endWidth )
	{
		// Without a LineRenderer the call does nothing, and the Current widths keep their old
		// values.
		if( (bool)LineRenderer )
		{
			LineRenderer.SetWidth( a_startWidth, a_endWidth );

			CurrentStartWidth = a_startWidth;
			CurrentEndWidth = a_endWidth;
		}
	}

	public void Reset()
	{
		SetWidth( m_startWidth, m_endWidth );
	}
}
