using UnityEngine;

/// <summary>
/// describes the interaction with the monsters. There will be new behaviors for monsters and equipment behavior
/// which describe interactions with the structures.
/// </summary>
public class UsableEquipmentBehavior : EquipmentBehaviorTemplate
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    // how long do we give the player to use the tool between each equipment use
    public int m_minimumUseTime;

    public virtual void OnRolloutOpen(CharacterDataInstance character, CharacterRolloutWindow window, UITable infoTable) { }

    /// <summary>
    /// The base implementation is free. Subclasses such as LevelingSlotEquipmentBehavior return a
    /// real price.
    /// </summary>
    public virtual int GetCost(CharacterDataInstance character)
    {
        return 0;
    }

    protected EquipmentDataInstance GetInstance()
    {
        return MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(this);
    }
}
