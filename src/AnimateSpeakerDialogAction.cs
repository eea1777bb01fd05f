/*
 * Dialog action that plays or crossfades a named animation on one speaker's actor. It finds the
 * speaker by id in the dialog data, then the speaker's actor, then the first AnimationBehavior on
 * the actor or its children. It logs and stops at the first link that is missing.
 */
using System;
using UnityEngine;
using Platform.Logging;

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class AnimateSpeakerDialogAction : DialogAction
{
	public string newAnimation;
	public int speakerId;
	public bool crossfade;
	public float transitionTime = 0.25f;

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
		GameObject actorInstance = speaker.GetActor();
		if (actorInstance == null)
		{
			Logger.LogError("Dialog", "speakerActor is invalid!");
			return;
		}

		AnimationBehavior animationBehavior = actorInstance.GetComponentInChildren<AnimationBehavior>();
		// An actor with no AnimationBehavior is skipped without any log.
		if (animationBehavior)
		{
			// Only behaviors that hold a Cinematic key get it set and have the actor reported to
			// the DialogManager as modified; the client checks run only on this path.
			if (animationBehavior.ContainsData("Cinematic"))
			{	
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
				animationBehavior.SetValue("Cinematic", true);
				MonsterClient.Instance.DialogManager.AddActorToModified(actorInstance);
			}
			if (this.crossfade)
			{
				animationBehavior.CrossFade(this.newAnimation, this.transitionTime);
			}
			else
			{
				animationBehavior.Play(this.newAnimation,0.0f);
			}
		}
	}
}
