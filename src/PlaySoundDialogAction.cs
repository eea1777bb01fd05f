/*
 * Dialog action that plays a sound group from a bank on the audio listener when executed, and
 * stops that group on the listener's GameObject once the dialog completes.
 */
using System;
using UnityEngine;
using Platform.Logging;

[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class PlaySoundDialogAction : DialogAction
{
	public SpecificSoundGroup soundInfo = new SpecificSoundGroup();																				

	public override void Execute(DialogUIData dialogData)
	{
		AudioManager.Instance().Play(AudioManager.Instance().Listener, soundInfo.m_soundGroup, soundInfo.m_soundBank);
	}

	public override void OnDialogComplete(DialogUIData dialogData)
	{
		AudioManager.Instance().Stop(AudioManager.Instance().Listener.gameObject, soundInfo.m_soundGroup);
	}
}
