/*
 * Reports whether an object's Animator is mid-transition on its base layer. The object is the
 * first target when CheckTargets is set, otherwise the context's source object; CheckAttacker is
 * not consulted. CheckForTransition finds the Animator through an AnimationBehavior first, then on
 * the object, then in its children.
 */
using UnityEngine;
using Platform.Logging;

[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class IsAnimatorTransitioning : ActionCondition {
	#region Functions
	//Desc: Overridable function intended to be where the derived classes
	//		will do their main call.
	//Pre: a_context provided by the CanExecuteCommands, which was created by
	//		the CheckerCriteria function when a_contextProvided was true.
	private static string SUBSYSTEM = "IsAnimatorTransitioning";
	public override bool Evaluate(GameActionContext a_context)
	{
		if(a_context == null)
		{
			Logger.LogError(SUBSYSTEM,"No Context provided");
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
		
			return CheckForTransition(targetData.GetTargets()[0]);
		}
		else 
		{
			GameObject targetObject = a_context.SourceGameObject;
	
			if(!targetObject)
			{
				Logger.LogError(SUBSYSTEM,"No Source Gameobject is attached to the context");
				return false;
			}
			return CheckForTransition(targetObject);
		}
	}

	protected bool CheckForTransition(GameObject a_targetObject)
	{
		if(a_targetObject)
		{
			Animator animator = null;
			if(a_targetObject)
			{
				AnimationBehavior abilityAnimation = a_targetObject.GetComponent<AnimationBehavior>();
				// An AnimationBehavior's Animator is used even if it is null; the object's own
				// Animator components are searched only when no AnimationBehavior exists.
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
				// Layer index 0 is the base layer, so transitions on other layers are not seen.
				return animator.IsInTransition(0);
			}
		}
		return false;
	}
	#endregion Functions
}
