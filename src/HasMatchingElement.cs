/*
 * Tests whether an object's ElementBehavior, found through its DataCacheBehavior, has the
 * ElementType saved in m_elementType. The subject is the attacker when CheckAttacker is set,
 * otherwise the first target when CheckTargets is set, otherwise the context's source object.
 * Missing data along any of these paths gives false.
 */
using UnityEngine;
using Platform.Logging;

public class HasMatchingElement : ActionCondition {
	#region Member Variables
	/// <summary>
	/// Saved element type that the subject's ElementType must equal exactly.
	/// </summary>
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public ElementType m_elementType;
	#endregion Member Variables

	#region Functions
	//Desc: Overridable function intended to be where the derived classes
	//		will do their main call.
	//Pre: a_context provided by the CanExecuteCommands, which was created by
	//		the CheckerCriteria function when a_contextProvided was true.
	private static string SUBSYSTEM = "HasMatchingElement";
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
			return CheckForMatch(attacker);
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
		
			return CheckForMatch(targetData.GetTargets()[0]);
		}
		else 
		{
			// The source object may be null here; CheckForMatch then returns false.
			return CheckForMatch(a_context.SourceGameObject);
		}
	}

	protected bool CheckForMatch(GameObject a_targetObject)
	{
		if(a_targetObject)
		{
			DataCacheBehavior dataCache = a_targetObject.GetComponent<DataCacheBehavior>();
			if(dataCache && dataCache.ElementBehavior)
			{
				// An object without DataCacheBehavior or ElementBehavior never matches, whatever
				// m_elementType holds.
				return dataCache.ElementBehavior.ElementType == m_elementType;
			}
		}
		return false;
	}
	#endregion Functions
}
