using UnityEngine;
using Platform.Logging;

public class IsAtLevel : ActionCondition {
	#region Member Variables
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_iLevel = 1;
	#endregion
	
	#region Functions
	//Desc: Overridable function intended to be where the derived classes
	//		will do their main call.
	//Pre: a_context provided by the CanExecuteCommands, which was created by
	//		the CheckerCriteria function when a_contextProvided was true.
	public override bool Evaluate(GameActionContext a_context)
	{
		if(a_context == null)
		{
			Logger.LogError("IsAtLevel","No Context provided");
			return false;
		}
		if(CheckTargets)
		{
			CommandTargetData targetData = a_context.GetDataByType<CommandTargetData>();
			if(targetData == null)
			{
				Logger.LogWarning("IsAtLevel","targetData is null");
				return false;
			}
			if(targetData.GetTargets() == null || targetData.GetTargets().Count == 0)
			{
				Logger.LogWarning("IsAtLevel","no target");
				return false;
			}
		
			return CheckLevel(targetData.GetTargets()[0]);
		}
		else 
		{
			GameObject sourceObject = a_context.SourceGameObject;
	
			return sourceObject && CheckLevel(sourceObject);
		}
	}

	/// <summary>
	/// Passes at or above m_iLevel. For example, with m_iLevel 3, levels 3 and 4 pass and level 2
	/// fails. An object with no MonsterLevelingBehavior fails.
	/// </summary>
	protected bool CheckLevel(GameObject a_object)
	{
		if(a_object)
		{
			MonsterLevelingBehavior levelBehavior = a_object.GetComponent<MonsterLevelingBehavior>();
			
			if(levelBehavior)
			{
				return levelBehavior.Level >= m_iLevel;
			}
		}
		return false;
	}
	#endregion Functions
}
