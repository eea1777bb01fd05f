/*
 * Fades a light from zero up to the intensity it had at Init, following the base class's
 * activation progress.
 */
using UnityEngine;

public class CaveLightAnimator : CaveEquipmentActivationAnimator {
    Light m_light;
    
    float m_maxIntensity;

    protected override void Init() {
        m_light = GetComponent<Light>();

        m_maxIntensity = m_light.intensity;
    }

    protected override void OnUpdate(float time) {
        m_light.intensity = Mathf.Lerp(0, m_maxIntensity, time);
    }
}
