/*
 * Each frame, writes the actor view's elapsed time to a label, or N/A when the client or actor
 * view is missing.
 */
using UnityEngine;

public class InGameTimer : MonoBehaviour 
{
	public UILabel m_timerLabel;
	
	void Update () 
	{
		if(MonsterClient.Instance == null || MonsterClient.Instance.MonsterActorView == null)
		{
			m_timerLabel.text = "N/A";
			return;
		}
		float time = MonsterClient.Instance.MonsterActorView.GetElapsedTime();
		m_timerLabel.text = "Time = " + UIUtils.FormatTime(time,time);
	}
}
