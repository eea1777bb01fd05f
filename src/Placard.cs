using UnityEngine;

/// <summary>
/// Keeps a UI object over a world object: each frame it moves to where m_target (plus m_targetOffset)
/// shows on screen, as seen by the game camera and placed through the UI camera.
/// </summary>
public class Placard : MonoBehaviour
{
	public Transform	m_target;
	public Vector3		m_targetOffset = Vector3.zero;

	void LateUpdate()
	{
		if (m_target == null) { return; }
		Camera pGameCamera = BaseClient.HasInstance ? BaseClient.Instance.GameCamera : Camera.main;
		Camera pUICamera = UIUtils.GetUICamera();
		if (pGameCamera == null || pUICamera == null) { return; }
		Vector3 vViewport = pGameCamera.WorldToViewportPoint(m_target.position + m_targetOffset);
		Vector3 vPosition = pUICamera.ViewportToWorldPoint(vViewport);
		vPosition.z = transform.position.z;
		transform.position = vPosition;
	}
}
