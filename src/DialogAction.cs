using System;

/// <summary>
/// DialogAction's are extra behaviors for DialogLines that can be run
/// before and after they are completed
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public abstract class DialogAction
{	
	/// <summary>
	/// If this is set to true, the attached actions are not executed until after any
	/// camera transition time is completed. This is useful if you need to time some effects
	/// around camera movement
	/// </summary>
	public bool waitForCameraTransition = false;

	/// <summary>
	/// Called before the DialogLine starts
	/// </summary>
	public virtual void Execute( DialogUIData dialogData){}
	
	/// <summary>
	/// Called when the DialogLine is complete
	/// </summary>
	public virtual void OnDialogComplete( DialogUIData dialogData){}
}
