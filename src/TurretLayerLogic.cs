/*
 * Drives the set of turrets owned by one AI object. Initialize builds a TurretLogic from each
 * configured TurretInfo and keeps only those that initialize. That list then receives each
 * per-frame update, area-of-interest event and target change the owner forwards.
 */
using System.Collections.Generic;
using UnityEngine;

public class TurretLayerLogic : AILogic
{
  // serialized
  [PropertyFlags(PropertyFlags.PF_SAVE)]
  public List<TurretInfo> m_turretList = new List<TurretInfo>();

  // non-serialized
  protected List<TurretLogic> TurretList { get; private set; }

  public override AILogic Clone()
  {
    var clone = new TurretLayerLogic();

    // serialized fields
    clone.Initialize(MyDataCacheBehavior);
    // Both lists are assigned by reference, so the clone shares the original's configuration and
    // live turrets. This replaces the list built by the clone's own Initialize.
    clone.m_turretList = this.m_turretList;

    // non-serialized fields
    clone.TurretList = this.TurretList;

    return clone;
  }

  public override bool Initialize(DataCacheBehavior a_myDCB)
  {
    if (base.Initialize(a_myDCB) == false)
    {
      return false;
    }

    // Turrets that fail their own Initialize are skipped, so this can return true with an empty
    // list.
    TurretList = new List<TurretLogic>();
    foreach (var turretInfo in m_turretList)
    {
      TurretLogic logic = new TurretLogic();
      if (logic.Initialize(MyDataCacheBehavior, turretInfo) == false)
      {
        continue;
      }

      TurretList.Add(logic);
    }

    return true;
  }

  public override void Update()
  {
    base.Update();

    if (TurretList != null && TurretList.Count > 0)
    {
      foreach (var turret in TurretList)
      {
        turret.Update();
      }
    }
  }

  public override void OnDestroy()
  {
    base.OnDestroy();

    ClearTurrets();
  }

  /// <summary>
  /// While disabled, no turret keeps a target.
  /// </summary>
  public override void OnDisable()
  {
    base.OnDisable();

    if (TurretList != null)
    {
      foreach (var turret in TurretList)
      { 
        turret.SetTarget(null);
      } 
    }
  }

  public override void OnEnterAOI(GameObject a_object)
  {
    base.OnEnterAOI(a_object);

    if (TurretList != null)
    {
      foreach (var turret in TurretList)
      {
        turret.OnEnterAOI(a_object);
      }
    }
  }

  public override void OnExitAOI(GameObject a_object)
  {
    base.OnExitAOI(a_object);

    if (TurretList != null)
    {
      foreach (var turret in TurretList)
      {
        turret.OnExitAOI(a_object);
      }
    }
  }

  public override void OnMonsterSwap(GameObject a_prevMonster, GameObject a_newMonster)
  {
    base.OnMonsterSwap(a_prevMonster, a_newMonster);

    if (TurretList == null)
    {
      return;
    }

    foreach (var turret in TurretList)
    {
      // Only turrets aimed at the outgoing monster are retargeted, and the others keep their
      // targets.
      if (turret.Target == a_prevMonster)
      {
        turret.SetTarget(a_newMonster);
      }
    }
  }

  private void ClearTurrets()
  {
    if (TurretList != null)
    {
      TurretList.Clear();
    }
  }
}
