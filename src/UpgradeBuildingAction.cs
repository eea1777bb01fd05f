/*
 * Upgrades each object in the command's target list through UpgradeData.UpgradeExistingBuilding.
 * Missing target data or an empty list ends the action with nothing done.
 */
using System.Collections.Generic;
using UnityEngine;

[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class UpgradeBuildingAction : KeyFrameAction
{
	public UpgradeBuildingAction()
		: base()
	{
	}

	public override bool RunCommand(GameActionContext a_context)
	{
		if (a_context == null)
		{
			return true;
		}
		CommandTargetData dataByType = a_context.GetDataByType<CommandTargetData>();
		if (dataByType == null)
		{
			return true;
		}
		List<GameObject> targets = dataByType.GetTargets();
		if (targets == null || targets.Count == 0)
		{
			return true;
		}
		foreach (GameObject item in targets)
		{
			UpgradeData.UpgradeExistingBuilding(item);
		}
		return true;
	}
}
