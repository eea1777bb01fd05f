/*
 * Shows queued in-game messages one at a time. QueueMessage appends to a first-in, first-out queue
 * and starts displaying only if nothing is already showing. Each message window reports back
 * through OnMessageComplete, which schedules the next message after m_waitTimeBetweenMessages, or
 * clears m_displayingMessage when the queue is empty.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class InGameMessageManager : MonoBehaviour
{
	public LocalizationText m_levelUpMessage;
	public LocalizationText m_failedMonsterMedalMessage;
	
	private InGameMessage m_currentMessage; 
	private bool m_displayingMessage;
	public float m_waitTimeBetweenMessages = 0.25f;
	
	public class MessageData
	{
		public NGUITexture m_sprite;
		public string m_text;
		public IconType m_iconType;
		
		public override string ToString()
		{
			return string.Format("MessageData - sprite[{0}], text[{1}], iconType[{2}]", m_sprite, m_text, m_iconType);
		}
	}
	
	public enum IconType
	{
		Standalone,
		Portrait
	}
	
	private Queue<MessageData> m_messageQueue = new Queue<MessageData>();
	
	public void QueueMessage(string a_text, NGUITexture a_sprite, IconType a_iconType = IconType.Standalone)
	{		
		// Add it to the bottom of the queue
		MessageData messageData = new MessageData();
		messageData.m_text = a_text;
		messageData.m_sprite = a_sprite;
		messageData.m_iconType = a_iconType;
		
		m_messageQueue.Enqueue(messageData);
		
		// While a message is showing or the wait between messages runs, the new message just waits
		// in the queue.
		if (!m_displayingMessage)
		{
			DisplayNextGameMessage();
		}
	}
	
	public void QueueLevelUpMessage(MonsterDataInstance a_monster)
	{
		L10N.MadlibBlock madLibBlock = new L10N.MadlibBlock();
		madLibBlock.AddArg<string>(Constants.TOKEN_NAME, a_monster.LocalizedName);
		// The count token is the level reached after levelling up, so a level 3 monster's message
		// shows 4, while the icon uses the current level.
		madLibBlock.AddArg<int>(Constants.TOKEN_COUNT, a_monster.Level + 1);
		
		string levelUpString = m_levelUpMessage.GetStringWithFormat(madLibBlock);
		NGUITexture icon  = a_monster.MonsterDataTemp.GetCircularIconFromLevel(a_monster.Level);
		
		QueueMessage(levelUpString, icon, IconType.Portrait);
	}
	
	public void QueueFailedMonsterMedalMessage()
	{
		QueueMessage(m_failedMonsterMedalMessage.Text, MonsterClient.Instance.SectorConstants.m_monsterMedalFailedIcon, IconType.Standalone);
	}
	
	public void HideCurrentMessage()
	{
		// This only deactivates the window. Unity does not call Update on an inactive object, so
		// its countdown pauses and resumes when ShowCurrentMessage reactivates it.
		if(m_currentMessage != null)
			m_currentMessage.gameObject.SetActive(false);
	}
	
	public void ShowCurrentMessage()
	{
		if(m_currentMessage != null)
			m_currentMessage.gameObject.SetActive(true);
	}
		
	private void DisplayNextGameMessage()
	{
		// Reaching this with an empty queue is logged as an error and leaves m_displayingMessage
		// unchanged.
		if(m_messageQueue.Count == 0)
		{
			Platform.Logging.Logger.LogError("InGameMessageManager", "Calling DisplayNextGameMessage but there are no more messages");
			return;
		}
		
		m_displayingMessage = true;
		MessageData messageData = m_messageQueue.Dequeue();
		
		m_currentMessage = InGameMessage.OpenMessage(messageData, OnMessageComplete);
	}
	
	/// <summary>
	/// The next message is delayed by Invoke; m_displayingMessage stays true during the wait, so a
	/// new QueueMessage call waits its turn in the queue.
	/// </summary>
	private void OnMessageComplete()
	{
		// Clearing the reference makes Hide and Show do nothing during the wait between messages.
		m_currentMessage = null;
		
		if (m_messageQueue.Count > 0)
			Invoke("DisplayNextGameMessage", m_waitTimeBetweenMessages);
		else
			m_displayingMessage = false;
	}
}
