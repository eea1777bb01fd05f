/*
 * Takes an object for a configured prefab from the pool and sets it up near the source.
 * CreateObject takes a position from the context's target position or from the source. It then
 * either registers the object on the tile map at that position's tile or simply moves it there.
 * Afterwards it fires the object's add-to-world hook, resets movement and AI, restarts particles,
 * forwards the chosen events to the source, and can notify the source. RunCommand checks the
 * context, prefab and source before calling it, and the multiple-object subclass calls
 * CreateObject directly.
 */
using UnityEngine;
using UnityEngine.Events;
using Platform.Logging;
using System.Collections.Generic;



public class CreateObjectAction : KeyFrameAction
{
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public GameObject m_objectPrefab = null;

    /// <summary>
    /// When true, the object goes on the tile containing the position, and its transform is set to
    /// the tile center only if it already had occupant info. When false, it is moved to the exact
    /// position.
    /// </summary>
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bAttachToTile = true;

    /// <summary>
    /// When true, the position comes from the context's CommandPositionData. If that data is
    /// absent, the position stays at the world origin.
    /// </summary>
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bUseTargetPosition = false;

    /// <summary>
    /// Links the clone's area effects to the ability instance and the source. This applies only
    /// when the source has a DataCacheBehavior and the context has ability data.
    /// </summary>
    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bLinkAOEEffectsToParent = false;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bNotifyOwnerOnObjectCreation = false;

    [PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
    public bool m_bEnableAnimator = false;

    /// <summary>
    /// Each listed event is registered on the clone's EventManager as forwarded to the source.
    /// </summary>
    [PropertyFlagsAttribute( PropertyFlags.PF_SAVE )]
    public List<Events> m_forwardedEvents = new List<Events>();

    public override bool RunCommand( GameActionContext a_context)
    {
        if(a_context == null)
        {
            LogAction(a_context, Platform.Logging.LogLevel.Error, "No Context provided for Action");
            return true;
        }

        if (!m_objectPrefab)
        {
            LogAction(a_context, Platform.Logging.LogLevel.Error, "No object to create!");
            return true;
        }

        GameObject source = a_context.SourceGameObject;
        if (!source)
        {
            LogAction(a_context, Platform.Logging.LogLevel.Error, "No source found in context!");
            return true;
        }

        CreateObject(source, a_context);

        return true;
    }


    /// <summary>
    /// Returns the set-up clone, or null when there is no tile map, the pool yields nothing, or
    /// tile attachment finds no TileOccupant or TemplateID on the clone.
    /// </summary>
    protected virtual GameObject CreateObject( GameObject a_source, GameActionContext a_context )
    {
        Transform sourceTransform = a_source.transform;
        
        GameTileMap tileMap = MonsterClient.Instance.TileMap;


        if (tileMap == null)
        {
            LogAction(a_context, Platform.Logging.LogLevel.Error, "Tilemap is null!");
            return null;
        }

        GameObject clone = MonsterClient.Instance.PoolManager.RequestObject( m_objectPrefab );
        if (!clone)
        {
            return null;
        }

        Transform cloneTransform = clone.transform;
        
        // Ability data is needed only for linking area effects and may be null.
        AbilityInstanceActionData actionData = a_context.GetDataByType<AbilityInstanceActionData>();

        DataCacheBehavior dataCacheBehavior = a_source.GetComponentInChildren<DataCacheBehavior>();
        if ( dataCacheBehavior && m_bLinkAOEEffectsToParent)
        {
            ApplyAreaEffectsBehavior applyAreaEffectsBehavior = clone.GetComponentInChildren<ApplyAreaEffectsBehavior>();
            if ( applyAreaEffectsBehavior && actionData != null)
            {
                applyAreaEffectsBehavior.SetOriginatingAbility( actionData.Instance );
                applyAreaEffectsBehavior.OwnerOverride = a_source;
            }
        }


        //Move to where we are attacking.
        Vector3 attackPosition = Vector3.zero;
        if (m_bUseTargetPosition)
        {
            CommandPositionData positionData = a_context.GetDataByType<CommandPositionData>();
            if (positionData != null)
            {
                attackPosition = positionData.TargetPosition;
            }
        }
        else
        {
            attackPosition = sourceTransform.position;
        }
        

        //Move the object to the target position.
        if (m_bAttachToTile)
        {
            // If no tile contains the position, the object is neither registered nor moved, and it
            // keeps the position it had when it came from the pool.
            GameTileInfo newTileInfo = tileMap.Template.GetTileInfo(attackPosition);
            if (newTileInfo != null)
            {
                TileOccupant templateObj = clone.GetComponentInChildren<TileOccupant>();
                if (!templateObj)
                {
                    LogAction( a_context, Platform.Logging.LogLevel.Error, "No TileOccupant found on object " + clone.name );
                    return null;
                }

                TemplateID templateIDObj = clone.GetComponentInChildren<TemplateID>();
                if (templateIDObj == null)
                {
                    LogAction( a_context, Platform.Logging.LogLevel.Error, "No TemplateID found on object " + clone.name );
                    return null;
                }

                // An object with existing occupant info is moved to the new tile. One without gets
                // new info with the tile's coordinate, no rotation and a new unique id, and is
                // registered with the tile map.
                if (templateObj.OccupantInfo != null)
                {
                    templateObj.OccupantInfo.ChangeTile(newTileInfo);
                    cloneTransform.position = tileMap.Template.GetTileCenter(newTileInfo.Coord);
                }
                else
                {
                    GameOccupantInfo occupantInfo = new GameOccupantInfo();
                    occupantInfo.Coord = newTileInfo.Coord;
                    occupantInfo.TileOccupantTemplateID = (int)templateIDObj;
                    occupantInfo.Orientation = TileOrientation.NoRotation;
                    occupantInfo.GameOccupantId = GameUtils.GetUniqueId();
                    tileMap.RegisterOccupant(templateObj, occupantInfo);
                }

                tileMap.ClearAndSetQuad(null, newTileInfo);
            }
        }
        else
        {
            cloneTransform.position = attackPosition;
        }


        //Fire event that the object was added to the world.
        CoreObject cloneEntity = clone.GetComponentInChildren<CoreObject>();
        // The hook fires after positioning, so the object is already placed when it runs.
        if (cloneEntity)
        {
            cloneEntity.OnAddToWorld();
        }

        //Re-enable the animator if it's disabled.
        if (m_bEnableAnimator)
        {
            AnimationBehavior cloneAnimBehavior = clone.GetComponentInChildren<AnimationBehavior>();
            if (cloneAnimBehavior)
            {
                cloneAnimBehavior.EnableAnimator();
            }
        }

        //Reset the DataCacheBehavior
        DataCacheBehavior dataCache = clone.GetComponent<DataCacheBehavior>();
        if (dataCache)
        {
            if (dataCache.MoveBehavior)
            {
                dataCache.MoveBehavior.Reset();
            }

            if (dataCache.AILogicBehavior)
            {
                dataCache.AILogicBehavior.Reset();
            }
        }

        // Restarted after setup so the clone's particle effects play again in their new place.
        PoolManager.RestartParticleSystems(clone);



        //Setup event forwarding
        if( m_forwardedEvents != null && m_forwardedEvents.Count > 0 )
        {
            EventManager eventManager = clone.GetComponent<EventManager>();
            if( eventManager )
            {
                foreach( Events forwardedEvent in m_forwardedEvents )
                {
                    eventManager.AddForwardedListener( forwardedEvent, a_source );
                }
            }
        }

        //Notify the parent that he created an object.
        if (m_bNotifyOwnerOnObjectCreation )
        {
            // The notification carries the clone and is sent to the source after all other setup
            // is done.
            ObjectData objectData = new ObjectData();
            objectData.SetGameObject(clone);
            EventManager.NotifyEvent(a_source, Events.EVENT_ON_CREATE_OBJECT, objectData);
        }

        return clone;
    }
}
