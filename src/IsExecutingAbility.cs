/*
 * Tests whether a given ability is the one being executed, identifying it by the AbilityId of the
 * AbilityTemplate on m_sourceAbility. Initialize resolves that id once and must run before
 * Evaluate; without a template the id stays -1. Evaluate compares the id with the ability instance
 * in the context's AbilityInstanceActionData. When CheckTargets is set, it compares with the
 * ability the first target's AbilityBehavior is currently invoking instead.
 */
using UnityEngine;
using Platform.Logging;

public class IsExecutingAbility : ActionCondition {
 	#region Member Variables
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_sourceAbility;
	/// <summary>
	/// Stays -1 until Initialize finds an AbilityTemplate; in that state it matches only an ability
	/// whose id is -1.
	/// </summary>
	protected int m_iAbilityId = -1;
	#endregion Member Variables

	#region Functions
	private static string SUBSYSTEM = "IsExecutingAbility";
	public override void Initialize()
	{
		base.Initialize ();
		if(m_sourceAbility != null)
		{
			AbilityTemplate abilityTemplate = m_sourceAbility.GetComponent<AbilityTemplate>();
			if(abilityTemplate != null)
			{
				m_iAbilityId = abilityTemplate.AbilityId;
			}
			else
			{
				Logger.LogError(SUBSYSTEM,"No Ability template found on object " + m_sourceAbility.name);
			}
		}
		else
		{
			Logger.LogError(SUBSYSTEM,"No source ability is set to be evaluated");
		}
	}

	//Desc: Overridable function intended to be where the derived classes
	//		will do their main call.
	//Pre: a_context provided by the CanExecuteCommands, which was created by
	//		the CheckerCriteria function when a_contextProvided was true.
	public override bool Evaluate (GameActionContext a_context)
	{
		if(a_context == null)
		{
			Logger.LogError(SUBSYSTEM,"No Context provided");
			return false;
		}
		// If the reference is gone after Initialize resolved an id, the condition is false.
		if(m_sourceAbility == null && m_iAbilityId >= 0)
		{
			return false;
		}
		
		// The instance data is required even on the target path, where it is not otherwise read.
		AbilityInstanceActionData instanceData = a_context.GetDataByType<AbilityInstanceActionData>();
		if(instanceData == null || instanceData.Instance == null)
		{
			return false;
		}
		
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
			
			AbilityBehavior targetBehavior = targetData.GetTargets()[0].GetComponent<AbilityBehavior>();
			
			// The target must be invoking an ability, and that ability's id must equal
			// m_iAbilityId.
			return targetBehavior &&	targetBehavior.IsInvokingAbility &&	
				targetBehavior.CurrentInvokedAbility.AbilityId == m_iAbilityId;
		}
		else 
		{
			return instanceData.Instance.AbilityId == m_iAbilityId;
		}
	}
	#endregion Functions
}
