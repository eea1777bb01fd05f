/*
 * Moves an actor along a randomly aimed cubic Bezier curve for m_fLifeTime seconds. Initialize
 * caches the data cache and tile map, then calls Reset. Reset picks a random horizontal end point
 * at a distance of speed times lifetime and builds m_curve through SetCurve. Each Update maps the
 * time elapsed since the reset onto the curve and moves the transform there. If that point lands
 * on an unwalkable, unoccupied tile, the actor is destroyed instead.
 */
using UnityEngine;
using System;

public class BezierCurveMovement : AIMovementLogic
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public float                m_fLifeTime = 3.0f;
	
	public enum CurveType
	{
		CT_ANY                  = 0,
		CT_STANDARD             = 1,
		CT_INFLECTION           = 2,
		CT_LOOP                 = 3,
	}; 
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public CurveType            m_curveType;
	
	protected CubicBezierCurve  m_curve;	
	protected float             m_fStartTime;
	protected Vector3			currentPos = Vector3.zero;
	protected DataCacheBehavior	m_dataCache;
	
	protected GameTileMap       TileMap { get; set; }
	
	protected float				currentPercent;
	
	public BezierCurveMovement() { ; }

    public override AIMovementLogic Clone()
    {
        BezierCurveMovement copy = new BezierCurveMovement();
        copy.Initialize(MyDataCacheBehavior);
        copy.m_fLifeTime = this.m_fLifeTime;
        copy.m_curveType = this.m_curveType;
        // Overwrites the fresh curve and start time that Initialize's Reset just made, so the copy
        // resumes this path at the same progress; the curve object itself is shared.
        copy.m_curve = this.m_curve;
        copy.m_fStartTime = this.m_fStartTime;
        copy.m_dataCache = this.m_dataCache;
        copy.currentPos = this.currentPos;
        copy.currentPercent = this.currentPercent;
        copy.TileMap = this.TileMap;
        return copy;
    }

	public override bool Initialize(DataCacheBehavior a_myDCB)
	{
		if (!base.Initialize(a_myDCB))
		{
			return (false);
		}
		m_dataCache = a_myDCB;
		TileMap = MonsterClient.Instance.TileMap;
		Reset ();
		return (true);
	}

	public override void Reset()
	{
		base.Reset();
		if (m_dataCache && m_dataCache.ActorData && m_dataCache.Transform)
		{
			float speed = m_dataCache.ActorData.MovementDistancePerSecond;
			m_fStartTime = Time.timeSinceLevelLoad;
			
			// Example: 4 units per second over the default 3.0 s lifetime puts the end point 12
			// units away.
			float distance = speed * m_fLifeTime;
			Vector3 startPos = m_dataCache.Transform.position;
			Vector3 offset = new Vector3(UnityEngine.Random.Range(-1.0f,1.0f), 0, UnityEngine.Random.Range(-1.0f,1.0f));
			offset.Normalize();
			Vector3 endPos = startPos + offset * distance;
			
			// Pins the end point to the start's height so the curve stays in one horizontal plane.
			endPos.y = startPos.y;

			SetCurve (startPos, endPos);
		}
	}

	protected void SetCurve(Vector3 a_start, Vector3 a_end)
	{
		switch(m_curveType)
		{
		case CurveType.CT_ANY:
		{
			// Random.Range with ints excludes its upper bound, so the +1 makes the draw 1, 2 or 3
			// (standard, inflection, loop), never CT_ANY.
			CurveType rand = (CurveType)UnityEngine.Random.Range((int)CurveType.CT_STANDARD, (int)CurveType.CT_LOOP + 1);
			switch(rand)
			{
			case CurveType.CT_STANDARD:
			{
				GetStandardCurve(a_start, a_end);
			}
				break;
				
			case CurveType.CT_INFLECTION:
			{
				GetInflectedCurve(a_start, a_end);
			}
				break;
				
			// Only CT_LOOP reaches here, since the draw covers just three values.
			default:
			{
				GetLoopedCurve(a_start, a_end);
			}
				break;
			}
		}
			break;
			
		case CurveType.CT_STANDARD:
		{
			GetStandardCurve(a_start, a_end);
		}
			break;
			
		case CurveType.CT_INFLECTION:
		{
			GetInflectedCurve(a_start, a_end);
		}
			break;
			
		case CurveType.CT_LOOP:
		{
			GetLoopedCurve(a_start, a_end);
		}
			break;
		}
	}

	public override void Update(Transform a_targetTransform)
	{
		if (m_dataCache && a_targetTransform && m_curve != null)
		{
			var currentTime = Time.timeSinceLevelLoad;
			var elapsedTime = currentTime - m_fStartTime;
			// Fraction of the lifetime elapsed: for example, a start at 10.0 s, a current time of
			// 11.5 s and a lifetime of 3 give 0.5.
			var percent = elapsedTime / m_fLifeTime;	
			var curPos = m_curve.GetPointAtTime(percent);

			var movePath = curPos;

			var tileCoord = TileMap.GetCoord(movePath);
			// Unwalkable tiles that hold an occupant are still entered; only an empty unwalkable
			// tile ends the actor.
			if (!TileMap.IsTileWalkable (tileCoord))
			{
				GameObject occupant = TileMap.GetOccupant (tileCoord);
				if (!occupant)
				{
					if (m_dataCache.DamageBehavior)
					{
						m_dataCache.DamageBehavior.SelfDestruct ();
					}
					else 
					{ 
						// Without a DamageBehavior, falls back to a DestroyObject component on
						// a_targetTransform's object.
						var destroy = a_targetTransform.gameObject.GetComponent<DestroyObject>();
						if (destroy)
						{
							destroy.DestroyGameObject();
						}
					}
					return; 
				}
			}
			
			currentPos = movePath;
			currentPercent = percent;
			m_dataCache.Transform.position = movePath;
		}
	}

	protected void GetStandardCurve(Vector3 a_start, Vector3 a_end)
	{
		Vector3 startControl = a_start;
		Vector3 endControl = a_end;

		// The side offset is horizontal and perpendicular to the direction from start to end.
		// Control points sit 100 units out along it.
		Vector3 offsetNormalRight = Vector3.Cross (Vector3.up, a_end - a_start).normalized;

		startControl.y = a_start.y;
		endControl.y = a_end.y;

		// Both controls are pushed to the same side, so the path bows out in a single arc.
		startControl = a_start + offsetNormalRight * 100.0f;
		endControl = a_end + offsetNormalRight * 100.0f;
		
		startControl.y = a_start.y;
		endControl.y = a_end.y;
		
		m_curve = new CubicBezierCurve(a_start, a_end, startControl, endControl);
	}

	protected void GetInflectedCurve(Vector3 a_start, Vector3 a_end)
	{
		Vector3 startControl = a_start;
		Vector3 endControl = a_end;
		
		Vector3 offsetNormalRight = Vector3.Cross (Vector3.up, a_end - a_start).normalized;
		
		startControl = a_start + offsetNormalRight * 100.0f;
		// Controls on opposite sides give an S-shaped path with one inflection.
		endControl = a_end + - offsetNormalRight * 100.0f;
		
		startControl.y = a_start.y;
		endControl.y = a_end.y;
		
		m_curve = new CubicBezierCurve(a_start, a_end, startControl, endControl);
	}

	protected void GetLoopedCurve(Vector3 a_start, Vector3 a_end)
	{
		Vector3 startControl = a_start;
		Vector3 endControl = a_end;
		
		Vector3 offsetNormalRight = Vector3.Cross (Vector3.up, a_end - a_start).normalized;
		
		// Each control sits beside the opposite endpoint, so the path crosses back over itself.
		startControl = a_end + offsetNormalRight * 100.0f;
		endControl = a_start + - offsetNormalRight * 100.0f;
		
		startControl.y = a_start.y;
		endControl.y = a_end.y;
		
		m_curve = new CubicBezierCurve(a_start, a_end, startControl, endControl);
	}
	
	public override void OnDrawGizmos() 
	{
		base.OnDrawGizmos();
		
		if (m_curve != null)
		{
			m_curve.DrawDebugCurve(0.1f);
			Gizmos.DrawLine(m_curve.StartPoint, m_curve.EndPoint);

			// Marks the last point reached on the curve, using the currentPercent stored by
			// Update.
			Vector3 pos = m_curve.GetPointAtTime(currentPercent);
			Gizmos.color = Color.red;
			Gizmos.DrawSphere (pos, 1.0f);
		}
	}
}
