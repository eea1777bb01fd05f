/*
 * Holds an actor's saved base stats (attack, health, regeneration, speed, attack delay, agility,
 * defense, actor type) as a behavior template with default values. It also holds two typed lists
 * of extra actor data and damage modifiers. OnPostLoad restores the element types of those lists
 * after loading.
 */
#pragma warning disable 1591

/// <summary>
/// Very basic information about AI needed to be able to simulate heroes.
/// </summary>
public class ActorDataTemplate : BehaviorTemplate
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    [ETLData]
    public string m_ActorName;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    [ETLData]
    public float m_BaseAttack = 1;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    [ETLData]
    public float m_BaseHealth = 1;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    [ETLData]
    public float m_HealthRegenTickRate = 2; // seconds

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    [ETLData]
    public float m_BaseHealthRegenPercent;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    [ETLData]
    public float m_BaseSpeed = 1;

    [ETLData]
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_BaseAttackDelay = 1;

    [ETLData]
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_BaseAgility = 100f;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    [ETLData]
    public ActorType m_ActorType;
    /// <summary>
    /// Unlike the scalar fields, the two lists carry only the save flag and not ETLData; each is
    /// created with its element type.
    /// </summary>
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public SerializedList m_ExtendedActorData = new SerializedList(typeof(ExtendedActorData));

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public SerializedList m_DamageModifiers = new SerializedList(typeof(DamageModifier));

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    [ETLData]
    public bool m_bKillSavedTargetsOnDeath;
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    [ETLData]
    public float m_baseDefense = 44.4444f;

    public ActorDataTemplate()
    {
    }

    /// <summary>
    /// Returns the fixed name "ActorData" for this behavior.
    /// </summary>
    public override string BehaviorName()
    {
        return "ActorData";
    }

    public void OnPostLoad()
    {
        // Sets the same element types again that the field initializers gave, so lists read back
        // from saved data keep them.
        m_ExtendedActorData.SetListType(typeof(ExtendedActorData));
        m_DamageModifiers.SetListType(typeof(DamageModifier));
    }
}
