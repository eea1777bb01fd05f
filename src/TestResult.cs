/*
 * Holds a saved debug text, copies it on Clone, and on run always succeeds without doing anything.
 */
using Platform;

public class TestResult : MonsterResult
{
	[PropertyFlags(PropertyFlags.PF_SAVE)] public string m_sDebugText = string.Empty;
	
	public TestResult()
	{
	
	}
	
	public override MonsterResult Clone()
	{
		TestResult clone = new TestResult();
		
		clone.m_sDebugText = m_sDebugText;
		
		return clone;
	}
	
	public override bool RunResult(EventParticipant a_participant)
	{
		return true;
	}
}
