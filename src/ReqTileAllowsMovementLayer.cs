/*
 * Requirement that passes only when the tile under the participant's target location exists, is
 * not blocked and allows m_movementLayer. Unlike ReqTargetPointIsValid, any missing participant,
 * map, targeting data, location, coordinate or tile info makes it fail.
 */
using UnityEngine;

public class ReqTileAllowsMovementLayer : Requirement
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public MoveToBehaviorTemplate.MovementLayer m_movementLayer = MoveToBehaviorTemplate.MovementLayer.Ground;
	
	public ReqTileAllowsMovementLayer() {}
	public ReqTileAllowsMovementLayer( ReqTileAllowsMovementLayer a_copy ) : base( a_copy )
	{
		m_movementLayer = a_copy.m_movementLayer;
	}
	
	public override Requirement Clone()
	{
		return new ReqTileAllowsMovementLayer( this );
	}
	
	public override bool TestRequirement(EventParticipant a_participant)
	{
		if (a_participant == null)
			return false;
		
		GameTileMap gameTileMap = MonsterClient.Instance.TileMap;
		
		if (gameTileMap)
		{
			TargetingData targetingData = a_participant.GetDataByType<TargetingData>();
			
			if (targetingData != null)
			{
				Vector3? targetLocation = targetingData.TargetLocation;
				if (targetLocation.HasValue)
				{
					Vector3 location = targetingData.TargetLocation.Value;
					
					TileCoord tileCoord = gameTileMap.GetCoord(location);
					
					if (tileCoord != TileCoord.Invalid)
					{
						GameTileInfo gti = gameTileMap.Template.GetTileInfo(tileCoord);
						
						// The layer is tested as a bit mask, so an m_movementLayer holding several
						// flags passes when the tile allows any one of them.
						if (gti != null && gti.IsBlocked == false && (gti.MovementLayerAllowed & m_movementLayer) != 0)
							return true;
					}
				}
			}
		}
		
		return false;
	}
}
