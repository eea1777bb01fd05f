/*
 * Moves an actor one tile at a time. Initialize caches the transform and tile map, takes the tile
 * size from the map and sends the actor one step in a random horizontal direction. Update takes
 * later steps straight along the current facing, when no target is acquired and the agent's
 * CurrentState casts to 0. A step into an unwalkable, unoccupied tile destroys the actor instead
 * of moving it.
 */
using UnityEngine;
using System;
using System.Collections.Generic; 

[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class PiranhaMovement : AIMovementLogic
{
	protected Transform         MyTransform { get; set; }
	protected DataCacheBehavior m_dataCache;
	protected GameTileMap       TileMap { get; set; }
	protected List<GameObject>  m_hitObjectsList = new List<GameObject>();
	/// <summary>
	/// Step length; 10 is used only when no tile map exists.
	/// </summary>
	protected float             m_fTileSize = 10.0f;	
	
	public PiranhaMovement() {}
	
    public override AIMovementLogic Clone()
    {
        PiranhaMovement copy = new PiranhaMovement();
        copy.Initialize(MyDataCacheBehavior);
        // The hit list is shared with the original, not copied.
        copy.m_hitObjectsList = this.m_hitObjectsList;
        copy.m_dataCache = this.m_dataCache;
        copy.m_fTileSize = this.m_fTileSize;
        copy.MyTransform = this.MyTransform;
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
		MyTransform = m_dataCache.gameObject.transform;
		TileMap = MonsterClient.Instance.TileMap; 
		if ((bool)TileMap)
		{ 
			m_fTileSize = TileMap.TileSize;
		}
		MoveForward (true);
		return (true);
	}

	protected void MoveForward(bool a_bRandom = false)
	{
		if (m_dataCache && m_dataCache.MoveBehavior)
		{
			Vector3 vecForward;
			if (a_bRandom)
			{
				vecForward = new Vector3(UnityEngine.Random.Range(-1.0f,1.0f), 0, UnityEngine.Random.Range(-1.0f,1.0f));
				vecForward.Normalize ();
			}
			else
			{ 
				vecForward = MyTransform.forward;
			}

			// For example, at (0,0,0) facing +z with a tile size of 10, the target is (0,0,10).
			var newPos = MyTransform.position + vecForward * m_fTileSize;
			if (!TileMap)
			{
				// With no tile map, the move is sent without any walkability check.
				m_dataCache.AgentBehavior.OnEventMoveTo (newPos, false );
				return;
			}
			var tileCoord = TileMap.GetCoord(newPos);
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
						var destroy = MyTransform.gameObject.GetComponent<DestroyObject>();
						if (destroy)
						{
							destroy.DestroyGameObject();
						}
					}
					return; 
				}
			}
			m_dataCache.AgentBehavior.OnEventMoveTo (newPos, false );
		}
	}

	public override void Update(Transform a_targetTransform)
	{
		if (m_dataCache && m_dataCache.AcquireTargetBehavior)
		{
            if (!m_dataCache.AcquireTargetBehavior.UpdateTarget() )
            {
                if ((int)m_dataCache.AgentBehavior.CurrentState == 0)
                {
                    MoveForward ();
                }
            }
		}
    }
}
