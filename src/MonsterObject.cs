/*
 * Wraps a GameObject and reads its Transform, its monster-tag check and seven behaviour components
 * once, in the private constructor, so callers use the properties instead of repeated lookups.
 * Instances come only from Create, and the implicit conversion lets a wrapper be passed wherever a
 * GameObject is expected.
 */
using UnityEngine;

public partial class MonsterObject
{
    private MonsterObject(GameObject a_gameObject)
    {
        gameObject = a_gameObject;
        transform = GetRequiredComponent<Transform>();
        // The tag is compared once here, so IsMonster keeps the value it had at construction.
        IsMonster = gameObject.CompareTag(Constants.TAG_MONSTER);

        AbilityBehavior = GetRequiredComponent<AbilityBehavior>();
        AcquireTargetBehavior = GetRequiredComponent<AcquireTargetBehavior>();
        ActorData = GetRequiredComponent<ActorData>();
        CoreObjectTemplate = GetRequiredComponent<CoreObjectTemplate>();
        DataCacheBehavior = GetRequiredComponent<DataCacheBehavior>();
        EventManager = GetRequiredComponent<EventManager>();
        MoveToBehavior = GetRequiredComponent<MoveToBehavior>();
    }

    public GameObject gameObject { get; private set; }
    public Transform transform { get; private set; }
    public bool IsMonster { get; private set; }

    public AbilityBehavior AbilityBehavior { get; private set; }
    public AcquireTargetBehavior AcquireTargetBehavior { get; private set; }
    public ActorData ActorData { get; private set; }
    public CoreObjectTemplate CoreObjectTemplate { get; private set; }
    public DataCacheBehavior DataCacheBehavior { get; private set; }
    public EventManager EventManager { get; private set; }
    public MoveToBehavior MoveToBehavior { get; private set; }

    public static MonsterObject Create(GameObject go)
    {
        // A null GameObject gives a null wrapper rather than a constructor call.
        return go != null ? new MonsterObject(go) : null;
    }

    public static implicit operator GameObject(MonsterObject obj)
    {
        // A null wrapper converts to a null GameObject instead of throwing.
        return obj != null ? obj.gameObject : null;
    }
}
