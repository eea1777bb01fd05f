/*
 * Feeds the context's CurrentActionTime to the numeric comparison; a null context returns 0
 * flagged invalid.
 */
using UnityEngine;

public class CheckAbilityTime : ActionConditionNumeric {	
	#region Member Functions
	protected override float GetNumericArgument(GameActionContext a_context,ref bool a_valid)
	{
		a_valid = false;
		if(a_context != null)
		{
			a_valid = true;
			return a_context.CurrentActionTime;
		}
		return 0;
	}
	#endregion Functions
}
