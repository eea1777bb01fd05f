/*
 * Shows and hides a medal icon in response to two client events. When preview mode ends, it plays
 * the appear tween group, but only if the objective tracker reports an active medal. When the
 * medal fails, it plays the disappear group. Handlers are registered in Start and removed in
 * OnDestroy. If the failure arrives while the appear tween is still playing, hiding is deferred to
 * that tween's final callback so the two groups don't run over each other.
 */
using UnityEngine;

public class MonsterMedalIcon : MonoBehaviour {
	public UISprite m_icon;
	
	// Tweens
	private static readonly int medal_appear_group = 0;
	private static readonly int medal_disappear_group = 1;
	
	//
	// Monobehaviors
	//
	private void Start() {	
		// If the client or its event manager is missing here, the icon never subscribes, and
		// neither tween group is ever triggered.
		if(MonsterClient.Instance == null || MonsterClient.Instance.ClientEventManager == null) {
			Platform.Logging.Logger.LogError("MonsterMedal", "Unable to register for Client events because MonsterClient/ClientEventManager is null");
			return;
		}

		MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_PREVIEW_MODE_DONE, OnPreviewModeDone);
		MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_MONSTER_MEDAL_FAILED, OnMonsterMedalFailed);
	}
	
	private void OnDestroy() {
		if(MonsterClient.Instance != null && MonsterClient.Instance.ClientEventManager != null) {
			MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_PREVIEW_MODE_DONE, OnPreviewModeDone);
			MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_MONSTER_MEDAL_FAILED, OnMonsterMedalFailed);
		}
	}	
	
	//
	// Events
	//
	private void OnPreviewModeDone(EventParticipant a_participant, Events a_event) {
		// Only activate if we have a monster medal
		if(MonsterClient.Instance == null || MonsterClient.Instance.ObjectiveTracker == null) {
			Platform.Logging.Logger.LogError("MonsterMedal", "Unable to see if the ObjectiveTracker has active Monster Medal because MonsterClient/ObjectiveTracker is null");
			return;
		}

		if(MonsterClient.Instance.ObjectiveTracker.ActiveMonsterMedal) {
			UIUtils.ReenableTweens(gameObject, medal_appear_group, true, true, true, false);
		}
	}
	
	private void OnMonsterMedalFailed(EventParticipant a_participant, Events a_events) {
		if(UIUtils.IsTweenPlaying(gameObject, medal_appear_group)) {
			UIUtils.SetLastTweenCallback(gameObject, medal_appear_group, HideMedal, false);
		} else {
			HideMedal();
		}
	}
	
	//
	// Private Functions	
	//
	private void HideMedal() {
		UIUtils.ReenableTweens(gameObject, medal_disappear_group, true, true, true, false);
	}
}
