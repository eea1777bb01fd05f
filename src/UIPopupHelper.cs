/*
 * Component holding one activation flag, set by Activate and cleared by Reset, for other code to
 * poll.
 */
using UnityEngine;

internal class UIPopupHelper : MonoBehaviour
{
    bool m_activated = false;
    public void Activate()
    {
        m_activated=true;
    }

    public void Reset()
    {
        m_activated=false;
    }

    public bool IsActivated()
    {
        return m_activated;
    }
}
