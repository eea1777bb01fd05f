/*
 * Sets up a user-input listener in the context under the hashed timeline ID and calls Clear on it
 * in Stop. With the same timeline ID, UpdateTargetPositionAction reads this listener to take its
 * touch position.
 */
using UnityEngine;

public class WaitForInputAction : KeyFrameAction
{
	protected int m_hashedTimelineID;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_timelineID = string.Empty;

	public WaitForInputAction()
		: base()
	{
	}

	public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
	{
		base.InitializeAction(a_owner, a_parent);
		if (!string.IsNullOrEmpty(m_timelineID))
		{
			m_hashedTimelineID = ExtendedContextData.GenerateID(m_timelineID);
			m_timelineID = null;
		}
	}

	public override bool RunCommand(GameActionContext a_pContext)
	{
		if (a_pContext == null)
		{
			return true;
		}
		if (m_hashedTimelineID != 0)
		{
			// On the first run no listener exists, so one is created with the source as listener
			// and the current target position as the starting touch position, stored in the
			// context, and false is returned. Later runs find it and return true.
			UserInputListenerContextData userInputListenerContext = a_pContext.GetExtendedDataByType<UserInputListenerContextData>(m_hashedTimelineID);
			if (userInputListenerContext == null)
			{
				userInputListenerContext = new UserInputListenerContextData();
				userInputListenerContext.Listener = a_pContext.SourceGameObject;
				CommandPositionData dataByType = a_pContext.GetDataByType<CommandPositionData>();
				if (dataByType != null)
				{
					userInputListenerContext.TouchPosition = dataByType.TargetPosition;
				}
				a_pContext.AddExtendedData(m_hashedTimelineID, userInputListenerContext);
				return false;
			}
			if (!userInputListenerContext.CurrentlyReceivingInput)
			{
				return true;
			}
		}
		return true;
	}

	/// <summary>
	/// Stop calls Clear on the listener but leaves it stored in the context, so a later RunCommand
	/// finds it and returns true without creating a new one.
	/// </summary>
	public override void Stop(GameActionContext a_pContext)
	{
		if (a_pContext != null && m_hashedTimelineID != 0)
		{
			UserInputListenerContextData extendedDataByType = a_pContext.GetExtendedDataByType<UserInputListenerContextData>(m_hashedTimelineID);
			if (extendedDataByType != null)
			{
				extendedDataByType.Clear();
			}
		}
	}
}
