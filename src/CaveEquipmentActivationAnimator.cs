/*
 * Feeds a 0-to-1 progress value to subclass OnUpdate hooks: Activate runs per-frame Update until
 * progress reaches 1 and then disables itself, and Init(false) snaps to the start pose.
 */
using UnityEngine;


public abstract class CaveEquipmentActivationAnimator : MonoBehaviour {
    [PropertyFlags(PropertyFlags.PF_SAVE)]
    public float m_animationTime;
    float m_currentTime;

    void Awake() {
        enabled = false;
    }

    public void Init(bool a_activated) {
        Init();
        if (!a_activated) {
            OnUpdate(0.0f);
        }
    }

    public void Activate() {
        enabled = true;
        m_currentTime = 0;

        Update();
    }

    void Update() {
        m_currentTime += Time.deltaTime;

        // A zero duration gives 1 at once, so Activate finishes within its own direct Update call.
        float completion = m_animationTime == 0 ? 1f : Mathf.Clamp01(m_currentTime/m_animationTime);
        OnUpdate(completion);

        if (completion == 1f) {
            enabled = false;
        }
    }

    protected virtual void Init() {
    }

    protected virtual void OnUpdate(float time) {

    }
}
