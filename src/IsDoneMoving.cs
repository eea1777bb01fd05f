using UnityEngine;

public class IsDoneMoving : ActionCondition {
	#region Member Variables
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_timelineID = string.Empty;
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
			Platform.Logging.Logger.LogError("IsDoneMoving","No Context provided");
			return false;
		}
		if(string.IsNullOrEmpty(m_timelineID))
		{
			Platform.Logging.Logger.LogError("IsDoneMoving","Timeline Id is Empty");
			return false;
		}
		// The timeline id is hashed to find the movement data stored for that timeline.
		int keyHash = ExtendedContextData.GenerateID(m_timelineID);
		if(keyHash != 0)
		{
			ExtendedMovementContextData movementContextData = a_context.GetExtendedDataByType<ExtendedMovementContextData>(keyHash);
			if(movementContextData != null)
			{
				return movementContextData.IsDoneMoving;
			}
		}
		// Missing movement data counts as done, so an unknown timeline never blocks.
		return true;
	}
	#endregion Functions
}
