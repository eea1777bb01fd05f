/*
 * Reads ShakeCameraData from a configured prefab and asks the client's MonsterActorView to play
 * that camera shake. A missing prefab, component, client or view is each logged as an error and
 * returns false. The participant is not read and no requirement conditions are tested.
 */
using System;
using Platform;
using Platform.Logging;
using UnityEngine;

[Serializable]
public class ShakeCameraResult : MonsterResult
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_shakeCameraDataPrefab;
	
	public ShakeCameraResult()
	{
	
	}
	
	public override MonsterResult Clone()
	{
		ShakeCameraResult clone = new ShakeCameraResult();
		
		clone.m_shakeCameraDataPrefab = m_shakeCameraDataPrefab;

		if ( m_ResultRequirements != null )
		{
			clone.m_ResultRequirements = (RequirementList)m_ResultRequirements.Clone();		
		}
		
		return clone;
	}
	
	public override bool RunResult(EventParticipant a_participant)
	{
		if (m_shakeCameraDataPrefab == null)
		{
			Logger.LogError("ShakeCameraResult","ShakeCameraDataPrefab is null");
			return false;
		}

		// The component is read from the prefab asset itself; no instance is created.
		ShakeCameraData data = m_shakeCameraDataPrefab.GetComponent<ShakeCameraData>();

		if (data == null)
		{
			Logger.LogError("ShakeCameraResult","No ShakeCameraData found on prefab - " + m_shakeCameraDataPrefab);
			return false;
		}
		if (MonsterClient.Instance == null)
		{
			Logger.LogError("ShakeCameraResult","MonsterClient is null.");
			return false;
		}
		if (MonsterClient.Instance.MonsterActorView == null)
		{
			Logger.LogError("ShakeCameraResult","MonsterActorView is null");
			return false;
		}
		MonsterClient.Instance.MonsterActorView.PlayCameraShake(data);
		return true;
	}
}
