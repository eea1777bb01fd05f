/*
 * Plays a two-step scale pulse when clicked. The target first grows from its current scale to
 * m_to. When that tween finishes, it shrinks back to m_from, starting from m_to.
 */
using UnityEngine;

public class ButtonClickTweenScale : MonoBehaviour
{
    public GameObject m_target;
    public Vector3 m_from = Vector3.one;
    public Vector3 m_to = new Vector3(1.25f, 1.25f, 1.25f);
    public float m_duration = 0.15f;
    public UITweener.Method m_firstScaleMethod = UITweener.Method.EaseIn;
    public UITweener.Method m_secondScaleMethod = UITweener.Method.EaseOut;
    TweenScale m_tweenScale;

    void Start()
    {
    }

    public void OnClick()
    {
        // Clicks are ignored while this component is disabled or while a scale tween it started is
        // still running, so repeated clicks do not restart the pulse.
        if (enabled == false || (m_tweenScale != null && m_tweenScale.enabled == true))
        {

            return;
        }

        if (m_target == null)
        {
            m_target = gameObject;
        }

        m_tweenScale = TweenScale.Begin(m_target, m_duration, m_to);
        m_tweenScale.method = m_firstScaleMethod;
        EventDelegate.Add(m_tweenScale.onFinished, OnTweenFinished);
    }

    void OnTweenFinished()
    {
        // Unsubscribes before starting the return leg, so this handler stays attached only for the
        // grow leg.
        EventDelegate.Remove(m_tweenScale.onFinished, OnTweenFinished);
        m_tweenScale = TweenScale.Begin(m_target, m_duration, m_from);
        m_tweenScale.from = m_to;
        m_tweenScale.method = m_secondScaleMethod;
    }

}
