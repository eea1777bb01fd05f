/*
 * Initializes a projectile as a straight wave that flies from the attach point a fixed number of
 * map tiles forward. It carries the owner's team along with hit and piercing rules.
 */
using Platform.Logging;
using System.Collections.Generic;
using UnityEngine;

class FireWaveProjectileAction : FireProjectileActionBase
{
    /// <summary>
    /// Distance in tiles, converted to world units with the scene tile map's tile size.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_tileRange = 0;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_onlyAttackEnemies;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bPiercingProjectile = false;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_iMaxHits = 0;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<ActorType> m_pActorsToHit = new List<ActorType>();

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public List<ActorType> m_pActorsToPierce = new List<ActorType>();

    /// <summary>
    /// Returns false when base initialization fails or the scene has no usable tile map. A missing
    /// owner or data cache returns true without setting any wave data.
    /// </summary>
    public override bool InitializeProjectile(ProjectileBehavior behavior, GameActionContext a_pContext)
    {
        bool success = base.InitializeProjectile(behavior, a_pContext);
        if (!success)
        {
            return false;
        }

        GameObject owner = a_pContext.SourceGameObject;
        if (!owner)
        {
            return true;
        }

        //get the team
        DataCacheBehavior dataCache = owner.GetComponent<DataCacheBehavior>();

        if (dataCache == null)
        {
            return true;
        }

        // Team stays NONE when the data cache has no team behavior.
        TeamManager.TeamNum teamNum = TeamManager.TeamNum.NONE;
        if (dataCache.TeamBehavior != null)
        {
            teamNum = dataCache.TeamBehavior.m_teamNum;
        }

        //find the attach point
        Transform attachTransform = dataCache.GetTransform(m_sTransformId);
        if (!attachTransform)
        {
            attachTransform = owner.transform;
        }

        //calculate the end position of the enemy fire
        GameObject tileMap = GameObject.Find("TileMap");

        // The map is looked up by the object name TileMap, so a scene without an object of that
        // name fails here.
        if (tileMap == null)
        {
            LogAction(a_pContext, LogLevel.Error, "No tile map found in scene!");
            return false;
        }

        GameTileMapTemplate gameTileMap = tileMap.GetComponent<GameTileMapTemplate>();
        if(gameTileMap == null)
        {
            LogAction(a_pContext, LogLevel.Error, "Tile map not found on object!");
            return false;
        }

        // E.g. 3 tiles of size 2 put the end point 6 units along the attach point's forward
        // direction; Target is cleared so the shot heads for this point.
        behavior.TargetLocation = attachTransform.position + ( m_tileRange * gameTileMap.m_tileSize * attachTransform.forward);
        behavior.Target = null;
        behavior.OwnerTeam = teamNum;
        behavior.OnlyAttackEnemies = m_onlyAttackEnemies;
        behavior.ActorsToHit = m_pActorsToHit;

        behavior.Piercing = m_bPiercingProjectile;
        behavior.ActorsToPierce = m_pActorsToPierce;
        behavior.MaxHits = m_iMaxHits;

        return true;
    }
}
