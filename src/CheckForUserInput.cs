using UnityEngine;
using Platform.Logging;

public class CheckForUserInput : ActionCondition {
	#region Member Variables
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_timelineID = string.Empty;
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public bool m_bCheckForContinousInput = false;
	#endregion
	
	#region Functions
	//Desc: Overridable function intended to be where the derived classes
	//		will do their main call.
	//Pre: a_context provided by the CanExecuteCommands, which was created by
	//		the CheckerCriteria function when a_contextProvided was true.
	private static string SUBSYSTEM = "CheckForUserInput";
	/// <summary>
	/// Reads the input listener data stored under the timeline id. Continuous mode asks whether
	/// input is arriving now, otherwise whether any was received.
	/// </summary>
	public override bool Evaluate(GameActionContext a_context)
	{
		if(a_context == null)
		{
			Logger.LogError(SUBSYSTEM,"No Context provided");
			return false;
		}
		if(string.IsNullOrEmpty(m_timelineID))
		{
			Logger.LogError(SUBSYSTEM,"Timeline Id is Empty");
			return false;
		}
		// The id is used as a key. A key of 0 skips the lookup and fails.
		int keyHash = ExtendedContextData.GenerateID(m_timelineID);
		if(keyHash != 0)
		{
			UserInputListenerContextData contextData = a_context.GetExtendedDataByType<UserInputListenerContextData>(keyHash);
			if(contextData != null)
			{
				
				if(m_bCheckForContinousInput)
				{
					return contextData.CurrentlyReceivingInput;
				}
				else
				{
					return contextData.HasReceivedInput;
				}
			}
			else 
			{
				// Reads SourceGameObject.name, so this log needs a source object on the context.
				Logger.LogError(SUBSYSTEM,"No UserInputerListenerContextData found in context belonging to " + a_context.SourceGameObject.name);
			}
		}
		return false;
	}
	#endregion Functions
}
