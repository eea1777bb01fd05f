/*
 * Takes callbacks that name an event object, either directly as a GameObject or as a child name
 * mapped through m_conditionalEvents, and passes it to an AnimationEventManager's PlayEvents. The
 * manager is located once in Start. Both handlers share m_iLastProcessFrame, so a repeat of the
 * same object or name within one frame is dropped, but only while no other call in that frame has
 * replaced the remembered one.
 */
using UnityEngine;
using System.Collections.Generic;
using Platform.Logging;

public class AnimationEventListener : MonoBehaviour
{
    /// <summary>
    /// When true, the manager is searched from the parent transform downward, so it can sit on the
    /// parent or a sibling. With no parent, the manager stays null.
    /// </summary>
    public bool m_useParentAnimationEventManager = false;
    AnimationEventManager m_eventManager = null;

    protected int m_iLastProcessFrame = 0;
    protected GameObject m_lastEvent = null;
    protected string m_lastConditionalEvent = null;
    public List<ConditionalAnimEvent> m_conditionalEvents = new List<ConditionalAnimEvent>();

    void Start()
    {
        if (!m_useParentAnimationEventManager)
        {
            // GetComponentInChildren also checks this object itself.
            m_eventManager = (AnimationEventManager)GetComponentInChildren(typeof(AnimationEventManager));
        }
        else if (transform.parent != null)
        {
            m_eventManager = (AnimationEventManager)transform.parent.GetComponentInChildren(typeof(AnimationEventManager));
        }
        // Only a warning: both handlers return early on every call while the manager is null.
        if (m_eventManager == null)
        {
            Logger.LogWarning("AnimationEventListener", string.Format("AnimationEventManager not found for {0}", gameObject.name));
        }
    }

    public void OnAnimationEvent(Object a_obj)
    {
        if ((m_eventManager == null) || (a_obj == null))
        {
            return;
        }
        System.Type type = a_obj.GetType();
        // Exact type comparison, so anything other than a GameObject is rejected with an error.
        if (type != typeof(GameObject))
        {
            Logger.LogError("AnimationEvent", "Object is not a GameObject!");
            return;
        }

        int processFrame = Time.frameCount;
        GameObject eventObject = (a_obj as GameObject);

        if (eventObject == null)
        {
            return;
        }

        // Do not process events from an object multiple times in the same frame.
        if ((m_iLastProcessFrame == processFrame) &&
            (m_lastEvent == a_obj))
        {
            // Example: object A arrives twice in frame 120, and the second call returns here. If
            // object B arrives in between, m_lastEvent becomes B and the second A plays.
            return;
        }
        m_eventManager.PlayEvents(eventObject);
        m_iLastProcessFrame = processFrame;
        m_lastEvent = eventObject;
    }

    public void OnConditionalAnimationEvent(string a_objectName)
    {
        if ((m_eventManager == null) || (string.IsNullOrEmpty(a_objectName)))
        {
            return;
        }

        int processFrame = Time.frameCount;

        // Do not process events from an object multiple times in the same frame.
        if ((m_iLastProcessFrame == processFrame) &&
            (m_lastConditionalEvent == a_objectName))
        {
            return;
        }

        Transform child = gameObject.GetComponentWithName<Transform>(a_objectName, false);
        
        bool isActive = child != null;
        if (!isActive)
        {
            // When the named object is not found, nothing plays and the frame/name record is left
            // unchanged.
            return;
        }

        // Only the first entry whose objectName matches plays.
        foreach (ConditionalAnimEvent evt in m_conditionalEvents)
        {
            if (evt.objectName == a_objectName)
            {
                m_eventManager.PlayEvents(evt.animEvent);
                break;
            }
        }
        // Recorded even when no entry matched, so later calls with this name in the same frame are
        // still skipped.
        m_iLastProcessFrame = processFrame;
        m_lastConditionalEvent = a_objectName;
    }

    /// <summary>
    /// Only logs the frame number and string; nothing is played.
    /// </summary>
    public void SoundEvent(string a_string)
    {
        Logger.LogStatus("AnimationEvent", string.Format("{0} --SoundEvent - string {1}", Time.frameCount.ToString(), a_string));
    }
}
