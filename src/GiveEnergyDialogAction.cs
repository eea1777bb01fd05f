using System;

/// <summary>
/// Gives the player some energy (healing charges) and saves it.
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class GiveEnergyDialogAction : DialogAction
{
	public int amount = 0;

	public override void Execute(DialogUIData dialogData)
	{
		MonsterClient.Instance.PlayerDataManager.AddHealingCharges( amount, Accounting.Ledger.Reason.Other, "Dialog" );
		// The charge timer is updated before the save so the saved data includes the new charge
		// state.
		MonsterClient.Instance.PlayerDataManager.UpdateChargeTimer(false);
		MonsterClient.Instance.PlayerDataManager.SaveStoredData();
	}
}
