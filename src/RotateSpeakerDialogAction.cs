/*
 * Dialog action that snaps one speaker's actor to a fixed Euler rotation, disables its
 * MoveToBehavior, and reports the actor to the DialogManager as modified. Every lookup is checked
 * first, so a failure logs and leaves the actor untouched.
 */
using UnityEngine;
using System;
using Platform.Logging;

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class RotateSpeakerDialogAction : DialogAction
{
	public Vector3 newRotation;
	public int speakerId;

	public override void Execute(DialogUIData dialogData)
	{		
		if (dialogData == null)
		{
			Logger.LogError("Dialog", "dialogData is invalid!");
			return;
		}

		// Get the character Actor
		DialogSpeaker speaker = dialogData.GetSpeaker(this.speakerId);
		if (speaker == null)
		{
			Logger.LogError("Dialog", "Speaker with speakerId \""+speakerId+"\" is invalid!");
			return;
		}
		GameObject speakerActor = speaker.GetActor();

		if (speakerActor == null)
		{
			Logger.LogError("Dialog", "speakerActor is invalid!");
			return;
		}

		if (MonsterClient.Instance == null)
		{
			Logger.LogError("Dialog", "MonsterClient Instance is invalid!");
			return;
		}

		if (MonsterClient.Instance.DialogManager == null)
		{
			Logger.LogError("Dialog", "DialogManager is invalid!");
			return;
		}

		// Update the speaker rotation
		speakerActor.transform.rotation = Quaternion.Euler(this.newRotation);
		
		// STOP any MoveTo activity, since we rotated the character
		MoveToBehavior mover = speakerActor.GetComponent<MoveToBehavior>();		
		// Disabling the mover keeps it from turning the actor away from the rotation just set;
		// nothing in this file enables it again.
		if (mover)
		{
			mover.enabled = false;
		}
		MonsterClient.Instance.DialogManager.AddActorToModified(speakerActor);
	}
}
