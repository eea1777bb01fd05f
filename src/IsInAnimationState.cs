/*
 * Tests whether an object's Animator is currently in the state named by m_sStateName on its base
 * layer. The object is the first target when CheckTargets is set, otherwise the context's source
 * object. CheckState finds the Animator through an AnimationBehavior first, then on the object,
 * then in its children. It compares the current state's nameHash with the hash of the configured
 * name instead of comparing strings.
 */
using UnityEngine;
using Platform.Logging;

public class IsInAnimationState : ActionCondition {
	#region Member Variables
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_sStateName = string.Empty;
	#endregion Member Variables
	
	#region Functions
	//Desc: Overridable function intended to be where the derived classes
	//		will do their main call.
	//Pre: a_context provided by the CanExecuteCommands, which was created by
	//		the CheckerCriteria function when a_contextProvided was true.
	private static string SUBSYSTEM = "IsInAnimationState";
	public override bool Evaluate(GameActionContext a_context)
	{
		if(a_context == null)
		{
			Logger.LogError(SUBSYSTEM,"No Context provided");
			return false;
		}
		// An empty name is only logged; evaluation still proceeds and compares against its hash.
		if(string.IsNullOrEmpty( m_sStateName ))
		{
			Logger.LogError(SUBSYSTEM,"State name to check is empty!");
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
		
			return CheckState(targetData.GetTargets()[0]);
		}
		else 
		{
			GameObject targetObject = a_context.SourceGameObject;
	
			if(!targetObject)
			{
				Logger.LogError(SUBSYSTEM,"No Source Gameobject is attached to the context");
				return false;
			}
			return CheckState(targetObject);
		}
	}

	protected bool CheckState(GameObject a_targetObject)
	{
		if(a_targetObject)
		{
			Animator animator = null;
			if(a_targetObject)
			{
				AnimationBehavior abilityAnimation = a_targetObject.GetComponent<AnimationBehavior>();
				// An AnimationBehavior's Animator is used even if it is null; no fallback search
				// happens in that case.
				if(abilityAnimation)
				{
					animator = abilityAnimation.Animator;
				}
				else
				{
					animator = a_targetObject.GetComponent<Animator>();
					if(!animator)
					{
						animator = a_targetObject.GetComponentInChildren<Animator>();
					}
				}
			}
			if(animator)
			{
				// The name is hashed on every call rather than cached at Initialize.
				int lookForStateHash = Animator.StringToHash(m_sStateName);
				// Layer 0 only, so a state on another layer never matches.
				return animator.GetCurrentAnimatorStateInfo(0).nameHash == lookForStateHash;
			}
		}
		return false;
	}
	#endregion Functions
}
