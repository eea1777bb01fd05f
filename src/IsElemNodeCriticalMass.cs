using UnityEngine;
using Platform.Logging;

[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class IsElemNodeCriticalMass : ActionCondition {
	#region Functions
	//Desc: Overridable function intended to be where the derived classes
	//		will do their main call.
	//Pre: a_context provided by the CanExecuteCommands, which was created by
	//		the CheckerCriteria function when a_contextProvided was true.
	public override bool Evaluate(GameActionContext a_context)
	{
		if(a_context == null)
		{
			Logger.LogError("IsElemNodeCriticalMass","No Context provided");
			return false;
		}
		if(a_context.SourceGameObject == null)
		{
			Logger.LogError("IsElemNodeCriticalMass","No gameobject associated with context!");
			return false;
		}
		GameObject checkObject = a_context.SourceGameObject;
		ElementalNodeBehavior nodeBehavior = checkObject.GetComponent<ElementalNodeBehavior>();
		if(!nodeBehavior)
		{
			Logger.LogError("IsElemNodeCriticalMass","No ElementalNodeBehavior found on " + checkObject.name);
			return false;
		}
		// Also fails when the source has no ElementalNodeBehavior, with an error logged.
		return nodeBehavior.IsCriticalMass;
	}
	#endregion Functions
}
