using UnityEngine;

public class HasCollidedWithObject : ActionCondition {
	#region Functions
	//Desc: Overridable function intended to be where the derived classes
	//		will do their main call.
	//Pre: a_context provided by the CanExecuteCommands, which was created by
	//		the CheckerCriteria function when a_contextProvided was true.
	public override bool Evaluate(GameActionContext a_context)
	{
		if(a_context == null)
		{
			Platform.Logging.Logger.LogError("HasCollidedWithObject","No Context provided");
			return false;
		}
		
		GameObject sourceObj = a_context.SourceGameObject;
		if(!sourceObj)
		{
			Platform.Logging.Logger.LogError("HasCollidedWithObject","No Source Found");
			return false;
		}
		
		// ActorData is searched on the object and its children. The result of GetDataByType is
		// used without a null check, so CollidedObjectsData is expected to exist.
		ActorData sourceActorData = sourceObj.GetComponentInChildren<ActorData>();
		if(sourceActorData)
		{
			CollidedObjectsData collisionData = sourceActorData.GetDataByType<CollidedObjectsData>();
			return collisionData.HasCollided;
		}
		return false;
	}
	#endregion Functions
}
