/*
 * Drives a building's fall animation from attack data. An eviscerate override sets DEATH, a
 * fall-down override sets FALL, and otherwise the attack direction, adjusted for the building's
 * orientation, is written to DIRECTION when that parameter exists. Each parameter is set only if
 * the animation behaviour contains it.
 */
using UnityEngine;

[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class ToppleBuilding : KeyFrameAction
{
	public ToppleBuilding()
		: base()
	{
	}

	public override bool RunCommand(GameActionContext a_pContext)
	{
		GameObject sourceGameObject = a_pContext.SourceGameObject;
		if (sourceGameObject == null)
		{
			return true;
		}
		AnimationBehavior componentInChildren = sourceGameObject.GetComponentInChildren<AnimationBehavior>();
		if (componentInChildren == null)
		{
			return true;
		}
		CommandAttackData dataByType = a_pContext.GetDataByType<CommandAttackData>();
		if (dataByType == null)
		{
			return true;
		}
		// The eviscerate override is checked first, so when both overrides are set only DEATH is
		// written.
		if (dataByType.GetEvicerateOverride())
		{
			if (componentInChildren.ContainsData(Constants.DEATH))
			{
				componentInChildren.SetValue(Constants.DEATH, true);
			}
			return true;
		}
		if (dataByType.GetFallDownOverride())
		{
			if (componentInChildren.ContainsData(Constants.FALL))
			{
				componentInChildren.SetValue(Constants.FALL, true);
			}
			return true;
		}
		if (componentInChildren.ContainsData(Constants.DIRECTION))
		{
			GameObject attacker = dataByType.GetAttacker();
			TileOccupant componentInChildren2 = sourceGameObject.GetComponentInChildren<TileOccupant>();
			if (componentInChildren2 == null)
			{
				return true;
			}
			Direction attackDirection = dataByType.GetAttackDirection();
			// An invalid attack direction leaves DIRECTION unchanged.
			if (attackDirection == Direction.Invalid)
			{
				return true;
			}
			int value = GetFallDirection(componentInChildren2, (int)attackDirection);
			componentInChildren.SetValue(Constants.DIRECTION, value);
		}
		else if (componentInChildren.ContainsData(Constants.FALL))
		{
			// With no direction parameter, FALL is set to true here, as the fall override does.
			componentInChildren.SetValue(Constants.FALL, true);
		}
		return true;
	}

	/// <summary>
	/// Converts an attack direction to one relative to the occupant: twice the orientation value is
	/// subtracted, and 8 is added once if the result is negative. For example, attack 1 with
	/// orientation 2 gives 1 - 4 = -3, then 5. With a null occupant or orientation 0, the direction
	/// is returned unchanged.
	/// </summary>
	protected int GetFallDirection(TileOccupant a_occupant, int a_attackDirection)
	{
		int num = a_attackDirection;
		if (a_occupant != null && a_occupant.Orientation != 0)
		{
			num -= (int)a_occupant.Orientation * 2;
			if (num < 0)
			{
				num += 8;
			}
		}
		return num;
	}
}
