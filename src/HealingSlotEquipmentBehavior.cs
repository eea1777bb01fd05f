using Accounting;
using Platform.Logging;
using UnityEngine;

/// <summary>
/// Behavior attached to prefab for healing slot equipment.  Highly customized behavior for just the healing slot.
/// </summary>
public class HealingSlotEquipmentBehavior : UpgradeEquipmentBehaviorTemplate
{
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_healingChargeTime;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public int m_refillCostPerHealingCharge;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public LocalizationText m_refillMessageTitle;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public LocalizationText m_refillMessageAmount;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public LocalizationText m_refillFullMessageTitle;

    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public LocalizationText m_refillFullMessage;

	/// <summary>
	/// This returns a premium cost from the client constants; the per-charge refill cost field is
	/// not used here.
	/// </summary>
	public int GetRefillCost()
	{
		return MonsterClient.Instance.ClientConstants.m_healingChargeRefillPremiumCost;
	}   
}
