using System;
using System.Collections.Generic;
using UnityEngine;

public class MoveTargetToTileAnimAction : AnimationAction
{
    /// <summary>
    /// When set, the target is moved even onto an occupied tile, so two occupants can end up on one
    /// tile.
    /// </summary>
    [PropertyFlags( PropertyFlags.PF_SAVE )]
    public bool m_bIgnoreCurrentOccupant;
    public MoveTargetToTileAnimAction()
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

        // Ability instance contains our command data, which we need to know who to apply the teleport to
        if( animationData.AbilityInstance == null )
        {
            return;
        }

        // Get our context from the instance
        GameActionContext context = animationData.AbilityInstance.Context;
        if( context == null )
        {
            return;
        }

        // Get our owner
        GameObject owner = animationData.Owner;
        if( !owner )
        {
            return;
        }

        // Get our target data from context
        CommandTargetData targetData = context.GetDataByType<CommandTargetData>();
        if( targetData == null )
        {
            return;
        }

        // Get our target position data from context if we are actually a character action
        CommandPositionData targetPosData = context.GetDataByType<CommandPositionData>();
        if( targetPosData == null )
        {
            return;
        }

        // Get all targets
        List<GameObject> targets = targetData.GetTargets();
        if( targets == null || targets.Count <= 0 )
        {
            return;
        }

        // Grab first
        GameObject target = targets[ 0 ];
        if( !target )
        {
            return;
        }

        // Check for a TileOccupant
        TileOccupant targetOccupant = target.GetComponentInChildren<TileOccupant>();
        if( !targetOccupant )
        {
            return;
        }

        // Check for a Template
        CoreObjectTemplate targetTemplate = target.GetComponentInChildren<CoreObjectTemplate>();
        if( !targetTemplate )
        {
            return;
        }

        // Get tile map reference
        GameTileMap tileMap = MonsterClient.Instance.TileMap;

        // Get our target position
        Vector3 targetLoc = targetPosData.TargetPosition;

        // Calculate the new target tile and center position
        GameTileInfo newTileInfo = tileMap.Template.GetTileInfo( targetLoc );
        Vector3 newTilePos = tileMap.Template.GetTileCenter( newTileInfo.Coord );
       
        // Can't teleport to this new tile because it is occupied!
        if ( !m_bIgnoreCurrentOccupant && newTileInfo.IsOccupied )
        {
            return;
        }

        // Change the tile
        targetOccupant.OccupantInfo.ChangeTile( newTileInfo );

        // Set new position
        target.transform.position = newTilePos;

        // Set the initial rotation to match the object's original rotation relative to
        // the tile's orientation
        target.transform.rotation = tileMap.Template.transform.rotation;

        // Get relative rotation between monster and direction and rotate the game object in that direction
        target.transform.Rotate( tileMap.Template.RotationAxis, (-(int)targetOccupant.Orientation) * 90.0f);

        // We have to rebuild our quad tree to account for the visible data
        // we may have deleted by calling this function
        tileMap.RebuildQuadNavTrees();
    }

    #endregion // Inherited Methods
}
