/// <summary>
/// Base for movement strategies. Initialize stores the data cache and fails on null, subclasses
/// supply Clone and a per-frame Update toward a target, and the other hooks do nothing by default.
/// </summary>
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public abstract class AIMovementLogic
{
    protected DataCacheBehavior MyDataCacheBehavior { get; private set; }

    public virtual bool Initialize(DataCacheBehavior a_myDCB)
    {
        MyDataCacheBehavior = a_myDCB;
        return MyDataCacheBehavior != null;
    }
    
    public virtual void OnDestroy()
    {
    }

    public virtual void OnDisable()
    {
    }

    public virtual void OnDrawGizmos()
    {
    }

    public virtual void Reset()
    {
    }

    public virtual void OnMovementEnabled(bool a_enabled)
    {
        // Runs on both enabling and disabling, so any flip stops the agent's current move.
        MyDataCacheBehavior.AgentBehavior.StopMoving();
    }

    public abstract AIMovementLogic Clone();
    public abstract void Update(UnityEngine.Transform a_targetTransform);
}
