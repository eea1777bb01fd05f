/*
 * Requirement that checks the tile under a participant's target location against configurable
 * rules for blocked tiles, required movement layers and occupancy. It reads TargetingData from the
 * participant, maps the point to a tile coordinate on the client's tile map, and fetches that
 * tile's info from the map template. Each rule that matches returns false. Missing data does not
 * fail the check; only a coordinate flagged invalid does.
 */
using UnityEngine;

public class ReqTargetPointIsValid : Requirement
{
	// public properties:
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	public bool m_bGroundLayer = false;
	/// <summary>
	/// Each layer flag that is set requires the tile to allow that movement layer. Setting several
	/// flags requires the tile to allow all of them.
	/// </summary>
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	public bool m_bAerialLayer = false;
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	public bool m_bUndergroundLayer = false;
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	public bool m_bRollerLayer = false;
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	public bool m_bFailOnOccupied = true;
	/// <summary>
	/// Only consulted when m_bFailOnOccupied is false, because an occupied tile is rejected before
	/// this flag is read.
	/// </summary>
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	public bool m_bFailOnOccupiedByMultiTile = true;
	[PropertyFlags( PropertyFlags.PF_SAVE )]
	public bool m_bFailOnBlockedTile = true;

	// public methods:
	public ReqTargetPointIsValid() {}
	public ReqTargetPointIsValid( ReqTargetPointIsValid a_copy ) : base( a_copy )
	{
		m_bGroundLayer = a_copy.m_bGroundLayer;
		m_bAerialLayer = a_copy.m_bAerialLayer;
		m_bUndergroundLayer = a_copy.m_bUndergroundLayer;
		m_bRollerLayer = a_copy.m_bRollerLayer;
		m_bFailOnOccupied = a_copy.m_bFailOnOccupied;
		m_bFailOnBlockedTile = a_copy.m_bFailOnBlockedTile;
		m_bFailOnOccupiedByMultiTile = a_copy.m_bFailOnOccupiedByMultiTile;
	}
	public override Requirement Clone()
	{
		return new ReqTargetPointIsValid( this );
	}
	public override bool TestRequirement( EventParticipant a_participant )
	{
		if ( null != a_participant )
		{
			// get the targeting data from the participant
			TargetingData targetingData = a_participant.GetDataByType<TargetingData>();
			if ( null != targetingData )
			{
				// get the target point
				if ( targetingData.TargetLocation.HasValue )
				{
					Vector3 location = targetingData.TargetLocation.Value;

					// get the map
					GameTileMap gameTileMap = MonsterClient.Instance.TileMap;
					if ( gameTileMap )
					{
						TileCoord tileCoord = gameTileMap.GetCoord(location);
						if (tileCoord != null)
						{
							// A coordinate that is returned but flagged invalid is the only lookup
							// result that rejects the point; a null coordinate lets it pass.
							if (!tileCoord.IsValid)
							    return false;
							
							GameTileInfo gti = gameTileMap.Template.GetTileInfo(tileCoord);
							if (gti != null)
							{
								if (m_bFailOnBlockedTile && gti.IsBlocked)
									return false;
								// Each required layer is ANDed with the tile's allowed-layer bit
								// mask. A zero result means the tile does not allow that layer.
								if (m_bGroundLayer && (gti.MovementLayerAllowed & MoveToBehaviorTemplate.MovementLayer.Ground) == 0)
									return false;
								if (m_bAerialLayer && (gti.MovementLayerAllowed & MoveToBehaviorTemplate.MovementLayer.Aerial) == 0)
									return false;
								if (m_bUndergroundLayer && (gti.MovementLayerAllowed & MoveToBehaviorTemplate.MovementLayer.Underground) == 0)
									return false;
								if (m_bRollerLayer && (gti.MovementLayerAllowed & MoveToBehaviorTemplate.MovementLayer.Roller) == 0)
									return false;
								
								if (gti.IsOccupied)
								{
									if (m_bFailOnOccupied)
										return false;
									// OccupantInfo is read only for an occupied tile, and with
									// m_bFailOnOccupied true this line is never reached.
									if (m_bFailOnOccupiedByMultiTile && gti.OccupantInfo.Template.IsMultiTile)
									    return false;
								}
							}
						}
					}
				}
			}
		}
		// A null participant, missing targeting data or location, missing map, null coordinate or
		// null tile info all end here, so the point is treated as valid.
		return true;
	}
}
