/*
 * Plays a camera shake on the client's actor view, using the ShakeCameraData found on a configured
 * prefab; the participant is never read. Each missing piece is logged and stops the shake.
 */
using UnityEngine;

public class ShakeCameraAnimAction : AnimationAction
{
	[PropertyFlags(PropertyFlags.PF_SAVE)]
	public GameObject m_shakeCameraDataPrefab = null;

	public ShakeCameraAnimAction()
	{ }

	public override void Play(EventParticipant a_participant)
	{
		if (m_shakeCameraDataPrefab == null)
		{
			Platform.Logging.Logger.LogError("ShakeCameraAnimAction", "ShakeCameraDataPrefab is null");
			return;
		}

		// The component is read straight from the prefab, without instantiating it.
		ShakeCameraData shakeData = m_shakeCameraDataPrefab.GetComponent<ShakeCameraData>();
		if (shakeData == null)
		{
			Platform.Logging.Logger.LogError("ShakeCameraAnimAction", "No ShakeCameraData found on prefab - " + m_shakeCameraDataPrefab);
			return;
		}

		if (MonsterClient.Instance == null)
		{
			Platform.Logging.Logger.LogError("ShakeCameraAnimAction", "MonsterClient is null.");
			return;
		}

		if (MonsterClient.Instance.MonsterActorView == null)
		{
			Platform.Logging.Logger.LogError("ShakeCameraAnimAction", "MonsterActorView is null");
			return;
		}

		MonsterClient.Instance.MonsterActorView.PlayCameraShake(shakeData);
	}
}
