/*
 * Once input has been received, copies the touch position recorded by a user-input listener,
 * stored under this action's hashed timeline ID, into command position data and clears the target
 * transform.
 */
using UnityEngine;

[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class UpdateTargetPositionAction : KeyFrameAction
{
	protected int m_hashedTimelineID;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_timelineID = string.Empty;

	public UpdateTargetPositionAction()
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

	public override bool RunCommand(GameActionContext a_context)
	{
		if (a_context == null)
		{
			return true;
		}
		// A zero hash means no timeline ID was saved, so nothing is read or written.
		if (m_hashedTimelineID != 0)
		{
			UserInputListenerContextData extendedDataByType = a_context.GetExtendedDataByType<UserInputListenerContextData>(m_hashedTimelineID);
			// Nothing changes until the listener exists and reports received input.
			if (extendedDataByType != null && extendedDataByType.HasReceivedInput)
			{
				CommandPositionData commandPositionData = a_context.GetDataByType<CommandPositionData>();
				if (commandPositionData == null)
				{
					commandPositionData = new CommandPositionData();
				}
				commandPositionData.TargetPosition = extendedDataByType.TouchPosition;
				// With the transform cleared, the touch position is the only target information
				// left in this position data.
				commandPositionData.TargetTransform = null;
			}
		}
		return true;
	}
}
