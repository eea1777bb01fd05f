/*
 * Debug tool that finds an object by name and shows its on-screen position each frame. SetTarget
 * resolves the name through monster data, then equipment data, then a scene search. It caches the
 * object's capsule or box collider and chooses a camera by the object's layer. Update projects the
 * target through that camera and reports either its screen position or "Not Visible".
 */
using UnityEngine;

public class DebugObjectSearch : MonoBehaviour 
{
    public UILabel m_objNameLabel = null;
    public UILabel m_objPosLabel = null;
    public UILabel m_mousePosLabel = null;
    private Transform m_currentTarget = null;
    private Vector3 m_currentTargetPos = Vector3.zero;

    private Vector3 m_position = Vector3.zero;
    /// <summary>
    /// Assigning a Vector3 to this Vector2 drops the z value.
    /// </summary>
    private Vector2 m_screenPos = Vector3.zero;

    private CapsuleCollider m_capCollider = null;
    private BoxCollider m_boxCollider = null;

    private Camera m_camera = null;


	// Use this for initialization
	void Start () 
    {
        if (m_mousePosLabel != null)
        {
            // The mouse position label is hidden at start and isn't updated anywhere in this
            // class.
            m_mousePosLabel.gameObject.SetActive(false);
        }

        SetCamera();
	}

    //call this when we need an update of which object to query
    public void SetTarget( string a_target )
    {
        // The name is looked up as both a monster and equipment; if both match and have game
        // objects, equipment wins because it is checked second.
        MonsterDataInstance monData = MonsterClient.Instance.PlayerDataManager.GetMonsterDataInstance(a_target);
        EquipmentDataInstance equipData = MonsterClient.Instance.PlayerDataManager.GetEquipmentDataInstance(a_target);

        Transform temp = null;

        if (MonsterClient.Instance.CaveMan != null)
        {
            if (monData != null)
            {
                GameObject gameMon = MonsterClient.Instance.CaveMan.GetMonsterFromData(monData);

                if (gameMon != null)
                {
                    temp = gameMon.transform;
                }
            }

            if (equipData != null)
            {
                GameObject gameEquip = MonsterClient.Instance.CaveMan.GetEquipmentFromData(equipData);

                if (gameEquip != null)
                {
                    temp = gameEquip.transform;
                }
            }
        }

        if (temp == null)
        {
            // Falls back to a scene search by object name when no cave object matched, including
            // when CaveMan is null.
            GameObject go = GameObject.Find(a_target);

            if (go != null)
            {
                temp = go.transform;
            }
        }

        m_currentTarget = temp;

        if (m_currentTarget != null)
        {
            m_objNameLabel.text = a_target;
            m_capCollider = m_currentTarget.gameObject.GetComponent<CapsuleCollider>();
            m_boxCollider = m_currentTarget.gameObject.GetComponent<BoxCollider>();
        }
        else
        {
            // On a miss the previous colliders stay cached, but Update returns early because the
            // target is null.
            m_objNameLabel.text = "No Target Found - " + a_target;
            m_objPosLabel.text = "No Target";
        }

        // Reset forces the camera choice to follow the new target's layer.
        SetCamera(true);
    }

    void Update()
    {
        UpdateTargetScreenPosition();
    }

    void UpdateTargetScreenPosition()
    {
        //No target, can't do a thing
        if (m_currentTarget == null)
        {
            return;
        }

        //if we don't have a camera, set it
        if (m_camera == null)
        {
            SetCamera();
        }
        
        //We don't have a camera?  Bail!
        if (m_camera == null)
        {
            return;
        }

        // Capsule center is preferred over box center. The center is added to the world position
        // as is, without the object's rotation or scale.
        if (m_capCollider != null)
        {
            m_currentTargetPos = m_currentTarget.position + m_capCollider.center;
        }
        else if (m_boxCollider != null)
        {
            m_currentTargetPos = m_currentTarget.position + m_boxCollider.center;
        }
        else 
        {
            m_currentTargetPos = m_currentTarget.position;
        }

        m_position = m_camera.WorldToViewportPoint(m_currentTargetPos);
        // Visible means in front of the camera and inside the viewport on both axes. A viewport
        // point of (0.5, 0.5, 10) passes, while (1.2, 0.5, 5) or any negative z fails.
        bool visible = m_position.z >= 0 && m_position.x >= 0 && m_position.x <= 1.0f && m_position.y >= 0 && m_position.y <= 1.0f;

        if (visible == false)
        {
            m_objPosLabel.text = "Not Visible";
        }
        else
        {
            // Only visible targets are projected again, this time to pixel coordinates for the
            // label.
            m_position = m_camera.WorldToScreenPoint(m_currentTargetPos);
            m_screenPos = m_position;

            m_objPosLabel.text = "Pos = " + m_screenPos;
        }

    }

    void SetCamera( bool a_reset = false )
    {
        if (!a_reset && m_camera != null)
        {
            return;
        }

        // Objects on the "ui" layer use the UI camera, others the game camera and then
        // Camera.main; with no target yet the game camera path is taken.
        if (m_currentTarget == null || LayerMask.LayerToName(m_currentTarget.gameObject.layer) != "ui")
        {
            if (BaseClient.HasInstance && BaseClient.Instance.GameCamera != null)
            {
                m_camera = BaseClient.Instance.GameCamera;
            }
            else if (Camera.main != null)
            {
                m_camera = Camera.main;
            }
        }
        else
        {
            if (BaseClient.HasInstance && BaseClient.Instance.UICamera != null)
            {
                m_camera = BaseClient.Instance.UICamera;
            }
            else
            {
                UICamera tempcam = FindObjectOfType<UICamera>();

                if (tempcam != null)
                {
                    m_camera = tempcam.cachedCamera;
                }
            }
        }


        if (m_camera == null)
        {
            // Last resort: any Camera found in the scene.
            m_camera = FindObjectOfType<Camera>();
        }
    }

}
