using UnityEngine;

/// <summary>
/// Crow's Nest Preview level UI marker.
/// </summary>
public class PreviewModeUIMarker : MonoBehaviour
{
	/// <summary>
	/// The offset.
	/// </summary>
	public Vector3 m_offset = new Vector3(0.0f, 10.0f, 0.0f);

	/// <summary>
	/// The icon.
	/// </summary>
	public NGUITexture m_icon = null;

	/// <summary>
	/// Our Event Manager.
	/// </summary>
	private EventManager m_eventManager = null;
	
	/// <summary>
	/// The marker.
	/// </summary>
	private FloatingMarker m_marker;

	/// <summary>
	/// Have we started?
	/// </summary>
	private bool m_started = false;

	/// <summary>
	/// This function is called when the object is destroyed.
	/// </summary>

	private void OnDestroy()
	{
		if(MonsterClient.Instance != null && MonsterClient.Instance.ClientEventManager != null)
		{
			// Unregistering runs even if preview mode never started, when the handler was never
			// registered.
			MonsterClient.Instance.ClientEventManager.UnregisterEvent(Events.EVENT_ON_PREVIEW_MODE_DONE, OnPreviewModeDone);		
		}
	}

	private void Update()
	{
		// Polled each frame until preview mode is seen, because this marker has no start event to
		// wait for.
		if(m_started == false)
		{
			if(MonsterClient.Instance != null && MonsterClient.Instance.MonsterActorView != null && 
			   MonsterClient.Instance.MonsterActorView.IsInPreviewMode())
			{
				OnPreviewModeStart();
				// Registered once only, because OnPreviewModeStart sets m_started and stops this
				// branch.
				MonsterClient.Instance.ClientEventManager.RegisterForEvent(Events.EVENT_ON_PREVIEW_MODE_DONE, OnPreviewModeDone);
			}
		}
	}
	
	/// <summary>
	/// Raises the preview mode start event.
	/// </summary>
	private void OnPreviewModeStart()
	{
		m_marker = FloatingMarker.Create(gameObject, m_offset, m_icon);
		
		m_started = true;
	}
	
	/// <summary>
	/// Raises the preview mode done event.
	/// </summary>
	/// <param name="a_participant"> The event participant. </param>
	/// <param name="a_events"> The event enum value. </param>
	private void OnPreviewModeDone(EventParticipant a_participant, Events a_events)
	{
		// Only reached after a start, since the handler is registered after the marker is created.
		m_marker.Destroy();
	}
}
