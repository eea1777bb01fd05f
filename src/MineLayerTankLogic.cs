/*
 * Lays mines on the tile map under its owner at a fixed interval. Update adds up frame time and,
 * once the cooldown has passed, calls PlaceMine at the owner's position. PlaceMine takes a mine
 * from the object pool, attaches it to the free tile there, adds it to the world and can play a
 * pooled spawn effect. The tile map comes from the MonsterClient singleton, and it is fetched
 * again if it was null.
 */
using UnityEngine;

public class MineLayerTankLogic : AILogic
{
  // serialized
  [PropertyFlags(PropertyFlags.PF_SAVE)]
  public GameObject m_minePrefab;
  [PropertyFlags(PropertyFlags.PF_SAVE)]
  public GameObject m_spawnEffectPrefab;
  /// <summary>
  /// Seconds that CooldownTime must reach before Update tries to place a mine.
  /// </summary>
  [PropertyFlags(PropertyFlags.PF_SAVE)]
  public float m_layMineCooldown = 1.0f;

  // non-serialized
  protected GameTileMap TileMap { get; set; }
  /// <summary>
  /// Seconds since the last successful placement. Failed attempts leave it at or above the
  /// cooldown, so Update retries every frame.
  /// </summary>
  protected float CooldownTime { get; set; }

  public override AILogic Clone()
  {
    // Initialize runs before the prefab fields are copied, so here it serves to store the data
    // cache, and its result is not checked.
    var clone = new MineLayerTankLogic();

    // serialized fields
    clone.Initialize(MyDataCacheBehavior);
    clone.m_minePrefab = this.m_minePrefab;
    clone.m_spawnEffectPrefab = this.m_spawnEffectPrefab;
    clone.m_layMineCooldown = this.m_layMineCooldown;

    // non-serialized fields
    clone.TileMap = this.TileMap;
    clone.CooldownTime = this.CooldownTime;

    return clone;
  }

  /// <summary>
  /// Fails when the data cache or mine prefab is missing or no BaseClient exists. A null TileMap
  /// does not fail it.
  /// </summary>
  public override bool Initialize(DataCacheBehavior a_myDCB)
  {
    if (base.Initialize(a_myDCB) == false)
    {
      return false;
    }

    if (m_minePrefab == null)
    {
      return false;
    }

    if (BaseClient.HasInstance == false)
    {
      return false;
    }

    TileMap = MonsterClient.Instance.TileMap;

    return TileMap != null || true; // just doing this so re-spawned monsters can re-init
  }

  public override void Update()
  {
    base.Update();

    CooldownTime += Time.deltaTime;

    // With a 1.0 cooldown and 0.4 s frames, CooldownTime goes 0.4, 0.8, 1.2, and the third frame
    // tries to place a mine. On success it drops to 0, which discards the extra 0.2.
    if (CooldownTime >= m_layMineCooldown && PlaceMine(this.MyDataCacheBehavior.Transform.position))
    {
      CooldownTime = 0.0f;
    }
  }
  
  public override void Reset()
  {
    base.Reset();
  }

  /// <summary>
  /// Returns true only when a pooled mine lands on the tile containing a_position. An unknown or
  /// occupied tile, an empty pool, or a missing component returns false.
  /// </summary>
  protected bool PlaceMine(Vector3 a_position)
  {
    if (TileMap == null)
      TileMap = MonsterClient.Instance.TileMap;
    if (TileMap == null)
      return false;

    var tileInfo = TileMap.Template.GetTileInfo(a_position);

    if (tileInfo != null && tileInfo.IsOccupied == false)
    {
      var poolManager = BaseClient.Instance.PoolManager;

      int numMines = poolManager.ObjectsAvailable(m_minePrefab);
      if (numMines <= 0)
        return false;
      
      var go = BaseClient.Instance.PoolManager.RequestObject(m_minePrefab);
      if (go == null)
        return false;

      // Grab the mine's occupant component
      var occupant = go.GetComponentInChildren<TileOccupant>();
      {
        if (occupant == null)
        {
          MonsterClient.Instance.PoolManager.ReturnObject(go);
          return false;
        }
      }

      // Grab the mine's template ID
      var templId = go.GetComponentInChildren<TemplateID>();
      {
        if (templId == null)
        {
          MonsterClient.Instance.PoolManager.ReturnObject(go);
          return false;
        }
      }

      var mineTransform = go.transform;
      if (mineTransform == null)
      {
        MonsterClient.Instance.PoolManager.ReturnObject(go);
        return false;
      }

      // A mine that already has occupant info is moved to the new tile and snapped to its center.
      // Otherwise a new record with a unique id is registered.
      if (occupant.OccupantInfo != null)
      {
        occupant.OccupantInfo.ChangeTile(tileInfo);

        var center = TileMap.Template.GetTileCenter(tileInfo.Coord);
        mineTransform.position = center;
        mineTransform.parent = TileMap.gameObject.transform;
      }
      else
      {
        var data = new GameOccupantInfo()
        {
          Coord                   = tileInfo.Coord, 
          TileOccupantTemplateID  = (int)templId, 
          Orientation             = TileOrientation.NoRotation,
          GameOccupantId          = GameUtils.GetUniqueId()
        };

        TileMap.RegisterOccupant(occupant, data, true);
      }

      // A pooled mine enters the world here, as the callers of RequestObject do for theirs.
      var coreObject = go.GetComponent<CoreObject>();
      if (coreObject != null && !coreObject.m_addedToWorld) coreObject.OnAddToWorld();

      if (m_spawnEffectPrefab != null)
      {
        // Restarting the particle systems lets a reused pooled effect play from the start.
        var spawnGo = MonsterClient.Instance.PoolManager.RequestObject(m_spawnEffectPrefab);
        if (spawnGo != null)
        {
          var spawnTransform = spawnGo.transform;
          spawnTransform.position = mineTransform.position;

          PoolManager.RestartParticleSystems(spawnGo);
        }
      }

      return true;
    }

    return false;
  }
}
