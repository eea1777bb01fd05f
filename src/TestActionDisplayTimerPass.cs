/*
 * Keyframe action that hashes its saved timeline string into an ID when initialized and, when run,
 * looks up timer context data stored under that ID. It reports completion in every case.
 */
using UnityEngine;

public class TestActionDisplayTimerPass : KeyFrameAction
{
	protected int m_hashedTimelineID;

	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public string m_timelineID = string.Empty;

	public TestActionDisplayTimerPass()
		: base()
	{
	}

	public override void InitializeAction(GameObject a_owner, KeyFrame a_parent)
	{
		base.InitializeAction(a_owner, a_parent);
		// The string is hashed once and then set to null, so a later initialization keeps the
		// existing hash.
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
		// A zero hash means no timeline ID was saved, and the lookup is skipped.
		if (m_hashedTimelineID != 0)
		{
			a_context.GetExtendedDataByType<ActionTimerContextData>(m_hashedTimelineID);
		}
		return true;
	}
}
