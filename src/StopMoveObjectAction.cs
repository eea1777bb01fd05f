using UnityEngine;

/// <summary>
/// Stops the moves a MoveObjectAction queued under the same m_moveTimelineID: the queue is
/// emptied and the object's MoveToBehavior gets control back.
/// </summary>
[PropertyFlags(PropertyFlags.PF_PUBLIC)]
public class StopMoveObjectAction : KeyFrameAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_moveTimelineID = string.Empty;

	protected int m_hashedMoveTimelineID;

	public StopMoveObjectAction()
	{
	}

	public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
	{
		base.InitializeAction(a_owner, a_parent);

		// Hashed once, as MoveObjectAction does, so both find the same context data.
		if (!string.IsNullOrEmpty(m_moveTimelineID))
		{
			m_hashedMoveTimelineID = ExtendedContextData.GenerateID(m_moveTimelineID);
			m_moveTimelineID = null;
		}
	}

	public override bool RunCommand(GameActionContext a_pContext)
	{
		if (a_pContext == null || m_hashedMoveTimelineID == 0)
		{
			return true;
		}
		MoveContextData moveData = a_pContext.GetExtendedDataByType<MoveContextData>(m_hashedMoveTimelineID);
		if (moveData != null)
		{
			moveData.Reset();
		}
		return true;
	}
}
