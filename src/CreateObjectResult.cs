/*
 * Spawns a pooled copy of a prefab at the position carried by an effect event. RunResult validates
 * the event and hands the position to CreateObject. CreateObject either binds the object to the
 * map tile under that position or simply places it there. It then adds the object to the world,
 * optionally enables its animator, resets its movement and AI, and restarts its particles. Clone
 * deep-copies the requirements but shares the prefab reference.
 */
using UnityEngine;

public class CreateObjectResult : MonsterResult
{
    static private string SUBSYSTEM = "CreateObjectResult";

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public GameObject m_objectPrefab = null;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bAttachToTile = true;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public bool m_bEnableAnimator = false;

    public CreateObjectResult() : base()
    {
    }

    public override MonsterResult Clone()
    {
        CreateObjectResult result = new CreateObjectResult();

        result.m_objectPrefab = m_objectPrefab;
        result.m_bAttachToTile = m_bAttachToTile;
        result.m_bEnableAnimator = m_bEnableAnimator;

        if (m_ResultRequirements != null)
        {
            result.m_ResultRequirements = (RequirementList)m_ResultRequirements.Clone();
        }

        return result;
    }

    public override bool RunResult(EventParticipant a_participant)
    {
        // A missing prefab fails before conditions are tested, so nothing is requested from the
        // pool.
        if (a_participant == null || m_objectPrefab == null)
            return false;

        if (TestConditions(a_participant) == false)
            return false;

        EffectEventData data = a_participant.GetDataByType<EffectEventData>();

        if (data == null)
            return false;

        // Grab the position the item was destroyed at.
        Vector3 vLocation = data.GetTargetPosition();

        // Create this object at the destroyed location.
        CreateObject(vLocation);

        return true;
    }

    protected void CreateObject(Vector3 a_vLocation)
    {
        // The map must be a GameTileMap; any other map type logs an error and creates nothing.
        GameTileMap tileMap = MonsterClient.Instance.TileMap as GameTileMap;

        if (tileMap == null)
        {
            Platform.Logging.Logger.LogError(SUBSYSTEM, "Tilemap is null!");
            return;
        }

        PoolManager poolManager = MonsterClient.Instance.PoolManager;

        GameObject newObject = poolManager.RequestObject(m_objectPrefab) as GameObject;

        if (!newObject)
            return;

        // Create the new gameobject.
        Transform newTransform = newObject.transform;

        // When attaching to a tile, the position is set only inside the tile branch; if no tile
        // lies under the location, the object keeps the position the pool gave it.
        if (m_bAttachToTile)
        {
            // Grab the Tile we want to apply this object to.
            GameTileInfo Info = tileMap.Template.GetTileInfo(a_vLocation);

            if (Info != null)
            {
                TileOccupant Occupant = newObject.GetComponentInChildren<TileOccupant>();
                // A missing TileOccupant or TemplateID returns after the object has already been
                // taken from the pool, before OnAddToWorld and the resets below run.
                if (!Occupant)
                {
                    Platform.Logging.Logger.LogError(SUBSYSTEM, "No TileOccupant found on object " + newObject.name);
                    return;
                }

                TemplateID c_TemplateId = newObject.GetComponentInChildren<TemplateID>();

                if (c_TemplateId == null)
                {
                    Platform.Logging.Logger.LogError(SUBSYSTEM, "No TemplateID found on object " + newObject.name);
                    return;
                }

                // An occupant that already has info is moved to the new tile and snapped to its
                // centre; otherwise new info is built from the tile coordinate, the template id,
                // no rotation and a unique id, and is registered with the map.
                if (Occupant.OccupantInfo != null)
                {
                    Occupant.OccupantInfo.ChangeTile(Info);
                    newTransform.position = tileMap.Template.GetTileCenter(Info.Coord);
                }
                else
                {
                    GameOccupantInfo newInfo = new GameOccupantInfo();
                    newInfo.Coord = Info.Coord;
                    newInfo.TileOccupantTemplateID = (int)c_TemplateId;
                    newInfo.Orientation = TileOrientation.NoRotation;
                    newInfo.GameOccupantId = GameUtils.GetUniqueId();

                    tileMap.RegisterOccupant(Occupant, newInfo);
                }

                // Called with the tile once the occupant is bound, in both branches.
                tileMap.ClearAndSetQuad(null, Info, false);
            }
        }
        else
        {
            newTransform.position = a_vLocation;
        }

        CoreObject coreObject = newObject.GetComponentInChildren<CoreObject>();
        if (coreObject)
        {
            coreObject.OnAddToWorld();
        }

        if (m_bEnableAnimator)
        {
            AnimationBehavior newAnimator = newObject.GetComponentInChildren<AnimationBehavior>();

            if (newAnimator)
            {
                newAnimator.EnableAnimator();
            }
        }

        // Only a cache on the root object is found; movement and AI are reset on each spawn,
        // whether the object is new or reused from the pool.
        DataCacheBehavior newCache = newObject.GetComponent<DataCacheBehavior>();
        if (newCache)
        {
            if (newCache.MoveBehavior)
            {
                newCache.MoveBehavior.Reset();
            }

            if (newCache.AILogicBehavior)
            {
                newCache.AILogicBehavior.Reset();
            }
        }

        PoolManager.RestartParticleSystems(newObject);

    }
}
