using UnityEngine;

/// <summary>
/// The action has no saved fields; the cleared tile comes entirely from the command's target
/// position.
/// </summary>
[PropertyFlags( PropertyFlags.PF_PUBLIC )]
public class ClearTargetTileAnimAction : AnimationAction
{
    public ClearTargetTileAnimAction()
    {

    }

    #region Inherited Methods

    /// <summary>
    /// Play the action we have scheduled
    /// </summary>
    public override void Play( EventParticipant a_participant )
    {
        if( a_participant == null )
        {
            return;
        }

        // Get our Monster animation data from the event participant
        MonsterAnimationEventData animationData = a_participant.GetDataByType<MonsterAnimationEventData>();
        if( animationData == null )
        {
            return;
        }

        // Get our owner
        GameObject owner = animationData.Owner;
        if ( !owner )
            return;
        
        // Ability instance contains our command data, which we need to know who to apply the despawn to
        if ( animationData.AbilityInstance == null )
        {
            return;
        }

        // Get our context from the instance
        GameActionContext context = animationData.AbilityInstance.Context;
        if ( context == null )
        {
            return;
        }

        // Get our target position data from context if we are actually a character action
        CommandPositionData targetPosData = context.GetDataByType<CommandPositionData>();
        if ( targetPosData == null )
        {
            return;
        }

        // Get target tile content and destroy it!
        GameTileMap tileMap = MonsterClient.Instance.TileMap;
        Vector3 targetLoc = targetPosData.TargetPosition;
        // No null check on the tile map, so this throws if no map is loaded.
        GameTileInfo targetTileInfo = tileMap.Template.GetTileInfo(targetLoc);
        // Every link down to the in-game instance is checked, so an empty or half-set tile is left
        // alone.
        if (targetTileInfo != null && targetTileInfo.OccupantInfo != null && targetTileInfo.IsOccupied && targetTileInfo.OccupantInfo.InGameInstance != null )
        {
            GameObject target = targetTileInfo.OccupantInfo.InGameInstance.gameObject;
            // The owner is passed as the killer; the two flags are forwarded unchanged to
            // KillObject.
            MonsterClientUtility.KillObject(owner, target, true, true);
        }
    }

    #endregion
}
