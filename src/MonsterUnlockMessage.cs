/*
 * Spawns a message naming a newly unlocked monster and runs a caller-supplied callback when its
 * opening tween finishes. Open instantiates the prefab, attaches it under the UI camera and calls
 * Init, which fills both labels and then starts the tween.
 */
using UnityEngine;

public class MonsterUnlockMessage : MonoBehaviour {
	
	public LocalizationText m_headerText;
	public LocalizationText m_subHeaderText;

	public UILabel m_header;
	public UILabel m_subHeader;
	
	// Tweens
	private static readonly int TG_OPEN = 0;
	
	public void Init(MonsterDataInstance a_monster, EventDelegate.Callback a_callback) {
		m_header.text = m_headerText.Text;
		L10N.MadlibBlock data = new L10N.MadlibBlock();
		data.AddArg(Constants.TOKEN_NAME, a_monster.LocalizedName);
		
		m_subHeader.text = m_subHeaderText.GetStringWithFormat(data);
		
		// The callback is attached before the tween group is restarted, so it is in place when the
		// group finishes.
		UIUtils.SetLastTweenCallback(gameObject, TG_OPEN, a_callback, false);
		UIUtils.ReenableTweens(gameObject, TG_OPEN, false, true, true, true);
	}
	
	public static MonsterUnlockMessage Open(MonsterDataInstance a_monster, EventDelegate.Callback a_callback) {
		GameObject obj = UIUtils.InstantiateFromString("UI/UI_MonsterUnlockMessage", false);
		UIUtils.AttachToUICamera(obj.transform);
		
		MonsterUnlockMessage item = obj.GetComponent<MonsterUnlockMessage>();
		item.Init(a_monster, a_callback);
		
		return item;
	}
}
