using UnityEngine;
using Platform;

/// <summary>
/// Draws a straight beam between two transforms, with about one vertex per world unit of distance.
/// </summary>
public class LaserLineBehavior : MonoBehaviour 
{
    /* Whatever effects this uses should be added to the actors PlayerOnly list so that there rendering doesn't kill performance */
    protected LineRenderer m_lineRender;
    protected LinearBezierCurve m_linearCurve = null;
    protected float m_fDistance = 0;
    protected bool m_bInitialized = false;

    protected Transform m_startTrans;
    protected Vector3 m_startOrigPos;
    protected Transform m_endTrans;
    protected Vector3 m_endOrigPos;    
    /// <summary>
    /// Raises only the start point; it is applied on every recalculation.
    /// </summary>
    public float m_startOffset = 9; //Start effect is built higher up than the base

    void Start()
    {
        if (!m_lineRender)
        {
            m_lineRender = gameObject.GetComponentInChildren<LineRenderer>();
        }

        if (!m_bInitialized)
        {
            // Hidden until Initialize has supplied both endpoints.
            gameObject.SetActive(false); //Start off invisible until initialized
        }
    }

    public void Initialize(Transform a_startTrans, Transform a_endTrans)
    {
        // Initialize may run before Unity calls Start, so the renderer is found here first.
        if (!m_lineRender)
        {
            Start();
        }

        m_startTrans = a_startTrans;
        m_endTrans = a_endTrans;       

        m_linearCurve = new LinearBezierCurve();

        //Initialize the LinearBezierCurve
        CalcLineRenderer();

        m_bInitialized = true;
        Update(); //Should cover position update        
        gameObject.SetActive(true);       
    }

    void CalcLineRenderer()
    {
        Vector3 start = m_startOrigPos = m_startTrans.position;
        Vector3 end = m_endOrigPos = m_endTrans.position;

        start.y += m_startOffset;

        m_linearCurve.StartPoint = start;
        m_linearCurve.EndPoint = end;

        // The vertex count is the distance truncated to an int, so a distance of 12.7 gives 12
        // vertices.
        m_fDistance = Vector3.Distance(start, end);

        //New Principle - Whatever the distance (or lineCount for that matter) the number of TVFX particles and control points should equal the density we need
        if (m_lineRender)
        {
            m_lineRender.SetVertexCount((int)m_fDistance);
            m_lineRender.SetPosition(0, start);  //Set up start and end so that the first frame doesnt suck
            m_lineRender.SetPosition((int)m_fDistance - 1, end);
        }        
    }

    public void OnDisable()
    {
        // Forces another Initialize after re-enabling, because the endpoint transforms may have
        // been destroyed.
        m_bInitialized = false; //Deals with danging pointers
    }

    public void OnDestroy()
    {
        m_lineRender = null; //Might not be necessary
    }

    void Update()
    {
        // Distances below 1 give a zero vertex count, so nothing is drawn.
        if (!m_bInitialized || !m_lineRender || m_fDistance <= 0)
        {
            return;
        }

        if (m_startTrans == null || m_endTrans == null)
        {
            return;
        }

        //ONLY Recalculate if our objects move
        if (m_startTrans.position != m_startOrigPos || m_endTrans.transform.position != m_endOrigPos)
        {
            CalcLineRenderer();  //CRITICAL - Reinitialize the linerenderer by ADJUSTING THE START AND END POINT - This only needs to happen when the base / turret move
        }

        // The samples run from t = 0 to (n - 1)/distance, so the last vertex stops short of the
        // end point unless the distance is a whole number.
        float timeAmount = 1f / m_fDistance;

        for (int i = 0; i < (int)m_fDistance; ++i)
        {
            Vector3 newPos = m_linearCurve.GetPointAtTime(timeAmount * i);
            m_lineRender.SetPosition(i, newPos);
        }
    }
}
