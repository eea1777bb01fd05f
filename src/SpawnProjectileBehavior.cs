/*
 * An arc projectile that spawns a pooled object where it lands. OnAddToWorld copies the template
 * settings into fields. When collisions finish, CreateObject places the spawned object either on a
 * tile or at a free position. It then initializes that object, optionally delays its attack
 * through a timer, and forwards chosen events to the owner. OnTimerEnd re-enables the delayed
 * attack.
 */
using UnityEngine;
using System.Collections.Generic;
using Platform.Logging;

public class SpawnProjectileBehavior : ArcProjectileBehavior
{
    private static string SUBSYSTEM = "SpawnProjectileBehavior";
    private SpawnProjectileBehaviorTemplate m_behaviorTemplate; // readonly, runtime data is stored in the template
    protected GameObject m_objectToSpawn;
    protected bool m_bAttachToTile;
    protected bool m_bEnableAnimator;
    protected bool m_bDestroyTileOccupant;
    protected List<Events> m_forwardedEvents;
    protected float m_fdelayTime;

    //-----------------------------------------------------------------------------
    // OnAddToWorld
    //-----------------------------------------------------------------------------
    public override void OnAddToWorld ()
    {
        base.OnAddToWorld();
        m_behaviorTemplate = m_pTemplate as SpawnProjectileBehaviorTemplate;
        // If the template is not a SpawnProjectileBehaviorTemplate, every copied field keeps its
        // default: null, false or 0.
        if (m_behaviorTemplate)
        {
            m_objectToSpawn = m_behaviorTemplate.m_objectToSpawn;
            m_bAttachToTile = m_behaviorTemplate.m_bAttachToTile;
            m_bEnableAnimator = m_behaviorTemplate.m_bEnableAnimator;
            m_bDestroyTileOccupant = m_behaviorTemplate.m_bDestroyTileOccupant;
            // This copies the list reference, so it is the template's own list, not a copy.
            m_forwardedEvents = m_behaviorTemplate.m_forwardedEvents;
            m_fdelayTime = m_behaviorTemplate.m_fAttackStartDelayTimer;
        }
    }

    //-----------------------------------------------------------------------------
    // OnCollisionsComplete
    //-----------------------------------------------------------------------------
    protected override void OnCollisionsComplete()
    {
        base.OnCollisionsComplete();
        // The spawn happens at the stored target location, not at the projectile's current
        // position.
        CreateObject(m_vTargetLocation);
    }

    //-----------------------------------------------------------------------------
    // CreateObject
    //-----------------------------------------------------------------------------
    protected void CreateObject(Vector3 _vLocation)
    {
        // Only low values are raised. With GroundHeight 0, a y of -0.3 becomes 0, while a y of 2
        // is kept.
        if (_vLocation.y < MonsterClient.Instance.GroundHeight)// force the object to be on the ground level
        {
            _vLocation.y = MonsterClient.Instance.GroundHeight;
        }
        var tilemap = MonsterClient.Instance.TileMap;
        
        if (tilemap == null)
        {
            Logger.LogError(SUBSYSTEM, "Tilemap is null!");
            return;
        }
       
        // If the pool returns no object, nothing is spawned and no error is logged.
        GameObject entity = MonsterClient.Instance.PoolManager.RequestObject(m_objectToSpawn);
        if (!entity)
        {
            return;
        }
       
        // site entity in correct location
        Transform entityTransform = entity.transform;

        // In tile mode the object is placed through the tilemap. Otherwise it is placed at the
        // exact clamped location.
        if (m_bAttachToTile)
        {

            GameTileInfo tileInfo = tilemap.Template.GetTileInfo(_vLocation);
            if (tileInfo != null)
            {
                // The current occupant is killed only when the tile is occupied,
                // m_bDestroyTileOccupant is set, and the occupant has a live in-game instance.
                // This projectile's object is passed along with the occupant.
                if (tileInfo.IsOccupied && m_bDestroyTileOccupant &&
                    tileInfo.OccupantInfo != null && tileInfo.OccupantInfo.InGameInstance)
                {
                    MonsterClientUtility.KillObject(gameObject, tileInfo.OccupantInfo.InGameInstance.gameObject);
                }

                TileOccupant occupantToRegister = entity.GetComponentInChildren<TileOccupant>();
                // Both this check and the TemplateID check return before the core object is added
                // to the world or any other setup runs.
                if (!occupantToRegister)
                {
                    Logger.LogError(SUBSYSTEM, "No TileOccupant found on object " + entity.name);
                    return;
                }

                //gameObject registration
                var templateID = entity.GetComponentInChildren<TemplateID>();
                if (templateID == null)
                {
                    Logger.LogError(SUBSYSTEM, "No TemplateID found on object " + entity.name);
                    return;
                }

                // If the object already has occupant info, it is moved to the new tile and snapped
                // to the tile center. Otherwise new info is built with a fresh unique ID and
                // registered with the tilemap.
                if (occupantToRegister.OccupantInfo != null)
                {
                    occupantToRegister.OccupantInfo.ChangeTile(tileInfo);
                    entityTransform.position = tilemap.Template.GetTileCenter(tileInfo.Coord);
                }
                else
                {
                    var occupantInfo = new GameOccupantInfo
                        {
                            Coord = tileInfo.Coord,
                            TileOccupantTemplateID = (int)templateID,
                            Orientation = TileOrientation.NoRotation,
                            GameOccupantId = GameUtils.GetUniqueId()
                        };
                    tilemap.RegisterOccupant(occupantToRegister, occupantInfo, true);
                }
                // This runs after either branch, once the occupant is on the tile.
                tilemap.ClearAndSetQuad(null, tileInfo, false);
            }
        }
        else // if it is not attached to the tile, set it directly to the location specified
        {
            entityTransform.position = _vLocation;
        }
        
        // The core object is added to the world only after its position is set.
        CoreObject co = entity.GetComponentInChildren<CoreObject>();
        if (co) co.OnAddToWorld();

        // enable the animation behavior if it exists in the prefab
        if (m_bEnableAnimator)
        {
            AnimationBehavior anim = entity.GetComponentInChildren<AnimationBehavior>();
            if (anim)
                anim.EnableAnimator();
        }
        
        // initialize the data cache
        DataCacheBehavior dataCache = entity.GetComponent<DataCacheBehavior>();
        if (dataCache)
        {
            // if we have an Attack Action delay set, disable the attack action temporarily
            if (m_fdelayTime > 0.0f && dataCache.AttackActionBehavior)
            {
                dataCache.AttackActionBehavior.enabled = false;
                TimerWheel.sm_Instance.AddTimer(m_fdelayTime, false, false, OnTimerEnd, entity, false);
            }

            if (dataCache.MoveBehavior)
            {
                dataCache.MoveBehavior.Reset();
            }
            if (dataCache.AILogicBehavior)
            {
                dataCache.AILogicBehavior.Reset();
            }
            // this will handle MonsterStatus children too
            var elementalBehavior = Owner.GetComponent<ElementBehavior>();
            if (elementalBehavior)
            {
                elementalBehavior.AddChildObject(dataCache);
            }
        }
         
        // Particle systems are restarted on every spawn.
        PoolManager.RestartParticleSystems(entity);
        
        //Add listeners
        if (m_forwardedEvents != null && m_forwardedEvents.Count > 0)
        {
            var eventMGR = entity.GetComponent<EventManager>();
            if (eventMGR)
            {
                foreach (var eventid in m_forwardedEvents)
                {
                    eventMGR.AddForwardedListener(eventid, Owner);
                }
            }
        }
    }

    //-----------------------------------------------------------------------------
    // OnTimerEnd
    //-----------------------------------------------------------------------------
    protected static void OnTimerEnd(TimerWheel.Timer _timer)
    {
        // Static, so it works only through the timer's data object, which CreateObject sets to the
        // spawned entity.
        if (_timer.m_dataObject != null)
        {
            var targetGameObject = _timer.m_dataObject as GameObject;
            if (targetGameObject)
            {
                var targetDataCache = targetGameObject.GetComponent<DataCacheBehavior>();
                if (targetDataCache)
                {
                    // This undoes the disable done in CreateObject.
                    targetDataCache.AttackActionBehavior.enabled = true;
                }
            }
        }
    }
}
