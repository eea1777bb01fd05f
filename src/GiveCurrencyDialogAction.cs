/*
 * Grants a set amount of one resource type when run as a dialog action, tagging the grant with an
 * origin id from the playing dialog or the tutorial.
 */
using System;
using UnityEngine;

[Serializable]
[PropertyFlagsAttribute(PropertyFlags.PF_SAVE)]
public class GiveCurrencyDialogAction : DialogAction
{
	public PlayerDataManager.ResourceType currencyType;
	public int amount = 0;

	public GiveCurrencyDialogAction() 
	{
	}
	
	public override void Execute(DialogUIData dialogData)
	{
		// Stays 0 when neither applies; a playing dialog takes priority over an active tutorial.
		uint requestOrigin = 0;
		if((MonsterClient.Instance.DialogManager) && 
			MonsterClient.Instance.DialogManager.IsDialogPlaying())
		{
			requestOrigin = MonsterClient.Instance.DialogManager.CurrentDialogId;
		}
		else if(UIPopupController.TutorialActive())
		{
			requestOrigin = HashAlgorithms.DJBHash(Constants.ETL_TUTORIAL_REWARD_STRING);
		}

		CurrencyPurchaseMessageBox.GiveResource(currencyType, amount, requestOrigin,
												"Tutorial",  
												string.Empty, string.Empty);
	}
}
