/*
 * Reports whether the ElementBehavior reached through an object's DataCacheBehavior is active. The
 * subject is chosen by priority: the attacker when CheckAttacker is set, else the first entry of
 * CommandTargetData when CheckTargets is set, else the context's source object. A missing context
 * is logged as an error and missing attack or target data as a warning; each of these yields
 * false.
 */
using UnityEngine;
using Platform.Logging;

public class ElementIsActive : ActionCondition {
	#region Functions
	//Desc: Overridable function intended to be where the derived classes
	//		will do their main call.
	//Pre: a_context provided by the CanExecuteCommands, which was created by
	//		the CheckerCriteria function when a_contextProvided was true.
	private static string SUBSYSTEM = "ElementIsActive";
	public override bool Evaluate(GameActionContext a_context)
	{
		if(a_context == null)
		{
			Logger.LogError(SUBSYSTEM,"No Context provided");
			return false;
		}
		if(CheckAttacker)
		{
			CommandAttackData attackData = a_context.GetDataByType<CommandAttackData>();
			if(attackData == null)
			{
				Logger.LogWarning(SUBSYSTEM,"attack Data is null");
				return false;
			}
			GameObject attacker = attackData.GetAttacker();
			if(!attacker)
			{
				Logger.LogWarning(SUBSYSTEM,"No attacker found in attack data!");
				return false;	
			}
			return IsElementActive(attacker);
		}
		else if(CheckTargets)
		{
			CommandTargetData targetData = a_context.GetDataByType<CommandTargetData>();
			if(targetData == null)
			{
				Logger.LogWarning(SUBSYSTEM,"targetData is null");
				return false;
			}
			if(targetData.GetTargets() == null || targetData.GetTargets().Count == 0)
			{
				Logger.LogWarning(SUBSYSTEM,"no target");
				return false;
			}
		
			// Index 0 exists here because null and empty lists returned above; later targets are
			// not checked.
			return IsElementActive(targetData.GetTargets()[0]);
		}
		else 
		{
			return IsElementActive(a_context.SourceGameObject);
		}
	}

	protected bool IsElementActive(GameObject a_targetObject)
	{
		if(a_targetObject)
		{
			DataCacheBehavior dataCache = a_targetObject.GetComponent<DataCacheBehavior>();
			// An object without the cache or the behavior counts as inactive.
			if(dataCache && dataCache.ElementBehavior)
			{
				return dataCache.ElementBehavior.IsActive;
			}
		}
		return false;
	}
	#endregion Functions
}
