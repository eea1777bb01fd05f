using System;

/// <summary>
/// Creates a local mailbox message that grants the given amount of currency.
/// Premium currency goes into the message's premium amount, everything else into its regular amount.
/// </summary>
[Serializable]
[PropertyFlags(PropertyFlags.PF_SAVE)]
public class GiveMailboxCurrencyDialogAction : DialogAction
{
	public PlayerDataManager.ResourceType currencyType;
	public int amount = 0;
	public LocalizationText m_messageTitle = new LocalizationText();
	public LocalizationText m_messageBody = new LocalizationText();

	public override void Execute(DialogUIData dialogData)
	{
		// Premium currency goes in the premium slot and any other type in the regular slot; the
		// last argument is always 0.
		if( currencyType == PlayerDataManager.ResourceType.RESOURCE_PREMIUM )
		{
			int tempAmount = amount;
			
			MailboxWindow.CreateLocalMessage( m_messageTitle.Text, m_messageBody.Text, 0, tempAmount, 0 );
		}
		else
		{
			MailboxWindow.CreateLocalMessage( m_messageTitle.Text, m_messageBody.Text, amount, 0, 0 );
		}
	}
}
