/*
 * Holds one non-trigger collider overlapping this trigger in CurrentObject and forwards enter and
 * exit events to ancestors through SendMessageUpwards.
 */
using UnityEngine;

public class SelectTrigger : MonoBehaviour {
    public GameObject CurrentObject;

    void OnTriggerEnter(Collider a_other)
    {
        if (a_other == null || a_other.isTrigger)
        {
            return;
        }

        CurrentObject = a_other.gameObject;
        gameObject.SendMessageUpwards("OnEventTriggerEnter", a_other.gameObject);
        return;
    }

    void OnTriggerStay(Collider a_other)
    {
        // Stay adopts an overlapping object only when none is held, for example after the held
        // object exits while another one still overlaps.
        if (a_other == null || a_other.isTrigger || CurrentObject != null)
        {
            return;
        }

        CurrentObject = a_other.gameObject;
        gameObject.SendMessageUpwards("OnEventTriggerEnter", a_other.gameObject);
        return;
    }

    void OnTriggerExit(Collider a_other)
    {
        if (a_other == null || a_other.isTrigger)
        {
            return;
        }

        if (CurrentObject == a_other.gameObject)
        {
            CurrentObject = null;
        }
        // The exit is reported even for objects other than CurrentObject.
        gameObject.SendMessageUpwards("OnEventTriggerExit", a_other.gameObject);
        return;
    }
}
