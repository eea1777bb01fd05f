using System;

/// <summary>
/// Gets the user to confirm they want to link facebook.
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class ShowFacebookReminderAction : DialogAction
{
	public override void Execute(DialogUIData dialogData)
	{
		// The prompt opens only when the player has no login provider yet; already linked accounts
		// see nothing.
		if( LoginClient.Instance().GetAuthenProvider() == AuthenProvider.AP_ANON)
		{
			LoginWindow.OpenLoginWindow(AuthenProvider.AP_FACEBOOK, true);
		}
	}
}
