using UnityEngine;
using Platform.Logging;

[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class IsElemEquipmentAtLevel : ActionCondition {
	#region Member Variables
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public int m_minElementalEquipmentLevel = 1;
	#endregion Member Variables

	#region Functions
	//Desc: Overridable function intended to be where the derived classes
	//		will do their main call.
	//Pre: a_context provided by the CanExecuteCommands, which was created by
	//		the CheckerCriteria function when a_contextProvided was true.
	public override bool Evaluate(GameActionContext a_context)
	{
		if(a_context == null)
		{
			Logger.LogError("IsElemEquipmentAtLevel","No Context provided");
			return false;
		}
		if(a_context.SourceGameObject == null)
		{
			Logger.LogError("IsElemEquipmentAtLevel","No gameobject associated with context!");
			return false;
		}
		GameObject checkObject = a_context.SourceGameObject;
		ElementBehavior elementBehavior = checkObject.GetComponent<ElementBehavior>();
		if(!elementBehavior)
		{
			Logger.LogError("IsElemEquipmentAtLevel","No ElementaleBehavior found on " + checkObject.name);
			return false;
		}
		// The minimum is inclusive. Element is read without a null check.
		return elementBehavior.Element.ElementalEquipmentLevel >= m_minElementalEquipmentLevel;
	}
	#endregion Functions
}
