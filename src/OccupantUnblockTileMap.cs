/*
 * Releases the tiles that the source object's TileOccupant blocks on the client's shared tile map.
 * A missing context, source, component or occupant info ends the action with true.
 */
using UnityEngine;
using Platform.Logging;

/// <summary>
/// This function unblocks a tiles it resides in.
/// </summary>
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class OccupantUnblockTileMap : KeyFrameAction
{
	public OccupantUnblockTileMap()
    {
    }

    public override bool RunCommand(GameActionContext a_pContext)
    {
        if (a_pContext == null || a_pContext.SourceGameObject == null)
		{
			return true ;
		}
		
		TileOccupant to = a_pContext.SourceGameObject.GetComponent<TileOccupant>();
		
		if (to != null && to.OccupantInfo != null)
		{

			to.OccupantInfo.UnblockTileMap(MonsterClient.Instance.TileMap);
		}
		
		return true ;
    }
}
