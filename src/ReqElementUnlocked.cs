using UnityEngine;
using System;

/// <summary>
/// Description
/// </summary>
[Serializable]
public class ReqElementUnlocked : Requirement
{
    /// <summary>
    /// Initialize a new <see cref="ReqElementUnlocked"/> object using default values.
    /// </summary>
    public ReqElementUnlocked()
    {
    }

    /// <summary>
    /// Copy Constructor. Initialize a new <see cref="ReqElementUnlocked"/> object using
    /// the values from the supplied object.
    /// </summary>
    /// <param name="a_copy">The object to copy values from.</param>
    public ReqElementUnlocked(ReqElementUnlocked a_copy)
        : base(a_copy)
    {
        this.m_elementType = a_copy.m_elementType;
    }

    /// <see cref="Requirement.Clone"/>
    public override Requirement Clone()
    {
        return new ReqElementUnlocked(this);
    }

    /// <see cref="Requirement.TestRequirement"/>
    public override bool TestRequirement(EventParticipant a_participant)
    {
        // An element type outside the three cases, or no player data manager, leaves the result
        // false.
        bool result = false;

        // This reads the local player's unlocks and does not look at the participant.
        if (MonsterClient.Instance && MonsterClient.Instance.PlayerDataManager != null)
        {
            switch (m_elementType)
            {
                case ElementType.ELEMENT_FIRE:
                    result = MonsterClient.Instance.PlayerDataManager.FireElementUnlocked;
                    break;
                case ElementType.ELEMENT_ICE:
                    result = MonsterClient.Instance.PlayerDataManager.IceElementUnlocked;
                    break;
                case ElementType.ELEMENT_VOLT:
                    result = MonsterClient.Instance.PlayerDataManager.VoltElementUnlocked;
                    break;
            }
        }
        return result;
    }

	[PropertyFlags(PropertyFlags.PF_SAVE)]
    public ElementType m_elementType;
}
