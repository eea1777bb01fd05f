/*
 * Reports whether an object's element has ExplodingFodder set, reading it through the object's
 * DataCacheBehavior and its ElementBehavior. If CheckAttacker is set, the object checked is the
 * attacker from CommandAttackData. Otherwise, if CheckTargets is set, it is the first target from
 * CommandTargetData. Failing both, it is the context's source object.
 */
using UnityEngine;
using Platform.Logging;

public class ElementExplodingFodderEnabled : ActionCondition {
	#region Functions
	//Desc: Overridable function intended to be where the derived classes
	//		will do their main call.
	//Pre: a_context provided by the CanExecuteCommands, which was created by
	//		the CheckerCriteria function when a_contextProvided was true.
	private static string SUBSYSTEM = "ElementExplodingFodderEnabled";
	public override bool Evaluate(GameActionContext a_context)
	{
		if(a_context == null)
		{
			Logger.LogError(SUBSYSTEM,"No Context provided");
			return false;
		}
		// CheckAttacker takes precedence over CheckTargets, and exactly one subject is examined.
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
			return IsExplodingActive(attacker);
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
		
			// Only the first target counts; further targets are ignored.
			return IsExplodingActive(targetData.GetTargets()[0]);
		}
		else 
		{
			return IsExplodingActive(a_context.SourceGameObject);
		}
	}

	protected bool IsExplodingActive(GameObject a_targetObject)
	{
		if(a_targetObject)
		{
			DataCacheBehavior dataCache = a_targetObject.GetComponent<DataCacheBehavior>();

			// Any missing link in the cache, behavior and element chain yields false rather than
			// an error.
			if(dataCache && dataCache.ElementBehavior && dataCache.ElementBehavior.Element)
			{
				return dataCache.ElementBehavior.Element.ExplodingFodder;
			}

		}
		return false;
	}
	#endregion Functions
}
