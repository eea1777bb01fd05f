/*
 * Base type for pluggable AI behaviours. Initialize stores the data cache and succeeds only when
 * it is non-null. Every other hook is an empty virtual that subclasses override for frame,
 * lifecycle, area-of-interest and swap events.
 */
using UnityEngine;

[System.Serializable]
public abstract class AILogic
{
  protected DataCacheBehavior MyDataCacheBehavior { get; private set; }

  public abstract AILogic Clone();

  public virtual bool Initialize(DataCacheBehavior a_myDCB)
  {
    MyDataCacheBehavior = a_myDCB;

    return MyDataCacheBehavior != null;
  }
  public virtual void Update() { }
  public virtual void Reset() { }

  public virtual void OnDisable() { }
  public virtual void OnDestroy() { }

  public virtual void OnEnterAOI(GameObject a_object) { }
  public virtual void OnExitAOI(GameObject a_object) { }

  public virtual void OnMonsterSwap(GameObject a_prevMonster, GameObject a_newMonster) { }

  public virtual void OnLogicEnabled(bool a_enabled) { }
}
