using UnityEngine;

public class HasWeapon : ActionCondition {
	#region Functions
	//Desc: Overridable function intended to be where the derived classes
	//		will do their main call.
	//Pre: a_context provided by the CanExecuteCommands, which was created by
	//		the CheckerCriteria function when a_contextProvided was true.
	public override bool Evaluate(GameActionContext a_context)
	{
		if(a_context == null)
		{
			Platform.Logging.Logger.LogError("HasWeapon","No Context provided");
			return false;
		}
		GameObject sourceObj = a_context.SourceGameObject;
		
		if(!sourceObj)
		{
			Platform.Logging.Logger.LogError("HasWeapon","No Source Gameobject is attached to the context");
			return false;
		}
		// The weapon behavior may sit on a child object. A missing behavior counts as having no
		// weapon.
		EquippedWeaponBehavior eqWpBehavior = sourceObj.GetComponentInChildren<EquippedWeaponBehavior>();
		return eqWpBehavior && eqWpBehavior.HasWeapon;
	}
	#endregion Functions
}
