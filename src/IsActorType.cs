/*
 * Compares an object's ActorData.m_ActorType with the saved m_actorType. The attacker test does
 * not exclude the others: when CheckAttacker is set and the attacker does not match, evaluation
 * goes on to the target or source test. Missing attack or target data logs a warning and returns
 * false.
 */
using UnityEngine;
using Platform.Logging;

public class IsActorType : ActionCondition {
	#region Member Variables
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public ActorType m_actorType;
	#endregion Member Variables

	#region Functions
	//Desc: Overridable function intended to be where the derived classes
	//		will do their main call.
	//Pre: a_context provided by the CanExecuteCommands, which was created by
	//		the CheckerCriteria function when a_contextProvided was true.
	private static string SUBSYSTEM = "IsActorType";
	public override bool Evaluate(GameActionContext a_context)
	{
		// A null context returns false without logging.
		if(a_context == null)
		{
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
			
			ActorData attackerData = attacker.GetComponent<ActorData>();
			
			// A mismatch here falls through to the CheckTargets branch or, when that flag is
			// clear, to the source-object check.
			if(attackerData.m_ActorType == m_actorType)
				return true;
		}
		// Targets and source exclude each other. With CheckTargets set, the source object is never
		// examined. For example, with both flags set, a non-matching attacker and a matching first
		// target give true.
		if(CheckTargets)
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
		
			// Only the first target's ActorData is read.
			ActorData targetActorData = targetData.GetTargets()[0].GetComponent<ActorData>();
			
			if(targetActorData.m_ActorType == m_actorType)
				return true;
		}
		else
		{
			GameObject targetObject = a_context.SourceGameObject;
	
			if(!targetObject)
			{
				Logger.LogError(SUBSYSTEM,"No Source Gameobject is attached to the context");
				return false;
			}
			
			ActorData targetActorData = targetObject.GetComponent<ActorData>();
			if(!targetActorData)
			{
				Logger.LogError(SUBSYSTEM,"No ActorData on source game object.");
				return false;
			}
			
			if(targetActorData.m_ActorType == m_actorType)
				return true;
		}
		return false;
	}
	#endregion Functions
}
